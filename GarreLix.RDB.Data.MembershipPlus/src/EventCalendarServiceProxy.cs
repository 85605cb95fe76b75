
/*
 * Client-side WCF proxy for the EventCalendar service: each public method sends its arguments
 * through the ClientBase Channel to the same-named IEventCalendarService2 operation and returns
 * the reply. Returned entity objects are marked StartAutoUpdating = true before the caller uses
 * them. This covers query and constraint-query items, single related entities, load-by-key and
 * load-by-nature results, and materialize-all items. Sets, page blocks, constraint collections and
 * the recursive graph pass through unflagged. Entities sent as cursors or parents go out as
 * ShallowCopy(false, false) results. Every caught exception is routed to HandleError, which either
 * passes it to DelHandleError and lets the method return null or 0, or rethrows it wrapped.
 */
namespace GarreLix.RDB.Data.MembershipPlus
{
    public class EventCalendarServiceProxy : System.ServiceModel.ClientBase<IEventCalendarService2>, IEventCalendarService2
    {
        /// <summary>
        /// Optional error sink. When set, failing methods return null, 0 or nothing after it runs,
        /// so a failure looks like an empty reply. When null, HandleError throws instead.
        /// </summary>
        public System.Action<System.Exception> DelHandleError = null;

        /// <summary>
        /// Binds to the client endpoint configuration named "HTTP", which the application
        /// configuration must define for this contract.
        /// </summary>
        public EventCalendarServiceProxy()
            : base("HTTP")
        {
        }

        /// <summary>
        /// svcConfig names the endpoint configuration to load.
        /// </summary>
        public EventCalendarServiceProxy(string svcConfig)
            : base(svcConfig)
        {
        }

        /// <summary>
        /// Takes binding and address from code, bypassing configuration.
        /// </summary>
        public EventCalendarServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public EventCalendarSet GetSetInfo(CallContext cntx, string filter)
        {
            try
            {
                // Channel is created by ClientBase on first use; both transport and service faults
                // from the call are caught below.
                return Channel.GetSetInfo(cntx, filter);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                // Only reached when DelHandleError is set.
                return null;
            }
        }

        public ChangeOpResults<EventCalendarUpdateResult> AddOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities)
        {
            try
            {
                // The change results are returned as received; nothing in them is flagged.
                return Channel.AddOrUpdateEntities(cntx, set, entities);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public void EnqueueNewOrUpdateEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities)
        {
            try
            {
                Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
            }
            catch (System.Exception ex)
            {
                // With DelHandleError set, a failed enqueue is swallowed after the delegate runs,
                // because there is no return value to signal it.
                HandleError(ex);
            }
        }

        public OperationResults DeleteEntities(CallContext cntx, EventCalendarSet set, EventCalendar[] entities)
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

        public EventCalendarPageBlock NextPageBlock(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast)
        {
            try
            {
                // A null prevlast is forwarded as null. Otherwise the channel gets the
                // ShallowCopy(false, false) result, not the caller's object.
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

        public System.Collections.Generic.IEnumerable<EventCalendar> GetPageItems(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, EventCalendar prevlast)
        {
            try
            {
                if (prevlast != null)
                    prevlast = prevlast.ShallowCopy(false, false);
                // Select is deferred: the service call happens here, but each item's
                // StartAutoUpdating is set only as the caller enumerates, outside this try. A null
                // reply makes Select throw ArgumentNullException immediately, which this catch
                // handles.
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

        public long QueryEntityCount(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr)
        {
            try
            {
                return Channel.QueryEntityCount(cntx, set, qexpr);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                // The 0 fallback equals a genuine empty count.
                return 0;
            }
        }

        public System.Collections.Generic.IEnumerable<EventCalendar> QueryDatabase(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr)
        {
            try
            {
                // Items are flagged lazily on enumeration, as in GetPageItems.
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

        public System.Collections.Generic.IEnumerable<EventCalendar> QueryDatabaseLimited(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                // maxRecords is forwarded without any check here.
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

        public long ConstraintQueryEntityCount(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr)
        {
            try
            {
                // constraints and qexpr are forwarded together; a handled failure yields 0, as in
                // QueryEntityCount.
                return Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return 0;
            }
        }

        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints[] cnstSets, QueryExpresion qexpr)
        {
            try
            {
                // The array of constraint sets is sent in one call. The returned ConstraintsPtr
                // array is not touched.
                return Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<EventCalendar> ConstraintQuery(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr)
        {
            try
            {
                // Same deferred flagging as QueryDatabase, with constraints narrowing the query on
                // the service side.
                return System.Linq.Enumerable.Select(Channel.ConstraintQuery(cntx, set, constraints, qexpr), d =>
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

        public System.Collections.Generic.IEnumerable<EventCalendar> ConstraintQueryLimited(CallContext cntx, EventCalendarSet set, EventCalendarSetConstraints constraints, QueryExpresion qexpr, int maxRecords)
        {
            try
            {
                // Combines constraints with maxRecords; items are flagged lazily.
                return System.Linq.Enumerable.Select(Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords), d =>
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

        public Application_ MaterializeApplication_Ref(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // Fetches the single related entity and flags it only if non-null. A null entity
                // fails in ShallowCopy inside the try and is handled like a service error.
                Application_ related = Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
                if (related != null)
                    related.StartAutoUpdating = true;
                return related;
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public EventType MaterializeEventTypeRef(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // Same pattern for the EventType reference.
                EventType related = Channel.MaterializeEventTypeRef(cntx, entity.ShallowCopy(false, false));
                if (related != null)
                    related.StartAutoUpdating = true;
                return related;
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public UserGroup MaterializeUserGroupRef(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // Same pattern for the UserGroup reference.
                UserGroup related = Channel.MaterializeUserGroupRef(cntx, entity.ShallowCopy(false, false));
                if (related != null)
                    related.StartAutoUpdating = true;
                return related;
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public User MaterializeUser_UserID(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // Calls the operation for the UserID reference, separate from the CreatedUserID
                // one below, though both return a User.
                User related = Channel.MaterializeUser_UserID(cntx, entity.ShallowCopy(false, false));
                if (related != null)
                    related.StartAutoUpdating = true;
                return related;
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public User MaterializeUser_CreatedUserID(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // Calls the CreatedUserID operation; the result is flagged only when non-null.
                User related = Channel.MaterializeUser_CreatedUserID(cntx, entity.ShallowCopy(false, false));
                if (related != null)
                    related.StartAutoUpdating = true;
                return related;
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public EventCalendarSetConstraintsColl QuerySetConstraints(CallContext cntx, EventCalendarSet set, QueryExpresion qexpr, int max, string nextId)
        {
            try
            {
                // max and nextId are forwarded unchanged. The constraint collection comes back
                // unflagged.
                return Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public EventCalendarShareCircleSet MaterializeEventCalendarShareCircles(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // The returned set object is not flagged; only the materialize-all variant flags
                // items.
                return Channel.MaterializeEventCalendarShareCircles(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<EventCalendarShareCircle> MaterializeAllEventCalendarShareCircles(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // Items are flagged lazily as the caller enumerates.
                return System.Linq.Enumerable.Select(Channel.MaterializeAllEventCalendarShareCircles(cntx, entity.ShallowCopy(false, false)), d =>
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

        public NotificationTaskScheduleSet MaterializeNotificationTaskSchedules(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // The schedule set is returned as received.
                return Channel.MaterializeNotificationTaskSchedules(cntx, entity.ShallowCopy(false, false));
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules(CallContext cntx, EventCalendar entity)
        {
            try
            {
                // Deferred flagging, as in MaterializeAllEventCalendarShareCircles.
                return System.Linq.Enumerable.Select(Channel.MaterializeAllNotificationTaskSchedules(cntx, entity.ShallowCopy(false, false)), d =>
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

        public EventCalendar LoadEntityByKey(CallContext cntx, string _ID)
        {
            try
            {
                EventCalendar entity = Channel.LoadEntityByKey(cntx, _ID);
                // The key here is a string; a null reply is returned without flagging.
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

        public EventCalendar LoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
        {
            try
            {
                // The graph is returned without setting StartAutoUpdating.
                return Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public System.Collections.Generic.List<EventCalendar> LoadEntityByNature(CallContext cntx, string _ID)
        {
            try
            {
                System.Collections.Generic.List<EventCalendar> entities = Channel.LoadEntityByNature(cntx, _ID);
                // ToList runs the Select now, so all items are flagged before return; a null reply
                // stays null.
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

        public string LoadEntityDescription(CallContext cntx, string _ID)
        {
            try
            {
                // A handled failure also returns null, so null alone does not show whether the
                // call succeeded.
                return Channel.LoadEntityDescription(cntx, _ID);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
                return null;
            }
        }

        public void UpdateEntityDescription(CallContext cntx, string _ID, string data)
        {
            try
            {
                // With DelHandleError set, a failed update is swallowed after the delegate runs.
                Channel.UpdateEntityDescription(cntx, _ID, data);
            }
            catch (System.Exception ex)
            {
                HandleError(ex);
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
            // Either hands the exception to the caller's delegate or throws a new exception with
            // the fixed message "server exception", keeping the original as InnerException.
            if (DelHandleError != null)
                DelHandleError(ex);
            else
                throw new System.Exception("server exception", ex);
        }
    }
}
