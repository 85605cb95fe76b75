/*
 * Exposes message types as a WCF contract keyed by an int _ID. It offers set info, change, paging,
 * counting and plain queries, plus the short messages related to a type through
 * MaterializeShortMessages and MaterializeAllShortMessages. This contract has no constraint-based
 * query or count operations, so filtering here goes through QueryExpresion alone. Every operation
 * takes a CallContext first.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IShortMessageTypeService2
	{
		[OperationContract]
		ShortMessageTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<ShortMessageTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities);

		[OperationContract]
		ShortMessageTypePageBlock NextPageBlock(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast);

		[OperationContract]
		IEnumerable<ShortMessageType> GetPageItems(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageType> QueryDatabase(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<ShortMessageType> QueryDatabaseLimited(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessageType entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessageType entity);

		/// <summary>
		/// _ID here is an int, unlike the string keys of the short message, attachment and audience
		/// contracts, so a key from this contract cannot be passed to their string-keyed loads
		/// without conversion.
		/// </summary>
		[OperationContract]
		ShortMessageType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		ShortMessageType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<ShortMessageType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
