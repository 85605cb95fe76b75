
/*
 * Client-side WCF proxy for the CommunicationType service: each public method forwards its
 * arguments through the ClientBase Channel to the matching ICommunicationTypeService2 operation
 * and returns the reply. Entities returned by the query, page-item, load-by-key, load-by-nature
 * and materialize-all calls get StartAutoUpdating = true. Entities sent as a paging cursor or
 * parent go out as ShallowCopy(false, false) results. Every caught exception goes to HandleError,
 * which either passes it to DelHandleError, after which the method returns null or 0, or rethrows
 * it wrapped. The delegate is the only state the proxy adds.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    public class CommunicationTypeServiceProxy : System.ServiceModel.ClientBase<ICommunicationTypeService2>, ICommunicationTypeService2
    {
        /// <summary>
        /// Optional error sink. When set, HandleError gives it each caught exception and the
        /// failing method returns its fallback (null, 0 for counts, nothing for void methods).
        /// Callers then cannot tell a failed call from an empty reply. When null, the exception is
        /// rethrown wrapped.
        /// </summary>
        public System.Action<System.Exception> DelHandleError = null;

        /// <summary>
        /// Uses the client endpoint configuration named "HTTP", so the application configuration
        /// must define an endpoint of that name for this contract.
        /// </summary>
        public CommunicationTypeServiceProxy()
            : base("HTTP")
        {
        }

        /// <summary>
        /// svcConfig is the endpoint configuration name looked up in the application configuration.
        /// </summary>
        public CommunicationTypeServiceProxy(string svcConfig)
            : base(svcConfig)
        {
        }

        /// <summary>
        /// Builds the proxy from a binding and address supplied in code, with no configuration
        /// lookup.
        /// </summary>
        public CommunicationTypeServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public CommunicationTypeSet GetSetInfo(CallContext cntx, string filter)
        {
            try
            {
                // ClientBase creates Channel on first access; transport faults and service faults
                // raised by the call both land in the catch below.
                return Channel.GetSetInfo(cntx, filter);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                // Reached only when DelHandleError is set, because HandleError throws otherwise.
                return null;
            }
        }

        public ChangeOpResults<CommunicationTypeUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities)
        {
            try
            {
                return Channel.AddOrUpdateEntities(cntx, set, entities);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities)
        {
            try
            {
                // A void operation has no fallback value, so with DelHandleError set a failure is
                // swallowed once the delegate has run.
                Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
            }
        }

        public OperationResults DeleteEntities(CallContext cntx, CommunicationTypeSet set, CommunicationType[] entities)
        {
            try
            {
                return Channel.DeleteEntities(cntx, set, entities);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public CommunicationTypePageBlock NextPageBlock(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast)
        {
            try
            {
                // A null prevlast is forwarded as null. Otherwise the channel receives the
                // ShallowCopy(false, false) result instead of the caller's instance; reassigning
                // the parameter leaves the caller's variable unchanged.
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<CommunicationType> GetPageItems(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, CommunicationType prevlast)
        {
            try
            {
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                // Select is deferred: the channel call runs now, but StartAutoUpdating is set on
                // each item only while the caller enumerates, and nothing thrown during that
                // enumeration reaches this catch. A null reply makes Select throw
                // ArgumentNullException at once, which is handled here.
                return System.Linq.Enumerable.Select(Channel.GetPageItems(cntx, set, qexpr, prevlast), d =>
                {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public long QueryEntityCount(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr)
        {
            try
            {
                return Channel.QueryEntityCount(cntx, set, qexpr);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                // A handled failure returns 0, the same value as a query with no matches.
                return 0;
            }
        }

        public System.Collections.Generic.IEnumerable<CommunicationType> QueryDatabase(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr)
        {
            try
            {
                return System.Linq.Enumerable.Select(Channel.QueryDatabase(cntx, set, qexpr), d =>
                {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<CommunicationType> QueryDatabaseLimited(CallContext cntx, CommunicationTypeSet set, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                // maxRecords is passed through unchecked; items are flagged lazily, as in
                // QueryDatabase.
                return System.Linq.Enumerable.Select(Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords), d =>
                {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public CommunicationSet MaterializeCommunications(CallContext cntx, CommunicationType entity)
        {
            try
            {
                // entity is dereferenced for ShallowCopy, so a null entity raises
                // NullReferenceException inside the try and is handled like a service failure. The
                // returned CommunicationSet is not flagged.
                return Channel.MaterializeCommunications(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<Communication> MaterializeAllCommunications(CallContext cntx, CommunicationType entity)
        {
            try
            {
                return System.Linq.Enumerable.Select(Channel.MaterializeAllCommunications(cntx, entity.ShallowCopy(false, false)), d =>
                {
                    d.StartAutoUpdating = true;
                    return d;
                });
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public CommunicationType LoadEntityByKey(CallContext cntx, int _ID)
        {
            try
            {
                CommunicationType entity = Channel.LoadEntityByKey(cntx, _ID);
                // A null reply is returned as null without flagging.
                if (entity != null)
                    entity.StartAutoUpdating = true;
                return entity;
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public CommunicationType LoadEntityGraphRecurs(CallContext cntx, int _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            try
            {
                // The loaded graph is returned without setting StartAutoUpdating, unlike
                // LoadEntityByKey.
                return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.List<CommunicationType> LoadEntityByNature(CallContext cntx, int _ID)
        {
            try
            {
                System.Collections.Generic.List<CommunicationType> entities = Channel.LoadEntityByNature(cntx, _ID);
                // ToList forces the Select here, so every item is flagged before return and any
                // exception is caught below; a null list stays null.
                return entities == null ? null : System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(entities, d =>
                {
                    d.StartAutoUpdating = true;
                    return d;
                }));
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public TokenOptions GetNextSorterOps(CallContext cntx, System.Collections.Generic.List<QToken> sorters)
        {
            try
            {
                return Channel.GetNextSorterOps(cntx, sorters);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, string tkstr)
        {
            try
            {
                return Channel.GetNextFilterOps(cntx, qexpr, tkstr);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        private void HandleError(System.Exception ex)
        {
            // Picks between the caller's handler and a throw. The thrown exception carries the
            // fixed message "server exception" and keeps the original as InnerException.
            if (DelHandleError != null)
                DelHandleError(ex);
            else
                throw new System.Exception("server exception", ex);
        }
    }
}
