/*
 * Forwards each operation of the Application_ service contract over a WCF channel and adjusts the
 * entities that pass through it. Each public method calls the operation of the same name on
 * Channel inside a try block. Any exception goes to HandleError, which either passes it to the
 * DelHandleError callback, letting the method return the type's default, or wraps and rethrows it.
 * Entities sent as paging cursors or parent records are replaced by ShallowCopy(false, false)
 * copies, and returned entities have StartAutoUpdating set to true. Beyond the channel held by
 * ClientBase, DelHandleError is the only state the methods share.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using GarreLix.RDB.Data;

#endregion

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Implements IApplication_Service2 both as the contract type for ClientBase and as its own
    /// public surface, so the proxy can be used wherever the interface is expected.
    /// </summary>
    public class Application_ServiceProxy : ClientBase<IApplication_Service2>, IApplication_Service2
    {
        /// <summary>
        /// Takes binding and address from the client endpoint configuration entry named "HTTP".
        /// </summary>
        public Application_ServiceProxy() : base("HTTP") { }

        /// <summary>
        /// svcConfig names the endpoint configuration entry to use in place of "HTTP".
        /// </summary>
        public Application_ServiceProxy(string svcConfig)
            : base(svcConfig)
        {

        }
        /// <summary>
        /// Binding and address are given in code, so no configuration entry is read.
        /// </summary>
        public Application_ServiceProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {

        }
        /// <summary>
        /// Error callback. When it is null, every failed call throws an Exception with the message
        /// "server exception" whose InnerException is the original error. When it is set, the
        /// callback receives the raw exception and the method then returns null, zero or nothing,
        /// so callers must check results for those values.
        /// </summary>
        public Action<System.Exception> DelHandleError = null;


        public Application_Set GetSetInfo(CallContext cntx, string filter)
        {
            try
            {
                return Channel.GetSetInfo(cntx, filter);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                // Reached only when DelHandleError is set, because otherwise HandleError throws;
                // the caller then gets null as the set info.
                return default(Application_Set);
            }
        }


        public ChangeOpResults<Application_UpdateResult> AddOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities)
        {
            try
            {
                return Channel.AddOrUpdateEntities(cntx, set, entities);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(ChangeOpResults<Application_UpdateResult>);
            }
        }

        /// <summary>
        /// Unlike AddOrUpdateEntities this returns nothing, so with a callback installed a failure
        /// is visible only through DelHandleError.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, Application_Set set, Application_[] entities)
        {
            try
            {
                Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        public OperationResults DeleteEntities(CallContext cntx, Application_Set set, Application_[] entities)
        {
            try
            {
                return Channel.DeleteEntities(cntx, set, entities);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(OperationResults);
            }
        }

        public Application_PageBlock NextPageBlock(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast)
        {
            try
            {
                // The cursor is replaced by a ShallowCopy(false, false) copy before it is sent, so
                // the caller's own object is not what goes onto the channel; a null cursor passes
                // through unchanged.
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(Application_PageBlock);
            }
        }
        public IEnumerable<Application_> GetPageItems(CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast)
        {
            try
            {
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                // Select is lazy, so StartAutoUpdating is set on each item only when the caller
                // enumerates the result, and again on every re-enumeration. The try block covers
                // the service call and the creation of the wrapper, not later enumeration by the
                // caller. A null result from the channel makes Select throw ArgumentNullException
                // here, and that exception is routed to HandleError.
                return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Application_>);
            }
        }


        public long QueryEntityCount(CallContext cntx, Application_Set set, QueryExpresion qexpr)
        {
            try
            {
                return Channel.QueryEntityCount(cntx, set, qexpr);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                // With DelHandleError set, a failed count comes back as 0, the same value a query
                // with no matches returns. A timed-out call and a filter with no hits both yield
                // 0.
                return default(long);
            }
        }

        public IEnumerable<Application_> QueryDatabase(CallContext cntx, Application_Set set, QueryExpresion qexpr)
        {
            try
            {
                return Channel.QueryDatabase(cntx, set, qexpr).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Application_>);
            }
        }

        public IEnumerable<Application_> QueryDatabaseLimited(CallContext cntx, Application_Set set, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                // maxRecords is forwarded unchanged; this proxy does not trim the returned
                // sequence itself.
                return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Application_>);
            }
        }


        /// <summary>
        /// Each MaterializeX method below returns the channel's set result untouched. Each
        /// MaterializeAllX wraps its sequence with the same lazy StartAutoUpdating flagging as
        /// QueryDatabase.
        /// </summary>
        public AnnouncementSet MaterializeAnnouncements(CallContext cntx, Application_ entity)
        {
            try
            {
                // entity is dereferenced without a null check, so a null argument raises
                // NullReferenceException inside the try and is handled like a service error.
                return Channel.MaterializeAnnouncements(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(AnnouncementSet);
            }
        }

        public IEnumerable<Announcement> MaterializeAllAnnouncements(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllAnnouncements(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Announcement>);
            }
        }



        public CommunicationSet MaterializeCommunications(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeCommunications(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(CommunicationSet);
            }
        }

        public IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllCommunications(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Communication>);
            }
        }



        public EventCalendarSet MaterializeEventCalendars(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeEventCalendars(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(EventCalendarSet);
            }
        }

        public IEnumerable<EventCalendar> MaterializeAllEventCalendars(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllEventCalendars(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<EventCalendar>);
            }
        }



        public MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeMemberNotifications(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(MemberNotificationSet);
            }
        }

        public IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllMemberNotifications(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<MemberNotification>);
            }
        }



        public RoleSet MaterializeRoles(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeRoles(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(RoleSet);
            }
        }

        public IEnumerable<Role> MaterializeAllRoles(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllRoles(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Role>);
            }
        }



        public ShortMessageSet MaterializeShortMessages(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeShortMessages(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(ShortMessageSet);
            }
        }

        public IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllShortMessages(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<ShortMessage>);
            }
        }



        public SignalRHostStateSet MaterializeSignalRHostStates(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeSignalRHostStates(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(SignalRHostStateSet);
            }
        }

        public IEnumerable<SignalRHostState> MaterializeAllSignalRHostStates(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllSignalRHostStates(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<SignalRHostState>);
            }
        }



        public SignalRMessageSet MaterializeSignalRMessages(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeSignalRMessages(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(SignalRMessageSet);
            }
        }

        public IEnumerable<SignalRMessage> MaterializeAllSignalRMessages(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllSignalRMessages(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<SignalRMessage>);
            }
        }



        public UserAppMemberSet MaterializeUserAppMembers(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeUserAppMembers(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(UserAppMemberSet);
            }
        }

        public IEnumerable<UserAppMember> MaterializeAllUserAppMembers(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllUserAppMembers(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<UserAppMember>);
            }
        }



        /// <summary>
        /// Same pattern as the other pairs: the copied Application_ is sent, and the UserSet result
        /// is returned unflagged.
        /// </summary>
        public UserSet MaterializeAppUsers(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAppUsers(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(UserSet);
            }
        }

        public IEnumerable<User> MaterializeAllAppUsers(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllAppUsers(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<User>);
            }
        }



        public UserDetailSet MaterializeUserDetails(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeUserDetails(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(UserDetailSet);
            }
        }

        public IEnumerable<UserDetail> MaterializeAllUserDetails(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllUserDetails(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<UserDetail>);
            }
        }



        public UserGroupSet MaterializeUserGroups(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeUserGroups(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(UserGroupSet);
            }
        }

        public IEnumerable<UserGroup> MaterializeAllUserGroups(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllUserGroups(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<UserGroup>);
            }
        }



        public UserProfileSet MaterializeUserProfiles(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeUserProfiles(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(UserProfileSet);
            }
        }

        public IEnumerable<UserProfile> MaterializeAllUserProfiles(CallContext cntx, Application_ entity)
        {
            try
            {
                return Channel.MaterializeAllUserProfiles(cntx, entity.ShallowCopy(false, false)).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<UserProfile>);
            }
        }



        public Application_ LoadEntityByKey(CallContext cntx, string _ID)
        {
            try
            {
                var rslt = Channel.LoadEntityByKey(cntx, _ID);
                // Only a non-null result is flagged; a null result from the channel is returned as
                // null.
                if (rslt != null)
                    rslt.StartAutoUpdating = true;
                return rslt;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(Application_);
            }
        }


        public Application_ LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            try
            {
                // Unlike LoadEntityByKey, this returns the graph root as received, without setting
                // StartAutoUpdating.
                return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(Application_);
            }
        }


        public List<Application_> LoadEntityByNature(CallContext cntx, string _Name)
        {
            try
            {
                var rslt = Channel.LoadEntityByNature(cntx, _Name);
                // ToList forces enumeration at once, so every item is flagged before returning,
                // unlike the lazy Select in the query methods. A null channel result stays null
                // rather than becoming an empty list.
                return rslt == null ? null : rslt.Select(d => { d.StartAutoUpdating = true; return d; }).ToList();
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(List<Application_>);
            }
        }


        /// <summary>
        /// The sorter and filter option helpers pass their arguments straight through, with no
        /// entity copied or flagged.
        /// </summary>
        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            try
            {
                return Channel.GetNextSorterOps(cntx, sorters);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(TokenOptions);
            }
        }


        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
        {
            try
            {
                return Channel.GetNextFilterOps(cntx, qexpr, tkstr);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(TokenOptions);
            }
        }

        /// <summary>
        /// Shared by every catch block. With a callback, the exception goes to it and the calling
        /// method continues to its default return; an exception thrown by the callback itself
        /// propagates to the caller. Without a callback, a new Exception wraps the original as
        /// InnerException, so the caller sees the outer type rather than the original one.
        /// </summary>
        void HandleError(Exception ex)
        {
            if (DelHandleError != null)
                DelHandleError(ex);
            else
                throw new Exception("server exception", ex);
        }
    }
}
