/*
 * Holds the shared WCF binding settings and a base record processor with one empty virtual Process
 * overload for each MembershipPlus record type. Every record is handed over with a GetDependOns
 * callback, and records with delay-loaded fields also get LoadDelays, so a subclass chooses which
 * of them to call. MembershipPlusLuceneIndexer also calls NewServiceBinding directly for its own
 * proxies, so any change to that method applies there too.
 */
using System;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Base of every record processor the visitor hands records to. Each Process overload does
    /// nothing here; a subclass overrides the ones it handles. Record types with delay-loaded
    /// fields take a LoadDelays callback as well as GetDependOns.
    /// </summary>
    public abstract class MembershipPlusProcBase
    {
        /// <summary>
        /// The signed-in context passed with every service call; set by the subclass's Init.
        /// </summary>
        public CallContext cntx;

        /// <summary>
        /// Returns a new binding on every call, so a subclass can change the one it gets without
        /// affecting other proxies.
        /// </summary>
        public BasicHttpBinding GetServiceBinding()
        {
            return NewServiceBinding();
        }

        /// <summary>
        /// One binding for every proxy: records carry binary fields and a page block holds many
        /// records, so message, buffer and reader limits are raised to their maximum, and the send
        /// and receive timeouts leave room for large blocks.
        /// </summary>
        internal static BasicHttpBinding NewServiceBinding()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            // int.MaxValue is the largest value these properties take. With BasicHttpBinding's
            // default buffered transfer, WCF requires MaxBufferSize to equal
            // MaxReceivedMessageSize, so the two must change together.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            // Raised from the default of 32, so more deeply nested XML is accepted.
            binding.ReaderQuotas.MaxDepth = 64;
            // Opening and closing a channel are each limited to one minute. The send timeout,
            // which on a client bounds a whole request and its reply, is ten minutes.
            binding.OpenTimeout = TimeSpan.FromMinutes(1);
            binding.CloseTimeout = TimeSpan.FromMinutes(1);
            binding.SendTimeout = TimeSpan.FromMinutes(10);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            return binding;
        }

        /// <summary>
        /// Overloads are chosen by the record's static type, so a subclass must override the exact
        /// overload for each record type it handles; one left alone does nothing with its record.
        /// </summary>
        public virtual void Process(Announcement entity, Action<Announcement> GetDependOns, Action<Announcement> LoadDelays)
        {
        }

        /// <summary>
        /// Application_ and the other types without delay-loaded fields take only GetDependOns.
        /// </summary>
        public virtual void Process(Application_ entity, Action<Application_> GetDependOns)
        {
        }

        public virtual void Process(Communication entity, Action<Communication> GetDependOns, Action<Communication> LoadDelays)
        {
        }

        public virtual void Process(CommunicationType entity, Action<CommunicationType> GetDependOns)
        {
        }

        public virtual void Process(EventCalendar entity, Action<EventCalendar> GetDependOns, Action<EventCalendar> LoadDelays)
        {
        }

        public virtual void Process(EventCalendarShareCircle entity, Action<EventCalendarShareCircle> GetDependOns)
        {
        }

        public virtual void Process(EventType entity, Action<EventType> GetDependOns)
        {
        }

        public virtual void Process(MemberCallback entity, Action<MemberCallback> GetDependOns)
        {
        }

        public virtual void Process(MemberNotification entity, Action<MemberNotification> GetDependOns, Action<MemberNotification> LoadDelays)
        {
        }

        public virtual void Process(MemberNotificationType entity, Action<MemberNotificationType> GetDependOns)
        {
        }

        public virtual void Process(NotificationTaskSchedule entity, Action<NotificationTaskSchedule> GetDependOns)
        {
        }

        public virtual void Process(Role entity, Action<Role> GetDependOns, Action<Role> LoadDelays)
        {
        }

        /// <summary>
        /// ShortMessageAttachment and ShortMessage take LoadDelays too, though the Lucene indexer
        /// builds no index for either.
        /// </summary>
        public virtual void Process(ShortMessageAttachment entity, Action<ShortMessageAttachment> GetDependOns, Action<ShortMessageAttachment> LoadDelays)
        {
        }

        public virtual void Process(ShortMessageAudience entity, Action<ShortMessageAudience> GetDependOns)
        {
        }

        public virtual void Process(ShortMessage entity, Action<ShortMessage> GetDependOns, Action<ShortMessage> LoadDelays)
        {
        }

        public virtual void Process(ShortMessageType entity, Action<ShortMessageType> GetDependOns)
        {
        }

        public virtual void Process(SignalRHostState entity, Action<SignalRHostState> GetDependOns)
        {
        }

        public virtual void Process(SignalRMessage entity, Action<SignalRMessage> GetDependOns)
        {
        }

        public virtual void Process(UserAppMember entity, Action<UserAppMember> GetDependOns, Action<UserAppMember> LoadDelays)
        {
        }

        public virtual void Process(UserAssociation entity, Action<UserAssociation> GetDependOns, Action<UserAssociation> LoadDelays)
        {
        }

        public virtual void Process(UserAssociationType entity, Action<UserAssociationType> GetDependOns)
        {
        }

        public virtual void Process(UserAssocInvitation entity, Action<UserAssocInvitation> GetDependOns, Action<UserAssocInvitation> LoadDelays)
        {
        }

        public virtual void Process(UserDetail entity, Action<UserDetail> GetDependOns, Action<UserDetail> LoadDelays)
        {
        }

        public virtual void Process(UserGroupAdminRole entity, Action<UserGroupAdminRole> GetDependOns)
        {
        }

        public virtual void Process(UserGroupMember entity, Action<UserGroupMember> GetDependOns)
        {
        }

        public virtual void Process(UserGroup entity, Action<UserGroup> GetDependOns, Action<UserGroup> LoadDelays)
        {
        }

        public virtual void Process(UserGroupType entity, Action<UserGroupType> GetDependOns)
        {
        }

        public virtual void Process(UserProfile entity, Action<UserProfile> GetDependOns, Action<UserProfile> LoadDelays)
        {
        }

        public virtual void Process(UserProfileType entity, Action<UserProfileType> GetDependOns)
        {
        }

        public virtual void Process(User entity, Action<User> GetDependOns)
        {
        }

        public virtual void Process(UsersInRole entity, Action<UsersInRole> GetDependOns)
        {
        }

        public virtual void Process(UsersRoleHistory entity, Action<UsersRoleHistory> GetDependOns)
        {
        }
    }
}
