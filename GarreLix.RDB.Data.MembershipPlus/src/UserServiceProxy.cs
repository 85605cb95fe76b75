/*
 * Forwards every IUserService2 operation for User entities through a WCF channel and gives all of
 * them the same result and failure handling. Each method makes one call on the channel inherited
 * from ClientBase inside a try block, and any exception goes to the private HandleError.
 * HandleError either passes the exception to the caller-supplied DelHandleError delegate, after
 * which the method returns null (or 0 for the count), or rethrows it wrapped in a new exception.
 * Methods that query from a given User send the service the result of ShallowCopy(false, false)
 * instead of the caller's instance. The methods that return a sequence or list of entities, and
 * LoadEntityByKey, set StartAutoUpdating to true on each returned entity. The proxy's own state is
 * the DelHandleError field, so its value at call time decides whether failures are reported
 * through the delegate or thrown.
 */
namespace GarreLix.RDB.Data.MembershipPlus {
    
    
    /// <summary>
    /// Derives from ClientBase&lt;IUserService2&gt; and also implements IUserService2, so the proxy
    /// can be used wherever the contract interface is expected. Every member is a thin wrapper
    /// around the same-named channel call, and none of them adds validation of its own.
    /// </summary>
    public class UserServiceProxy : System.ServiceModel.ClientBase<IUserService2>, IUserService2 {
        
        /// <summary>
        /// Optional error sink consulted by HandleError on every failure. While it is null, a
        /// failed call throws. While it is set, the delegate receives the exception and the failing
        /// method returns null, 0, or nothing instead of throwing. Setting it therefore changes the
        /// contract for callers: a null result can mean either "no data" or "failed and already
        /// reported".
        /// </summary>
        public System.Action<System.Exception> DelHandleError = null;
        
        /// <summary>
        /// Uses the client endpoint configuration named "HTTP", so that name must exist among the
        /// endpoints in the application configuration for this constructor to work.
        /// </summary>
        public UserServiceProxy() : 
                base("HTTP") {
        }
        
        /// <summary>
        /// svcConfig is passed to ClientBase as an endpoint configuration name, letting callers
        /// choose a configured endpoint other than "HTTP".
        /// </summary>
        public UserServiceProxy(string svcConfig) : 
                base(svcConfig) {
        }
        
        /// <summary>
        /// Builds the proxy from an explicit binding and address, so no endpoint entry in the
        /// configuration file is needed.
        /// </summary>
        public UserServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Returns the service's UserSet unchanged, with no StartAutoUpdating step because it is
        /// set information rather than entities. The filter string is passed through without being
        /// interpreted here.
        /// </summary>
        public UserSet GetSetInfo(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, string filter) {
            try {
                // The Channel property is read inside the try block, so a failure to create or
                // open the channel is routed through HandleError just like a failure of the call
                // itself.
                return this.Channel.GetSetInfo(cntx, filter);
            }
            catch (System.Exception ex) {
                // When DelHandleError is null, HandleError throws, so the return below is reached
                // only when a delegate is installed and returns normally.
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The set and entities are passed exactly as given, without the ShallowCopy step the query
        /// methods apply to their User arguments. The returned results are not post-processed.
        /// </summary>
        public ChangeOpResults<UserUpdateResult> AddOrUpdateEntities(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, User[] entities) {
            try {
                return this.Channel.AddOrUpdateEntities(cntx, set, entities);
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// This method has no return value, so when a delegate is installed a failed enqueue is
        /// visible only through that delegate. Without a delegate, the failure surfaces as the
        /// wrapped exception.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, User[] entities) {
            try {
                this.Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
            }
            catch (System.Exception ex) {
                // The exception is swallowed here only if DelHandleError returns normally;
                // otherwise it continues out of this catch block.
                this.HandleError(ex);
            }
        }
        
        /// <summary>
        /// A null result means the call failed and the failure was reported to DelHandleError.
        /// </summary>
        public OperationResults DeleteEntities(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, User[] entities) {
            try {
                return this.Channel.DeleteEntities(cntx, set, entities);
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Paging call that returns the service's page block as is, without setting
        /// StartAutoUpdating on anything inside it.
        /// </summary>
        public UserPageBlock NextPageBlock(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast) {
            try {
                // A null prevlast is sent as null. Otherwise the service receives the result of
                // ShallowCopy(false, false), and only the local parameter is reassigned, so the
                // caller's variable still refers to its own object.
                if ((prevlast != null)) {
                    prevlast = prevlast.ShallowCopy(false, false);
                }
                return this.Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Works like NextPageBlock for prevlast, but returns the items themselves. Each item gets
        /// StartAutoUpdating set to true before the caller sees it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<User> GetPageItems(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast) {
            try {
                if ((prevlast != null)) {
                    prevlast = prevlast.ShallowCopy(false, false);
                }
                // Select is lazy: the channel call runs now, but the lambda runs only as the
                // caller enumerates. Enumerating twice runs it twice on the same items, and a
                // caller that never enumerates never gets the flags set. If the channel returns
                // null, Select throws ArgumentNullException inside this try block, which then goes
                // through HandleError.
                return System.Linq.Enumerable.Select(this.Channel.GetPageItems(cntx, set, qexpr, prevlast), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns the service's count directly.
        /// </summary>
        public long QueryEntityCount(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, QueryExpresion qexpr) {
            try {
                return this.Channel.QueryEntityCount(cntx, set, qexpr);
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                // With a delegate installed, a failed call returns 0, which callers cannot tell
                // apart from a query that matched nothing.
                return 0;
            }
        }
        
        /// <summary>
        /// Returns every entity matched by qexpr in the set, with StartAutoUpdating applied lazily
        /// as the sequence is enumerated, as in GetPageItems.
        /// </summary>
        public System.Collections.Generic.IEnumerable<User> QueryDatabase(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, QueryExpresion qexpr) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.QueryDatabase(cntx, set, qexpr), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// maxRecords goes to the service unchecked, so whether zero or a negative value is an
        /// error is decided on the service side. Results are flagged lazily, as in QueryDatabase.
        /// </summary>
        public System.Collections.Generic.IEnumerable<User> QueryDatabaseLimited(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, UserSet set, QueryExpresion qexpr, int maxRecords) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// This is the first of a run of Materialize methods that all take one User and follow the
        /// same two forms. The set-returning form, like this one, returns the service's result
        /// unchanged. The MaterializeAll form flags each returned item lazily. entity is
        /// dereferenced for ShallowCopy without a null check, so a null entity raises
        /// NullReferenceException inside the try block and is handled like a service failure.
        /// </summary>
        public AnnouncementSet MaterializeAnnouncements(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeAnnouncements(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns the announcements related to entity as a lazily flagged sequence. A null channel
        /// result fails inside Select and is routed to HandleError.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Announcement> MaterializeAllAnnouncements(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllAnnouncements(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Same shape as MaterializeAnnouncements: one channel call with the ShallowCopy result,
        /// returned unchanged.
        /// </summary>
        public CommunicationSet MaterializeCommunications(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeCommunications(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The items are flagged only while the caller enumerates the returned sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Communication> MaterializeAllCommunications(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllCommunications(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The _UserIDs suffix is part of the contract's operation name and is forwarded as is.
        /// This and the _CreatedUserIDs pair below both return EventCalendarSet but call distinct
        /// channel operations.
        /// </summary>
        public EventCalendarSet MaterializeEventCalendar_UserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeEventCalendar_UserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Lazily flagged sequence counterpart of MaterializeEventCalendar_UserIDs.
        /// </summary>
        public System.Collections.Generic.IEnumerable<EventCalendar> MaterializeAllEventCalendar_UserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllEventCalendar_UserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Differs from MaterializeEventCalendar_UserIDs only in the channel operation it calls.
        /// </summary>
        public EventCalendarSet MaterializeEventCalendar_CreatedUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeEventCalendar_CreatedUserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Lazily flagged sequence counterpart of MaterializeEventCalendar_CreatedUserIDs.
        /// </summary>
        public System.Collections.Generic.IEnumerable<EventCalendar> MaterializeAllEventCalendar_CreatedUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllEventCalendar_CreatedUserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns the set unchanged, or null after a handled failure.
        /// </summary>
        public MemberNotificationSet MaterializeMemberNotifications(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeMemberNotifications(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The returned sequence flags each item when it is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MemberNotification> MaterializeAllMemberNotifications(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllMemberNotifications(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form, with no per-item processing.
        /// </summary>
        public NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeNotificationTaskSchedules(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The sequence form sets StartAutoUpdating on each item as it is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllNotificationTaskSchedules(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form for this relation.
        /// </summary>
        public ShortMessageAudienceSet MaterializeShortMessageAudiences(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeShortMessageAudiences(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form for this relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllShortMessageAudiences(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The _FromIDs and _ToIDs pairs share return types but call separate channel operations,
        /// so swapping them changes which relation is queried.
        /// </summary>
        public ShortMessageSet MaterializeShortMessage_FromIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeShortMessage_FromIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Lazily flagged sequence counterpart of MaterializeShortMessage_FromIDs.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ShortMessage> MaterializeAllShortMessage_FromIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllShortMessage_FromIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form of the _ToIDs relation.
        /// </summary>
        public ShortMessageSet MaterializeShortMessage_ToIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeShortMessage_ToIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form of the _ToIDs relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ShortMessage> MaterializeAllShortMessage_ToIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllShortMessage_ToIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form.
        /// </summary>
        public UserAppMemberSet MaterializeUserAppMembers(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserAppMembers(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form, flagged lazily.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserAppMember> MaterializeAllUserAppMembers(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserAppMembers(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form of the _FromUserIDs relation.
        /// </summary>
        public UserAssociationSet MaterializeUserAssociation_FromUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserAssociation_FromUserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form of the _FromUserIDs relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserAssociation> MaterializeAllUserAssociation_FromUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserAssociation_FromUserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns a UserSet rather than a set of a link type, but is otherwise handled like the
        /// other set-returning Materialize methods.
        /// </summary>
        public UserSet MaterializePersonalRelations(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializePersonalRelations(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns User entities, each flagged lazily as the sequence is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<User> MaterializeAllPersonalRelations(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllPersonalRelations(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form of the _ToUserIDs relation.
        /// </summary>
        public UserAssociationSet MaterializeUserAssociation_ToUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserAssociation_ToUserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form of the _ToUserIDs relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserAssociation> MaterializeAllUserAssociation_ToUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserAssociation_ToUserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form.
        /// </summary>
        public UserAssocInvitationSet MaterializeUserAssocInvitation_FromUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserAssocInvitation_FromUserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_FromUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserAssocInvitation_FromUserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form.
        /// </summary>
        public UserAssocInvitationSet MaterializeUserAssocInvitation_ToUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserAssocInvitation_ToUserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_ToUserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserAssocInvitation_ToUserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Like MaterializePersonalRelations, this returns a UserSet.
        /// </summary>
        public UserSet MaterializeInvitatingUsers(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeInvitatingUsers(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns User entities, each flagged lazily as the sequence is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<User> MaterializeAllInvitatingUsers(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllInvitatingUsers(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form.
        /// </summary>
        public UserDetailSet MaterializeUserDetails(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserDetails(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserDetail> MaterializeAllUserDetails(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserDetails(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form.
        /// </summary>
        public UserGroupMemberSet MaterializeUserGroupMembers(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserGroupMembers(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserGroupMember> MaterializeAllUserGroupMembers(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserGroupMembers(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form.
        /// </summary>
        public UserProfileSet MaterializeUserProfiles(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUserProfiles(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UserProfile> MaterializeAllUserProfiles(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUserProfiles(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The _UserIDs and _AdminIDs pairs both return UsersInRoleSet but call distinct channel
        /// operations.
        /// </summary>
        public UsersInRoleSet MaterializeUsersInRole_UserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUsersInRole_UserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form of the _UserIDs relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UsersInRole> MaterializeAllUsersInRole_UserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUsersInRole_UserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns RoleSet unchanged.
        /// </summary>
        public RoleSet MaterializeRoles(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeRoles(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Each Role is flagged lazily as the sequence is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Role> MaterializeAllRoles(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllRoles(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form of the _AdminIDs relation.
        /// </summary>
        public UsersInRoleSet MaterializeUsersInRole_AdminIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUsersInRole_AdminIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form of the _AdminIDs relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UsersInRole> MaterializeAllUsersInRole_AdminIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUsersInRole_AdminIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// The _UserIDs and _OperatorIDs pairs both return UsersRoleHistorySet but call distinct
        /// channel operations.
        /// </summary>
        public UsersRoleHistorySet MaterializeUsersRoleHistory_UserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUsersRoleHistory_UserIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form of the _UserIDs relation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_UserIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUsersRoleHistory_UserIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Set form of the _OperatorIDs relation.
        /// </summary>
        public UsersRoleHistorySet MaterializeUsersRoleHistory_OperatorIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return this.Channel.MaterializeUsersRoleHistory_OperatorIDs(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Sequence form of the _OperatorIDs relation, and the last of the Materialize methods.
        /// </summary>
        public System.Collections.Generic.IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_OperatorIDs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, User entity) {
            try {
                return System.Linq.Enumerable.Select(this.Channel.MaterializeAllUsersRoleHistory_OperatorIDs(cntx, entity.ShallowCopy(false, false)), (d) => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Loads a single entity by key and flags it eagerly, because it returns one object rather
        /// than a lazy sequence.
        /// </summary>
        public User LoadEntityByKey(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, string _ID) {
            try {
                User retobj = this.Channel.LoadEntityByKey(cntx, _ID);
                // The null check lets a missing entity come back as null instead of raising
                // NullReferenceException. A null result therefore means either "not found" or
                // "failed and reported to DelHandleError".
                if ((retobj != null)) {
                    retobj.StartAutoUpdating = true;
                }
                return retobj;
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns the loaded graph exactly as the service sends it; unlike LoadEntityByKey,
        /// nothing here sets StartAutoUpdating. excludedSets and futherDrillSets are passed through
        /// unchanged.
        /// </summary>
        public User LoadEntityGraphRecurs(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
            try {
                return this.Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Returns a list, so unlike the IEnumerable methods the flags are applied eagerly before
        /// the method returns.
        /// </summary>
        public System.Collections.Generic.List<User> LoadEntityByNature(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, string _Username) {
            try {
                System.Collections.Generic.List<User> retobj = this.Channel.LoadEntityByNature(cntx, _Username);
                // The explicit null check sends a null channel result back as null without calling
                // HandleError, whereas the IEnumerable methods turn a null result into an
                // ArgumentNullException from Select. ToList runs the lambda over every item now
                // and returns a new List, not the one received from the channel.
                return ((retobj == null) 
                            ? null
                            : System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(retobj, (d) => {
                                d.StartAutoUpdating = true;
                                return d;
                            })));
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Passes the sorter tokens through and returns the service's TokenOptions unchanged, or
        /// null after a handled failure.
        /// </summary>
        public TokenOptions GetNextSorterOps(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, System.Collections.Generic.List<QToken> sorters) {
            try {
                return this.Channel.GetNextSorterOps(cntx, sorters);
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Passes the current query expression and token string through and returns the service's
        /// options unchanged, or null after a handled failure.
        /// </summary>
        public TokenOptions GetNextFilterOps(GarreLix.RDB.Data.MembershipPlus.CallContext cntx, QueryExpresion qexpr, string tkstr) {
            try {
                return this.Channel.GetNextFilterOps(cntx, qexpr, tkstr);
            }
            catch (System.Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Shared failure path for every method above. For example, with DelHandleError unset, a
        /// channel fault in QueryEntityCount escapes as a System.Exception whose InnerException is
        /// the fault. With a delegate set, the delegate sees the fault directly and
        /// QueryEntityCount returns 0. If the delegate itself throws, that exception leaves the
        /// calling method unchanged.
        /// </summary>
        private void HandleError(System.Exception ex) {
            if ((this.DelHandleError != null)) {
                this.DelHandleError(ex);
            }
            else {
                // The wrapper's type is plain System.Exception with the message "server
                // exception", so callers that catch specific WCF exception types must inspect
                // InnerException, which carries the original exception and its stack trace.
                throw new System.Exception("server exception", ex);
            }
        }
    }
}
