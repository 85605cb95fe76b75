/*
 * Client for the announcement service. Each service method passes its arguments through the
 * ClientBase channel to the operation of the same name on IAnnouncementService2 and returns what
 * comes back. Any exception goes to HandleError, which either passes it to DelHandleError or
 * rethrows it wrapped; when the delegate handles it, the method returns null, 0 or nothing. Entity
 * arguments are sent as ShallowCopy(false, false) copies, and most returned entities get
 * StartAutoUpdating set to true before the caller sees them. The constructor chosen decides
 * whether the endpoint comes from configuration or from code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus {
	public class AnnouncementServiceProxy: ClientBase<IAnnouncementService2>, IAnnouncementService2 {

		/// <summary>
		/// When this is set, exceptions from service calls are handed to it instead of being
		/// rethrown, and the calling method then returns its default value, so callers must be
		/// ready for null or 0 results.
		/// </summary>
		public System.Action<Exception> DelHandleError = null;


		/// <summary>
		/// Uses the client endpoint configuration named "HTTP".
		/// </summary>
		public AnnouncementServiceProxy(): base("HTTP") { }

        public AnnouncementServiceProxy(string svcConfig) : base(svcConfig) { }

        /// <summary>
        /// Builds the channel from a binding and address given in code, not from configuration.
        /// </summary>
        public AnnouncementServiceProxy(Binding binding, EndpointAddress remoteAddress): base(binding, remoteAddress) { }


        public AnnouncementSet GetSetInfo(CallContext cntx, string filter) {
            try {
                return this.Channel.GetSetInfo(cntx, filter);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public ChangeOpResults<AnnouncementUpdateResult> AddOrUpdateEntities(CallContext cntx, AnnouncementSet set, Announcement[] entities) {
            try {
                return this.Channel.AddOrUpdateEntities(cntx, set, entities);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// A void operation, so when DelHandleError handles a failure the caller gets no sign of
        /// it.
        /// </summary>
        public void EnqueueNewOrUpdateEntities(CallContext cntx, AnnouncementSet set, Announcement[] entities) {
            try {
                this.Channel.EnqueueNewOrUpdateEntities(cntx, set, entities);
            }
            catch (Exception ex) {
                this.HandleError(ex);
            }
        }

        public OperationResults DeleteEntities(CallContext cntx, AnnouncementSet set, Announcement[] entities) {
            try {
                return this.Channel.DeleteEntities(cntx, set, entities);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public AnnouncementPageBlock NextPageBlock(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, Announcement prevlast) {
            try {
                // Only the copy is sent, so the caller's own prevlast reference is never replaced;
                // a null prevlast is passed through unchanged.
                if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
                return this.Channel.NextPageBlock(cntx, set, qexpr, prevlast);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public IEnumerable<Announcement> GetPageItems(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, Announcement prevlast) {
            try {
                if (prevlast != null) prevlast = prevlast.ShallowCopy(false, false);
                // Select is lazy: StartAutoUpdating is set on each item only as the caller
                // enumerates, after this try block has exited, so exceptions thrown during that
                // enumeration do not reach HandleError. A null result from the channel makes
                // Select throw here instead, which does go to HandleError.
                return this.Channel.GetPageItems(cntx, set, qexpr, prevlast).Select((d) => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public long QueryEntityCount(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr) {
            try {
                return this.Channel.QueryEntityCount(cntx, set, qexpr);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                // A handled failure returns 0, which the caller cannot tell apart from an empty
                // match.
                return 0;
            }
        }

        public IEnumerable<Announcement> QueryDatabase(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr) {
            try {
                // Same deferred marking as GetPageItems: items are flagged only when enumerated.
                return this.Channel.QueryDatabase(cntx, set, qexpr).Select((d) => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public IEnumerable<Announcement> QueryDatabaseLimited(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, int maxRecords) {
            try {
                return this.Channel.QueryDatabaseLimited(cntx, set, qexpr, maxRecords).Select((d) => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Like QueryEntityCount, a handled failure here also yields 0.
        /// </summary>
        public long ConstraintQueryEntityCount(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints constraints, QueryExpresion qexpr) {
            try {
                return this.Channel.ConstraintQueryEntityCount(cntx, set, constraints, qexpr);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return 0;
            }
        }

        public ConstraintsPtr[] ConstraintsFindMatches(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints[] cnstSets, QueryExpresion qexpr) {
            try {
                return this.Channel.ConstraintsFindMatches(cntx, set, cnstSets, qexpr);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public IEnumerable<Announcement> ConstraintQuery(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints constraints, QueryExpresion qexpr) {
            try {
                return this.Channel.ConstraintQuery(cntx, set, constraints, qexpr).Select((d) => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public IEnumerable<Announcement> ConstraintQueryLimited(CallContext cntx, AnnouncementSet set, AnnouncementSetConstraints constraints, QueryExpresion qexpr, int maxRecords) {
            try {
                return this.Channel.ConstraintQueryLimited(cntx, set, constraints, qexpr, maxRecords).Select((d) => { d.StartAutoUpdating = true; return d; });
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public Application_ MaterializeApplication_Ref(CallContext cntx, Announcement entity) {
        	try {
            	// entity is dereferenced before the call, so a null entity raises
            	// NullReferenceException inside the try and is routed to HandleError. A null
            	// result from the service is returned as is, without the flag.
            	Application_ e = this.Channel.MaterializeApplication_Ref(cntx, entity.ShallowCopy(false, false));
            	if (e != null) e.StartAutoUpdating = true;
            	return e;
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public UserGroup MaterializeUserGroupRef(CallContext cntx, Announcement entity) {
        	try {
            	// Same pattern as MaterializeApplication_Ref: copy the entity out, flag the
            	// returned reference only if it is not null.
            	UserGroup e = this.Channel.MaterializeUserGroupRef(cntx, entity.ShallowCopy(false, false));
            	if (e != null) e.StartAutoUpdating = true;
            	return e;
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public User MaterializeUserRef(CallContext cntx, Announcement entity) {
        	try {
            	User e = this.Channel.MaterializeUserRef(cntx, entity.ShallowCopy(false, false));
            	if (e != null) e.StartAutoUpdating = true;
            	return e;
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public AnnouncementSetConstraintsColl QuerySetConstraints(CallContext cntx, AnnouncementSet set, QueryExpresion qexpr, int max, string nextId) {
            try {
                return this.Channel.QuerySetConstraints(cntx, set, qexpr, max, nextId);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public Announcement LoadEntityByKey(CallContext cntx, String _ID) {
            try {
                // A key with no match gives null, which is returned without touching
                // StartAutoUpdating.
                Announcement e = this.Channel.LoadEntityByKey(cntx, _ID);
                if (e != null) e.StartAutoUpdating = true;
                return e;
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public Announcement LoadEntityGraphRecurs(CallContext cntx, String _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets) {
            try {
                // Unlike LoadEntityByKey, the returned graph is passed back without
                // StartAutoUpdating being set on it.
                return this.Channel.LoadEntityGraphRecurs(cntx, _ID, excludedSets, futherDrillSets);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public List<Announcement> LoadEntityByNature(CallContext cntx, String _ID) {
            try {
                List<Announcement> e = this.Channel.LoadEntityByNature(cntx, _ID);
                // ToList runs the Select at once, inside the try, so every item is flagged before
                // returning and any error during that pass still reaches HandleError; a null list
                // stays null.
                return (e == null) ? null : e.Select((d) => { d.StartAutoUpdating = true; return d; }).ToList();
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public String LoadEntityDescription(CallContext cntx, String _ID) {
            try {
                return this.Channel.LoadEntityDescription(cntx, _ID);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public void UpdateEntityDescription(CallContext cntx, String _ID, String data) {
        	try {
                // Like EnqueueNewOrUpdateEntities, a handled failure is silent to the caller.
                this.Channel.UpdateEntityDescription(cntx, _ID, data);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return;
            }
        }

        public TokenOptions GetNextSorterOps(CallContext cntx, List<QToken> sorters) {
            try {
                return this.Channel.GetNextSorterOps(cntx, sorters);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        public TokenOptions GetNextFilterOps(CallContext cntx, QueryExpresion qexpr, String tkstr) {
            try {
                return this.Channel.GetNextFilterOps(cntx, qexpr, tkstr);
            }
            catch (Exception ex) {
                this.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// If DelHandleError is set it handles the exception and the calling method goes on to
        /// return its default value. Otherwise a new Exception with the message "server exception"
        /// is thrown, with the original as InnerException, so callers must inspect InnerException
        /// for the real fault type.
        /// </summary>
        private void HandleError(Exception ex) {
            if (this.DelHandleError != null)
            	this.DelHandleError(ex);
            else
                throw new Exception("server exception", ex);
        }

    }
}
