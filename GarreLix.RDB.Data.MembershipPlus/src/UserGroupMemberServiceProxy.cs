/*
 * Forwards each IUserGroupMemberService2 call over the client channel, sends the service
 * ShallowCopy results of entity arguments, and sets StartAutoUpdating on the entities it gets
 * back. Every method catches any exception and passes it to HandleError, which either gives it to
 * DelHandleError, after which the method returns null or 0, or rethrows it wrapped. Calls share
 * only the channel and DelHandleError, so they need no particular order.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus {
	/// <summary>
	/// WCF client for the user group member service. It follows the same error routing and
	/// change-tracking marking as the other proxies.
	/// </summary>
	public class UserGroupMemberServiceProxy : System.ServiceModel.ClientBase <IUserGroupMemberService2>, IUserGroupMemberService2 {
		/// <summary>
		/// When null, failures surface as an Exception with the message "server exception" that
		/// wraps the original. When set, the handler gets the original exception and the method
		/// returns null, or 0 for counts, so callers must check for those values.
		/// </summary>
		public Action<Exception> DelHandleError  = null;

		/// <summary>
		/// Uses the client endpoint configuration named "HTTP".
		/// </summary>
		public UserGroupMemberServiceProxy(): base("HTTP") {
		}

		public UserGroupMemberServiceProxy(string svcConfig): base(svcConfig) {
		}

		public UserGroupMemberServiceProxy(Binding binding, EndpointAddress remoteAddress): base(binding, remoteAddress) {
		}

		public ChangeOpResults<UserGroupMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupMemberSet set, UserGroupMember[] entities) {
			try{ return Channel.AddOrUpdateEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupMemberPageBlock NextPageBlock(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast) { 
			// Only the local parameter is replaced, so the caller's prevlast object is not the one
			// serialized; a null prevlast is passed on as null.
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return Channel.NextPageBlock(cntx, set, qexpr, prevlast); }
			catch(Exception e){ HandleError(e); return null;} 
		}
			   
		public IEnumerable<UserGroupMember> GetPageItems(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, UserGroupMember prevlast) { 
			// The service call runs here, but Select is deferred: StartAutoUpdating is set on each
			// item only as the caller enumerates. A null service result makes Select throw at
			// once, and that exception goes to HandleError.
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return (Channel.GetPageItems(cntx, set, qexpr, prevlast)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public long QueryEntityCount(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr) { 
			// A handled failure returns 0, the same value as a query with no matches.
			try{ return Channel.QueryEntityCount(cntx, set, qexpr); }
			catch(Exception e){ HandleError(e); return 0;} 
		}

		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints[] cnstSets, QueryExpresion qexpr) { 
			try{ return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<UserGroupMember> ConstraintQuery(CallContext cntx, UserGroupMemberSet set, UserGroupMemberSetConstraints constraints, QueryExpresion qexpr) { 
			try{ return (Channel.ConstraintQuery(cntx, set, constraints, qexpr)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroup MaterializeUserGroupRef(CallContext cntx, UserGroupMember entity) { 
			// A null entity throws in the ShallowCopy call and takes the same HandleError path as
			// a service failure.
			try{ UserGroup  d =  Channel.MaterializeUserGroupRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public User MaterializeUserRef(CallContext cntx, UserGroupMember entity) { 
			try{ User  d =  Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupMemberSet set, QueryExpresion qexpr, int max, string nextId) { 
			try{ return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public List<UserGroupMember> LoadEntityByNature(CallContext cntx, string _UserGroupID, string _UserID)  {
			try{ var res = Channel.LoadEntityByNature(cntx, _UserGroupID, _UserID);  
  				// ToList sets StartAutoUpdating on every item before returning, unlike the lazy
  				// sequences of GetPageItems and ConstraintQuery.
  				return res == null ? null : (res.Select(d => { d.StartAutoUpdating = true; return d;} )).ToList(); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		private void HandleError(Exception ex) {
			if (DelHandleError != null)  DelHandleError(ex);
			else throw new Exception ("server exception", ex);
		}
	}
}
