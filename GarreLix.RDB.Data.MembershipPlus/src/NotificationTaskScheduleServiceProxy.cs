/*
 * Wraps a WCF client channel for notification task schedule entities so that each service call
 * goes through one try/catch that hands any failure to HandleError. Each public method forwards
 * its arguments to the operation of the same name on Channel and returns what comes back. Several
 * methods first set StartAutoUpdating on returned entities. Entity arguments used as a paging
 * position or for a reference lookup are replaced by ShallowCopy(false, false) before sending.
 * With DelHandleError set, failures go to that callback and the method returns null or 0; without
 * it, each failure is rethrown wrapped in a new Exception.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus {
	public class NotificationTaskScheduleServiceProxy : System.ServiceModel.ClientBase <INotificationTaskScheduleService2>, INotificationTaskScheduleService2 {
		/// <summary>
		/// Optional failure callback read by HandleError on every failed call. While it is null,
		/// failures are thrown to the caller. Once it is set, callers must tell a failure apart
		/// from a genuine null or 0 result themselves.
		/// </summary>
		public Action<Exception> DelHandleError  = null;

		/// <summary>
		/// Uses the client endpoint configuration named "HTTP"; the other constructors take a named
		/// configuration or an explicit binding and address instead.
		/// </summary>
		public NotificationTaskScheduleServiceProxy(): base("HTTP") {
		}

		public NotificationTaskScheduleServiceProxy(string svcConfig): base(svcConfig) {
		}

		public NotificationTaskScheduleServiceProxy(Binding binding, EndpointAddress remoteAddress): base(binding, remoteAddress) {
		}

		public NotificationTaskScheduleSet GetSetInfo(CallContext cntx, string filter) {
			try{ return Channel.GetSetInfo(cntx, filter); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public ChangeOpResults<NotificationTaskScheduleUpdateResult> AddOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities) {
			try{ return Channel.AddOrUpdateEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// This method has no result, so with DelHandleError set a failed enqueue shows up only
		/// through the callback.
		/// </summary>
		public void EnqueueNewOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities) {
			try{  Channel.EnqueueNewOrUpdateEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); } 
		}

		public OperationResults DeleteEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities) {
			try{ return Channel.DeleteEntities(cntx, set, entities); }
			catch(Exception e){ HandleError(e); return null;} 
		}


		/// <summary>
		/// Only a non-null prevlast is replaced by its ShallowCopy(false, false) before sending; a
		/// null prevlast is passed through unchanged.
		/// </summary>
		public NotificationTaskSchedulePageBlock NextPageBlock(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast) { 
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return Channel.NextPageBlock(cntx, set, qexpr, prevlast); }
			catch(Exception e){ HandleError(e); return null;} 
		}
			   
		public IEnumerable<NotificationTaskSchedule> GetPageItems(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast) { 
			// Select is lazy, so StartAutoUpdating is set on each item only as the caller
			// enumerates the result, and again on each repeated enumeration. If the channel
			// returns null, Select throws ArgumentNullException inside the try, so that case also
			// goes to HandleError.
			try{ if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);  return (Channel.GetPageItems(cntx, set, qexpr, prevlast)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// Returns 0 after a handled failure, which the caller cannot tell apart from a query that
		/// matched nothing.
		/// </summary>
		public long QueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr) { 
			try{ return Channel.QueryEntityCount(cntx, set, qexpr); }
			catch(Exception e){ HandleError(e); return 0;} 
		}

		public IEnumerable<NotificationTaskSchedule> QueryDatabase(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr) { 
			try{ return (Channel.QueryDatabase(cntx, set, qexpr)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<NotificationTaskSchedule> QueryDatabaseLimited(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int maxRecords) { 
			try{ return (Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public long ConstraintQueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr) { 
			try{ return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr); }
			catch(Exception e){ HandleError(e); return 0;} 
		}

		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints[] cnstSets, QueryExpresion qexpr) { 
			try{ return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<NotificationTaskSchedule> ConstraintQuery(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr) { 
			try{ return (Channel.ConstraintQuery(cntx, set, constraints, qexpr)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public IEnumerable<NotificationTaskSchedule> ConstraintQueryLimited(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr, int maxRecords) { 
			try{ return (Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords)).Select(d => { d.StartAutoUpdating = true; return d;}); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public EventCalendar MaterializeEventCalendarRef(CallContext cntx, NotificationTaskSchedule entity) { 
			// ShallowCopy is called on entity inside the try, so a null entity raises
			// NullReferenceException, which HandleError then handles. The returned reference is
			// marked with StartAutoUpdating only when it is not null.
			try{ EventCalendar  d =  Channel.MaterializeEventCalendarRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public MemberNotification MaterializeMemberNotificationRef(CallContext cntx, NotificationTaskSchedule entity) { 
			try{ MemberNotification  d =  Channel.MaterializeMemberNotificationRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public User MaterializeUserRef(CallContext cntx, NotificationTaskSchedule entity) { 
			try{ User  d =  Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false));  
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public NotificationTaskScheduleSetConstraintsColl QuerySetConstraints(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int max, string nextId) { 
			try{ return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// The key is the pair (_EventID, _NotificationID). A null result is returned without
		/// touching StartAutoUpdating.
		/// </summary>
		public NotificationTaskSchedule LoadEntityByKey(CallContext cntx, string _EventID, string _NotificationID)  {
			try{ NotificationTaskSchedule  d  =  Channel.LoadEntityByKey(cntx, _EventID, _NotificationID); 
				if (d != null) d.StartAutoUpdating = true;
				return d; }
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// Unlike LoadEntityByKey, this method returns the loaded graph without setting
		/// StartAutoUpdating on anything.
		/// </summary>
		public NotificationTaskSchedule LoadEntityGraphRecurs(CallContext cntx, string _EventID, string _NotificationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)  {
			try{ return Channel.LoadEntityGraphRecurs(cntx, _EventID, _NotificationID, excludedSets, futherDrillSets); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public List<NotificationTaskSchedule> LoadEntityByNature(CallContext cntx, string _EventID, string _NotificationID)  {
			// ToList runs the Select at once, so every item has StartAutoUpdating set before the
			// method returns. A null result from the channel is returned as null, not as an empty
			// list.
			try{ var res = Channel.LoadEntityByNature(cntx, _EventID, _NotificationID);  
  				return res == null ? null : (res.Select(d => { d.StartAutoUpdating = true; return d;} )).ToList(); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters) {
			try{ return Channel.GetNextSorterOps(cntx, sorters); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
			try{ return Channel.GetNextFilterOps(cntx, qexpr, tkstr); }
			catch(Exception e){ HandleError(e); return null;} 
		}
		/// <summary>
		/// Shared failure path for every public method. When DelHandleError is set it is called,
		/// and the calling method then returns its default value. Otherwise it throws a new
		/// Exception with the message "server exception", whose InnerException holds the original
		/// error.
		/// </summary>
		private void HandleError(Exception ex) {
			if (DelHandleError != null)  DelHandleError(ex);
			else throw new Exception ("server exception", ex);
		}
	}
}
