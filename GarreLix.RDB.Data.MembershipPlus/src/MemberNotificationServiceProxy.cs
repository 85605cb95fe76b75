/*
 * Wraps a WCF client for the member-notification service so that every remote operation sends its
 * failures down one error path. Each public method passes its arguments to ClientBase's Channel.
 * Any exception goes to HandleError, which either gives it to DelHandleError or rethrows it
 * wrapped. When DelHandleError handles it, the method returns null, 0 or nothing. Entities sent as
 * a paging anchor or as the source of a relation are replaced by their ShallowCopy(false, false)
 * result before sending. Entities that come back from query, paging and key-lookup calls are
 * flagged with StartAutoUpdating. Assign DelHandleError before the first call if failures should
 * not throw.
 */
using GarreLix.RDB.Data.MembershipPlus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Implements the same contract it calls through, so this proxy can be passed wherever
    /// IMemberNotificationService2 is expected.
    /// </summary>
    public class MemberNotificationServiceProxy : System.ServiceModel.ClientBase<IMemberNotificationService2>, IMemberNotificationService2
    {
        /// <summary>
        /// Optional error sink. When it is null, HandleError throws. When it is set, the exception
        /// is handed to it and the failing method falls through to its default return value. It is
        /// a public field, so it can be set or cleared between calls.
        /// </summary>
        public Action<Exception> DelHandleError = null;

        /// <summary>
        /// Reads the client endpoint named "HTTP" from the application configuration.
        /// </summary>
        public MemberNotificationServiceProxy()
            : base("HTTP")
        {
        }

        /// <summary>
        /// svcConfig names an endpoint in the application configuration, just as the default
        /// constructor names "HTTP".
        /// </summary>
        public MemberNotificationServiceProxy(string svcConfig)
            : base(svcConfig)
        {
        }

        /// <summary>
        /// Builds the channel from the given binding and address, with no lookup in the
        /// configuration.
        /// </summary>
        public MemberNotificationServiceProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #region EndPoint Methods
        /// <summary>
        /// The filter goes to the service unchanged. Null comes back both when the service returns
        /// null and after a handled failure.
        /// </summary>
        public MemberNotificationSet GetSetInfo(CallContext cntx, String filter)
        {
            try
            {
    
                return Channel.GetSetInfo(cntx, filter);
            }

            catch (Exception ex)
            {
                // If DelHandleError is set, HandleError returns normally and the return below
                // runs. If it is not set, HandleError throws and that return is never reached.
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Entities are sent as given, with no ShallowCopy. The results object is returned without
        /// any StartAutoUpdating flags being set.
        /// </summary>
        public ChangeOpResults<MemberNotificationUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities)
        {
            try
            {
    
                return Channel.AddOrUpdateEntities(cntx, set, entities);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// This method returns nothing, so when a handler is set, DelHandleError is the only place
        /// a failure shows up.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities)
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

        public OperationResults DeleteEntities(CallContext cntx, MemberNotificationSet set, MemberNotification[] entities)
        {
            try
            {
    
                return Channel.DeleteEntities(cntx, set, entities);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// prevlast may be null, and null is sent as null. The returned page block is passed back
        /// without any StartAutoUpdating flags being set.
        /// </summary>
        public MemberNotificationPageBlock NextPageBlock(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast)
        {
            try
            {
                // Only the local parameter is reassigned, so the caller's own variable still
                // refers to its original object.
                if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
    
                return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public IEnumerable<MemberNotification> GetPageItems(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, MemberNotification prevlast)
        {
            try
            {
                if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
    
                // Select is deferred. StartAutoUpdating is set on each item only while the caller
                // enumerates, and set again on every re-enumeration. Anything that fails during
                // that enumeration fails after this try has exited. If the channel returns a null
                // sequence, Select throws ArgumentNullException right here, and that exception
                // goes to HandleError.
                return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// With a handler set, a failed call and an empty match both give 0. For example, if the
        /// service is unreachable, the caller sees the same 0 as for a query that matched no rows.
        /// </summary>
        public Int64 QueryEntityCount(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr)
        {
            try
            {
    
                return Channel.QueryEntityCount(cntx, set, qexpr);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return 0;
            }
        }

        public IEnumerable<MemberNotification> QueryDatabase(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr)
        {
            try
            {
    
                return Channel.QueryDatabase(cntx, set, qexpr).Select(d => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// maxRecords is sent as is, with no range check on this side. The returned items are
        /// flagged lazily, as in QueryDatabase.
        /// </summary>
        public IEnumerable<MemberNotification> QueryDatabaseLimited(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
    
                return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select(d => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Like QueryEntityCount, this returns 0 after a handled failure, so a count of zero does
        /// not prove that the call succeeded.
        /// </summary>
        public Int64 ConstraintQueryEntityCount(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr)
        {
            try
            {
    
                return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Sends every constraint set in a single call. The result array is returned untouched, and
        /// it is null after a handled failure.
        /// </summary>
        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints[] cnstSets, QueryExpresion qexpr)
        {
            try
            {
    
                return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Combines one constraint set with the query expression. The items that come back are
        /// flagged only as they are enumerated.
        /// </summary>
        public IEnumerable<MemberNotification> ConstraintQuery(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr)
        {
            try
            {
    
                return Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select(d => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public IEnumerable<MemberNotification> ConstraintQueryLimited(CallContext cntx, MemberNotificationSet set, MemberNotificationSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
    
                return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select(d => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }


        #region Durable Class Methods
    
        /// <summary>
        /// entity.ShallowCopy is called without a null check. A null entity therefore raises
        /// NullReferenceException inside the try, and it reaches HandleError the same way a remote
        /// failure would.
        /// </summary>
        public Application_ MaterializeApplication_Ref(CallContext cntx, MemberNotification entity)
        {
            try
            {
                // The flag is set only on a non-null result. A null result, whether from the
                // service or from a handled failure, is returned as is.
                var result = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false)); if (result != null) result.StartAutoUpdating = true; return result;
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public MemberNotificationType MaterializeMemberNotificationTypeRef(CallContext cntx, MemberNotification entity)
        {
            try
            {
                var result = Channel.MaterializeMemberNotificationTypeRef(cntx, entity.ShallowCopy(false, false)); if (result != null) result.StartAutoUpdating = true; return result;
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public User MaterializeUserRef(CallContext cntx, MemberNotification entity)
        {
            try
            {
                var result = Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false)); if (result != null) result.StartAutoUpdating = true; return result;
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        /// <summary>
        /// max and nextId are sent unchanged, and the returned collection is not post-processed.
        /// </summary>
        public MemberNotificationSetConstraintsColl QuerySetConstraints(CallContext cntx, MemberNotificationSet set, QueryExpresion qexpr, int max, String nextId)
        {
            try
            {
    
                return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        /// <summary>
        /// Unlike MaterializeAllNotificationTaskSchedules, this returns set information and sets no
        /// flags.
        /// </summary>
        public Data.MembershipPlus.NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, MemberNotification entity)
        {
            try
            {
    
                return Channel.MaterializeNotificationTaskSchedules(cntx, entity.ShallowCopy(false, false));
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public IEnumerable<Data.MembershipPlus.NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, MemberNotification entity)
        {
            try
            {
    
                // Flagging is deferred here too, so the schedules get StartAutoUpdating only while
                // they are being enumerated.
                return Channel.MaterializeAllNotificationTaskSchedules(cntx, entity.ShallowCopy(false, false)).Select(d => {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public MemberNotification LoadEntityByKey(CallContext cntx, String _ID)
        {
            try
            {
                // The key is a String. A missing entity and a handled failure both end as null.
                var result = Channel.LoadEntityByKey(cntx, _ID); if (result != null) result.StartAutoUpdating = true; return result;
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public MemberNotification LoadEntityGraphRecurs(CallContext cntx, String _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            try
            {
    
                // The loaded graph is returned without StartAutoUpdating being set on the root.
                return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public List<MemberNotification> LoadEntityByNature(CallContext cntx, String _ID)
        {
            try
            {
                var _values_ = Channel.LoadEntityByNature(cntx, _ID);
                // ToList forces enumeration inside the try. Every item is therefore flagged once
                // before the method returns, unlike the deferred query methods. A null from the
                // channel is checked explicitly and returned as null.
                return _values_ == null ? null : _values_.Select(d => {
                    d.StartAutoUpdating = true;
                    return d;
                }).ToList();
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public String LoadEntityNoticeMsg(CallContext cntx, String _ID)
        {
            try
            {
    
                // Returns the string from the service as is. Null can also mean a handled failure.
                return Channel.LoadEntityNoticeMsg(cntx, _ID);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public String LoadEntityNoticeData(CallContext cntx, String _ID)
        {
            try
            {
    
                return Channel.LoadEntityNoticeData(cntx, _ID);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public void UpdateEntityNoticeData(CallContext cntx, String _ID, String data)
        {
            try
            {
    
                // This method returns nothing, so a handled failure is visible only through
                // DelHandleError.
                Channel.UpdateEntityNoticeData(cntx, _ID, data);
            }

            catch (Exception ex)
            {
                HandleError(ex);
            }
        }


        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            try
            {
                // No entities are involved. The sorter tokens are sent as given, and null is
                // returned on a handled failure.
                return Channel.GetNextSorterOps(cntx, sorters);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, String tkstr)
        {
            try
            {
                // tkstr and qexpr are sent unchanged, and the options come back untouched.
                return Channel.GetNextFilterOps(cntx, qexpr, tkstr);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// The single exit for every caught exception in this class.
        /// </summary>
        private void HandleError(Exception ex)
        {
            // Without a handler, the original exception becomes the InnerException of a plain
            // Exception with the message "server exception". Callers catching specific exception
            // types must inspect InnerException. An exception thrown by the handler itself
            // propagates to the caller.
            if (DelHandleError != null)
                DelHandleError(ex);
            else
                throw new Exception("server exception", ex);
        }
    }
}
