/*
 * Defines the WCF service contract for EventCalendarShareCircle entities, which join an
 * EventCalendar to a UserAssociationType. The key is composite: an int _AssocTypeID and a string
 * _EventID, and every key-based load takes both in that order. Apart from the shared write,
 * paging, count and constraint-query operations, the contract only follows the two references
 * outward. It has no description or comment operations.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IEventCalendarShareCircleService2
	{
		[OperationContract]
		EventCalendarShareCircleSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// AddOrUpdateEntities answers with results typed as EventCalendarShareCircleUpdateResult.
		/// DeleteEntities returns plain OperationResults, and EnqueueNewOrUpdateEntities returns
		/// nothing.
		/// </summary>
		[OperationContract]
		ChangeOpResults<EventCalendarShareCircleUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircle[] entities);

		/// <summary>
		/// NextPageBlock and GetPageItems both take an EventCalendarShareCircle prevlast besides
		/// the query. The client supplies an entity, not a page number, when asking for more.
		/// </summary>
		[OperationContract]
		EventCalendarShareCirclePageBlock NextPageBlock(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> GetPageItems(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, EventCalendarShareCircle prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> QueryDatabase(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> QueryDatabaseLimited(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> ConstraintQuery(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> ConstraintQueryLimited(CallContext cntx, EventCalendarShareCircleSet set, EventCalendarShareCircleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Returns the EventCalendar this row points to. From the calendar side, the same link is
		/// MaterializeEventCalendarShareCircles in IEventCalendarService2.
		/// </summary>
		[OperationContract]
		EventCalendar MaterializeEventCalendarRef(CallContext cntx, EventCalendarShareCircle entity);

		[OperationContract]
		UserAssociationType MaterializeUserAssociationTypeRef(CallContext cntx, EventCalendarShareCircle entity);

		[OperationContract]
		EventCalendarShareCircleSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarShareCircleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Both key parts are required and positional. Swapping them fails to compile only because
		/// one is int and the other string; that guard is lost if either type changes.
		/// </summary>
		[OperationContract]
		EventCalendarShareCircle LoadEntityByKey(CallContext cntx, int _AssocTypeID, string _EventID);

		[OperationContract]
		EventCalendarShareCircle LoadEntityGraphRecurs(CallContext cntx, int _AssocTypeID, string _EventID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<EventCalendarShareCircle> LoadEntityByNature(CallContext cntx, int _AssocTypeID, string _EventID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
