/*
 * Two WCF client proxies forward calls to remote services, one for SignalRHostState entities and
 * one for SignalRMessage entities. Each public method calls the operation of the same name on the
 * inherited Channel inside a try block and passes any exception to the private HandleError. When
 * DelHandleError is set, HandleError gives it the exception and the method then returns null, 0 or
 * nothing; when it is not set, HandleError rethrows the exception wrapped in a new exception.
 * Entities returned by the query, page-item and load methods get StartAutoUpdating set to true;
 * NextPageBlock and LoadEntityGraphRecurs pass their results through unchanged.
 */
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus {

	/// <summary>
	/// Implements ISignalRHostStateService2 by delegating to a channel of that same contract, so
	/// callers can use the proxy wherever the service interface is expected.
	/// </summary>
	public class SignalRHostStateServiceProxy : System.ServiceModel.ClientBase<ISignalRHostStateService2>, ISignalRHostStateService2 {

		/// <summary>
		/// Uses the client endpoint configuration named "HTTP", which must exist in the
		/// application's WCF configuration or construction fails.
		/// </summary>
		public SignalRHostStateServiceProxy()
			: base("HTTP") {
		}

		/// <summary>
		/// svcConfig is the name of an endpoint configuration to load instead of "HTTP".
		/// </summary>
		public SignalRHostStateServiceProxy(string svcConfig)
			: base(svcConfig) {
		}

		/// <summary>
		/// Builds the channel from an explicit binding and address without reading endpoint
		/// configuration.
		/// </summary>
		public SignalRHostStateServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress) {
		}

		/// <summary>
		/// Per-instance error sink: when set, service errors stop here and methods return their
		/// default values; when null, every wrapped call throws.
		/// </summary>
		public System.Action<System.Exception> DelHandleError = null;

		/// <summary>
		/// With a handler set, a failure returns null, so callers cannot tell it apart from a
		/// service that returned null.
		/// </summary>
		public SignalRHostStateSet GetSetInfo(CallContext cntx, string filter) {
			try {
				return Channel.GetSetInfo(cntx, filter);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public ChangeOpResults<SignalRHostStateUpdateResult> AddOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities) {
			try {
				return Channel.AddOrUpdateEntities(cntx, set, entities);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// One-way style call with no result; with DelHandleError set, a failure is reported only
		/// through the delegate and the method returns normally.
		/// </summary>
		public void EnqueueNewOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities) {
			try {
				Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
			}
			catch (System.Exception ex) {
				HandleError(ex);
			}
		}

		public OperationResults DeleteEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities) {
			try {
				return Channel.DeleteEntities(cntx, set, entities);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// prevlast is the last item of the previous page, or null when asking for the first block.
		/// </summary>
		public SignalRHostStatePageBlock NextPageBlock(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast) {
			try {
				// Only the local parameter is reassigned, so the caller's prevlast reference is
				// left as it was; the service receives what ShallowCopy(false, false) returns.
				if (prevlast != null)
					prevlast = prevlast.ShallowCopy(false, false);
				return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// The returned sequence is a lazy LINQ projection over the channel result.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SignalRHostState> GetPageItems(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast) {
			try {
				if (prevlast != null)
					prevlast = prevlast.ShallowCopy(false, false);
				return Channel.GetPageItems(cntx, set, qexpr, prevlast)
					.Select(d => {
						// This runs only when the caller enumerates the result, after this method
						// has returned, and again on every re-enumeration.
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public long QueryEntityCount(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr) {
			try {
				return Channel.QueryEntityCount(cntx, set, qexpr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				// Zero is also the value after a handled error, so a count of 0 is ambiguous when
				// DelHandleError is set.
				return 0;
			}
		}

		/// <summary>
		/// Same deferred projection as GetPageItems: StartAutoUpdating is set item by item during
		/// enumeration.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SignalRHostState> QueryDatabase(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr) {
			try {
				return Channel.QueryDatabase(cntx, set, qexpr)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// maxRecords is forwarded unchanged; the proxy applies no limit of its own.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SignalRHostState> QueryDatabaseLimited(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int maxRecords) {
			try {
				return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public long ConstraintQueryEntityCount(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr) {
			try {
				return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return 0;
			}
		}

		/// <summary>
		/// Forwards the whole array of constraint sets in one call and returns the service's match
		/// pointers unchanged.
		/// </summary>
		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints[] cnstSets, QueryExpresion qexpr) {
			try {
				return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public System.Collections.Generic.IEnumerable<SignalRHostState> ConstraintQuery(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr) {
			try {
				return Channel.ConstraintQuery(cntx, set, constraints, qexpr)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public System.Collections.Generic.IEnumerable<SignalRHostState> ConstraintQueryLimited(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr, int maxRecords) {
			try {
				return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// entity is dereferenced for ShallowCopy without a null check, so a null entity raises
		/// inside the try and goes through HandleError like a service error.
		/// </summary>
		public Application_ MaterializeApplication_Ref(CallContext cntx, SignalRHostState entity) {
			try {
				var o = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
				// The null check matters because the service may return no related Application_;
				// only a non-null result is flagged.
				if (o != null) o.StartAutoUpdating = true;
				return o;
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// The pair of host name and application ID forms the key; a missing entity comes back as
		/// null and is returned without change.
		/// </summary>
		public SignalRHostState LoadEntityByKey(CallContext cntx, string _HostName, string _ApplicationID) {
			try {
				var o = Channel.LoadEntityByKey(cntx, _HostName, _ApplicationID);
				if (o != null) o.StartAutoUpdating = true;
				return o;
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Unlike LoadEntityByKey, the returned graph root is passed through without setting
		/// StartAutoUpdating.
		/// </summary>
		public SignalRHostState LoadEntityGraphRecurs(CallContext cntx, string _HostName, string _ApplicationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
			try {
				return Channel.LoadEntityGraphRecurs(cntx, _HostName, _ApplicationID, excludedSets, futherDrillSets);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public System.Collections.Generic.List<SignalRHostState> LoadEntityByNature(CallContext cntx, string _HostName, string _ApplicationID) {
			try {
				var lst = Channel.LoadEntityByNature(cntx, _HostName, _ApplicationID);

				// ToList forces the projection here, so every item is flagged before returning; a
				// null list from the service stays null rather than becoming empty.
				return lst == null ? null : lst.Select(d => {
					d.StartAutoUpdating = true;
					return d;
				}).ToList();
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Passes the current sorter tokens to the service and returns its suggested next options;
		/// no entity flags apply.
		/// </summary>
		public TokenOptions GetNextSorterOps(CallContext cntx, System.Collections.Generic.List<QToken> sorters) {
			try {
				return Channel.GetNextSorterOps(cntx, sorters);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// tkstr is forwarded as-is alongside the partial query expression.
		/// </summary>
		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
			try {
				return Channel.GetNextFilterOps(cntx, qexpr, tkstr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Central error path shared by every public method; because it throws when no delegate is
		/// set, the return statements after it only run in the delegate case.
		/// </summary>
		private void HandleError(System.Exception ex) {
			// The delegate is read once per call here, so assigning DelHandleError between calls
			// changes behaviour for later calls only.
			if (DelHandleError != null)
				DelHandleError(ex); // lets Desktop app handle it
			else
				throw new System.Exception("server exception", ex);
		}
	}









	/// <summary>
	/// Same pattern as SignalRHostStateServiceProxy, bound to ISignalRMessageService2 and keyed by
	/// a single long ID instead of host name and application ID.
	/// </summary>
	public class SignalRMessageServiceProxy : System.ServiceModel.ClientBase<ISignalRMessageService2>, ISignalRMessageService2 {

		/// <summary>
		/// Also defaults to the "HTTP" endpoint configuration name, so both proxies share one
		/// configured endpoint name.
		/// </summary>
		public SignalRMessageServiceProxy()
			: base("HTTP") {
		}

		public SignalRMessageServiceProxy(string svcConfig)
			: base(svcConfig) {
		}

		public SignalRMessageServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress) {
		}

		/// <summary>
		/// Independent of the host-state proxy's DelHandleError; each proxy instance needs its own
		/// handler.
		/// </summary>
		public System.Action<System.Exception> DelHandleError = null;

		public SignalRMessageSet GetSetInfo(CallContext cntx, string filter) {
			try {
				return Channel.GetSetInfo(cntx, filter);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public ChangeOpResults<SignalRMessageUpdateResult> AddOrUpdateEntities(CallContext cntx, SignalRMessageSet set, SignalRMessage[] entities) {
			try {
				return Channel.AddOrUpdateEntities(cntx, set, entities);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Failures here are either thrown wrapped or only reported to DelHandleError, since there
		/// is no result to signal them.
		/// </summary>
		public void EnqueueNewOrUpdateEntities(CallContext cntx, SignalRMessageSet set, SignalRMessage[] entities) {
			try {
				Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
			}
			catch (System.Exception ex) {
				HandleError(ex);
			}
		}

		public OperationResults DeleteEntities(CallContext cntx, SignalRMessageSet set, SignalRMessage[] entities) {
			try {
				return Channel.DeleteEntities(cntx, set, entities);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Null prevlast requests the first block; otherwise the service gets a ShallowCopy of the
		/// anchor, while the caller's reference is untouched.
		/// </summary>
		public SignalRMessagePageBlock NextPageBlock(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr, SignalRMessage prevlast) {
			try {
				if (prevlast != null)
					prevlast = prevlast.ShallowCopy(false, false);
				return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Flags are applied lazily as the caller enumerates the sequence returned here.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SignalRMessage> GetPageItems(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr, SignalRMessage prevlast) {
			try {
				if (prevlast != null)
					prevlast = prevlast.ShallowCopy(false, false);
				return Channel.GetPageItems(cntx, set, qexpr, prevlast)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public long QueryEntityCount(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr) {
			try {
				return Channel.QueryEntityCount(cntx, set, qexpr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				// A handled failure yields 0, indistinguishable from an empty match.
				return 0;
			}
		}

		public System.Collections.Generic.IEnumerable<SignalRMessage> QueryDatabase(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr) {
			try {
				return Channel.QueryDatabase(cntx, set, qexpr)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public System.Collections.Generic.IEnumerable<SignalRMessage> QueryDatabaseLimited(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr, int maxRecords) {
			try {
				return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public long ConstraintQueryEntityCount(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints constraints, QueryExpresion qexpr) {
			try {
				return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return 0;
			}
		}

		/// <summary>
		/// Returns the service's match array for all constraint sets as one call, or null after a
		/// handled error.
		/// </summary>
		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints[] cnstSets, QueryExpresion qexpr) {
			try {
				return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public System.Collections.Generic.IEnumerable<SignalRMessage> ConstraintQuery(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints constraints, QueryExpresion qexpr) {
			try {
				return Channel.ConstraintQuery(cntx, set, constraints, qexpr)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public System.Collections.Generic.IEnumerable<SignalRMessage> ConstraintQueryLimited(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords) {
			try {
				return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords)
					.Select(d => {
						d.StartAutoUpdating = true;
						return d;
					});
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// A null entity fails inside the try at the ShallowCopy call and is routed through
		/// HandleError.
		/// </summary>
		public Application_ MaterializeApplication_Ref(CallContext cntx, SignalRMessage entity) {
			try {
				var o = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
				if (o != null) o.StartAutoUpdating = true;
				return o;
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Looks up by the numeric _ID; a null result is returned as null without flagging.
		/// </summary>
		public SignalRMessage LoadEntityByKey(CallContext cntx, long _ID) {
			try {
				var o = Channel.LoadEntityByKey(cntx, _ID);
				if (o != null) o.StartAutoUpdating = true;
				return o;
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// The graph root is returned as the service sends it, without setting StartAutoUpdating.
		/// </summary>
		public SignalRMessage LoadEntityGraphRecurs(CallContext cntx, long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
			try {
				return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Loads by _TimeStamp; ToList flags every item eagerly, and a null list from the service
		/// is returned as null.
		/// </summary>
		public System.Collections.Generic.List<SignalRMessage> LoadEntityByNature(CallContext cntx, long _TimeStamp) {
			try {
				var lst = Channel.LoadEntityByNature(cntx, _TimeStamp);

				return lst == null ? null : lst.Select(d => {
					d.StartAutoUpdating = true;
					return d;
				}).ToList();
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public TokenOptions GetNextSorterOps(CallContext cntx, System.Collections.Generic.List<QToken> sorters) {
			try {
				return Channel.GetNextSorterOps(cntx, sorters);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr) {
			try {
				return Channel.GetNextFilterOps(cntx, qexpr, tkstr);
			}
			catch (System.Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Identical to the host-state proxy: the delegate swallows the error, otherwise an
		/// exception with message "server exception" wraps the original as InnerException.
		/// </summary>
		private void HandleError(System.Exception ex) {
			if (DelHandleError != null)
				DelHandleError(ex); // lets Desktop app handle it
			else
				throw new System.Exception("server exception", ex);
		}
	}

}
