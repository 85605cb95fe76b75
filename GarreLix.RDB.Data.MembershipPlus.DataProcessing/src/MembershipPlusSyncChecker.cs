/*
 * Signs in to a MembershipPlus data service, and for each entity type it provides a conflict list
 * and a Process override used in sync checking. Init builds the service endpoint from a base
 * address and creates a MembershipPlusServiceProxy with the binding from GetServiceBinding. It
 * then keeps only the context returned by SignInService, in cntx; the proxy itself is not kept.
 * Every conflict property returns null, every Process override returns without touching its entity
 * or callbacks, and every per-entity proxy field stays null. Init is the only member here that
 * assigns cntx or SinkBaseAddress.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Runtime.Serialization.Formatters.Binary;
using GarreLix.RDB.Data.MembershipPlus;
using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
	/// <summary>
	/// Because each Process member is marked override, its parameter list must match a declaration
	/// in MembershipPlusProcBase exactly for this class to compile.
	/// </summary>
	public class MembershipPlusSyncChecker : MembershipPlusProcBase
	{
		/// <summary>
		/// Backing field for TargetInfo; it holds whatever string the constructor or setter last
		/// gave it, null included.
		/// </summary>
		string targetInfo = null;
		string sinkBaseAddress = null;

		/// <summary>
		/// Stores targetName through the TargetInfo setter without checking it; a new instance has
		/// no signed-in context until Init is called.
		/// </summary>
		public MembershipPlusSyncChecker(string targetName)
		{
			TargetInfo = targetName;
		}

		public string TargetInfo
		{
			get { return targetInfo; }
			set { targetInfo = value; }
		}

		/// <summary>
		/// Holds the base address exactly as passed to Init, trailing slashes and all, not the
		/// trimmed form used to build the endpoint.
		/// </summary>
		public string SinkBaseAddress { get { return sinkBaseAddress; } set { sinkBaseAddress = value; } }

		/// <summary>
		/// SinkBaseAddress is assigned first, so it keeps the new value even if building the
		/// endpoint or signing in throws afterwards; a null baseAddress throws at TrimEnd, after
		/// that assignment.
		/// </summary>
		public void Init(string baseAddress, CallerCredentials credentials = null)
		{
			SinkBaseAddress = baseAddress;
			System.ServiceModel.BasicHttpBinding binding = GetServiceBinding();
			// TrimEnd strips every trailing slash before the service path is appended, so a base
			// address ending in one slash and one ending in two both give exactly one slash before
			// Services.
			System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/MembershipPlusDatabase2.svc");
			// The proxy is a local variable; only the context from SignInService outlives this
			// call.
			var proxy = new MembershipPlusServiceProxy(binding, address);
			// A fresh CallContext is passed on each call, and any earlier cntx is overwritten, so
			// calling Init again signs in anew.
			cntx = proxy.SignInService(new CallContext(), credentials);
		}

		#region Announcements
		/// <summary>
		/// Initialized to null and assigned nowhere in this class, Init included; the same holds
		/// for each ..._repo field below.
		/// </summary>
		AnnouncementServiceProxy Announcement_repo = null;

		/// <summary>
		/// Returns null rather than an empty list, so a caller that enumerates the result must test
		/// for null first; every ...Conflicts property below behaves the same way.
		/// </summary>
		public List<ConcurrentUpdateConflicts<Announcement>> AnnouncementsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// The body is a lone empty statement, so the entity is left as received and neither
		/// GetDependOns nor LoadDelays is invoked.
		/// </summary>
		public override void Process(Announcement entity,
			Action<Announcement> GetDependOns, Action<Announcement> LoadDelays)
		{
			;
		}

		#endregion
		#region Applications
		Application_ServiceProxy Application__repo = null;

		public List<ConcurrentUpdateConflicts<Application_>> ApplicationsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Entity types here come in two shapes. This override takes only GetDependOns, while
		/// Announcement also takes LoadDelays, following the matching base declaration.
		/// </summary>
		public override void Process(Application_ entity,
			Action<Application_> GetDependOns)
		{
			;
		}

		#endregion
		#region Communications
		CommunicationServiceProxy Communication_repo = null;

		public List<ConcurrentUpdateConflicts<Communication>> CommunicationsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape like Announcement; returns at once.
		/// </summary>
		public override void Process(Communication entity,
			Action<Communication> GetDependOns, Action<Communication> LoadDelays)
		{
			;
		}

		#endregion
		#region CommunicationTypes
		CommunicationTypeServiceProxy CommunicationType_repo = null;

		public List<ConcurrentUpdateConflicts<CommunicationType>> CommunicationTypesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(CommunicationType entity,
			Action<CommunicationType> GetDependOns)
		{
			;
		}

		#endregion
		#region EventCalendars
		EventCalendarServiceProxy EventCalendar_repo = null;

		public List<ConcurrentUpdateConflicts<EventCalendar>> EventCalendarConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; the entity and both callbacks are left untouched.
		/// </summary>
		public override void Process(EventCalendar entity,
			Action<EventCalendar> GetDependOns, Action<EventCalendar> LoadDelays)
		{
			;
		}

		#endregion
		#region EventCalendarShareCircles
		EventCalendarShareCircleServiceProxy EventCalendarShareCircle_repo = null;

		public List<ConcurrentUpdateConflicts<EventCalendarShareCircle>> EventCalendarShareCirclesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; nothing is invoked.
		/// </summary>
		public override void Process(EventCalendarShareCircle entity,
			Action<EventCalendarShareCircle> GetDependOns)
		{
			;
		}

		#endregion
		#region EventTypes
		EventTypeServiceProxy EventType_repo = null;

		public List<ConcurrentUpdateConflicts<EventType>> EventTypesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(EventType entity,
			Action<EventType> GetDependOns)
		{
			;
		}

		#endregion
		#region MemberCallbacks
		MemberCallbackServiceProxy MemberCallback_repo = null;

		public List<ConcurrentUpdateConflicts<MemberCallback>> MemberCallbacksConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(MemberCallback entity,
			Action<MemberCallback> GetDependOns)
		{
			;
		}

		#endregion
		#region MemberNotifications
		MemberNotificationServiceProxy MemberNotification_repo = null;

		public List<ConcurrentUpdateConflicts<MemberNotification>> MemberNotificationsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(MemberNotification entity,
			Action<MemberNotification> GetDependOns, Action<MemberNotification> LoadDelays)
		{
			;
		}

		#endregion
		#region MemberNotificationTypes
		MemberNotificationTypeServiceProxy MemberNotificationType_repo = null;

		public List<ConcurrentUpdateConflicts<MemberNotificationType>> MemberNotificationTypesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(MemberNotificationType entity,
			Action<MemberNotificationType> GetDependOns)
		{
			;
		}

		#endregion
		#region NotificationTaskSchedules
		NotificationTaskScheduleServiceProxy NotificationTaskSchedule_repo = null;

		public List<ConcurrentUpdateConflicts<NotificationTaskSchedule>> NotificationTaskSchedulesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(NotificationTaskSchedule entity,
			Action<NotificationTaskSchedule> GetDependOns)
		{
			;
		}

		#endregion
		#region Roles
		RoleServiceProxy Role_repo = null;

		public List<ConcurrentUpdateConflicts<Role>> RolesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; neither callback is invoked.
		/// </summary>
		public override void Process(Role entity,
			Action<Role> GetDependOns, Action<Role> LoadDelays)
		{
			;
		}

		#endregion
		#region ShortMessageAttachments
		ShortMessageAttachmentServiceProxy ShortMessageAttachment_repo = null;

		public List<ConcurrentUpdateConflicts<ShortMessageAttachment>> ShortMessageAttachmentsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(ShortMessageAttachment entity,
			Action<ShortMessageAttachment> GetDependOns, Action<ShortMessageAttachment> LoadDelays)
		{
			;
		}

		#endregion
		#region ShortMessageAudiences
		ShortMessageAudienceServiceProxy ShortMessageAudience_repo = null;

		public List<ConcurrentUpdateConflicts<ShortMessageAudience>> ShortMessageAudiencesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(ShortMessageAudience entity,
			Action<ShortMessageAudience> GetDependOns)
		{
			;
		}

		#endregion
		#region ShortMessages
		ShortMessageServiceProxy ShortMessage_repo = null;

		public List<ConcurrentUpdateConflicts<ShortMessage>> ShortMessagesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(ShortMessage entity,
			Action<ShortMessage> GetDependOns, Action<ShortMessage> LoadDelays)
		{
			;
		}

		#endregion
		#region ShortMessageTypes
		ShortMessageTypeServiceProxy ShortMessageType_repo = null;

		public List<ConcurrentUpdateConflicts<ShortMessageType>> ShortMessageTypesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(ShortMessageType entity,
			Action<ShortMessageType> GetDependOns)
		{
			;
		}

		#endregion
		#region SignalRHostStates
		SignalRHostStateServiceProxy SignalRHostState_repo = null;

		public List<ConcurrentUpdateConflicts<SignalRHostState>> SignalRHostStatesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(SignalRHostState entity,
			Action<SignalRHostState> GetDependOns)
		{
			;
		}

		#endregion
		#region SignalRMessages
		SignalRMessageServiceProxy SignalRMessage_repo = null;

		public List<ConcurrentUpdateConflicts<SignalRMessage>> SignalRMessagesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(SignalRMessage entity,
			Action<SignalRMessage> GetDependOns)
		{
			;
		}

		#endregion
		#region UserAppMembers
		UserAppMemberServiceProxy UserAppMember_repo = null;

		public List<ConcurrentUpdateConflicts<UserAppMember>> UserAppMembersConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(UserAppMember entity,
			Action<UserAppMember> GetDependOns, Action<UserAppMember> LoadDelays)
		{
			;
		}

		#endregion
		#region UserAssociations
		UserAssociationServiceProxy UserAssociation_repo = null;

		public List<ConcurrentUpdateConflicts<UserAssociation>> UserAssociationsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(UserAssociation entity,
			Action<UserAssociation> GetDependOns, Action<UserAssociation> LoadDelays)
		{
			;
		}

		#endregion
		#region UserAssociationTypes
		UserAssociationTypeServiceProxy UserAssociationType_repo = null;

		public List<ConcurrentUpdateConflicts<UserAssociationType>> UserAssociationTypesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(UserAssociationType entity,
			Action<UserAssociationType> GetDependOns)
		{
			;
		}

		#endregion
		#region UserAssocInvitations
		UserAssocInvitationServiceProxy UserAssocInvitation_repo = null;

		public List<ConcurrentUpdateConflicts<UserAssocInvitation>> UserAssocInvitationsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(UserAssocInvitation entity,
			Action<UserAssocInvitation> GetDependOns, Action<UserAssocInvitation> LoadDelays)
		{
			;
		}

		#endregion
		#region UserDetails
		UserDetailServiceProxy UserDetail_repo = null;

		public List<ConcurrentUpdateConflicts<UserDetail>> UserDetailsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(UserDetail entity,
			Action<UserDetail> GetDependOns, Action<UserDetail> LoadDelays)
		{
			;
		}

		#endregion
		#region UserGroupAdminRoles
		UserGroupAdminRoleServiceProxy UserGroupAdminRole_repo = null;

		public List<ConcurrentUpdateConflicts<UserGroupAdminRole>> UserGroupAdminRolesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(UserGroupAdminRole entity,
			Action<UserGroupAdminRole> GetDependOns)
		{
			;
		}

		#endregion
		#region UserGroupMembers
		UserGroupMemberServiceProxy UserGroupMember_repo = null;

		public List<ConcurrentUpdateConflicts<UserGroupMember>> UserGroupMembersConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(UserGroupMember entity,
			Action<UserGroupMember> GetDependOns)
		{
			;
		}

		#endregion
		#region UserGroups
		UserGroupServiceProxy UserGroup_repo = null;

		public List<ConcurrentUpdateConflicts<UserGroup>> UserGroupsConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(UserGroup entity,
			Action<UserGroup> GetDependOns, Action<UserGroup> LoadDelays)
		{
			;
		}

		#endregion
		#region UserGroupTypes
		UserGroupTypeServiceProxy UserGroupType_repo = null;

		public List<ConcurrentUpdateConflicts<UserGroupType>> UserGroupTypesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(UserGroupType entity,
			Action<UserGroupType> GetDependOns)
		{
			;
		}

		#endregion
		#region UserProfiles
		UserProfileServiceProxy UserProfile_repo = null;

		public List<ConcurrentUpdateConflicts<UserProfile>> UserProfilesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Two-callback shape; returns at once.
		/// </summary>
		public override void Process(UserProfile entity,
			Action<UserProfile> GetDependOns, Action<UserProfile> LoadDelays)
		{
			;
		}

		#endregion
		#region UserProfileTypes
		UserProfileTypeServiceProxy UserProfileType_repo = null;

		public List<ConcurrentUpdateConflicts<UserProfileType>> UserProfileTypesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(UserProfileType entity,
			Action<UserProfileType> GetDependOns)
		{
			;
		}

		#endregion
		#region Users
		UserServiceProxy User_repo = null;

		/// <summary>
		/// Like every conflict property in this class, it yields null, not an empty list.
		/// </summary>
		public List<ConcurrentUpdateConflicts<User>> UsersConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape, with no LoadDelays parameter; returns at once.
		/// </summary>
		public override void Process(User entity,
			Action<User> GetDependOns)
		{
			;
		}

		#endregion
		#region UsersInRoles
		UsersInRoleServiceProxy UsersInRole_repo = null;

		public List<ConcurrentUpdateConflicts<UsersInRole>> UsersInRolesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape; returns at once.
		/// </summary>
		public override void Process(UsersInRole entity,
			Action<UsersInRole> GetDependOns)
		{
			;
		}

		#endregion
		#region UsersRoleHistories
		UsersRoleHistoryServiceProxy UsersRoleHistory_repo = null;

		public List<ConcurrentUpdateConflicts<UsersRoleHistory>> UsersRoleHistoriesConflicts
		{
			get { return null; }
		}

		/// <summary>
		/// Single-callback shape and the last Process override here; like all the others, it leaves
		/// its entity unchanged.
		/// </summary>
		public override void Process(UsersRoleHistory entity,
			Action<UsersRoleHistory> GetDependOns)
		{
			;
		}

		#endregion
		/// <summary>
		/// The logger is named after this class.
		/// </summary>
		static readonly ILog log = LogManager.GetLogger(typeof(MembershipPlusSyncChecker));
	}// end of class
}// end of namespace
