/*
 * Forwards each IUserGroupService2 operation over the client channel in one pattern: entity
 * arguments go as ShallowCopy results, returned entities get StartAutoUpdating set, and any
 * exception goes to HandleError. HandleError hands it to DelHandleError, after which the method
 * returns null or 0, or else rethrows it wrapped. Besides the paging, counting and constraint
 * queries, it resolves a group's single references (Application_, upper group, group type) and
 * child collections, and loads a group or its description by ID. Calls share only the channel and
 * DelHandleError and need no particular order.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus {
	/// <summary>
	/// WCF client for the user group service. It follows the same error routing and change-tracking
	/// marking as the other proxies.
	/// </summary>
	public class UserGroupServiceProxy : System.ServiceModel.ClientBase <IUserGroupService2>, IUserGroupService2 {
		/// <summary>
		/// Set this before making calls if failures should not throw; once it is set, a null or 0
		/// result may mean the call failed.
		/// </summary>
		public Action<Exception> DelHandleError  = null;

		/// <summary>
		/// Reads the client endpoint named "HTTP" from configuration; the other constructors take a
		/// named configuration or an explicit binding and address.
		/// </summary>
		public UserGroupServiceProxy(): base("HTTP") {
		}

		public UserGroupServiceProxy(string svcConfig): base(svcConfig) {
		}

		public UserGroupServiceProxy(Binding binding, EndpointAddress remoteAddress): base(binding, remoteAddress) {
		}

		public ChangeOpResults<UserGroupUpdateResult> AddOrUpdateEntities(CallContext cntx, UserGroupSet set, UserGroup[] entities) {
			try{ return Channel.AddOrUpdateEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupPageBlock NextPageBlock(CallContext cntx, UserGroupSet set, QueryExpresion qexpr, UserGroup prevlast) { 
			// The caller's instance is never sent, only its ShallowCopy, and a null prevlast is
			// passed on as null.
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return Channel.NextPageBlock(cntx, set, qexpr, prevlast); }
			catch(Exception e){ HandleError(e); return null;} 
		}
			   
		public IEnumerable<UserGroup> GetPageItems(CallContext cntx, UserGroupSet set, QueryExpresion qexpr, UserGroup prevlast) { 
			// The service is called here, but StartAutoUpdating is set on each item only when the
			// returned sequence is enumerated.
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return (Channel.GetPageItems(cntx, set, qexpr, prevlast)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public long QueryEntityCount(CallContext cntx, UserGroupSet set, QueryExpresion qexpr) { 
			try{ return Channel.QueryEntityCount(cntx, set, qexpr); }
			catch(Exception e){ HandleError(e); return 0;} 
		}

		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserGroupSet set, UserGroupSetConstraints[] cnstSets, QueryExpresion qexpr) { 
			try{ return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<UserGroup> ConstraintQuery(CallContext cntx, UserGroupSet set, UserGroupSetConstraints constraints, QueryExpresion qexpr) { 
			// A null result from the service makes Select throw inside the try, so it is handled
			// like a failed call.
			try{ return (Channel.ConstraintQuery(cntx, set, constraints, qexpr)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public Application_ MaterializeApplication_Ref(CallContext cntx, UserGroup entity) { 
			try{ Application_  d =  Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroup MaterializeUpperRef(CallContext cntx, UserGroup entity) { 
			// A null result comes back either from the service itself or after a handled failure;
			// a non-null group gets StartAutoUpdating like the other returned entities.
			try{ UserGroup  d =  Channel.MaterializeUpperRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupType MaterializeUserGroupTypeRef(CallContext cntx, UserGroup entity) { 
			try{ UserGroupType  d =  Channel.MaterializeUserGroupTypeRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupSetConstraintsColl QuerySetConstraints(CallContext cntx, UserGroupSet set, QueryExpresion qexpr, int max, string nextId) { 
			try{ return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public AnnouncementSet MaterializeAnnouncements(CallContext cntx, UserGroup entity) { 
			// The collection materializers return set objects rather than entities, so no
			// StartAutoUpdating is set on their results.
			try{ return Channel.MaterializeAnnouncements(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public EventCalendarSet MaterializeEventCalendars(CallContext cntx, UserGroup entity) { 
			try{ return Channel.MaterializeEventCalendars(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public ShortMessageSet MaterializeShortMessages(CallContext cntx, UserGroup entity) { 
			try{ return Channel.MaterializeShortMessages(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupAdminRoleSet MaterializeUserGroupAdminRoles(CallContext cntx, UserGroup entity) { 
			try{ return Channel.MaterializeUserGroupAdminRoles(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupMemberSet MaterializeUserGroupMembers(CallContext cntx, UserGroup entity) { 
			try{ return Channel.MaterializeUserGroupMembers(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public UserGroupSet MaterializeUserGroups(CallContext cntx, UserGroup entity) { 
			try{ return Channel.MaterializeUserGroups(cntx, entity.ShallowCopy(false, false)); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public List<UserGroup> LoadEntityByNature(CallContext cntx, string _ID)  {
			try{ var res = Channel.LoadEntityByNature(cntx, _ID);  
  				// ToList sets the flag on every item right away, and a null service result is
  				// returned as null rather than as an empty list.
  				return res == null ? null : (res.Select(d => { d.StartAutoUpdating = true; return d;} )).ToList(); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public string LoadEntityGroupDescription(CallContext cntx, string _ID) {
			// Returns the service's string unchanged; null can also mean a handled failure.
			try { return Channel.LoadEntityGroupDescription(cntx, _ID); }
			catch (Exception ex ) { HandleError(ex); return null;}
		}

		/// <summary>
		/// The rethrow keeps the original exception as InnerException, so callers that catch by
		/// exception type must look there.
		/// </summary>
		private void HandleError(Exception ex) {
			if (DelHandleError != null)  DelHandleError(ex);
			else throw new Exception ("server exception", ex);
		}
	}
}
