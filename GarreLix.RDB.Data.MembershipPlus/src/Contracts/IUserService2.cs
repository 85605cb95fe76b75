/*
 * Defines the WCF contract for User records, keyed by a string _ID, with the shared write, paging,
 * query and token-option operations. Most of it is pairs of Materialize operations: for each
 * related collection, one returns a set object and the MaterializeAll form returns the entities
 * themselves as a collection in the reply. Several relations come in two forms told apart by
 * suffix, such as _FromIDs and _ToIDs or _UserIDs and _AdminIDs, so a caller must pick the one it
 * means. There are no constraint-based operations here.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
	[ServiceContract]
	public interface IUserService2
	{
		[OperationContract]
		UserSet GetSetInfo(CallContext cntx, string filter);

		[OperationContract]
		ChangeOpResults<UserUpdateResult> AddOrUpdateEntities(CallContext cntx, UserSet set, User[] entities);

		/// <summary>
		/// EnqueueNewOrUpdateEntities takes the same arguments as AddOrUpdateEntities but returns
		/// nothing. Since it is not IsOneWay, it still blocks the caller until the service replies.
		/// </summary>
		[OperationContract]
		void EnqueueNewOrUpdateEntities(CallContext cntx, UserSet set, User[] entities);

		/// <summary>
		/// DeleteEntities reports through OperationResults rather than the ChangeOpResults that
		/// AddOrUpdateEntities returns.
		/// </summary>
		[OperationContract]
		OperationResults DeleteEntities(CallContext cntx, UserSet set, User[] entities);

		[OperationContract]
		UserPageBlock NextPageBlock(CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast);

		[OperationContract]
		IEnumerable<User> GetPageItems(CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast);

		[OperationContract]
		long QueryEntityCount(CallContext cntx, UserSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<User> QueryDatabase(CallContext cntx, UserSet set, QueryExpresion qexpr);

		[OperationContract]
		IEnumerable<User> QueryDatabaseLimited(CallContext cntx, UserSet set, QueryExpresion qexpr, int maxRecords);

		/// <summary>
		/// Materialize operations take a whole User rather than its _ID, so a caller needs a User
		/// object first, and that entity is sent across the wire with each request.
		/// </summary>
		[OperationContract]
		AnnouncementSet MaterializeAnnouncements(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<Announcement> MaterializeAllAnnouncements(CallContext cntx, User entity);

		[OperationContract]
		CommunicationSet MaterializeCommunications(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, User entity);

		/// <summary>
		/// EventCalendar is reached through two relations, _UserIDs and _CreatedUserIDs, and each
		/// has its own set and sequence operation.
		/// </summary>
		[OperationContract]
		EventCalendarSet MaterializeEventCalendar_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendar_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		EventCalendarSet MaterializeEventCalendar_CreatedUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<EventCalendar> MaterializeAllEventCalendar_CreatedUserIDs(CallContext cntx, User entity);

		[OperationContract]
		MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, User entity);

		[OperationContract]
		NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, User entity);

		[OperationContract]
		ShortMessageAudienceSet MaterializeShortMessageAudiences(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(CallContext cntx, User entity);

		/// <summary>
		/// Both ShortMessage forms, _FromIDs and _ToIDs, return a ShortMessageSet, so the result
		/// type alone cannot tell a caller which form produced it.
		/// </summary>
		[OperationContract]
		ShortMessageSet MaterializeShortMessage_FromIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessage_FromIDs(CallContext cntx, User entity);

		[OperationContract]
		ShortMessageSet MaterializeShortMessage_ToIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<ShortMessage> MaterializeAllShortMessage_ToIDs(CallContext cntx, User entity);

		[OperationContract]
		UserAppMemberSet MaterializeUserAppMembers(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAppMember> MaterializeAllUserAppMembers(CallContext cntx, User entity);

		[OperationContract]
		UserAssociationSet MaterializeUserAssociation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssociation> MaterializeAllUserAssociation_FromUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// Unlike the UserAssociation operations around it, MaterializePersonalRelations and its
		/// All form return User entities.
		/// </summary>
		[OperationContract]
		UserSet MaterializePersonalRelations(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<User> MaterializeAllPersonalRelations(CallContext cntx, User entity);

		[OperationContract]
		UserAssociationSet MaterializeUserAssociation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssociation> MaterializeAllUserAssociation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		UserAssocInvitationSet MaterializeUserAssocInvitation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_FromUserIDs(CallContext cntx, User entity);

		[OperationContract]
		UserAssocInvitationSet MaterializeUserAssocInvitation_ToUserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_ToUserIDs(CallContext cntx, User entity);

		/// <summary>
		/// MaterializeInvitatingUsers returns User entities, while the UserAssocInvitation
		/// operations before it return invitation records.
		/// </summary>
		[OperationContract]
		UserSet MaterializeInvitatingUsers(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<User> MaterializeAllInvitatingUsers(CallContext cntx, User entity);

		[OperationContract]
		UserDetailSet MaterializeUserDetails(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserDetail> MaterializeAllUserDetails(CallContext cntx, User entity);

		[OperationContract]
		UserGroupMemberSet MaterializeUserGroupMembers(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserGroupMember> MaterializeAllUserGroupMembers(CallContext cntx, User entity);

		[OperationContract]
		UserProfileSet MaterializeUserProfiles(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, User entity);

		/// <summary>
		/// UsersInRole is reached from a User by _UserIDs and by _AdminIDs, and MaterializeRoles
		/// between them returns Role entities directly.
		/// </summary>
		[OperationContract]
		UsersInRoleSet MaterializeUsersInRole_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersInRole> MaterializeAllUsersInRole_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		RoleSet MaterializeRoles(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<Role> MaterializeAllRoles(CallContext cntx, User entity);

		[OperationContract]
		UsersInRoleSet MaterializeUsersInRole_AdminIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersInRole> MaterializeAllUsersInRole_AdminIDs(CallContext cntx, User entity);

		/// <summary>
		/// UsersRoleHistory likewise splits into _UserIDs and _OperatorIDs forms, each with a set
		/// and a sequence operation.
		/// </summary>
		[OperationContract]
		UsersRoleHistorySet MaterializeUsersRoleHistory_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_UserIDs(CallContext cntx, User entity);

		[OperationContract]
		UsersRoleHistorySet MaterializeUsersRoleHistory_OperatorIDs(CallContext cntx, User entity);

		[OperationContract]
		IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_OperatorIDs(CallContext cntx, User entity);

		[OperationContract]
		User LoadEntityByKey(CallContext cntx, string _ID);

		[OperationContract]
		User LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);

		/// <summary>
		/// The lookup takes only _Username and returns a List, so a caller must handle zero or
		/// several matching Users itself.
		/// </summary>
		[OperationContract]
		List<User> LoadEntityByNature(CallContext cntx, string _Username);

		[OperationContract]
		TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters);

		[OperationContract]
		TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr);
	}
}
