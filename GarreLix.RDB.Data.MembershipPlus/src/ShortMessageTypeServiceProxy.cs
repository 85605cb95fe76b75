/*
 * Wraps a WCF client channel for the short message type service, making each operation a single
 * Channel call in a try/catch. Failures go to HandleError: either to the DelHandleError delegate,
 * after which the wrapper returns null or 0, or rethrown inside an Exception when no delegate is
 * set. Entity arguments to the materialize methods and prevlast are sent as the result of
 * ShallowCopy(false, false). Many returned entities get StartAutoUpdating set, lazily through
 * Select for sequences. Keys here are int where ShortMessageServiceProxy uses string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Follows the same shape as ShortMessageServiceProxy but offers only the querying,
    /// related-message and key-loading operations shown, with no constraint or tree methods.
    /// </summary>
    public class ShortMessageTypeServiceProxy : ClientBase<IShortMessageTypeService2>, IShortMessageTypeService2
    {
        /// <summary>
        /// Null means failures are rethrown; assign it before calls to have failures reported to it
        /// and the wrapper return a default instead.
        /// </summary>
        public Action<Exception> DelHandleError = null;
        /// <summary>
        /// Uses the client endpoint configuration named "HTTP".
        /// </summary>
        public ShortMessageTypeServiceProxy() : base("HTTP") { }

        /// <summary>
        /// svcConfig names the client endpoint element to use.
        /// </summary>
        public ShortMessageTypeServiceProxy(string svcConfig) : base(svcConfig)
        {
        }

        public ShortMessageTypeServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #region Data interactive

        public ShortMessageTypeSet GetSetInfo(CallContext cntx, string filter)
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

        public ChangeOpResults<ShortMessageTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities)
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
        /// Returns nothing, so handled failures are seen only through the delegate.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities)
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

        public OperationResults DeleteEntities(CallContext cntx, ShortMessageTypeSet set, ShortMessageType[] entities)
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


        #endregion //Data interactive

        #region Querying

        /// <summary>
        /// A null prevlast is sent as null; otherwise its ShallowCopy result is sent, and the
        /// caller's variable is untouched.
        /// </summary>
        public ShortMessageTypePageBlock NextPageBlock(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast)
        {
            try
            {
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// The flagging Select is deferred, so exceptions during later enumeration escape this try.
        /// A null sequence from the channel makes Select throw ArgumentNullException here, which is
        /// handled.
        /// </summary>
        public IEnumerable<ShortMessageType> GetPageItems(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, ShortMessageType prevlast)
        {
            try
            {
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                return (Channel.GetPageItems(cntx, set, qexpr, prevlast))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns 0 on a handled failure, indistinguishable from a real empty match.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr)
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

        public IEnumerable<ShortMessageType> QueryDatabase(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr)
        {
            try
            {
                return (Channel.QueryDatabase(cntx, set, qexpr))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// maxRecords passes through unchanged, and items are flagged lazily.
        /// </summary>
        public IEnumerable<ShortMessageType> QueryDatabaseLimited(CallContext cntx, ShortMessageTypeSet set, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                return (Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        #endregion //Querying

        #region Nav props

        /// <summary>
        /// A null entity throws NullReferenceException at ShallowCopy, which is then handled as a
        /// fault. The set is returned unflagged.
        /// </summary>
        public ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessageType entity)
        {
            try
            {
                return Channel.MaterializeShortMessages(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Each message is flagged lazily as it is enumerated.
        /// </summary>
        public IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessageType entity)
        {
            try
            {
                return (Channel.MaterializeAllShortMessages(cntx, entity.ShallowCopy(false, false)))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        #endregion //Nav props

        #region Tree operations

        /// <summary>
        /// Flags the loaded entity at once; a null result is returned as is.
        /// </summary>
        public ShortMessageType LoadEntityByKey(CallContext cntx, int _ID)
        {
            try
            {
                ShortMessageType ret = Channel.LoadEntityByKey(cntx, _ID);
                if (ret != null) ret.StartAutoUpdating = true;
                return ret;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        /// <summary>
        /// The returned graph gets no StartAutoUpdating flagging.
        /// </summary>
        public ShortMessageType LoadEntityGraphRecurs(CallContext cntx, int _ID, 
            EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            try
            {
                return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        public List<ShortMessageType> LoadEntityByNature(CallContext cntx, int _ID)
        {
            try
            {
                var ret = Channel.LoadEntityByNature(cntx, _ID);
                // Checks for null, then uses ToList so every entity is flagged before return.
                return ret == null ? null : ret.Select(d => { d.StartAutoUpdating = true; return d; }).ToList();
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        #endregion //Tree operations

        /// <summary>
        /// sorters are sent as given; null on a handled failure.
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
                return null;
            }
        }

        /// <summary>
        /// qexpr and tkstr pass through unchanged.
        /// </summary>
        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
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

        /// <summary>
        /// Same policy as in ShortMessageServiceProxy: the delegate consumes the exception if set;
        /// otherwise a "server exception" wrapper is thrown with the original as InnerException.
        /// </summary>
        private void HandleError(Exception ex)
        {
            if (DelHandleError != null)
                DelHandleError(ex);
            else
                throw (new Exception("server exception", ex));
        }
    }
}
