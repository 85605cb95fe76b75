/*
 * Defines the WCF service contract for MemberNotification entities keyed by a string _ID. Besides
 * the shared write, paging, count and constraint-query operations, it follows each notification
 * outward to an Application_, a MemberNotificationType and a User. It also follows inward to the
 * NotificationTaskSchedule rows that refer to it. Two text fields, NoticeMsg and NoticeData, are
 * reached through their own operations by _ID.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IMemberNotificationService2
	{
		[OperationContract]
		MemberNotificationSet GetSetInfo(CallContext cntx, string filter);

		/// <summary>
		/// AddOrUpdateEntities returns ChangeOpResults typed by MemberNotificationUpdateResult,
		/// whereas DeleteEntities returns untyped OperationResults.
		/// </summary>
		[OperationContract]
		ChangeOpResults<MemberNotificationUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities);

		[OperationContract]
		MemberNotificationPageBlock NextPageBlock(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast);

		[OperationContract]
		IEnumerable<MemberNotification> GetPageItems(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> QueryDatabase(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> QueryDatabaseLimited(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		long ConstraintQueryEntityCount(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints[] cnstSets, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> ConstraintQuery(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<MemberNotification> ConstraintQueryLimited(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr, int maxRecords);

		[OperationContract]
		Application_ MaterializeApplication_Ref(CallContext cntx, MemberNotification entity);

		/// <summary>
		/// This is the reverse of MaterializeMemberNotifications in
		/// IMemberNotificationTypeService2, which goes from a type to its notifications.
		/// </summary>
		[OperationContract]
		MemberNotificationType MaterializeMemberNotificationTypeRef(CallContext cntx, MemberNotification entity);

		[OperationContract]
		User MaterializeUserRef(CallContext cntx, MemberNotification entity);

		[OperationContract]
		MemberNotificationSetConstraintsColl QuerySetConstraints(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int max, string nextId);

		/// <summary>
		/// NotificationTaskSchedule is keyed by an event id and a notification id, so the same
		/// schedule rows are also reachable from IEventCalendarService2. The link back is
		/// MaterializeMemberNotificationRef in INotificationTaskScheduleService2.
		/// </summary>
		[OperationContract]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, MemberNotification entity);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, MemberNotification entity);

		/// <summary>
		/// LoadEntityByKey returns a single MemberNotification, while LoadEntityByNature, given the
		/// same string _ID, returns a List.
		/// </summary>
		[OperationContract]
		MemberNotification LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		MemberNotification LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		[OperationContract]
		List<MemberNotification> LoadEntityByNature(CallContext cntx, string _ID);

		/// <summary>
		/// This contract reads NoticeMsg but has no matching update operation. NoticeData below has
		/// both a load and an update.
		/// </summary>
		[OperationContract]
		string LoadEntityNoticeMsg(CallContext cntx, string _ID);

		[OperationContract]
		string LoadEntityNoticeData(CallContext cntx, string _ID);

		/// <summary>
		/// Takes the new text as a string and returns void. It is keyed by _ID only, with no set
		/// argument.
		/// </summary>
		[OperationContract]
		void UpdateEntityNoticeData(CallContext cntx, string _ID, string data);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
