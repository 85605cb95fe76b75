/*
 * Wraps a WCF client channel for the short message service, so each remote operation is a single
 * call through ClientBase's Channel inside a try/catch. Every failure goes to HandleError. If
 * DelHandleError is set, the exception goes to that delegate and the wrapper then returns null, 0
 * or nothing; otherwise it is rethrown inside a new Exception. Single entity arguments such as
 * prevlast or the entity to materialize from are sent as the result of ShallowCopy(false, false).
 * Many methods set StartAutoUpdating on returned entities: at once for single results and whole
 * trees, but lazily through Select for sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus
{
    /// <summary>
    /// Implements IShortMessageService2 itself, so code written against the interface can take this
    /// proxy in place of a raw channel and still get the error routing and flagging below.
    /// </summary>
    public class ShortMessageServiceProxy : ClientBase<IShortMessageService2>, IShortMessageService2
    {
        /// <summary>
        /// When null, HandleError throws; when set, the delegate gets the exception and the caller
        /// sees a default result instead. So a null or 0 return can mean either an empty answer or
        /// a handled failure, and the delegate must be assigned before the calls it should cover.
        /// </summary>
        public Action<Exception> DelHandleError = null;
        /// <summary>
        /// Uses the client endpoint configuration named "HTTP" from the application configuration;
        /// ClientBase throws at construction if no endpoint with that name is configured.
        /// </summary>
        public ShortMessageServiceProxy() : base("HTTP") { }

        /// <summary>
        /// svcConfig names a client endpoint element in configuration, for when more than one
        /// endpoint is defined.
        /// </summary>
        public ShortMessageServiceProxy(string svcConfig) : base(svcConfig)
        {
        }

        /// <summary>
        /// Builds the client entirely in code from a binding and an address, with no configuration
        /// lookup.
        /// </summary>
        public ShortMessageServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #region Data interactive

        /// <summary>
        /// filter is passed to the service unchanged; null comes back when a failure was absorbed
        /// by DelHandleError.
        /// </summary>
        public ShortMessageSet GetSetInfo(CallContext cntx, string filter)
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

        /// <summary>
        /// The entities array is sent as given, not passed through ShallowCopy as the single entity
        /// arguments elsewhere are. Null on a handled failure, so check it before reading
        /// per-entity results.
        /// </summary>
        public ChangeOpResults<ShortMessageUpdateResult> AddOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities)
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
        /// Returns nothing, so with DelHandleError set a failed enqueue is visible only through the
        /// delegate.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities)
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

        /// <summary>
        /// Null on a handled failure, and entities are sent as given.
        /// </summary>
        public OperationResults DeleteEntities(CallContext cntx, ShortMessageSet set, ShortMessage[] entities)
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
        /// A null prevlast is sent as null; otherwise the ShallowCopy result is sent in its place.
        /// Reassigning the parameter leaves the caller's variable pointing at its own object.
        /// </summary>
        public ShortMessagePageBlock NextPageBlock(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast)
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
        /// Same prevlast handling as NextPageBlock. Select is deferred: StartAutoUpdating is set
        /// only as the caller enumerates, and again on every enumeration, and an exception raised
        /// while enumerating is outside this try and skips HandleError. A null sequence from the
        /// channel makes Select throw ArgumentNullException at once, and that one does reach
        /// HandleError.
        /// </summary>
        public IEnumerable<ShortMessage> GetPageItems(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, ShortMessage prevlast)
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
        /// Returns 0 on a handled failure, the same value as a real empty match: a filter matching
        /// nothing and a dropped connection both give 0 when DelHandleError is set.
        /// </summary>
        public long QueryEntityCount(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr)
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

        /// <summary>
        /// Each item is flagged lazily as it is enumerated, with the same deferred behaviour as
        /// GetPageItems.
        /// </summary>
        public IEnumerable<ShortMessage> QueryDatabase(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr)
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
        /// maxRecords goes to the service unchanged; any limit is applied there, not in this proxy.
        /// </summary>
        public IEnumerable<ShortMessage> QueryDatabaseLimited(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int maxRecords)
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

        /// <summary>
        /// Same 0-on-handled-failure rule as QueryEntityCount.
        /// </summary>
        public long ConstraintQueryEntityCount(CallContext cntx, 
            ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr)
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
        /// Returns the service's array as is, with no flagging; null on a handled failure.
        /// </summary>
        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, ShortMessageSet set, 
            ShortMessageSetConstraints[] cnstSets, QueryExpresion qexpr)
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
        /// Flags the results lazily, as GetPageItems does.
        /// </summary>
        public IEnumerable<ShortMessage> ConstraintQuery(CallContext cntx,
            ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr)
        {
            try
            {
                return (Channel.ConstraintQuery(cntx, set, constraints, qexpr))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// maxRecords passes through, and the results are flagged lazily on enumeration.
        /// </summary>
        public IEnumerable<ShortMessage> ConstraintQueryLimited(CallContext cntx,
            ShortMessageSet set, ShortMessageSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                return (Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// entity must not be null: the ShallowCopy call would throw NullReferenceException, which
        /// is caught and handled like a service fault. A non-null result is flagged at once, and a
        /// null result is returned unflagged.
        /// </summary>
        public Application_ MaterializeApplication_Ref(CallContext cntx, ShortMessage entity)
        {
            try
            {
                Application_ ret = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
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
        /// Same pattern as MaterializeApplication_Ref, returning a ShortMessage.
        /// </summary>
        public ShortMessage MaterializeUpperRef(CallContext cntx, ShortMessage entity)
        {
            try
            {
                ShortMessage ret = Channel.MaterializeUpperRef(cntx, entity.ShallowCopy(false, false));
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
        /// Same pattern as MaterializeApplication_Ref.
        /// </summary>
        public ShortMessageType MaterializeShortMessageTypeRef(CallContext cntx, ShortMessage entity)
        {
            try
            {
                ShortMessageType ret = Channel.MaterializeShortMessageTypeRef(cntx, entity.ShallowCopy(false, false));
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
        /// Same pattern as MaterializeApplication_Ref.
        /// </summary>
        public UserGroup MaterializeUserGroupRef(CallContext cntx, ShortMessage entity)
        {
            try
            {
                UserGroup ret = Channel.MaterializeUserGroupRef(cntx, entity.ShallowCopy(false, false));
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
        /// Same pattern as MaterializeApplication_Ref; the matching MaterializeUser_ToID differs
        /// only in which service operation it calls.
        /// </summary>
        public User MaterializeUser_FromID(CallContext cntx, ShortMessage entity)
        {
            try
            {
                User ret = Channel.MaterializeUser_FromID(cntx, entity.ShallowCopy(false, false));
                if (ret != null) ret.StartAutoUpdating = true;
                return ret;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public User MaterializeUser_ToID(CallContext cntx, ShortMessage entity)
        {
            try
            {
                User ret = Channel.MaterializeUser_ToID(cntx, entity.ShallowCopy(false, false));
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
        /// max and nextId pass through unchanged; the returned collection is not flagged.
        /// </summary>
        public ShortMessageSetConstraintsColl QuerySetConstraints(CallContext cntx, ShortMessageSet set, QueryExpresion qexpr, int max, string nextId)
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
        #endregion //Querying

        #region Nav props

        /// <summary>
        /// Returns the attachment set description without setting StartAutoUpdating, unlike
        /// MaterializeAllShortMessageAttachments, which flags each attachment as it is enumerated.
        /// </summary>
        public ShortMessageAttachmentSet MaterializeShortMessageAttachments(CallContext cntx, ShortMessage entity)
        {
            try
            {
                return Channel.MaterializeShortMessageAttachments(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public IEnumerable<ShortMessageAttachment> MaterializeAllShortMessageAttachments(CallContext cntx, ShortMessage entity)
        {
            try
            {
                return (Channel.MaterializeAllShortMessageAttachments(cntx, entity.ShallowCopy(false, false)))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// The set result is not flagged; compare MaterializeAllShortMessageAudiences.
        /// </summary>
        public ShortMessageAudienceSet MaterializeShortMessageAudiences(CallContext cntx, ShortMessage entity)
        {
            try
            {
                return Channel.MaterializeShortMessageAudiences(cntx, entity.ShallowCopy(false, false));
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences(CallContext cntx, ShortMessage entity)
        {
            try
            {
                return (Channel.MaterializeAllShortMessageAudiences(cntx, entity.ShallowCopy(false, false)))
                    .Select(d => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// The set result is returned unflagged; MaterializeAllShortMessages flags each message
        /// lazily instead.
        /// </summary>
        public ShortMessageSet MaterializeShortMessages(CallContext cntx, ShortMessage entity)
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

        public IEnumerable<ShortMessage> MaterializeAllShortMessages(CallContext cntx, ShortMessage entity)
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
        public ShortMessage LoadEntityByKey(CallContext cntx, string _ID)
        {
            try
            {
                ShortMessage ret = Channel.LoadEntityByKey(cntx, _ID);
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
        /// The returned graph is passed back without StartAutoUpdating being set on any entity in
        /// it.
        /// </summary>
        public ShortMessage LoadEntityGraphRecurs(CallContext cntx, string _ID, 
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
        /// <summary>
        /// Unlike the lazy sequence methods, this checks the channel result for null and
        /// materializes it with ToList. Every entity is therefore flagged before return, and later
        /// enumeration cannot throw from here.
        /// </summary>
        public List<ShortMessage> LoadEntityByNature(CallContext cntx, string _ID)
        {
            try
            {
                var ret = Channel.LoadEntityByNature(cntx, _ID);
                return ret == null ? null : ret.Select(d => { d.StartAutoUpdating = true; return d; }).ToList();
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        /// <summary>
        /// Each root's DataBehind is flagged lazily on enumeration; a root whose DataBehind is null
        /// would throw NullReferenceException then, outside this try.
        /// </summary>
        public IEnumerable<EntityAbs<ShortMessage>> LoadEntitySetRoots(CallContext cntx)
        {
            try
            {
                return (Channel.LoadEntitySetRoots(cntx))
                    .Select(d => { d.DataBehind.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        /// <summary>
        /// node is sent as given, without ShallowCopy; only the returned parent's DataBehind is
        /// flagged.
        /// </summary>
        public EntityAbs<ShortMessage> LoadEntityParent(CallContext cntx, EntityAbs<ShortMessage> node)
        {
            try
            {
                EntityAbs<ShortMessage> ret = Channel.LoadEntityParent(cntx, node);
                if (ret != null) ret.DataBehind.StartAutoUpdating = true;
                return ret;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        /// <summary>
        /// Flags only the direct children's DataBehind, lazily; deeper nodes are not walked, unlike
        /// the hierarchy loaders that use setupTreeNode.
        /// </summary>
        public IEnumerable<EntityAbs<ShortMessage>> LoadEntityChildren(CallContext cntx, EntityAbs<ShortMessage> node)
        {
            try
            {
                return (Channel.LoadEntityChildren(cntx, node))
                    .Select(d => { d.DataBehind.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        /// <summary>
        /// The whole returned tree is flagged by setupTreeNode before it is returned.
        /// </summary>
        public EntityAbs<ShortMessage> LoadEntityFullHierarchyRecurs(CallContext cntx, ShortMessage entity)
        {
            try
            {
                EntityAbs<ShortMessage> entabs = Channel.LoadEntityFullHierarchyRecurs(cntx, entity.ShallowCopy(false, false));
                if (entabs != null)
                    setupTreeNode(entabs);
                return entabs;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        /// <summary>
        /// uplev and lowlev pass through to the service; whatever depth comes back, setupTreeNode
        /// walks all of it.
        /// </summary>
        public EntityAbs<ShortMessage> LoadEntityHierarchyRecurs(CallContext cntx,
            ShortMessage entity, int uplev, int lowlev)
        {
            try
            {
                EntityAbs<ShortMessage> entabs = Channel.LoadEntityHierarchyRecurs(cntx, entity.ShallowCopy(false, false), uplev, lowlev);
                if (entabs != null)
                    setupTreeNode(entabs);
                return entabs;
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }
        /// <summary>
        /// Depth-first recursion that flags this node's DataBehind and then each child's subtree.
        /// For example, a root with two children, one of which has a child of its own, gets the
        /// flag set on four nodes. Recursion depth equals tree depth, and a null DataBehind throws
        /// NullReferenceException into the calling loader's catch.
        /// </summary>
        private void setupTreeNode(EntityAbs<ShortMessage> n)
        {
            n.DataBehind.StartAutoUpdating = true;

            // A null or empty child list ends the recursion at this node.
            if (n.ChildEntities != null && n.ChildEntities.Count > 0)
            {
                foreach (var child in n.ChildEntities)
                    setupTreeNode(child);
            }
        }

        #endregion //Tree operations

        #region MsgData operations

        /// <summary>
        /// Returns the raw bytes from the service as is; null on a handled failure.
        /// </summary>
        public byte[] LoadEntityMsgData(CallContext cntx, string _ID)
        {
            try
            {
                return Channel.LoadEntityMsgData(cntx, _ID);
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns nothing, so a failed update shows only through the delegate or the thrown
        /// exception.
        /// </summary>
        public void UpdateEntityMsgData(CallContext cntx, string _ID, byte[] data)
        {
            try
            {
                Channel.UpdateEntityMsgData(cntx, _ID, data);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        #endregion //MsgData operations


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
        /// qexpr and tkstr pass through unchanged; null on a handled failure.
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
        /// The single failure policy shared by every wrapper in this class.
        /// </summary>
        private void HandleError(Exception ex)
        {
            // With a delegate set, the exception is consumed and control returns to the wrapper's
            // catch, which then returns its default. Without one, a new Exception with the message
            // "server exception" is thrown carrying the original as InnerException, so the fault
            // detail is found there.
            if (DelHandleError != null)
                DelHandleError(ex);
            else
                throw (new Exception("server exception", ex));
        }
    }
}
