/*
 * The SetType value with which the EntityChanged callback names the entity set a reported change
 * belongs to.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// The entity sets, one member per entity, named as the entity class.
	/// </summary>
	public enum EntitySetType
	{
		/// <summary>
		/// Unknown is declared first, so it is 0, the value of an unset EntitySetType; later
		/// members count up in order, so inserting one renumbers all that follow.
		/// </summary>
		Unknown,
		Announcement,
		Application_,
		Communication,
		CommunicationType,
		EventCalendar,
		EventCalendarShareCircle,
		EventType,
		MemberCallback,
		MemberNotification,
		MemberNotificationType,
		NotificationTaskSchedule,
		Role,
		ShortMessage,
		ShortMessageAttachment,
		ShortMessageAudience,
		ShortMessageType,
		SignalRHostState,
		SignalRMessage,
		User,
		UserAppMember,
		UserAssocInvitation,
		UserAssociation,
		UserAssociationType,
		UserDetail,
		UserGroup,
		UserGroupAdminRole,
		UserGroupMember,
		UserGroupType,
		UserProfile,
		UserProfileType,
		UsersInRole,
		UsersRoleHistory
	}
}
