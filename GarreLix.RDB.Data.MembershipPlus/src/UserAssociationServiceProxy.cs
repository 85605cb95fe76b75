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
	public class UserAssociationServiceProxy : ClientBase<IUserAssociationService2>, IUserAssociationService2
	{
		/// <summary>
		/// Optional error sink. When set, errors go to it and calls return null, 0 or nothing; when
		/// null, HandleError throws a wrapping exception.
		/// </summary>
		public Action<Exception> DelHandleError = null;
		
		#region ctor
		/// <summary>
		/// Needs a client endpoint configuration named "HTTP".
		/// </summary>
		public UserAssociationServiceProxy() : base("HTTP"){}
		public UserAssociationServiceProxy(string svcConfig) : base(svcConfig) {}
		public UserAssociationServiceProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {}
		#endregion
		
		#region IMemberService Members
		/// <summary>
		/// Get information about this set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="filter">Optional original query expression</param>
		/// <returns>Instance of updateable count/key information</returns>
		public UserAssociationSet GetSetInfo(CallContext cntx, string filter)
		{
			try {
				// With a handler set, a null result can mean either no data or a failed call.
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
		public ChangeOpResults<UserAssociationUpdateResult> AddOrUpdateEntities(CallContext cntx, UserAssociationSet set, UserAssociation[] entities)
		{
			try {
				// The entities are sent as given, without a shallow copy.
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
		public void EnqueueNewOrUpdateEntities(CallContext cntx, UserAssociationSet set, UserAssociation[] entities)
		{
			try {
				// When the handler swallows an error, nothing tells the caller that the enqueue
				// failed.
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
		public OperationResults DeleteEntities(CallContext cntx, UserAssociationSet set, UserAssociation[] entities)
		{
			try {
				// A null result means a handled failure.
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
		public UserAssociationPageBlock NextPageBlock(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, UserAssociation prevlast)
		{
			try {
				// Only a shallow copy of the previous last item is sent. The caller's variable
				// keeps its original reference.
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
		/// <returns>An enmerable of UserAssociation that support client self update from the server runtime</returns>
		public IEnumerable<UserAssociation> GetPageItems(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, UserAssociation prevlast)
		{
			try {
				if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
				// Lazy Select: items are marked only as they are enumerated. A null channel result
				// throws ArgumentNullException here, and that exception goes to HandleError.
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
		public long QueryEntityCount(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr)
		{
			try {
				// A handled failure returns 0, the same value as no matches.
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
		public IEnumerable<UserAssociation> QueryDatabase(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr)
		{
			try {
				// Exceptions raised while the caller enumerates the results are not routed to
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
		public IEnumerable<UserAssociation> QueryDatabaseLimited(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, int maxRecords)
		{
			try {
				// maxRecords is passed through unchecked.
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
		public long ConstraintQueryEntityCount(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints constraints, QueryExpresion qexpr)
		{
			try {
				// 0 is returned both for no matches and for a handled failure.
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
		public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints[] cnstSets, QueryExpresion qexpr)
		{
			try {
				// The result is passed through without checking it against cnstSets.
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
		/// <returns>An enmerable of UserAssociation that support client self update from the server runtime</returns>
		public IEnumerable<UserAssociation> ConstraintQuery(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints constraints, QueryExpresion qexpr)
		{
			try {
				// The result may be unbounded; items are marked only as they are enumerated.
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
		/// <returns>An enmerable of UserAssociation that support client self update from the server runtime</returns>
		public IEnumerable<UserAssociation> ConstraintQueryLimited(CallContext cntx, UserAssociationSet set, UserAssociationSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
		{
			try {
				// Lazy auto-update marking; maxRecords is unchecked.
				return this.Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select(d =>
					{d.StartAutoUpdating = true; return d;});
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Union of MaterializeUserAssociationTypeRef results for every entity in set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="entity">Related entity instance</param>
		/// <returns>Reference to single associated entity updatable from the server</returns>
		public UserAssociationType MaterializeUserAssociationTypeRef(CallContext cntx, UserAssociation entity)
		{
			try {
				// A null entity throws at ShallowCopy inside the try and is handled like a server
				// error.
				var retVal = this.Channel.MaterializeUserAssociationTypeRef(cntx, entity.ShallowCopy(false, false));
				if (retVal != null) retVal.StartAutoUpdating = true;
				return retVal;
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Union of MaterializeUser_FromUserID results for every entity in set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="entity">Related entity instance</param>
		/// <returns>Reference to single associated entity updatable from the server</returns>
		public User MaterializeUser_FromUserID(CallContext cntx, UserAssociation entity)
		{
			try {
				// The link's source user; a null result is returned without marking.
				var retVal = this.Channel.MaterializeUser_FromUserID(cntx, entity.ShallowCopy(false, false));
				if (retVal != null) retVal.StartAutoUpdating = true;
				return retVal;
			}
			catch(Exception ex) {
				HandleError(ex);
				return null;
			}
		}

		/// <summary>
		/// Union of MaterializeUser_ToUserID results for every entity in set
		/// </summary>
		/// <param name="cntx">The current call context on the server</param>
		/// <param name="entity">Related entity instance</param>
		/// <returns>Reference to single associated entity updatable from the server</returns>
		public User MaterializeUser_ToUserID(CallContext cntx, UserAssociation entity)
		{
			try {
				// The link's target user; same copy and null handling as
				// MaterializeUser_FromUserID.
				var retVal = this.Channel.MaterializeUser_ToUserID(cntx, entity.ShallowCopy(false, false));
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
		public UserAssociationSetConstraintsColl QuerySetConstraints(CallContext cntx, UserAssociationSet set, QueryExpresion qexpr, int max, string nextId)
		{
			try {
				// nextId is null to start, or the token returned with the previous page.
				return this.Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId);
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
		/// <param name="_FromUserID">The FromUserID for this UserAssociation</param>
		/// <param name="_ToUserID">The ToUserID for this UserAssociation</param>
		/// <param name="_TypeID">The TypeID for this UserAssociation</param>
		/// <returns>Requested instance materialized from the host or null</returns>
		public UserAssociation LoadEntityByKey(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID)
		{
			try {
				// The key order is FromUserID, ToUserID, TypeID. Swapping the two user ids
				// addresses the reverse link, which is a different record.
				var retVal = this.Channel.LoadEntityByKey(cntx, _FromUserID, _ToUserID, _TypeID);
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
		/// <param name="_FromUserID">The FromUserID for this UserAssociation</param>
		/// <param name="_ToUserID">The ToUserID for this UserAssociation</param>
		/// <param name="_TypeID">The TypeID for this UserAssociation</param>
		/// <param name="excludedSets">Specific entity sets to exclude from recursive load</param>
		/// <param name="futherDrillSets">Specific FK based metadata that tells recursive load to get the given dependents for each entity loaded in the traversal path</param>
		/// <returns>Requested instance materialized from the host or null</returns>
		public UserAssociation LoadEntityGraphRecurs(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			try {
				// The graph is returned without setting StartAutoUpdating.
				return this.Channel.LoadEntityGraphRecurs(cntx, _FromUserID, _ToUserID, _TypeID, excludedSets, futherDrillSets);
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
		/// <param name="_FromUserID">The FromUserID for this UserAssociation</param>
		/// <param name="_ToUserID">The ToUserID for this UserAssociation</param>
		/// <param name="_TypeID">The TypeID for this UserAssociation</param>
		/// <returns>Requested instance materialized from the host or null</returns>
		public List<UserAssociation> LoadEntityByNature(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID)
		{
			try {
				// The null check keeps Select from throwing; ToList marks every item before the
				// method returns.
				var retVal = this.Channel.LoadEntityByNature(cntx, _FromUserID, _ToUserID, _TypeID);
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
		/// <param name="_FromUserID">The FromUserID for this UserAssociation</param>
		/// <param name="_ToUserID">The ToUserID for this UserAssociation</param>
		/// <param name="_TypeID">The TypeID for this UserAssociation</param>
		/// <returns>Requested entity AssocMemo value</returns>
		public string LoadEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID)
		{
			try {
				// With a handler set, a null result can mean either an empty memo or a failed
				// call.
				return this.Channel.LoadEntityAssocMemo(cntx, _FromUserID, _ToUserID, _TypeID);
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
		/// <param name="_FromUserID">The FromUserID for this UserAssociation</param>
		/// <param name="_ToUserID">The ToUserID for this UserAssociation</param>
		/// <param name="_TypeID">The TypeID for this UserAssociation</param>
		/// <param name="data">The value to update memo with</param>
		public void UpdateEntityAssocMemo(CallContext cntx, string _FromUserID, string _ToUserID, int _TypeID, string data)
		{
			try {
				// A failure is visible only through the handler or a thrown exception.
				this.Channel.UpdateEntityAssocMemo(cntx, _FromUserID, _ToUserID, _TypeID, data);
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
		/// Called only from catch blocks. Without a handler, it throws "server exception" with the
		/// original error kept as InnerException.
		/// </summary>
		private void HandleError(Exception ex)
		{
			if (DelHandleError != null) DelHandleError(ex);
			else throw new Exception("server exception", ex);
		}
	}
}
