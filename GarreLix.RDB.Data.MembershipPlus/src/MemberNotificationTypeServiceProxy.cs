/*
 * Wraps a WCF client for the member-notification-type service, using the same pattern as the
 * member-notification proxy. Calls go through ClientBase's Channel. Failures go to HandleError,
 * which either passes them to DelHandleError and lets the method return null, 0 or nothing, or
 * rethrows them wrapped. Entities used as a paging anchor or as a relation source are replaced by
 * their ShallowCopy(false, false) result before sending. Returned entities are marked with
 * StartAutoUpdating. Keys here are int, and the one relation reached from a type is its member
 * notifications.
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
    /// Implements the contract it calls through, so it can stand wherever
    /// IMemberNotificationTypeService2 is expected.
    /// </summary>
    public class MemberNotificationTypeServiceProxy : System.ServiceModel.ClientBase<IMemberNotificationTypeService2>, IMemberNotificationTypeService2
    {
        /// <summary>
        /// When this is null, failures throw out of HandleError. When it is set, failures are
        /// reported here and the method returns its default value.
        /// </summary>
        public Action<Exception> DelHandleError = null;

        /// <summary>
        /// Uses the client endpoint named "HTTP" from the application configuration.
        /// </summary>
        public MemberNotificationTypeServiceProxy()
            : base("HTTP")
        {
        }

        public MemberNotificationTypeServiceProxy(string svcConfig)
            : base(svcConfig)
        {
        }

        public MemberNotificationTypeServiceProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #region EndPoint Methods
        public MemberNotificationTypeSet GetSetInfo(CallContext cntx, String filter)
        {
            try
            {
    
                return Channel.GetSetInfo(cntx, filter);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public ChangeOpResults<MemberNotificationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities)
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

        public void EnqueueNewOrUpdateEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities)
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

        public OperationResults DeleteEntities(CallContext cntx, MemberNotificationTypeSet set, MemberNotificationType[] entities)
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

        public MemberNotificationTypePageBlock NextPageBlock(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast)
        {
            try
            {
                // Only a non-null anchor is replaced, and only the local parameter changes, so the
                // caller's reference keeps its original object.
                if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
    
                return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public IEnumerable<MemberNotificationType> GetPageItems(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, MemberNotificationType prevlast)
        {
            try
            {
                if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
    
                // The flagging in Select runs lazily, once per item on each enumeration, and after
                // this try has exited. A null sequence from the channel makes Select throw here,
                // and that exception is routed to HandleError.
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
        /// After a handled failure this returns 0, the same value as a query with no matches.
        /// </summary>
        public Int64 QueryEntityCount(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr)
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

        public IEnumerable<MemberNotificationType> QueryDatabase(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr)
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
        /// maxRecords is passed through with no check, and the items are flagged only as they are
        /// enumerated.
        /// </summary>
        public IEnumerable<MemberNotificationType> QueryDatabaseLimited(CallContext cntx, MemberNotificationTypeSet set, QueryExpresion qexpr, int maxRecords)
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


        #region Durable Class Methods
    
        /// <summary>
        /// A null entity makes ShallowCopy throw inside the try, which reaches HandleError. The
        /// returned set information gets no flags.
        /// </summary>
        public MemberNotificationSet MaterializeMemberNotifications(CallContext cntx, MemberNotificationType entity)
        {
            try
            {
    
                return Channel.MaterializeMemberNotifications(cntx, entity.ShallowCopy(false, false));
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public IEnumerable<MemberNotification> MaterializeAllMemberNotifications(CallContext cntx, MemberNotificationType entity)
        {
            try
            {
    
                // Each member notification gets StartAutoUpdating only while the caller enumerates
                // the result.
                return Channel.MaterializeAllMemberNotifications(cntx, entity.ShallowCopy(false, false)).Select(d => {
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
    
        public MemberNotificationType LoadEntityByKey(CallContext cntx, int _ID)
        {
            try
            {
                // The key is an int here. A null result is returned without being flagged.
                var result = Channel.LoadEntityByKey(cntx, _ID); if (result != null) result.StartAutoUpdating = true; return result;
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public MemberNotificationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            try
            {
    
                // The graph is returned as received, without StartAutoUpdating.
                return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }

            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
    
        public List<MemberNotificationType> LoadEntityByNature(CallContext cntx, int _ID)
        {
            try
            {
                var _values_ = Channel.LoadEntityByNature(cntx, _ID);
                // ToList enumerates before returning, so every item is flagged exactly once inside
                // the try. A null from the channel is returned as null.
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


        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters)
        {
            try
            {
                // Sorter tokens are sent unchanged, and null is returned on a handled failure.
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
        /// Without a handler, this wraps the exception as the InnerException of a plain Exception
        /// with the message "server exception". Anything the handler throws reaches the caller
        /// directly.
        /// </summary>
        private void HandleError(Exception ex)
        {
            if (DelHandleError != null)
                DelHandleError(ex);
            else
                throw new Exception("server exception", ex);
        }
    }
}
