/*
 * Defines the WCF service contract for CommunicationType entities, which are keyed by an int _ID.
 * It carries the same write, paging, counting and query operations as the Communication contract
 * but has no constraint queries. Instead of following references outward, it materializes the
 * Communications that point to a given type.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface ICommunicationTypeService2
	{
		[OperationContract]
		CommunicationTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<CommunicationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		/// <summary>
		/// This returns void, but an OperationContract is request-reply unless IsOneWay is set. The
		/// caller therefore still waits for the service to finish and receives any error it raises.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities);

		[OperationContract]
		CommunicationTypePageBlock NextPageBlock(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast);

		[OperationContract]
		IEnumerable<CommunicationType> GetPageItems(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<CommunicationType> QueryDatabase(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<CommunicationType> QueryDatabaseLimited(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// MaterializeCommunications returns the related Communications as a CommunicationSet,
		/// while MaterializeAllCommunications returns them as a plain IEnumerable. Both take the
		/// CommunicationType itself rather than its key.
		/// </summary>
		[OperationContract]
		CommunicationSet MaterializeCommunications(CallContext cntx, CommunicationType entity);

		[OperationContract]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, CommunicationType entity);

		[OperationContract]
		CommunicationType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		CommunicationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<CommunicationType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
