/*
 * Defines the WCF service contract for EventType entities keyed by an int _ID. It has the shared
 * write, paging, count and query operations but no constraint queries. Its only relation
 * operations run inward, from an EventType to the EventCalendars that refer to it, mirroring
 * MaterializeEventTypeRef in IEventCalendarService2.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IEventTypeService2
	{
		[OperationContract]
		EventTypeSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<EventTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, EventTypeSet set, EventType[] entities);

		[OperationContract]
		EventTypePageBlock NextPageBlock(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast);

		[OperationContract]
		IEnumerable<EventType> GetPageItems(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, EventType prevlast);

		/// <summary>
		/// QueryEntityCount returns a long, so counts are not limited to the int range.
		/// </summary>
		[OperationContract]
		long QueryEntityCount(CallContext cntx, EventTypeSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventType> QueryDatabase(CallContext cntx, EventTypeSet set, QueryExpresion qexpr);

		/// <summary>
		/// Differs from QueryDatabase only by the extra int maxRecords argument.
		/// </summary>
		[OperationContract]
		IEnumerable<EventType> QueryDatabaseLimited(CallContext cntx, EventTypeSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		EventCalendarSet MaterializeEventCalendars(CallContext cntx, EventType entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendars(CallContext cntx, EventType entity);

		/// <summary>
		/// LoadEntityByKey and LoadEntityByNature take the same single int _ID. The first returns
		/// one EventType and the second a List.
		/// </summary>
		[OperationContract]
		EventType LoadEntityByKey(CallContext cntx, int _ID);

		[OperationContract]
		EventType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<EventType> LoadEntityByNature(CallContext cntx, int _ID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
