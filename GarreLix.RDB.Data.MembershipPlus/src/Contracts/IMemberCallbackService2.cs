/*
 * Defines the WCF service contract for MemberCallback entities, whose key has four string parts:
 * _ChannelID, _HubID, _ApplicationID and _UserID. It offers the shared write, paging, count and
 * constraint-query operations, plus one outward link to the UserAppMember a callback refers to.
 * Unlike the other constraint-capable contracts in this set, it has no QuerySetConstraints
 * operation.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IMemberCallbackService2
	{
		[OperationContract]
		MemberCallbackSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<MemberCallbackUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		/// <summary>
		/// Like every void operation here, this is request-reply by WCF default, so any error
		/// raised by the service still reaches the caller.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, MemberCallbackSet set, MemberCallback[] entities);

		[OperationContract]
		MemberCallbackPageBlock NextPageBlock(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast);

		[OperationContract]
		IEnumerable<MemberCallback> GetPageItems(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, MemberCallback prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> QueryDatabase(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> QueryDatabaseLimited(CallContext cntx, MemberCallbackSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Runs an array of constraint sets against one query and returns an array of
		/// ConstraintsPtr.
		/// </summary>
		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> ConstraintQuery(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberCallback> ConstraintQueryLimited(CallContext cntx, MemberCallbackSet set, MemberCallbackSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Takes a whole MemberCallback rather than its four key parts, so the caller passes the
		/// entity it already holds.
		/// </summary>
		[OperationContract]
		UserAppMember MaterializeUserAppMemberRef(CallContext cntx, MemberCallback entity);

		/// <summary>
		/// All four key parts are strings, so the compiler cannot catch them being passed in the
		/// wrong order. The order is _ChannelID, _HubID, _ApplicationID, _UserID in every key-based
		/// load.
		/// </summary>
		[OperationContract]
		MemberCallback LoadEntityByKey(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		[OperationContract]
		MemberCallback LoadEntityGraphRecurs(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<MemberCallback> LoadEntityByNature(CallContext cntx, string _ChannelID, string _HubID, string _ApplicationID, string _UserID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
