using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Walks every entity set of a source data service through one runner per set and hands each
    /// record to EntityProc. Init signs in and must run before StartProcess. The runners add their
    /// counts into TotalEntities, LoadedEntities and ProcessedEntities as differences, and report
    /// through OnEnumProgress and OnEnumStateChanged.
    /// </summary>
    public class MembershipPlusVisitor
    {
        private static ILog log = LogManager.GetLogger(typeof(MembershipPlusVisitor));

        private CallContext cntx;

        private string baseAddress;

        private DateTime walkStart = DateTime.Now;

        public event Action<EnumProgressEvent> EnumProgress;

        public event Action<EnumProgressStateEvent> EnumStateChanged;

        public MembershipPlusProcBase EntityProc { get; private set; }

        public long TotalEntities { get; set; }

        public long LoadedEntities { get; set; }

        public long ProcessedEntities { get; set; }

        /// <summary>
        /// A runner raises progress again only after its percentage has grown by more than this.
        /// </summary>
        public double PercentageQuanta { get; set; } = 1.0;

        /// <summary>
        /// How many foreign key combinations a runner sends to the service in one match request.
        /// </summary>
        public int FKSetBlockSize { get; set; } = 50;

        /// <summary>
        /// How many set constraints a runner reads in one page of QuerySetConstraints.
        /// </summary>
        public int RelationPageSize { get; set; } = 100;

        #region Runners
        internal AnnouncementRunner AnnouncementEnum { get; } = new AnnouncementRunner();

        internal Application_Runner Application_Enum { get; } = new Application_Runner();

        internal CommunicationRunner CommunicationEnum { get; } = new CommunicationRunner();

        internal CommunicationTypeRunner CommunicationTypeEnum { get; } = new CommunicationTypeRunner();

        internal EventCalendarRunner EventCalendarEnum { get; } = new EventCalendarRunner();

        internal EventCalendarShareCircleRunner EventCalendarShareCircleEnum { get; } = new EventCalendarShareCircleRunner();

        internal EventTypeRunner EventTypeEnum { get; } = new EventTypeRunner();

        internal MemberCallbackRunner MemberCallbackEnum { get; } = new MemberCallbackRunner();

        internal MemberNotificationRunner MemberNotificationEnum { get; } = new MemberNotificationRunner();

        internal MemberNotificationTypeRunner MemberNotificationTypeEnum { get; } = new MemberNotificationTypeRunner();

        internal NotificationTaskScheduleRunner NotificationTaskScheduleEnum { get; } = new NotificationTaskScheduleRunner();

        internal RoleRunner RoleEnum { get; } = new RoleRunner();

        internal ShortMessageAttachmentRunner ShortMessageAttachmentEnum { get; } = new ShortMessageAttachmentRunner();

        internal ShortMessageAudienceRunner ShortMessageAudienceEnum { get; } = new ShortMessageAudienceRunner();

        internal ShortMessageRunner ShortMessageEnum { get; } = new ShortMessageRunner();

        internal ShortMessageTypeRunner ShortMessageTypeEnum { get; } = new ShortMessageTypeRunner();

        internal SignalRHostStateRunner SignalRHostStateEnum { get; } = new SignalRHostStateRunner();

        internal SignalRMessageRunner SignalRMessageEnum { get; } = new SignalRMessageRunner();

        internal UserAppMemberRunner UserAppMemberEnum { get; } = new UserAppMemberRunner();

        internal UserAssociationRunner UserAssociationEnum { get; } = new UserAssociationRunner();

        internal UserAssociationTypeRunner UserAssociationTypeEnum { get; } = new UserAssociationTypeRunner();

        internal UserAssocInvitationRunner UserAssocInvitationEnum { get; } = new UserAssocInvitationRunner();

        internal UserDetailRunner UserDetailEnum { get; } = new UserDetailRunner();

        internal UserGroupAdminRoleRunner UserGroupAdminRoleEnum { get; } = new UserGroupAdminRoleRunner();

        internal UserGroupMemberRunner UserGroupMemberEnum { get; } = new UserGroupMemberRunner();

        internal UserGroupRunner UserGroupEnum { get; } = new UserGroupRunner();

        internal UserGroupTypeRunner UserGroupTypeEnum { get; } = new UserGroupTypeRunner();

        internal UserProfileRunner UserProfileEnum { get; } = new UserProfileRunner();

        internal UserProfileTypeRunner UserProfileTypeEnum { get; } = new UserProfileTypeRunner();

        internal UserRunner UserEnum { get; } = new UserRunner();

        internal UsersInRoleRunner UsersInRoleEnum { get; } = new UsersInRoleRunner();

        internal UsersRoleHistoryRunner UsersRoleHistoryEnum { get; } = new UsersRoleHistoryRunner();

        #endregion Runners

        #region Filters
        public List<QToken> AnnouncementFilter { get; set; }

        public List<QToken> Application_Filter { get; set; }

        public List<QToken> CommunicationFilter { get; set; }

        public List<QToken> CommunicationTypeFilter { get; set; }

        public List<QToken> EventCalendarFilter { get; set; }

        public List<QToken> EventCalendarShareCircleFilter { get; set; }

        public List<QToken> EventTypeFilter { get; set; }

        public List<QToken> MemberCallbackFilter { get; set; }

        public List<QToken> MemberNotificationFilter { get; set; }

        public List<QToken> MemberNotificationTypeFilter { get; set; }

        public List<QToken> NotificationTaskScheduleFilter { get; set; }

        public List<QToken> RoleFilter { get; set; }

        public List<QToken> ShortMessageAttachmentFilter { get; set; }

        public List<QToken> ShortMessageAudienceFilter { get; set; }

        public List<QToken> ShortMessageFilter { get; set; }

        public List<QToken> ShortMessageTypeFilter { get; set; }

        public List<QToken> SignalRHostStateFilter { get; set; }

        public List<QToken> SignalRMessageFilter { get; set; }

        public List<QToken> UserAppMemberFilter { get; set; }

        public List<QToken> UserAssociationFilter { get; set; }

        public List<QToken> UserAssociationTypeFilter { get; set; }

        public List<QToken> UserAssocInvitationFilter { get; set; }

        public List<QToken> UserDetailFilter { get; set; }

        public List<QToken> UserGroupAdminRoleFilter { get; set; }

        public List<QToken> UserGroupMemberFilter { get; set; }

        public List<QToken> UserGroupFilter { get; set; }

        public List<QToken> UserGroupTypeFilter { get; set; }

        public List<QToken> UserProfileFilter { get; set; }

        public List<QToken> UserProfileTypeFilter { get; set; }

        public List<QToken> UserFilter { get; set; }

        public List<QToken> UsersInRoleFilter { get; set; }

        public List<QToken> UsersRoleHistoryFilter { get; set; }

        #endregion Filters

        /// <summary>
        /// The sets that no other set refers to; the walk starts from each of them, and every other
        /// runner is reached through them.
        /// </summary>
        private IDataSetRunner[] RootRunners
        {
            get
            {
                return new IDataSetRunner[]
                {
                    Application_Enum,
                    CommunicationTypeEnum,
                    EventTypeEnum,
                    MemberNotificationTypeEnum,
                    ShortMessageTypeEnum,
                    UserEnum,
                    UserAssociationTypeEnum,
                    UserGroupTypeEnum,
                    UserProfileTypeEnum
                };
            }
        }

        private IDataSetRunner[] AllRunners
        {
            get
            {
                return new IDataSetRunner[]
                {
                    AnnouncementEnum,
                    Application_Enum,
                    CommunicationEnum,
                    CommunicationTypeEnum,
                    EventCalendarEnum,
                    EventCalendarShareCircleEnum,
                    EventTypeEnum,
                    MemberCallbackEnum,
                    MemberNotificationEnum,
                    MemberNotificationTypeEnum,
                    NotificationTaskScheduleEnum,
                    RoleEnum,
                    ShortMessageAttachmentEnum,
                    ShortMessageAudienceEnum,
                    ShortMessageEnum,
                    ShortMessageTypeEnum,
                    SignalRHostStateEnum,
                    SignalRMessageEnum,
                    UserAppMemberEnum,
                    UserAssociationEnum,
                    UserAssociationTypeEnum,
                    UserAssocInvitationEnum,
                    UserDetailEnum,
                    UserGroupAdminRoleEnum,
                    UserGroupMemberEnum,
                    UserGroupEnum,
                    UserGroupTypeEnum,
                    UserProfileEnum,
                    UserProfileTypeEnum,
                    UserEnum,
                    UsersInRoleEnum,
                    UsersRoleHistoryEnum
                };
            }
        }

        public BasicHttpBinding GetServiceBinding()
        {
            return MembershipPlusProcBase.NewServiceBinding();
        }

        /// <summary>
        /// Signs in to the source service and keeps the returned context, the base address and the
        /// processor that will receive the records.
        /// </summary>
        public void Init(MembershipPlusProcBase processor, string baseAddress, CallerCredentials credentials)
        {
            EntityProc = processor;
            this.baseAddress = baseAddress;
            BasicHttpBinding binding = GetServiceBinding();
            EndpointAddress address = new EndpointAddress(baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/MembershipPlusDatabase2.svc");
            MembershipPlusServiceProxy proxy = new MembershipPlusServiceProxy(binding, address);
            cntx = proxy.SignInService(new CallContext(), credentials);
        }

        /// <summary>
        /// Runs one whole walk. Every root is bound before any of them starts, since binding a
        /// runner again clears the keys it has already gathered from other parents. Then each root
        /// is sized and walked, and finally every runner reports its closing state.
        /// </summary>
        public void StartProcess()
        {
            walkStart = DateTime.Now;
            log.Info("[[StartProcess]] Walking the source at " + baseAddress + " ...");
            foreach (IDataSetRunner r in RootRunners)
                r.InitDependencies(cntx, this, baseAddress);
            // Binding zeroes the runners' own loaded and processed counts. Their totals stay until
            // they are counted again, as differences, so the visitor total starts from their sum.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            TotalEntities = AllRunners.Sum(r => r.TotalEntities);
            foreach (IDataSetRunner r in RootRunners)
            {
                r.InitSetSummary();
                r.StartProcess();
            }
            foreach (IDataSetRunner r in AllRunners)
                r.SummarizeState();
            log.Info("[[StartProcess]] Done: " + ProcessedEntities + " of " + TotalEntities + " entities processed.");
        }

        /// <summary>
        /// Handling events get the estimated remaining time of the whole walk: the time spent so
        /// far, scaled by the records left over the records processed.
        /// </summary>
        public void OnEnumProgress(EnumProgressEvent e)
        {
            if (!e.IsLoadEvent && ProcessedEntities > 0)
            {
                double elapsed = (DateTime.Now - walkStart).TotalSeconds;
                long left = Math.Max(0, TotalEntities - ProcessedEntities);
                e.EstimatedTime = TimeSpan.FromSeconds(elapsed * left / ProcessedEntities);
            }
            Action<EnumProgressEvent> handler = EnumProgress;
            if (handler != null)
                handler(e);
        }

        public void OnEnumStateChanged(EnumProgressStateEvent e)
        {
            Action<EnumProgressStateEvent> handler = EnumStateChanged;
            if (handler != null)
                handler(e);
        }
    }
}
