/*
 * Client-side WCF proxy for the Communication service contract, built the same way as
 * Application_ServiceProxy. Each method calls the matching Channel operation inside try/catch and
 * routes failures through HandleError and the DelHandleError callback. Besides the create, update,
 * delete, paging and query calls, it adds operations that take CommunicationSetConstraints. It
 * also has loaders that return a single referenced Application_, CommunicationType or User, plus
 * comment load and update calls. Outgoing entities are sent as ShallowCopy(false, false) copies,
 * and returned entities get StartAutoUpdating set to true.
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
    /// Serves as both the ClientBase contract type and the public interface of the proxy.
    /// </summary>
    public class CommunicationServiceProxy : ClientBase<ICommunicationService2>, ICommunicationService2
    {
        /// <summary>
        /// Uses the client endpoint configuration named "HTTP", the same default name as
        /// Application_ServiceProxy.
        /// </summary>
        public CommunicationServiceProxy() : base("HTTP") { }

        public CommunicationServiceProxy(string svcConfig)
            : base(svcConfig)
        {

        }
        public CommunicationServiceProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {

        }
        /// <summary>
        /// Independent of the callback on Application_ServiceProxy, so each proxy instance needs
        /// its own. Without it, failures throw Exception("server exception") wrapping the original.
        /// </summary>
        public Action<System.Exception> DelHandleError = null;


        public CommunicationSet GetSetInfo(CallContext cntx, string filter)
        {
            try
            {
                return Channel.GetSetInfo(cntx, filter);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(CommunicationSet);
            }
        }


        public ChangeOpResults<CommunicationUpdateResult> AddOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities)
        {
            try
            {
                return Channel.AddOrUpdateEntities(cntx, set, entities);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(ChangeOpResults<CommunicationUpdateResult>);
            }
        }

        public void EnqueueNewOrUpdateEntities(CallContext cntx, CommunicationSet set, Communication[] entities)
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

        public OperationResults DeleteEntities(CallContext cntx, CommunicationSet set, Communication[] entities)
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

        public CommunicationPageBlock NextPageBlock(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast)
        {
            try
            {
                // The cursor is handled as in the Application_ proxy: a non-null cursor is copied
                // before sending, and a null one is passed through.
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                return Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(CommunicationPageBlock);
            }
        }
        public IEnumerable<Communication> GetPageItems(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, Communication prevlast)
        {
            try
            {
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                // Items are flagged lazily as the caller enumerates; a null channel result makes
                // Select throw inside the try, and that goes to HandleError.
                return Channel.GetPageItems(cntx, set, qexpr, prevlast).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Communication>);
            }
        }


        public long QueryEntityCount(CallContext cntx, CommunicationSet set, QueryExpresion qexpr)
        {
            try
            {
                return Channel.QueryEntityCount(cntx, set, qexpr);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(long);
            }
        }

        public IEnumerable<Communication> QueryDatabase(CallContext cntx, CommunicationSet set, QueryExpresion qexpr)
        {
            try
            {
                return Channel.QueryDatabase(cntx, set, qexpr).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Communication>);
            }
        }

        public IEnumerable<Communication> QueryDatabaseLimited(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                return Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Communication>);
            }
        }


        /// <summary>
        /// When DelHandleError is set, a handled failure returns 0, indistinguishable from a count
        /// with no matches.
        /// </summary>
        public long ConstraintQueryEntityCount(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr)
        {
            try
            {
                return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(long);
            }
        }

        /// <summary>
        /// The matches array is returned as received; nothing in it is copied or flagged.
        /// </summary>
        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, CommunicationSet set, CommunicationSetConstraints[] cnstSets, QueryExpresion qexpr)
        {
            try
            {
                return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(ConstraintsPtr[]);
            }
        }

        /// <summary>
        /// constraints and qexpr go to the service unchanged; only entity arguments are ever copied
        /// by this proxy.
        /// </summary>
        public IEnumerable<Communication> ConstraintQuery(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr)
        {
            try
            {
                return Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Communication>);
            }
        }

        public IEnumerable<Communication> ConstraintQueryLimited(CallContext cntx, CommunicationSet set, CommunicationSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                return Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(IEnumerable<Communication>);
            }
        }


        public Application_ MaterializeApplication_Ref(CallContext cntx, Communication entity)
        {
            try
            {
                // Reference loaders copy the outgoing entity and flag the single returned entity
                // only when it is non-null. A null entity argument throws inside the try and goes
                // to HandleError.
                var rslt = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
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


        public CommunicationType MaterializeCommunicationTypeRef(CallContext cntx, Communication entity)
        {
            try
            {
                var rslt = Channel.MaterializeCommunicationTypeRef(cntx, entity.ShallowCopy(false, false));
                if (rslt != null)
                    rslt.StartAutoUpdating = true;
                return rslt;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(CommunicationType);
            }
        }


        public User MaterializeUserRef(CallContext cntx, Communication entity)
        {
            try
            {
                var rslt = Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false));
                if (rslt != null)
                    rslt.StartAutoUpdating = true;
                return rslt;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(User);
            }
        }


        /// <summary>
        /// max and nextId are forwarded as-is. The proxy keeps no state between calls, so any
        /// continuation value must come from the caller.
        /// </summary>
        public CommunicationSetConstraintsColl QuerySetConstraints(CallContext cntx, CommunicationSet set, QueryExpresion qexpr, int max, string nextId)
        {
            try
            {
                return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(CommunicationSetConstraintsColl);
            }
        }




        public Communication LoadEntityByKey(CallContext cntx, string _ID)
        {
            try
            {
                var rslt = Channel.LoadEntityByKey(cntx, _ID);
                if (rslt != null)
                    rslt.StartAutoUpdating = true;
                return rslt;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(Communication);
            }
        }


        public Communication LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            try
            {
                return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(Communication);
            }
        }


        public List<Communication> LoadEntityByNature(CallContext cntx, string _ID)
        {
            try
            {
                var rslt = Channel.LoadEntityByNature(cntx, _ID);
                // Materialized with ToList so every item is flagged before return; a null channel
                // result is passed back as null.
                return rslt == null ? null : rslt.Select(d => { d.StartAutoUpdating = true; return d; }).ToList();
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(List<Communication>);
            }
        }


        /// <summary>
        /// Returns null when the call fails and a callback is installed.
        /// </summary>
        public string LoadEntityComment(CallContext cntx, string _ID)
        {
            try
            {
                return Channel.LoadEntityComment(cntx, _ID);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return default(string);
            }
        }


        /// <summary>
        /// Returns nothing, so with DelHandleError set a failed update is reported only to the
        /// callback.
        /// </summary>
        public void UpdateEntityComment(CallContext cntx, string _ID, string data)
        {
            try
            {
                Channel.UpdateEntityComment(cntx, _ID, data);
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
        /// Behaves like the handler in Application_ServiceProxy: it calls the callback when one is
        /// present, and otherwise rethrows the original wrapped with the message "server
        /// exception".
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
