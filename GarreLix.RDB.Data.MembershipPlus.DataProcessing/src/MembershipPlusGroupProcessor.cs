/*
 * Fans one record out to a list of processors by overriding each per-entity Process overload with
 * the same loop over the members. Members are registered with AddProcessor and removed all at once
 * with ClearProcessors. Overloads that take a LoadDelays callback pass it on unchanged next to
 * GetDependOns, and the others pass only GetDependOns. The callbacks themselves are shared, so a
 * callback that queries a service runs once for each member that calls it.
 */
using System;
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Hands each record to every member processor, in the order they were added, with the same
    /// callbacks. Each member gets its own copy, since a member may rewrite what it is handed (the
    /// updator puts its sink's role ids into the record). With no members a record goes nowhere.
    /// </summary>
    public class MembershipPlusGroupProcessor : MembershipPlusProcBase
    {
        /// <summary>
        /// Members are kept in insertion order, and nothing rejects repeats: a processor added
        /// twice receives each record twice. The list is not locked, and a List changed while a
        /// loop enumerates it makes that loop throw InvalidOperationException.
        /// </summary>
        private readonly List<MembershipPlusProcBase> processors = new List<MembershipPlusProcBase>();

        /// <summary>
        /// p must not be null, since every loop calls Process on each member without a check.
        /// </summary>
        public void AddProcessor(MembershipPlusProcBase p)
        {
            processors.Add(p);
        }

        /// <summary>
        /// After clearing, records are dropped until members are added again.
        /// </summary>
        public void ClearProcessors()
        {
            processors.Clear();
        }

        public override void Process(Announcement entity, Action<Announcement> GetDependOns, Action<Announcement> LoadDelays)
        {
            // ShallowCopy is called once per iteration, so no member receives a copy made for
            // another. An exception from one member ends the loop, and the members after it do not
            // get the record.
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        /// <summary>
        /// Overloads with two arguments have no delayed-load callback at this level, so only
        /// GetDependOns is forwarded.
        /// </summary>
        public override void Process(Application_ entity, Action<Application_> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(Communication entity, Action<Communication> GetDependOns, Action<Communication> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(CommunicationType entity, Action<CommunicationType> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(EventCalendar entity, Action<EventCalendar> GetDependOns, Action<EventCalendar> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(EventCalendarShareCircle entity, Action<EventCalendarShareCircle> GetDependOns)
        {
            // For this type the share-circle runner passes a callback that calls BuildDependOns,
            // which makes two reference lookups against the service each time it runs. With
            // several members invoking it, those lookups repeat per member, each filling
            // references on that member's own copy.
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(EventType entity, Action<EventType> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(MemberCallback entity, Action<MemberCallback> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(MemberNotification entity, Action<MemberNotification> GetDependOns, Action<MemberNotification> LoadDelays)
        {
            // Like every three-argument overload here, the same LoadDelays delegate instance
            // reaches each member.
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(MemberNotificationType entity, Action<MemberNotificationType> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(NotificationTaskSchedule entity, Action<NotificationTaskSchedule> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(Role entity, Action<Role> GetDependOns, Action<Role> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(ShortMessageAttachment entity, Action<ShortMessageAttachment> GetDependOns, Action<ShortMessageAttachment> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(ShortMessageAudience entity, Action<ShortMessageAudience> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(ShortMessage entity, Action<ShortMessage> GetDependOns, Action<ShortMessage> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(ShortMessageType entity, Action<ShortMessageType> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(SignalRHostState entity, Action<SignalRHostState> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(SignalRMessage entity, Action<SignalRMessage> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(UserAppMember entity, Action<UserAppMember> GetDependOns, Action<UserAppMember> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(UserAssociation entity, Action<UserAssociation> GetDependOns, Action<UserAssociation> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(UserAssociationType entity, Action<UserAssociationType> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(UserAssocInvitation entity, Action<UserAssocInvitation> GetDependOns, Action<UserAssocInvitation> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(UserDetail entity, Action<UserDetail> GetDependOns, Action<UserDetail> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(UserGroupAdminRole entity, Action<UserGroupAdminRole> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(UserGroupMember entity, Action<UserGroupMember> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(UserGroup entity, Action<UserGroup> GetDependOns, Action<UserGroup> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(UserGroupType entity, Action<UserGroupType> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(UserProfile entity, Action<UserProfile> GetDependOns, Action<UserProfile> LoadDelays)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns, LoadDelays);
        }

        public override void Process(UserProfileType entity, Action<UserProfileType> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(User entity, Action<User> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        public override void Process(UsersInRole entity, Action<UsersInRole> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }

        /// <summary>
        /// This is the last per-type override, and all of them share the same loop, so a change to
        /// the fan-out rule has to be repeated in each one.
        /// </summary>
        public override void Process(UsersRoleHistory entity, Action<UsersRoleHistory> GetDependOns)
        {
            foreach (MembershipPlusProcBase p in processors)
                p.Process(entity.ShallowCopy(), GetDependOns);
        }
    }
}
