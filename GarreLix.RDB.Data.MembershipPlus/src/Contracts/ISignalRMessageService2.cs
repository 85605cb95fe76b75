/*
 * Exposes SignalR messages as a WCF contract keyed by a long _ID, with the common set, change,
 * paging, counting and constraint-query operations and resolution of the message's Application_.
 * Every operation takes a CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface ISignalRMessageService2
	{
		[OperationContract]
		SignalRMessageSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<SignalRMessageUpdateResult> AddOrUpdateEntities(CallContext cntx, SignalRMessageSet set, SignalRMessage[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, SignalRMessageSet set, SignalRMessage[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, SignalRMessageSet set, SignalRMessage[] entities);

		/// <summary>
		/// NextPageBlock returns a SignalRMessagePageBlock, while GetPageItems returns just the
		/// items as an IEnumerable. Both take the same four arguments.
		/// </summary>
		[OperationContract]
		SignalRMessagePageBlock NextPageBlock(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr, SignalRMessage prevlast);

		[OperationContract]
		IEnumerable<SignalRMessage> GetPageItems(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr, SignalRMessage prevlast);

		/// <summary>
		/// QueryEntityCount and ConstraintQueryEntityCount return long, so a caller keeping the
		/// count in an int has to narrow it explicitly.
		/// </summary>
		[OperationContract]
		long QueryEntityCount(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRMessage> QueryDatabase(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRMessage> QueryDatabaseLimited(CallContext cntx, SignalRMessageSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRMessage> ConstraintQuery(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<SignalRMessage> ConstraintQueryLimited(CallContext cntx, SignalRMessageSet set, SignalRMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, SignalRMessage entity);

		/// <summary>
		/// LoadEntityByKey and LoadEntityGraphRecurs take the long _ID. LoadEntityByNature instead
		/// takes a long named _TimeStamp, so the value passed to it is not the key.
		/// </summary>
		[OperationContract]
		SignalRMessage LoadEntityByKey(CallContext cntx, long _ID);

		[OperationContract]
		SignalRMessage LoadEntityGraphRecurs(CallContext cntx, long _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<SignalRMessage> LoadEntityByNature(CallContext cntx, long _TimeStamp);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
