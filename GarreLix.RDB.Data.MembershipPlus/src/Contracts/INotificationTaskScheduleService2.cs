/*
 * Defines the WCF service contract for NotificationTaskSchedule entities, keyed by two strings,
 * _EventID and _NotificationID. Besides the shared write, paging, count and constraint-query
 * operations, it follows each schedule to an EventCalendar, a MemberNotification and a User. The
 * first two links are mirrored by MaterializeNotificationTaskSchedules in IEventCalendarService2
 * and IMemberNotificationService2.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Each method here is exposed because it carries OperationContract. A new method without that
	/// attribute would compile but could not be called by clients.
	/// </summary>
	[ServiceContract]
	public interface INotificationTaskScheduleService2
	{
		[OperationContract]
		NotificationTaskScheduleSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<NotificationTaskScheduleUpdateResult> AddOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskSchedule[] entities);

		[OperationContract]
		NotificationTaskSchedulePageBlock NextPageBlock(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> GetPageItems(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, NotificationTaskSchedule prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> QueryDatabase(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> QueryDatabaseLimited(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// ConstraintQueryEntityCount, ConstraintQuery and ConstraintQueryLimited each take one
		/// NotificationTaskScheduleSetConstraints. ConstraintsFindMatches takes an array and
		/// answers with ConstraintsPtr values.
		/// </summary>
		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> ConstraintQuery(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> ConstraintQueryLimited(CallContext cntx, NotificationTaskScheduleSet set, NotificationTaskScheduleSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Takes the full schedule entity, not its key parts, and returns the EventCalendar it
		/// refers to.
		/// </summary>
		[OperationContract]
		EventCalendar MaterializeEventCalendarRef(CallContext cntx, NotificationTaskSchedule entity);

		[OperationContract]
		MemberNotification MaterializeMemberNotificationRef(CallContext cntx, NotificationTaskSchedule entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, NotificationTaskSchedule entity);

		[OperationContract]
		NotificationTaskScheduleSetConstraintsColl QuerySetConstraints(CallContext cntx, NotificationTaskScheduleSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// Both key parts are strings, so swapping _EventID and _NotificationID still compiles. The
		/// order must match the signature in all three key-based loads.
		/// </summary>
		[OperationContract]
		NotificationTaskSchedule LoadEntityByKey(CallContext cntx, string _EventID, string _NotificationID);

		/// <summary>
		/// The two key strings come first and the exclusion and drill-down arrays after them. WCF
		/// matches these parameters by name, so renaming any of them changes the message format.
		/// </summary>
		[OperationContract]
		NotificationTaskSchedule LoadEntityGraphRecurs(CallContext cntx, string _EventID, string _NotificationID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<NotificationTaskSchedule> LoadEntityByNature(CallContext cntx, string _EventID, string _NotificationID);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
