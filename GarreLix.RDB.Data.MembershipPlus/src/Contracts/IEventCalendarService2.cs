/*
 * Defines the WCF service contract for EventCalendar entities, keyed by a string _ID. Alongside
 * the shared write, paging, count and constraint-query operations, it links each calendar outward
 * to an Application_, an EventType, a UserGroup and two separate Users. It also links inward to
 * the EventCalendarShareCircle and NotificationTaskSchedule rows that refer to the calendar. The
 * description text has its own load and update operations.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IEventCalendarService2
	{
		[OperationContract]
		EventCalendarSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<EventCalendarUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities);

		[OperationContract]
		EventCalendarPageBlock NextPageBlock(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast);

		[OperationContract]
		IEnumerable<EventCalendar> GetPageItems(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> QueryDatabase(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> QueryDatabaseLimited(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Each of the four constraint operations takes EventCalendarSetConstraints alongside the
		/// ordinary QueryExpresion. ConstraintsFindMatches alone takes an array of them and answers
		/// with a ConstraintsPtr array.
		/// </summary>
		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> ConstraintQuery(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<EventCalendar> ConstraintQueryLimited(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, EventCalendar entity);

		[OperationContract]
		EventType MaterializeEventTypeRef(CallContext cntx, EventCalendar entity);

		[OperationContract]
		UserGroup MaterializeUserGroupRef(CallContext cntx, EventCalendar entity);

		/// <summary>
		/// A calendar refers to User twice, so these two operations are told apart by the key they
		/// follow, UserID or CreatedUserID, rather than by the target type alone.
		/// </summary>
		[OperationContract]
		User MaterializeUser_UserID(CallContext cntx, EventCalendar entity);

		[OperationContract]
		User MaterializeUser_CreatedUserID(CallContext cntx, EventCalendar entity);

		[OperationContract]
		EventCalendarSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Both share-circle operations follow the EventCalendarShareCircle rows that refer to this
		/// calendar. The reverse link is MaterializeEventCalendarRef in
		/// IEventCalendarShareCircleService2.
		/// </summary>
		[OperationContract]
		EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, EventCalendar entity);

		[OperationContract]
		IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, EventCalendar entity);

		/// <summary>
		/// A NotificationTaskSchedule is keyed by both an event id and a notification id. The same
		/// schedule rows are therefore also reachable from IMemberNotificationService2.
		/// </summary>
		[OperationContract]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, EventCalendar entity);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, EventCalendar entity);

		[OperationContract]
		EventCalendar LoadEntityByKey(CallContext cntx, string _ID);

		/// <summary>
		/// WCF matches excludedSets and futherDrillSets by name in the message. Renaming either
		/// parameter therefore changes the wire contract for existing clients.
		/// </summary>
		[OperationContract]
		EventCalendar LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<EventCalendar> LoadEntityByNature(CallContext cntx, string _ID);

		[OperationContract]
		string LoadEntityDescription(CallContext cntx, string _ID);

		[OperationContract]
		void UpdateEntityDescription(CallContext cntx, string _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
