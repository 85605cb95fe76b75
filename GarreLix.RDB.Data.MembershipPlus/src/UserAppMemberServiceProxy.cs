using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Specialized ClientBase wrapper class having lifetime of our reqeust.
	/// This can be created where needed and any channel faults are handled with errors returned.
	/// </summary>
	public class UserAppMemberServiceProxy : ClientBase<IUserAppMemberService2>, IUserAppMemberService2
	{
		/// <summary>
		/// Optional error sink. When set, every call passes its exception here and returns null, 0
		/// or nothing instead of throwing. When null, HandleError wraps the exception and throws it
		/// to the caller.
		/// </summary>
		public Action<Exception> DelHandleError = null;
		
		#region ctor
		/// <summary>
		/// Uses the client endpoint configuration named "HTTP", so that entry must exist in the
		/// application's service model config.
		/// </summary>
		public UserAppMemberServiceProxy() : base("HTTP"){}
		public UserAppMemberServiceProxy(string svcConfig) : base(svcConfig) {}
		public UserAppMemberServiceProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {}
		#endregion
		
		#region IMemberService Members
		/// <summary>
		/// Get information about this set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="filter">Optional original query expression</param>
		/// <returns>Instance of updateable count/key information</returns>
		public UserAppMemberSet GetSetInfo(CallContext cntx, string filter)
		{
			try {
				// With a handler set, a null result can mean either that the server returned
				// nothing or that the call failed; only the handler can tell the two apart.
				return this.Channel.GetSetInfo(cntx, filter);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Add specified entities if new (by key), else update
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="entities">The updated or added entities</param>
		/// <returns>Object that reports updated versions to client</returns>
		public ChangeOpResults<UserAppMemberUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities)
		{
			try {
				// The entities are sent as given, without a shallow copy, unlike the paging and
				// materialize calls below.
				return this.Channel.AddOrUpdateEntities(cntx, set, entities);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Updating a Result{T} variable provided by the client with return callback
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="entities">The updated or added entities</param>
		public void EnqueueNewOrUpdateEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities)
		{
			try {
				// One-way style call with no return value: when the handler swallows an error,
				// nothing tells the caller that the enqueue failed.
				this.Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
			}
			catch(Exception ex) {
				HandleError(ex);
			}
		}

		/// <summary>
		/// Delete specified entities from the attached store
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="entities">Entities to be deleted</param>
		/// <returns>Results of the deletion, or null for error</returns>
		public OperationResults DeleteEntities(CallContext cntx, UserAppMemberSet set, UserAppMember[] entities)
		{
			try {
				// A null result means the error went to the handler; a thrown exception means no
				// handler was set.
				return this.Channel.DeleteEntities(cntx, set, entities);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Get next page block of items given last items from server
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="qexpr">The source query expression</param>
		/// <param name="prevlast">The previous page block's last item or null to start from the beginning</param>
		/// <returns>A page block of materialized items, or null for failure</returns>
		public UserAppMemberPageBlock NextPageBlock(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast)
		{
			try {
				// Only a shallow copy of the previous last item goes over the wire, so the
				// caller's instance is not serialized. Reassigning the parameter changes only the
				// local reference, never the caller's variable.
				if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
				return this.Channel.NextPageBlock(cntx, set, qexpr, prevlast);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Just return a regular enumerable of updateable entities given a query expression
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="qexpr">The source query expression</param>
		/// <param name="prevlast">The previous page block's last item or null to start from the beginning</param>
		/// <returns>An enmerable of UserAppMember that support client self update from the server runtime</returns>
		public IEnumerable<UserAppMember> GetPageItems(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, UserAppMember prevlast)
		{
			try {
				// Copies the previous last item for the same reason as in NextPageBlock. A null
				// prevlast starts from the first page.
				if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
				// Select is lazy: StartAutoUpdating is set only as items are enumerated, and again
				// on each new enumeration. Only the channel call runs inside this try. If the
				// channel returns null, Select throws ArgumentNullException here, and that
				// exception goes to HandleError.
				return this.Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d =>
					{d.StartAutoUpdating = true; return d;});
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Return number of records that satisfy the given query
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="qexpr">The source query expression</param>
		/// <returns></returns>
		public long QueryEntityCount(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr)
		{
			try {
				// A handled failure returns 0, which looks the same as a query that matched no
				// records.
				return this.Channel.QueryEntityCount(cntx, set, qexpr);
			}
			catch(Exception ex) {
				HandleError(ex);
				return 0;
			}
		}

		/// <summary>
		/// Execute a query that is not constrainable - not recommended for large result sets
		/// Queries easily constrainable are parameter equalities to host id fields in search criteria
		/// Note, this is more efficient for regular queries than ConstraintQuery({} ...) empty set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="qexpr">The source query expression</param>
		/// <returns>Matching results as updatable entities</returns>
		public IEnumerable<UserAppMember> QueryDatabase(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr)
		{
			try {
				// Same lazy auto-update marking as GetPageItems. Exceptions raised while the
				// caller enumerates happen after this method has returned and are not routed to
				// HandleError.
				return this.Channel.QueryDatabase(cntx, set, qexpr).Select(d =>
					{d.StartAutoUpdating = true; return d;});
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Grab a limited number of records that satisfy the given query
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="qexpr">The source query expression</param>
		/// <param name="maxRecords">The maximum number of records to return</param>
		/// <returns>Matching results as updatable entities</returns>
		public IEnumerable<UserAppMember> QueryDatabaseLimited(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int maxRecords)
		{
			try {
				// maxRecords is passed through unchecked; any limit on it is applied by the
				// server.
				return this.Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select(d =>
					{d.StartAutoUpdating = true; return d;});
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Return number of records that satisfy the given query and constraints
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="constraints">The non database checked portion of the query constraints</param>
		/// <param name="qexpr">An optional additional query expression to filter the results of the non-db constraints</param>
		/// <returns></returns>
		public long ConstraintQueryEntityCount(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr)
		{
			try {
				// As with QueryEntityCount, 0 is returned both for no matches and for a handled
				// failure.
				return this.Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
			}
			catch(Exception ex) {
				HandleError(ex);
				return 0;
			}
		}

		/// <summary>
		/// Find actual matches given constraints by sets and query expression
		/// Note that constraint sets are managed exactly like entities, use HostConstraints to administer sets
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="cnstSets">Array of collection set constraint parameters</param>
		/// <param name="qexpr">An optional additional query expression to filter the results of the non-db constraints</param>
		/// <returns>An array of arrays indicating the matching pointers for each candidate sets</returns>
		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			try {
				// Returns one ConstraintsPtr per entry of cnstSets as the server reports it; no
				// check is made here that the counts match.
				return this.Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Query constraints for results of updateable entities matching host-key constraints and query. 
		/// Warning, attempts to return all objects. If system constraints not sufficient unconstrained memory exhaustion is possible
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="constraints">The non database checked portion of the query constraints</param>
		/// <param name="qexpr">An optional additional query expression to filter the results of the non-db constraints</param>
		/// <returns>An enmerable of UserAppMember that support client self update from the server runtime</returns>
		public IEnumerable<UserAppMember> ConstraintQuery(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr)
		{
			try {
				// Lazy marking as in QueryDatabase. The result may be the full unbounded set, so
				// enumerate it with care.
				return this.Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select(d =>
					{d.StartAutoUpdating = true; return d;});
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Query constraints for a limited number of results for updateable entities matching host-key/query
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="constraints">The non database checked portion of the query constraints</param>
		/// <param name="qexpr">An optional additional query expression to filter the results of the non-db constraints</param>
		/// <param name="maxRecords">The maximum number of records to return</param>
		/// <returns>An enmerable of UserAppMember that support client self update from the server runtime</returns>
		public IEnumerable<UserAppMember> ConstraintQueryLimited(CallContext cntx, UserAppMemberSet set, UserAppMemberSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			try {
				// Lazy auto-update marking; maxRecords is passed through unchecked.
				return this.Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select(d =>
					{d.StartAutoUpdating = true; return d;});
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Union of MaterializeApplication_Ref results for every entity in set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="entity">Related entity instance</param>
		/// <returns>Reference to single associated entity updatable from the server</returns>
		public Application_ MaterializeApplication_Ref(CallContext cntx, UserAppMember entity)
		{
			try {
				// A null entity throws NullReferenceException at ShallowCopy, inside the try, so
				// it is reported through HandleError like a server error. Only the copy is sent.
				var retVal = this.Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
				// A missing related record comes back as null and is returned without marking.
				if (retVal != null) retVal.StartAutoUpdating = true;
				return retVal;
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Union of MaterializeUserRef results for every entity in set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="entity">Related entity instance</param>
		/// <returns>Reference to single associated entity updatable from the server</returns>
		public User MaterializeUserRef(CallContext cntx, UserAppMember entity)
		{
			try {
				// Same copy and null handling as MaterializeApplication_Ref.
				var retVal = this.Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false));
				if (retVal != null) retVal.StartAutoUpdating = true;
				return retVal;
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Constraint up to [max] sets having the given entities given queryHID
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="set">The entities metadata</param>
		/// <param name="qexpr">An optional additional query expression to filter the results of the non-db constraints</param>
		/// <param name="max">Maximum number of sets to return on a page block's</param>
		/// <param name="nextId">Token or null for start previously returned by setsIds</param>
		/// <returns>Set of updatable set constraints</returns>
		public UserAppMemberSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAppMemberSet set, QueryExpresion qexpr, int max, string nextId)
		{
			try {
				// nextId is the paging token from the previous result; null starts from the
				// beginning.
				return this.Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Union of MaterializeMemberCallbacks results for every entity in set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="entity">Related entity instance</param>
		/// <returns>Materialized related dependent entity</returns>
		public MemberCallbackSet MaterializeMemberCallbacks(CallContext cntx, UserAppMember entity)
		{
			try {
				// The returned set is passed through unchanged, without setting StartAutoUpdating.
				return this.Channel.MaterializeMemberCallbacks(cntx, entity.ShallowCopy(false, false));
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Union of MaterializeAllMemberCallbacks results for every entity in set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="entity">Related entity instance</param>
		/// <returns>Materialized related dependent range results instance</returns>
		public IEnumerable<MemberCallback> MaterializeAllMemberCallbacks(CallContext cntx, UserAppMember entity)
		{
			try {
				// The entity is copied before the call. A null channel result makes Select throw,
				// and that exception goes to HandleError; the items are marked lazily as they are
				// enumerated.
				return this.Channel.MaterializeAllMemberCallbacks(cntx, entity.ShallowCopy(false, false)).Select(d =>
					{d.StartAutoUpdating = true; return d;});
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Single entity given host keys in order of host
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="_ApplicationID">The ApplicationID for this UserAppMember</param>
		/// <param name="_UserID">The UserID for this UserAppMember</param>
		/// <returns>Requested instance materialized from the host or null</returns>
		public UserAppMember LoadEntityByKey(CallContext cntx, string _ApplicationID, string _UserID)
		{
			try {
				// Keys are passed in host order, ApplicationID then UserID; swapping them looks up
				// a different record.
				var retVal = this.Channel.LoadEntityByKey(cntx, _ApplicationID, _UserID);
				if (retVal != null) retVal.StartAutoUpdating = true;
				return retVal;
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Single entity graph given host keys in order of host
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="_ApplicationID">The ApplicationID for this UserAppMember</param>
		/// <param name="_UserID">The UserID for this UserAppMember</param>
		/// <param name="excludedSets">Specific entity sets to exclude from recursive load</param>
		/// <param name="futherDrillSets">Specific FK based metadata that tells recursive load to get the given dependents for each entity loaded in the traversal path</param>
		/// <returns>Requested instance materialized from the host or null</returns>
		public UserAppMember LoadEntityGraphRecurs(CallContext cntx, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			try {
				// The loaded graph is returned as is; StartAutoUpdating is not set on it here.
				return this.Channel.LoadEntityGraphRecurs(cntx, _ApplicationID, _UserID, excludedSets, futherDrillSets);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Single entity given host keys in order of host
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="_ApplicationID">The ApplicationID for this UserAppMember</param>
		/// <param name="_UserID">The UserID for this UserAppMember</param>
		/// <returns>Requested instance materialized from the host or null</returns>
		public List<UserAppMember> LoadEntityByNature(CallContext cntx, string _ApplicationID, string _UserID)
		{
			try {
				// Checking for null first keeps Select from throwing on a null result.
				var retVal = this.Channel.LoadEntityByNature(cntx, _ApplicationID, _UserID);
				// ToList forces the marking to happen now, so every returned item already has
				// StartAutoUpdating set and the list can be enumerated repeatedly.
				return retVal == null ? null : retVal.Select(d =>
					{d.StartAutoUpdating = true; return d;}).ToList();
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Load only memo column for the given host keys in order of host
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="_ApplicationID">The ApplicationID for this UserAppMember</param>
		/// <param name="_UserID">The UserID for this UserAppMember</param>
		/// <returns>Requested entity Comment value</returns>
		public string LoadEntityComment(CallContext cntx, string _ApplicationID, string _UserID)
		{
			try {
				// With a handler set, a null result can mean either an empty comment or a failed
				// call.
				return this.Channel.LoadEntityComment(cntx, _ApplicationID, _UserID);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Update only memo column for the given host keys in order of host
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="_ApplicationID">The ApplicationID for this UserAppMember</param>
		/// <param name="_UserID">The UserID for this UserAppMember</param>
		/// <param name="data">The value to update memo with</param>
		public void UpdateEntityComment(CallContext cntx, string _ApplicationID, string _UserID, string data)
		{
			try {
				// A failed update is visible only through the handler or a thrown exception.
				this.Channel.UpdateEntityComment(cntx, _ApplicationID, _UserID, data);
			}
			catch(Exception ex) {
				HandleError(ex);
			}
		}

		/// <summary>
		/// Load only binary column for the given host keys in order of host
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="_ApplicationID">The ApplicationID for this UserAppMember</param>
		/// <param name="_UserID">The UserID for this UserAppMember</param>
		/// <returns>Requested entity IconImg value</returns>
		public byte[] LoadEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID)
		{
			try {
				// With a handler set, a null result can mean either no image or a failed call.
				return this.Channel.LoadEntityIconImg(cntx, _ApplicationID, _UserID);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Update only binary column for the given host keys in order of host
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="_ApplicationID">The ApplicationID for this UserAppMember</param>
		/// <param name="_UserID">The UserID for this UserAppMember</param>
		/// <param name="_IconLastModified">Last time icon file/time was known to change or load, was null validate on client fast.</param>
		/// <param name="_IconMime">Icon content mime type, null: client does file type validation</param>
		/// <param name="data">The value to update binary with</param>
		public void UpdateEntityIconImg(CallContext cntx, string _ApplicationID, string _UserID, DateTime? _IconLastModified, string _IconMime, byte[] data)
		{
			try {
				// The optional timestamp and mime type are passed through unchanged; a null value
				// means the client did the validation.
				this.Channel.UpdateEntityIconImg(cntx, _ApplicationID, _UserID, _IconLastModified, _IconMime, data);
			}
			catch(Exception ex) {
				HandleError(ex);
			}
		}

		/// <summary>
		/// Given the current sorter tokens, get the valid next sorters. Optional NextName
		/// property will return GoSortAsc/GoSortDesc to disambiguate for the UI
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="sorters">Current sorters from SortCrit</param>
		/// <returns>Where filter/sort options to construct the next ops</returns>
		public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
		{
			try {
				return this.Channel.GetNextSorterOps(cntx, sorters);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}
		
		/// <summary>
		/// Given a query expression, and a selected filter token
		/// return the valid operstors that are available as filters on this FilterToken
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="qexpr">The source query expression</param>
		/// <param name="tkstr">Token name of selected filter</param>
		/// <returns>Where filter/sort options to construct the next ops</returns>
		public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			try {
				return this.Channel.GetNextFilterOps(cntx, qexpr, tkstr);
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Called only from inside catch blocks. Without a handler, it throws a new Exception that
		/// keeps the original as InnerException, so the caller sees "server exception" and must
		/// read InnerException for the cause.
		/// </summary>
		private void HandleError(Exception ex)
		{
			if (DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
	}
}
