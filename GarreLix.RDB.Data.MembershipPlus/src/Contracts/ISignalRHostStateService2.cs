/*
 * Exposes SignalR host state records as a WCF contract keyed by the string pair _HostName and
 * _ApplicationID. It carries the common set, change, paging, counting and constraint-query
 * operations, resolution of the Application_ a record refers to, and sorter and filter token
 * helpers. It has no QuerySetConstraints and no separate data channel. Every operation takes a
 * CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface ISignalRHostStateService2
	{
		[OperationContract]
		SignalRHostStateSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<SignalRHostStateUpdateResult> AddOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, SignalRHostStateSet set, SignalRHostState[] entities);

		[OperationContract]
		SignalRHostStatePageBlock NextPageBlock(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast);

		[OperationContract]
		IEnumerable<SignalRHostState> GetPageItems(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, SignalRHostState prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> QueryDatabase(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> QueryDatabaseLimited(CallContext cntx, SignalRHostStateSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr);

		/// <summary>
		/// Takes an array of constraint objects and returns an array of ConstraintsPtr, whereas the
		/// other constraint operations take a single constraints object.
		/// </summary>
		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> ConstraintQuery(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRHostState> ConstraintQueryLimited(CallContext cntx, SignalRHostStateSet set, SignalRHostStateSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, SignalRHostState entity);

		/// <summary>
		/// The key order is _HostName then _ApplicationID in all three load operations. Both parts
		/// are strings, so the compiler will not catch them passed in the wrong order.
		/// </summary>
		[OperationContract]
		SignalRHostState LoadEntityByKey(CallContext cntx, string _HostName, string _ApplicationID);

		[OperationContract]
		SignalRHostState LoadEntityGraphRecurs(CallContext cntx, string _HostName, string _ApplicationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<SignalRHostState> LoadEntityByNature(CallContext cntx, string _HostName, string _ApplicationID);

		/// <summary>
		/// GetNextSorterOps takes only the current sorter tokens, while GetNextFilterOps takes the
		/// whole query expression plus a token string.
		/// </summary>
		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
