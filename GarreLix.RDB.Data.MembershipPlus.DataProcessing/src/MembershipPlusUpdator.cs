/*
 * Pushes membership data from a source into a remote WCF data service, one entity per Process
 * call, with a separate lazily built proxy for each entity type. Init has to come first. It
 * records the base address that every proxy endpoint is built from and signs in once, and the call
 * context it gets back is passed to every later lookup, field load and save. Each overload follows
 * the same path: build or reuse its proxy, look the entity up on the target by its natural key,
 * then insert, update, or leave the record alone. Role ids are translated through an in-memory map
 * that only role processing fills, so roles have to be processed on the same instance before
 * group-admin roles, user roles and role history.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Copies source entities one at a time into the target data service. Each Process overload
    /// looks up the record by its natural key, adds it when absent, and updates it only when
    /// UpdateChanges reports a difference. Some types are insert-only. Call Init before any Process
    /// call, because Init sets both the base address and the signed-in context that every call
    /// uses.
    /// </summary>
    public class MembershipPlusUpdator : MembershipPlusProcBase
    {
        /// <summary>
        /// Used only as a prefix in log lines to tell targets apart.
        /// </summary>
        private string targetInfo;
        /// <summary>
        /// Base address for all service endpoints. It is set by Init.
        /// </summary>
        private string sinkBaseAddress;
        /// <summary>
        /// No sign-in or proxy creation happens here. An instance built with only this constructor
        /// has no base address yet, so Init must still run before the first Process call.
        /// </summary>
        public MembershipPlusUpdator(string targetName)
        {
            // The target name appears in every log line from this instance.
            this.TargetInfo = targetName;
        }

        /// <summary>
        /// Plain read and write over targetInfo. Changing it partway through a run affects only the
        /// prefix of log lines written afterwards.
        /// </summary>
        public string TargetInfo
        {
            get { return this.targetInfo; }
            set { this.targetInfo = value; }
        }

        /// <summary>
        /// Setting this property directly skips the sign-in that Init performs. A new value reaches
        /// only proxies created after the change, because each proxy keeps the address it was built
        /// with.
        /// </summary>
        public string SinkBaseAddress
        {
            get { return this.sinkBaseAddress; }
            set { this.sinkBaseAddress = value; }
        }

        /// <summary>
        /// Must run before any Process overload. It sets SinkBaseAddress, which every proxy address
        /// is built from, and cntx, which every service call passes. Trailing slashes are trimmed
        /// from the base address so the appended path starts with exactly one slash. A null
        /// baseAddress throws NullReferenceException at TrimEnd. When credentials are omitted, null
        /// is passed on to SignInService.
        /// </summary>
        public void Init(string baseAddress, CallerCredentials credentials = null)
        {
            // Stored before the endpoint is built and before sign-in. If SignInService throws, the
            // address is still kept on the instance, but cntx is not replaced.
            this.SinkBaseAddress = baseAddress;
            // Every proxy in this class, including the sign-in proxy, gets its binding from this
            // same base-class method, so changing that method affects all endpoints at once.
            BasicHttpBinding binding = this. GetServiceBinding();
            // Sign-in goes to the database-level endpoint, MembershipPlusDatabase2.svc, and not to
            // one of the per-set endpoints that the Process overloads use.
            EndpointAddress address = new EndpointAddress(baseAddress.TrimEnd(new[] { '/'}) + "/Services/DataService/MembershipPlus/MembershipPlusDatabase2.svc");
            // This proxy is local to Init and is not kept in a field. Only the context returned by
            // SignInService lives on after the method returns.
            MembershipPlusServiceProxy proxy = new MembershipPlusServiceProxy(binding, address);
            // The context returned by sign-in is shared by all later calls on this instance. Each
            // Process call changes its UpdateSyncTimeStamp flag.
            this.cntx = proxy.SignInService(new CallContext(), credentials);
        }

        public override void Process(Announcement entity, Action<Announcement> GetDependOns, Action<Announcement> LoadDelays)
        {
            // The proxy is created once, on first use, and reused for the life of the instance.
            // SinkBaseAddress must already be set by Init, otherwise TrimEnd throws
            // NullReferenceException.
            if (this.Announcement_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The announcement endpoint is AnnouncementSet2.svc under the trimmed base. Every
                // other overload builds its address the same way, with its own set name in place
                // of AnnouncementSet2.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/AnnouncementSet2.svc");
                this.Announcement_repo = new AnnouncementServiceProxy(binding, address);
            }
            // The local repo and the field Announcement_repo point to the same proxy. The method
            // below uses both names for that one object.
            AnnouncementServiceProxy repo = this.Announcement_repo;
            // LoadDelays runs before the lookup, so the source entity carries its delayed-load
            // fields when UpdateChanges compares it with the stored record.
            LoadDelays.Invoke(entity);
            // Cleared before every call, because the shared context may have been changed
            // elsewhere. Each Process overload sets it to false again.
            this.cntx.UpdateSyncTimeStamp = false;
            // Announcements are matched by ID, so ids must agree on both sides.
            List<Announcement> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            // A null or empty result means the record is absent on the target. Only the first
            // match is ever used.
            if (existing != null && existing.Count > 0)
            {
                // The stored Description is fetched when it was not returned with the record, so
                // that UpdateChanges compares against the stored value.
                if (!existing[0].IsDescriptionLoaded)
                {
                    existing[0].Description = this.Announcement_repo.LoadEntityDescription(this.cntx, existing[0].ID);
                    existing[0].IsDescriptionLoaded = true;
                }
                // Merges the source values into the stored record. IsEntityChanged then decides
                // whether a save is needed.
                existing[0].UpdateChanges(entity);
                // IsEntityChanged is read on the stored record, because UpdateChanges was called
                // on that record and not on the source entity.
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Announcement>> ...");
                    // The stored record, now carrying the merged values, is sent instead of the
                    // source entity. The source entity's IsPersisted flag is therefore not touched
                    // on this path. A new, empty AnnouncementSet is passed with the call.
                    ChangeOpResults<AnnouncementUpdateResult> result = this.Announcement_repo.AddOrUpdateEntities(this.cntx, new AnnouncementSet(), new Announcement[] { existing[0] });
                }
                else
                {
                    // Unchanged records are skipped without a service write and without the
                    // closing log line.
                    return;
                }
            }
            else
            {
                // This branch runs when the lookup returned null or an empty list, which means no
                // announcement with this ID was found on the target.
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Announcement>> ...");
                // Marked as not persisted so that AddOrUpdateEntities treats it as new. It is set
                // back to true only if the call returns without throwing. On an exception the flag
                // stays false.
                entity.IsPersisted = false;
                // The source entity itself is sent, so its ID and field values, including any
                // filled in by LoadDelays, reach the target as they are.
                ChangeOpResults<AnnouncementUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new AnnouncementSet(), new Announcement[] { entity });
                entity.IsPersisted = true;
            }
            // Written after both a successful update and a successful insert. If any service call
            // throws, this line is skipped and the exception propagates to the caller.
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(Application_ entity, Action<Application_> GetDependOns)
        {
            // Same lazy creation as the other overloads. On the first call for this type,
            // SinkBaseAddress must already hold the value set by Init.
            if (this.Application__repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/Application_Set2.svc");
                this.Application__repo = new Application_ServiceProxy(binding, address);
            }
            // This overload takes no LoadDelays callback and loads no deferred fields, so the
            // stored record is compared exactly as the lookup returned it.
            Application_ServiceProxy repo = this.Application__repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Applications are matched by Name, not by id, so a renamed source application is
            // added as a new record.
            List<Application_> existing = repo.LoadEntityByNature(this.cntx, entity.Name);
            if (existing != null && existing.Count > 0)
            {
                // Only the first matching application is merged. Any further records returned for
                // the same Name are ignored.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Application_>> ...");
                    // The stored record keeps its target id, so the update lands on the target's
                    // existing row even when the source and target ids differ.
                    ChangeOpResults<Application_UpdateResult> result = this.Application__repo.AddOrUpdateEntities(this.cntx, new Application_Set(), new Application_[] { existing[0] });
                }
                else
                {
                    // An unchanged application produces no write and no closing log line, only the
                    // cost of the lookup.
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Application_>> ...");
                entity.IsPersisted = false;
                // Because matching is by Name, this insert runs whenever the target has no
                // application with that Name, whatever the source entity's id is.
                ChangeOpResults<Application_UpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new Application_Set(), new Application_[] { entity });
                entity.IsPersisted = true;
            }
            // Reached only after a save, never after the early return for an unchanged record.
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(Communication entity, Action<Communication> GetDependOns, Action<Communication> LoadDelays)
        {
            if (this.Communication_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is CommunicationSet2.svc. The proxy built here is kept for all
                // later Communication calls on this instance.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/CommunicationSet2.svc");
                this.Communication_repo = new CommunicationServiceProxy(binding, address);
            }
            CommunicationServiceProxy repo = this.Communication_repo;
            // LoadDelays runs before the lookup and before cntx is touched, so the deferred values
            // on the source entity are in place before the stored record is compared with it.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. Comment is filled before the comparison.
            List<Communication> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // The stored Comment is loaded first, when it has not been loaded yet, so the
                // comparison sees it.
                if (!existing[0].IsCommentLoaded)
                {
                    // Comment is fetched by the stored record's ID. Under ID matching that ID
                    // equals the source entity's ID.
                    existing[0].Comment = this.Communication_repo.LoadEntityComment(this.cntx, existing[0].ID);
                    existing[0].IsCommentLoaded = true;
                }
                // The comparison covers Comment only after the block above has run, so the
                // deferred field is part of the change check.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Communication>> ...");
                    // The merged stored record is saved. The source entity is left unchanged on
                    // this path.
                    ChangeOpResults<CommunicationUpdateResult> result = this.Communication_repo.AddOrUpdateEntities(this.cntx, new CommunicationSet(), new Communication[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Communication>> ...");
                entity.IsPersisted = false;
                // An absent communication is inserted with the source ID, which keeps later
                // ID-matched runs able to find it.
                ChangeOpResults<CommunicationUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new CommunicationSet(), new Communication[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(CommunicationType entity, Action<CommunicationType> GetDependOns)
        {
            // Lazy creation as elsewhere. The CommunicationTypeSet2.svc address is fixed at first
            // use.
            if (this.CommunicationType_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/CommunicationTypeSet2.svc");
                this.CommunicationType_repo = new CommunicationTypeServiceProxy(binding, address);
            }
            CommunicationTypeServiceProxy repo = this.CommunicationType_repo;
            // The flag is cleared here, as in every overload, before the first service call of
            // this method.
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID, so the source and target must share ids for this type.
            List<CommunicationType> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // Type records have no deferred fields loaded here, so UpdateChanges sees only
                // what LoadEntityByNature returned.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<CommunicationType>> ...");
                    // Only the first record returned for this ID is written back.
                    ChangeOpResults<CommunicationTypeUpdateResult> result = this.CommunicationType_repo.AddOrUpdateEntities(this.cntx, new CommunicationTypeSet(), new CommunicationType[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<CommunicationType>> ...");
                entity.IsPersisted = false;
                // The source entity is inserted as it is. On a later run with the same ID, the
                // lookup finds it and goes to the update branch instead.
                ChangeOpResults<CommunicationTypeUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new CommunicationTypeSet(), new CommunicationType[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(EventCalendar entity, Action<EventCalendar> GetDependOns, Action<EventCalendar> LoadDelays)
        {
            if (this.EventCalendar_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/EventCalendarSet2.svc");
                this.EventCalendar_repo = new EventCalendarServiceProxy(binding, address);
            }
            EventCalendarServiceProxy repo = this.EventCalendar_repo;
            // The source entity's deferred fields are filled before the lookup, so the Description
            // comparison below sees the source's full value.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. The deferred Description is filled before the comparison.
            List<EventCalendar> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                if (!existing[0].IsDescriptionLoaded)
                {
                    // Description is loaded only when the lookup did not already return it, which
                    // saves a call when it is present.
                    existing[0].Description = this.EventCalendar_repo.LoadEntityDescription(this.cntx, existing[0].ID);
                    existing[0].IsDescriptionLoaded = true;
                }
                // Merging happens after Description is in place on both sides.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<EventCalendar>> ...");
                    // The stored calendar, with merged values, is written back through the same
                    // proxy used for the lookup.
                    ChangeOpResults<EventCalendarUpdateResult> result = this.EventCalendar_repo.AddOrUpdateEntities(this.cntx, new EventCalendarSet(), new EventCalendar[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<EventCalendar>> ...");
                entity.IsPersisted = false;
                // An absent calendar is inserted with the source ID and the Description that
                // LoadDelays filled in.
                ChangeOpResults<EventCalendarUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new EventCalendarSet(), new EventCalendar[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(EventCalendarShareCircle entity, Action<EventCalendarShareCircle> GetDependOns)
        {
            if (this.EventCalendarShareCircle_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/EventCalendarShareCircleSet2.svc");
                this.EventCalendarShareCircle_repo = new EventCalendarShareCircleServiceProxy(binding, address);
            }
            EventCalendarShareCircleServiceProxy repo = this.EventCalendarShareCircle_repo;
            // No LoadDelays callback and no deferred-field load exist for this type.
            this.cntx.UpdateSyncTimeStamp = false;
            // The natural key is the pair AssocTypeID and EventID, passed in that order.
            List<EventCalendarShareCircle> existing = repo.LoadEntityByNature(this.cntx, entity.AssocTypeID, entity.EventID);
            if (existing != null && existing.Count > 0)
            {
                // The stored record found by AssocTypeID and EventID is the one merged. Any
                // further matches for the same pair are ignored.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<EventCalendarShareCircle>> ...");
                    // The save sends the stored record, so its target-side identity is kept.
                    ChangeOpResults<EventCalendarShareCircleUpdateResult> result = this.EventCalendarShareCircle_repo.AddOrUpdateEntities(this.cntx, new EventCalendarShareCircleSet(), new EventCalendarShareCircle[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<EventCalendarShareCircle>> ...");
                entity.IsPersisted = false;
                // Inserted when no record exists for the pair. Both key values come from the
                // source entity without any id translation.
                ChangeOpResults<EventCalendarShareCircleUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new EventCalendarShareCircleSet(), new EventCalendarShareCircle[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(EventType entity, Action<EventType> GetDependOns)
        {
            if (this.EventType_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is EventTypeSet2.svc. The proxy is kept in EventType_repo after
                // this first use.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/EventTypeSet2.svc");
                this.EventType_repo = new EventTypeServiceProxy(binding, address);
            }
            EventTypeServiceProxy repo = this.EventType_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. Ids must agree between source and target.
            List<EventType> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // Only the first record for this ID is merged and checked.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<EventType>> ...");
                    ChangeOpResults<EventTypeUpdateResult> result = this.EventType_repo.AddOrUpdateEntities(this.cntx, new EventTypeSet(), new EventType[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<EventType>> ...");
                entity.IsPersisted = false;
                // An absent event type is inserted as sent. Its ID comes from the source.
                ChangeOpResults<EventTypeUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new EventTypeSet(), new EventType[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(MemberCallback entity, Action<MemberCallback> GetDependOns)
        {
            if (this.MemberCallback_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is MemberCallbackSet2.svc. It is built only on the first
                // MemberCallback call.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/MemberCallbackSet2.svc");
                this.MemberCallback_repo = new MemberCallbackServiceProxy(binding, address);
            }
            MemberCallbackServiceProxy repo = this.MemberCallback_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // The key has four parts: ChannelID, HubID, ApplicationID and UserID. All four must
            // match for an update.
            List<MemberCallback> existing = repo.LoadEntityByNature(this.cntx, entity.ChannelID, entity.HubID, entity.ApplicationID, entity.UserID);
            if (existing != null && existing.Count > 0)
            {
                // The merge runs on the first record that matches all four key parts.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<MemberCallback>> ...");
                    // The merged stored record is written back. No id remapping is applied to any
                    // of the four key parts.
                    ChangeOpResults<MemberCallbackUpdateResult> result = this.MemberCallback_repo.AddOrUpdateEntities(this.cntx, new MemberCallbackSet(), new MemberCallback[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<MemberCallback>> ...");
                entity.IsPersisted = false;
                // Inserted with the source values for ChannelID, HubID, ApplicationID and UserID,
                // exactly as used in the lookup.
                ChangeOpResults<MemberCallbackUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new MemberCallbackSet(), new MemberCallback[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(MemberNotification entity, Action<MemberNotification> GetDependOns, Action<MemberNotification> LoadDelays)
        {
            if (this.MemberNotification_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/MemberNotificationSet2.svc");
                this.MemberNotification_repo = new MemberNotificationServiceProxy(binding, address);
            }
            MemberNotificationServiceProxy repo = this.MemberNotification_repo;
            // LoadDelays fills the source entity's deferred fields before either of the stored
            // ones is fetched below.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. Both deferred fields are filled before the comparison.
            List<MemberNotification> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // Both deferred fields, NoticeMsg and NoticeData, are filled before comparing.
                // Each one is loaded only when it is not yet loaded.
                if (!existing[0].IsNoticeMsgLoaded)
                {
                    // Fetched by the stored record's ID, with one service call.
                    existing[0].NoticeMsg = this.MemberNotification_repo.LoadEntityNoticeMsg(this.cntx, existing[0].ID);
                    existing[0].IsNoticeMsgLoaded = true;
                }
                // Checked separately from NoticeMsg, so a found record can cost zero, one or two
                // extra calls before the comparison.
                if (!existing[0].IsNoticeDataLoaded)
                {
                    existing[0].NoticeData = this.MemberNotification_repo.LoadEntityNoticeData(this.cntx, existing[0].ID);
                    existing[0].IsNoticeDataLoaded = true;
                }
                // Both NoticeMsg and NoticeData are in place before this merge, so a difference in
                // either one can mark the record changed.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<MemberNotification>> ...");
                    // The merged stored notification is saved. The source entity is not sent on
                    // this path.
                    ChangeOpResults<MemberNotificationUpdateResult> result = this.MemberNotification_repo.AddOrUpdateEntities(this.cntx, new MemberNotificationSet(), new MemberNotification[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<MemberNotification>> ...");
                entity.IsPersisted = false;
                // A missing notification is inserted with the source ID and both deferred fields
                // as LoadDelays left them.
                ChangeOpResults<MemberNotificationUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new MemberNotificationSet(), new MemberNotification[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!"); 
        }

        public override void Process(MemberNotificationType entity, Action<MemberNotificationType> GetDependOns)
        {
            if (this.MemberNotificationType_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is MemberNotificationTypeSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/MemberNotificationTypeSet2.svc");
                this.MemberNotificationType_repo = new MemberNotificationTypeServiceProxy(binding, address);
            }
            MemberNotificationTypeServiceProxy repo = this.MemberNotificationType_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID, like the other type tables.
            List<MemberNotificationType> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // Only the first match is merged. No deferred fields are loaded for this type.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<MemberNotificationType>> ...");
                    ChangeOpResults<MemberNotificationTypeUpdateResult> result = this.MemberNotificationType_repo.AddOrUpdateEntities(this.cntx, new MemberNotificationTypeSet(), new MemberNotificationType[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<MemberNotificationType>> ...");
                entity.IsPersisted = false;
                // Inserted with the source ID when the lookup returns nothing.
                ChangeOpResults<MemberNotificationTypeUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new MemberNotificationTypeSet(), new MemberNotificationType[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!"); 
        }

        public override void Process(NotificationTaskSchedule entity, Action<NotificationTaskSchedule> GetDependOns)
        {
            if (this.NotificationTaskSchedule_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/NotificationTaskScheduleSet2.svc");
                this.NotificationTaskSchedule_repo = new NotificationTaskScheduleServiceProxy(binding, address);
            }
            NotificationTaskScheduleServiceProxy repo = this.NotificationTaskSchedule_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // The lookup pair is passed as EventID, then NotificationID. No LoadDelays callback
            // exists for this type, so nothing is filled on the source entity first.
            List<NotificationTaskSchedule> existing = repo.LoadEntityByNature(this.cntx, entity.EventID, entity.NotificationID);
            // Insert-only type. A record found by EventID and NotificationID is left as it is, and
            // nothing is logged for it.
            if (existing != null && existing.Count > 0)
            { }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<NotificationTaskSchedule>> ...");
                entity.IsPersisted = false;
                // Unlike the update-capable overloads, this insert is the only write this method
                // can make for a schedule.
                ChangeOpResults<NotificationTaskScheduleUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new NotificationTaskScheduleSet(), new NotificationTaskSchedule[] { entity });
                entity.IsPersisted = true;
                // Logged inside the insert branch, so a schedule that already exists leaves no log
                // line at all.
                log.Info("[" + this.TargetInfo + "] Added/Updated!"); 
            }
        }

        /// <summary>
        /// One static logger is shared by all instances, named after this class.
        /// Messages are told apart by the TargetInfo prefix.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(MembershipPlusUpdator));
        public override void Process(Role entity, Action<Role> GetDependOns, Action<Role> LoadDelays)
        {
            if (this.Role_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is RoleSet2.svc. The same proxy serves both the lookup and the
                // save.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/RoleSet2.svc");
                this.Role_repo = new RoleServiceProxy(binding, address);
            }
            RoleServiceProxy repo = this.Role_repo;
            // Deferred role fields are filled on the source entity first. The parent-id
            // translation below does not depend on them.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // The parent id is looked up in Role_IDMap before the query, so a child role's parent
            // must already have been processed by this instance. Otherwise the Dictionary indexer
            // throws KeyNotFoundException. The natural key on the target is therefore name,
            // application and the target's parent id, never the source's parent id.
            List<Role> existing = repo.LoadEntityByNature(this.cntx, entity.RoleName, entity.ApplicationID, entity.ParentID != null ? this.Role_IDMap[((int)entity.ParentID)] : default(int?));
            // Worked example for the lookup above: a source role with ParentID 3, where role 3 was
            // earlier saved on the target as 15, is looked up with parent 15. A root role with a
            // null ParentID is looked up with a null parent.
            if (existing != null && existing.Count > 0)
            {
                // The source-to-target id pair is recorded before the change check, so even an
                // unchanged role that returns early is mapped for later dependents. Dictionary.Add
                // throws ArgumentException if the same source role id is processed twice on one
                // instance.
                this.Role_IDMap.Add(entity.ID, existing[0].ID);
                // Description is fetched after the map entry is added. If this call throws, the
                // mapping for this role is already recorded.
                if (!existing[0].IsDescriptionLoaded)
                {
                    existing[0].Description = this.Role_repo.LoadEntityDescription(this.cntx, existing[0].ID);
                    existing[0].IsDescriptionLoaded = true;
                }
                // When this merge runs, entity.ParentID still holds the source value, because only
                // the insert branch rewrites it.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Role>> ...");
                    // The stored role is saved. Its target id is unchanged, so the map entry added
                    // above stays correct.
                    ChangeOpResults<RoleUpdateResult> result = this.Role_repo.AddOrUpdateEntities(this.cntx, new RoleSet(), new Role[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<Role>> ...");
                // IsPersisted is cleared before the parent translation. If the map lookup on the
                // next statement throws, the flag stays false.
                entity.IsPersisted = false;
                // The entity itself is rewritten to carry the target's parent id before it is
                // sent, so after this call entity.ParentID no longer holds the source value. A
                // null parent stays null.
                entity.ParentID = entity.ParentID != null ? this.Role_IDMap[((int)entity.ParentID)] : default(int?);
                // The entity now carries the target parent id. Sending it creates the role on the
                // target, which assigns the id read back below.
                ChangeOpResults<RoleUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new RoleSet(), new Role[] { entity });
                // The target assigns the new role's id, so the mapping is read back from the first
                // changed entity in the result. For example, source role 7 saved as target role 42
                // stores 7 -> 42, and later UsersInRole rows with RoleID 7 are written with 42.
                this.Role_IDMap.Add(entity.ID, result.ChangedEntities[0].UpdatedItem.ID);
                // If AddOrUpdateEntities throws, neither the map entry nor IsPersisted = true is
                // reached. Later roles, user roles or role history that refer to this role then
                // fail at their Role_IDMap lookup.
                entity.IsPersisted = true;
            }
            // Logged for roles that were updated or inserted. Unchanged roles return earlier,
            // after their id mapping has already been recorded.
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(ShortMessageAttachment entity, Action<ShortMessageAttachment> GetDependOns, Action<ShortMessageAttachment> LoadDelays)
        {
            if (this.ShortMessageAttachment_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is ShortMessageAttachmentSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/ShortMessageAttachmentSet2.svc");
                this.ShortMessageAttachment_repo = new ShortMessageAttachmentServiceProxy(binding, address);
            }
            ShortMessageAttachmentServiceProxy repo = this.ShortMessageAttachment_repo;
            // LoadDelays fills the source attachment's deferred data before the lookup, so MsgData
            // on both sides can be compared.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. Attachments are compared with their MsgData loaded.
            List<ShortMessageAttachment> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // The deferred MsgData is fetched before UpdateChanges so it takes part in the
                // comparison.
                if (!existing[0].IsMsgDataLoaded)
                {
                    // MsgData for the stored record is fetched by its ID, which under ID matching
                    // is the source ID.
                    existing[0].MsgData = this.ShortMessageAttachment_repo.LoadEntityMsgData(this.cntx, existing[0].ID);
                    existing[0].IsMsgDataLoaded = true;
                }
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessageAttachment>> ...");
                    // The merged stored attachment is saved. The source entity's IsPersisted flag
                    // is not changed here.
                    ChangeOpResults<ShortMessageAttachmentUpdateResult> result = this.ShortMessageAttachment_repo.AddOrUpdateEntities(this.cntx, new ShortMessageAttachmentSet(), new ShortMessageAttachment[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessageAttachment>> ...");
                entity.IsPersisted = false;
                // An absent attachment is inserted with the source ID and the data LoadDelays
                // provided.
                ChangeOpResults<ShortMessageAttachmentUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new ShortMessageAttachmentSet(), new ShortMessageAttachment[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(ShortMessageAudience entity, Action<ShortMessageAudience> GetDependOns)
        {
            if (this.ShortMessageAudience_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is ShortMessageAudienceSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/ShortMessageAudienceSet2.svc");
                this.ShortMessageAudience_repo = new ShortMessageAudienceServiceProxy(binding, address);
            }
            ShortMessageAudienceServiceProxy repo = this.ShortMessageAudience_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Keyed by message and user together. One audience row exists per pair.
            List<ShortMessageAudience> existing = repo.LoadEntityByNature(this.cntx, entity.MsgID, entity.UserID);
            if (existing != null && existing.Count > 0)
            {
                // The first record matching both MsgID and UserID is merged. Neither id is
                // translated.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessageAudience>> ...");
                    ChangeOpResults<ShortMessageAudienceUpdateResult> result = this.ShortMessageAudience_repo.AddOrUpdateEntities(this.cntx, new ShortMessageAudienceSet(), new ShortMessageAudience[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessageAudience>> ...");
                entity.IsPersisted = false;
                // Inserted when no row exists for this message and user pair.
                ChangeOpResults<ShortMessageAudienceUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new ShortMessageAudienceSet(), new ShortMessageAudience[] { entity });
                entity.IsPersisted = true;
            }
            // Reached after a save on either branch. The early return skips it.
            log.Info("[" + this.TargetInfo + "] Added/Updated!");

        }

        public override void Process(ShortMessage entity, Action<ShortMessage> GetDependOns, Action<ShortMessage> LoadDelays)
        {
            if (this.ShortMessage_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/ShortMessageSet2.svc");
                this.ShortMessage_repo = new ShortMessageServiceProxy(binding, address);
            }
            ShortMessageServiceProxy repo = this.ShortMessage_repo;
            // LoadDelays runs before the lookup, so the source message's MsgData is present when
            // it is compared.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. MsgData is loaded only when it is not already present.
            List<ShortMessage> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                if (!existing[0].IsMsgDataLoaded)
                {
                    // Loaded by the stored message's ID, and only when the lookup left MsgData
                    // unloaded.
                    existing[0].MsgData = this.ShortMessage_repo.LoadEntityMsgData(this.cntx, existing[0].ID);
                    existing[0].IsMsgDataLoaded = true;
                }
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessage>> ...");
                    // The merged stored message is written back through ShortMessage_repo, the
                    // same object as repo.
                    ChangeOpResults<ShortMessageUpdateResult> result = this.ShortMessage_repo.AddOrUpdateEntities(this.cntx, new ShortMessageSet(), new ShortMessage[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessage>> ...");
                entity.IsPersisted = false;
                // A new message is inserted with its source ID, and the IsPersisted flag is
                // handled as in the other insert branches.
                ChangeOpResults<ShortMessageUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new ShortMessageSet(), new ShortMessage[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(ShortMessageType entity, Action<ShortMessageType> GetDependOns)
        {
            if (this.ShortMessageType_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is ShortMessageTypeSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/ShortMessageTypeSet2.svc");
                this.ShortMessageType_repo = new ShortMessageTypeServiceProxy(binding, address);
            }
            ShortMessageTypeServiceProxy repo = this.ShortMessageType_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. An unchanged record returns before any write.
            List<ShortMessageType> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // There is no deferred field for this type, so the merge uses the record exactly
                // as looked up.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessageType>> ...");
                    ChangeOpResults<ShortMessageTypeUpdateResult> result = this.ShortMessageType_repo.AddOrUpdateEntities(this.cntx, new ShortMessageTypeSet(), new ShortMessageType[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<ShortMessageType>> ...");
                entity.IsPersisted = false;
                // Inserted with the source ID when no type with that ID exists.
                ChangeOpResults<ShortMessageTypeUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new ShortMessageTypeSet(), new ShortMessageType[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(SignalRHostState entity, Action<SignalRHostState> GetDependOns)
        {
            if (this.SignalRHostState_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is SignalRHostStateSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/SignalRHostStateSet2.svc");
                this.SignalRHostState_repo = new SignalRHostStateServiceProxy(binding, address);
            }
            SignalRHostStateServiceProxy repo = this.SignalRHostState_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Host state is matched by HostName within ApplicationID.
            List<SignalRHostState> existing = repo.LoadEntityByNature(this.cntx, entity.HostName, entity.ApplicationID);
            if (existing != null && existing.Count > 0)
            {
                // The first state found for this HostName and ApplicationID is merged with the
                // source.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<SignalRHostState>> ...");
                    // The stored host state is saved with the merged values.
                    ChangeOpResults<SignalRHostStateUpdateResult> result = this.SignalRHostState_repo.AddOrUpdateEntities(this.cntx, new SignalRHostStateSet(), new SignalRHostState[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<SignalRHostState>> ...");
                entity.IsPersisted = false;
                // A host not yet known for this application is inserted from the source entity.
                ChangeOpResults<SignalRHostStateUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new SignalRHostStateSet(), new SignalRHostState[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(SignalRMessage entity, Action<SignalRMessage> GetDependOns)
        {
            if (this.SignalRMessage_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is SignalRMessageSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/SignalRMessageSet2.svc");
                this.SignalRMessage_repo = new SignalRMessageServiceProxy(binding, address);
            }
            SignalRMessageServiceProxy repo = this.SignalRMessage_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // TimeStamp is the only lookup argument. For example, two source messages with equal
            // TimeStamp values reach the target only once, because the second finds the first.
            List<SignalRMessage> existing = repo.LoadEntityByNature(this.cntx, entity.TimeStamp);
            // Insert-only type keyed by TimeStamp alone. Any stored message with an equal
            // TimeStamp counts as present, and the source record is then skipped.
            if (existing != null && existing.Count > 0)
            { }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<SignalRMessage>> ...");
                entity.IsPersisted = false;
                // No update path exists for this type. The only write is this insert of a message
                // that was not found.
                ChangeOpResults<SignalRMessageUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new SignalRMessageSet(), new SignalRMessage[] { entity });
                entity.IsPersisted = true;
                // Logged only inside the insert branch. Skipped messages write nothing.
                log.Info("[" + this.TargetInfo + "] Added/Updated!"); 
            }
        }

        public override void Process(UserAppMember entity, Action<UserAppMember> GetDependOns, Action<UserAppMember> LoadDelays)
        {
            if (this.UserAppMember_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserAppMemberSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserAppMemberSet2.svc");
                this.UserAppMember_repo = new UserAppMemberServiceProxy(binding, address);
            }
            UserAppMemberServiceProxy repo = this.UserAppMember_repo;
            // Deferred fields on the source membership are filled before the lookup, so Comment
            // and IconImg on both sides can be compared.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Membership is keyed by application and user. The deferred fields below are loaded by
            // that same composite key rather than by a single id.
            List<UserAppMember> existing = repo.LoadEntityByNature(this.cntx, entity.ApplicationID, entity.UserID);
            if (existing != null && existing.Count > 0)
            {
                if (!existing[0].IsCommentLoaded)
                {
                    // Comment is fetched only when the lookup did not return it.
                    existing[0].Comment = this.UserAppMember_repo.LoadEntityComment(this.cntx, existing[0].ApplicationID, existing[0].UserID);
                    existing[0].IsCommentLoaded = true;
                }
                if (!existing[0].IsIconImgLoaded)
                {
                    // IconImg is checked apart from Comment, so a found membership may need zero,
                    // one or two extra service calls before the merge.
                    existing[0].IconImg = this.UserAppMember_repo.LoadEntityIconImg(this.cntx, existing[0].ApplicationID, existing[0].UserID);
                    existing[0].IsIconImgLoaded = true;
                }
                // Both deferred fields are in place at this point, so a change in either one
                // counts toward IsEntityChanged.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserAppMember>> ...");
                    ChangeOpResults<UserAppMemberUpdateResult> result = this.UserAppMember_repo.AddOrUpdateEntities(this.cntx, new UserAppMemberSet(), new UserAppMember[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserAppMember>> ...");
                entity.IsPersisted = false;
                // An absent membership is inserted with the source ApplicationID and UserID,
                // exactly as used in the lookup.
                ChangeOpResults<UserAppMemberUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserAppMemberSet(), new UserAppMember[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserAssociation entity, Action<UserAssociation> GetDependOns, Action<UserAssociation> LoadDelays)
        {
            if (this.UserAssociation_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserAssociationSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserAssociationSet2.svc");
                this.UserAssociation_repo = new UserAssociationServiceProxy(binding, address);
            }
            UserAssociationServiceProxy repo = this.UserAssociation_repo;
            // LoadDelays fills the source association's deferred fields, which includes what is
            // compared with AssocMemo below.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Keyed by FromUserID, ToUserID and TypeID, so the same two users can hold several
            // associations of different types.
            List<UserAssociation> existing = repo.LoadEntityByNature(this.cntx, entity.FromUserID, entity.ToUserID, entity.TypeID);
            if (existing != null && existing.Count > 0)
            {
                if (!existing[0].IsAssocMemoLoaded)
                {
                    // AssocMemo is fetched with the full three-part key, in the same order as the
                    // lookup.
                    existing[0].AssocMemo = this.UserAssociation_repo.LoadEntityAssocMemo(this.cntx, existing[0].FromUserID, existing[0].ToUserID, existing[0].TypeID);
                    existing[0].IsAssocMemoLoaded = true;
                }
                // The merge runs with AssocMemo loaded on the stored record.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserAssociation>> ...");
                    // The merged stored association is written back, keeping its key parts as
                    // found.
                    ChangeOpResults<UserAssociationUpdateResult> result = this.UserAssociation_repo.AddOrUpdateEntities(this.cntx, new UserAssociationSet(), new UserAssociation[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserAssociation>> ...");
                entity.IsPersisted = false;
                // Inserted when no association exists for this FromUserID, ToUserID and TypeID
                // combination.
                ChangeOpResults<UserAssociationUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserAssociationSet(), new UserAssociation[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserAssociationType entity, Action<UserAssociationType> GetDependOns)
        {
            if (this.UserAssociationType_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserAssociationTypeSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserAssociationTypeSet2.svc");
                this.UserAssociationType_repo = new UserAssociationTypeServiceProxy(binding, address);
            }
            UserAssociationTypeServiceProxy repo = this.UserAssociationType_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // The lookup is by ID, so a source type is skipped whenever the target already has a
            // type with that ID, even if its other fields differ.
            List<UserAssociationType> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            // Insert-only type. Existing association types are never updated from the source.
            if (existing != null && existing.Count > 0)
            { }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserAssociationType>> ...");
                entity.IsPersisted = false;
                // The insert is the only write this overload can make.
                ChangeOpResults<UserAssociationTypeUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserAssociationTypeSet(), new UserAssociationType[] { entity });
                entity.IsPersisted = true;
                log.Info("[" + this.TargetInfo + "] Added/Updated!");
            }
        }

        public override void Process(UserAssocInvitation entity, Action<UserAssocInvitation> GetDependOns, Action<UserAssocInvitation> LoadDelays)
        {
            if (this.UserAssocInvitation_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserAssocInvitationSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserAssocInvitationSet2.svc");
                this.UserAssocInvitation_repo = new UserAssocInvitationServiceProxy(binding, address);
            }
            UserAssocInvitationServiceProxy repo = this.UserAssocInvitation_repo;
            // The source invitation's deferred fields are filled before the lookup so that
            // InvitationMessage can be compared.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // An invitation is keyed by the ordered pair FromUserID and ToUserID. A reverse
            // invitation is a different record.
            List<UserAssocInvitation> existing = repo.LoadEntityByNature(this.cntx, entity.FromUserID, entity.ToUserID);
            if (existing != null && existing.Count > 0)
            {
                if (!existing[0].IsInvitationMessageLoaded)
                {
                    // InvitationMessage is loaded by the ordered pair, FromUserID first, in the
                    // same order as the lookup.
                    existing[0].InvitationMessage = this.UserAssocInvitation_repo.LoadEntityInvitationMessage(this.cntx, existing[0].FromUserID, existing[0].ToUserID);
                    existing[0].IsInvitationMessageLoaded = true;
                }
                // The merge runs after InvitationMessage is in place.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserAssocInvitation>> ...");
                    ChangeOpResults<UserAssocInvitationUpdateResult> result = this.UserAssocInvitation_repo.AddOrUpdateEntities(this.cntx, new UserAssocInvitationSet(), new UserAssocInvitation[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserAssocInvitation>> ...");
                entity.IsPersisted = false;
                // An absent invitation is inserted with its source user ids as they are.
                ChangeOpResults<UserAssocInvitationUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserAssocInvitationSet(), new UserAssocInvitation[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserDetail entity, Action<UserDetail> GetDependOns, Action<UserDetail> LoadDelays)
        {
            if (this.UserDetail_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserDetailSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserDetailSet2.svc");
                this.UserDetail_repo = new UserDetailServiceProxy(binding, address);
            }
            UserDetailServiceProxy repo = this.UserDetail_repo;
            // LoadDelays fills the source detail's deferred values before the lookup, so
            // Description and Photo can be compared.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // The lookup is by ApplicationID and UserID, but the deferred Description and Photo
            // are then loaded by the stored record's ID.
            List<UserDetail> existing = repo.LoadEntityByNature(this.cntx, entity.ApplicationID, entity.UserID);
            if (existing != null && existing.Count > 0)
            {
                if (!existing[0].IsDescriptionLoaded)
                {
                    // Description is fetched by the stored record's ID, which can differ from the
                    // source's ID because the lookup used ApplicationID and UserID.
                    existing[0].Description = this.UserDetail_repo.LoadEntityDescription(this.cntx, existing[0].ID);
                    existing[0].IsDescriptionLoaded = true;
                }
                if (!existing[0].IsPhotoLoaded)
                {
                    // Photo is checked separately, so a found detail may need up to two extra
                    // calls before the merge.
                    existing[0].Photo = this.UserDetail_repo.LoadEntityPhoto(this.cntx, existing[0].ID);
                    existing[0].IsPhotoLoaded = true;
                }
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserDetail>> ...");
                    // The merged stored detail is saved and keeps the target's ID.
                    ChangeOpResults<UserDetailUpdateResult> result = this.UserDetail_repo.AddOrUpdateEntities(this.cntx, new UserDetailSet(), new UserDetail[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserDetail>> ...");
                entity.IsPersisted = false;
                // An absent detail is inserted from the source, with the source's ID field as it
                // stands.
                ChangeOpResults<UserDetailUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserDetailSet(), new UserDetail[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserGroupAdminRole entity, Action<UserGroupAdminRole> GetDependOns)
        {
            if (this.UserGroupAdminRole_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserGroupAdminRoleSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserGroupAdminRoleSet2.svc");
                this.UserGroupAdminRole_repo = new UserGroupAdminRoleServiceProxy(binding, address);
            }
            UserGroupAdminRoleServiceProxy repo = this.UserGroupAdminRole_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // The lookup uses the target's role id, because the target stores its own ids. A
            // RoleID missing from Role_IDMap throws KeyNotFoundException here.
            List<UserGroupAdminRole> existing = repo.LoadEntityByNature(this.cntx, entity.GroupID, this.Role_IDMap[entity.RoleID]);
            // Worked example for the lookup: a source RoleID of 7 with the map entry 7 -> 42 is
            // looked up as GroupID together with role 42. GroupID itself is not translated.
            if (existing != null && existing.Count > 0)
            {
                // On this path entity.RoleID still holds the source id when the source entity is
                // passed to UpdateChanges.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroupAdminRole>> ...");
                    // The stored record, which was found under the target role id, is the one
                    // saved.
                    ChangeOpResults<UserGroupAdminRoleUpdateResult> result = this.UserGroupAdminRole_repo.AddOrUpdateEntities(this.cntx, new UserGroupAdminRoleSet(), new UserGroupAdminRole[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroupAdminRole>> ...");
                // IsPersisted is cleared before the RoleID rewrite. The map entry was already
                // resolved during the lookup, so the rewrite uses the same key.
                entity.IsPersisted = false;
                // Only the insert path rewrites entity.RoleID to the target id. The existing
                // record already carries the target id from the lookup.
                entity.RoleID = this.Role_IDMap[entity.RoleID];
                // The entity sent here carries the target role id and the source GroupID.
                ChangeOpResults<UserGroupAdminRoleUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserGroupAdminRoleSet(), new UserGroupAdminRole[] { entity });
                entity.IsPersisted = true;
            }
            // Logged for saves on either branch. An unchanged admin role returns earlier without
            // logging.
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserGroupMember entity, Action<UserGroupMember> GetDependOns)
        {
            if (this.UserGroupMember_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserGroupMemberSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserGroupMemberSet2.svc");
                this.UserGroupMember_repo = new UserGroupMemberServiceProxy(binding, address);
            }
            UserGroupMemberServiceProxy repo = this.UserGroupMember_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Keyed by group and user, with no id remapping. Group ids must therefore agree
            // between source and target.
            List<UserGroupMember> existing = repo.LoadEntityByNature(this.cntx, entity.UserGroupID, entity.UserID);
            if (existing != null && existing.Count > 0)
            {
                // The first membership found for this group and user is merged.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroupMember>> ...");
                    ChangeOpResults<UserGroupMemberUpdateResult> result = this.UserGroupMember_repo.AddOrUpdateEntities(this.cntx, new UserGroupMemberSet(), new UserGroupMember[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroupMember>> ...");
                entity.IsPersisted = false;
                // An absent membership is inserted with the source UserGroupID and UserID
                // unchanged.
                ChangeOpResults<UserGroupMemberUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserGroupMemberSet(), new UserGroupMember[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserGroup entity, Action<UserGroup> GetDependOns, Action<UserGroup> LoadDelays)
        {
            if (this.UserGroup_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserGroupSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserGroupSet2.svc");
                this.UserGroup_repo = new UserGroupServiceProxy(binding, address);
            }
            UserGroupServiceProxy repo = this.UserGroup_repo;
            // The source group's deferred fields are filled before the lookup, so GroupDescription
            // on both sides can be compared.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // Groups are matched by ID, so ids must agree between source and target.
            List<UserGroup> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // GroupDescription is loaded, if needed, before the comparison.
                if (!existing[0].IsGroupDescriptionLoaded)
                {
                    // Fetched by the stored group's ID, which under ID matching equals the source
                    // ID.
                    existing[0].GroupDescription = this.UserGroup_repo.LoadEntityGroupDescription(this.cntx, existing[0].ID);
                    existing[0].IsGroupDescriptionLoaded = true;
                }
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroup>> ...");
                    // The merged stored group is written back.
                    ChangeOpResults<UserGroupUpdateResult> result = this.UserGroup_repo.AddOrUpdateEntities(this.cntx, new UserGroupSet(), new UserGroup[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroup>> ...");
                entity.IsPersisted = false;
                // An absent group is inserted with its source ID. UserGroupMember rows rely on
                // that id, since they are not remapped.
                ChangeOpResults<UserGroupUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserGroupSet(), new UserGroup[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserGroupType entity, Action<UserGroupType> GetDependOns)
        {
            if (this.UserGroupType_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserGroupTypeSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserGroupTypeSet2.svc");
                this.UserGroupType_repo = new UserGroupTypeServiceProxy(binding, address);
            }
            UserGroupTypeServiceProxy repo = this.UserGroupType_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Matched by ID. An unchanged record is skipped.
            List<UserGroupType> existing = repo.LoadEntityByNature(this.cntx, entity.ID);
            if (existing != null && existing.Count > 0)
            {
                // There are no deferred fields for this type, so the merge uses the record as
                // looked up.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroupType>> ...");
                    ChangeOpResults<UserGroupTypeUpdateResult> result = this.UserGroupType_repo.AddOrUpdateEntities(this.cntx, new UserGroupTypeSet(), new UserGroupType[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserGroupType>> ...");
                entity.IsPersisted = false;
                // Inserted with the source ID when the lookup finds nothing.
                ChangeOpResults<UserGroupTypeUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserGroupTypeSet(), new UserGroupType[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserProfile entity, Action<UserProfile> GetDependOns, Action<UserProfile> LoadDelays)
        {
            if (this.UserProfile_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserProfileSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserProfileSet2.svc");
                this.UserProfile_repo = new UserProfileServiceProxy(binding, address);
            }
            UserProfileServiceProxy repo = this.UserProfile_repo;
            // LoadDelays fills the source profile's deferred values before the lookup, so both
            // value fields are present for the comparison.
            LoadDelays.Invoke(entity);
            this.cntx.UpdateSyncTimeStamp = false;
            // A profile value is keyed by PropName within application and user. Both the binary
            // and string values are loaded before comparing, so a change in either one triggers a
            // save.
            List<UserProfile> existing = repo.LoadEntityByNature(this.cntx, entity.PropName, entity.ApplicationID, entity.UserID);
            if (existing != null && existing.Count > 0)
            {
                if (!existing[0].IsBinaryValueLoaded)
                {
                    // BinaryValue is fetched by the stored profile's ID, which can differ from the
                    // source ID because the lookup used PropName, ApplicationID and UserID.
                    existing[0].BinaryValue = this.UserProfile_repo.LoadEntityBinaryValue(this.cntx, existing[0].ID);
                    existing[0].IsBinaryValueLoaded = true;
                }
                if (!existing[0].IsStringValueLoaded)
                {
                    // StringValue is checked apart from BinaryValue, so up to two extra calls may
                    // happen before the merge.
                    existing[0].StringValue = this.UserProfile_repo.LoadEntityStringValue(this.cntx, existing[0].ID);
                    existing[0].IsStringValueLoaded = true;
                }
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserProfile>> ...");
                    // The merged stored profile is saved and keeps its target ID.
                    ChangeOpResults<UserProfileUpdateResult> result = this.UserProfile_repo.AddOrUpdateEntities(this.cntx, new UserProfileSet(), new UserProfile[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserProfile>> ...");
                entity.IsPersisted = false;
                // A profile value not found under this PropName, application and user is inserted
                // from the source.
                ChangeOpResults<UserProfileUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserProfileSet(), new UserProfile[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UserProfileType entity, Action<UserProfileType> GetDependOns)
        {
            if (this.UserProfileType_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserProfileTypeSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserProfileTypeSet2.svc");
                this.UserProfileType_repo = new UserProfileTypeServiceProxy(binding, address);
            }
            UserProfileTypeServiceProxy repo = this.UserProfileType_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // The three lookup arguments are passed as ClrType, SerializationProvider and
            // SerializeType, in that order.
            List<UserProfileType> existing = repo.LoadEntityByNature(this.cntx, entity.ClrType, entity.SerializationProvider, entity.SerializeType);
            // Insert-only type keyed by ClrType, SerializationProvider and SerializeType. A match
            // means nothing is sent.
            if (existing != null && existing.Count > 0)
            { }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UserProfileType>> ...");
                entity.IsPersisted = false;
                // The insert is the only write this overload makes. Matching types are left
                // exactly as stored.
                ChangeOpResults<UserProfileTypeUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserProfileTypeSet(), new UserProfileType[] { entity });
                entity.IsPersisted = true;
                log.Info("[" + this.TargetInfo + "] Added/Updated!"); 
            }
        }

        public override void Process(User entity, Action<User> GetDependOns)
        {
            if (this.User_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UserSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserSet2.svc");
                this.User_repo = new UserServiceProxy(binding, address);
            }
            UserServiceProxy repo = this.User_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // Users are matched by Username. A source user whose name differs from the target's is
            // added as a new user.
            List<User> existing = repo.LoadEntityByNature(this.cntx, entity.Username);
            if (existing != null && existing.Count > 0)
            {
                // The first user found with this Username is merged with the source.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<User>> ...");
                    // The stored user keeps its target id, so a user whose id differs between
                    // source and target is still updated in place.
                    ChangeOpResults<UserUpdateResult> result = this.User_repo.AddOrUpdateEntities(this.cntx, new UserSet(), new User[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<User>> ...");
                entity.IsPersisted = false;
                // An unknown Username is inserted from the source entity, including its source id
                // field.
                ChangeOpResults<UserUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UserSet(), new User[] { entity });
                entity.IsPersisted = true;
            }
            log.Info("[" + this.TargetInfo + "] Added/Updated!");
        }

        public override void Process(UsersInRole entity, Action<UsersInRole> GetDependOns)
        {
            if (this.UsersInRole_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UsersInRoleSet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UsersInRoleSet2.svc");
                this.UsersInRole_repo = new UsersInRoleServiceProxy(binding, address);
            }
            UsersInRoleServiceProxy repo = this.UsersInRole_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // The role part of the key is translated through Role_IDMap. An unmapped RoleID throws
            // KeyNotFoundException before any service call.
            List<UsersInRole> existing = repo.LoadEntityByNature(this.cntx, this.Role_IDMap[entity.RoleID], entity.UserID);
            if (existing != null && existing.Count > 0)
            {
                // On this path entity.RoleID still holds the source id when it is passed to
                // UpdateChanges.
                existing[0].UpdateChanges(entity);
                if (existing[0].IsEntityChanged)
                {
                    // User_AdminID is copied onto the stored record only when UpdateChanges found
                    // some other difference. If nothing else changed, the method returns without
                    // writing it.
                    existing[0].User_AdminID = entity.User_AdminID;
                    log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UsersInRole>> ...");
                    // The saved record is the stored one, which was found under the target role
                    // id.
                    ChangeOpResults<UsersInRoleUpdateResult> result = this.UsersInRole_repo.AddOrUpdateEntities(this.cntx, new UsersInRoleSet(), new UsersInRole[] { existing[0] });
                }
                else
                {
                    return;
                }
            }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UsersInRole>> ...");
                // The same RoleID was already resolved for the lookup above, so the rewrite below
                // finds its map entry.
                entity.IsPersisted = false;
                // The insert path replaces the source role id with the target id on the entity
                // before sending it.
                entity.RoleID = this.Role_IDMap[entity.RoleID];
                // Worked example: source RoleID 7 with the map entry 7 -> 42 is sent as RoleID 42,
                // and UserID is sent unchanged.
                ChangeOpResults<UsersInRoleUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UsersInRoleSet(), new UsersInRole[] { entity });
                entity.IsPersisted = true;
            }
            // Logged after either save. An unchanged user role returns earlier without logging.
            log.Info("[" + this.TargetInfo + "] Added/Updated!"); 
        }

        public override void Process(UsersRoleHistory entity, Action<UsersRoleHistory> GetDependOns)
        {
            if (this.UsersRoleHistory_repo == null)
            {
                BasicHttpBinding binding = this. GetServiceBinding();
                // The endpoint is UsersRoleHistorySet2.svc.
                EndpointAddress address = new EndpointAddress(this.SinkBaseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UsersRoleHistorySet2.svc");
                this.UsersRoleHistory_repo = new UsersRoleHistoryServiceProxy(binding, address);
            }
            UsersRoleHistoryServiceProxy repo = this.UsersRoleHistory_repo;
            this.cntx.UpdateSyncTimeStamp = false;
            // The history key includes the mapped role id, so roles must be synchronised before
            // role history. The same RoleID is looked up again on insert, and both lookups must
            // resolve.
            List<UsersRoleHistory> existing = repo.LoadEntityByNature(this.cntx, entity.ChangeDate, this.Role_IDMap[entity.RoleID], entity.UserID);
            // ChangeDate is part of the key, so a history entry for the same role and user at a
            // different ChangeDate is a separate record and gets inserted.
            if (existing != null && existing.Count > 0)
            { }
            else
            {
                log.Info("[" + this.TargetInfo + "] Adding/updating entity of type <<UsersRoleHistory>> ...");
                entity.IsPersisted = false;
                // The insert writes the target's role id into the entity. Existing history rows
                // are never changed.
                entity.RoleID = this.Role_IDMap[entity.RoleID];
                // The entity sent here has the target role id and the source ChangeDate and
                // UserID.
                ChangeOpResults<UsersRoleHistoryUpdateResult> result = repo.AddOrUpdateEntities(this.cntx, new UsersRoleHistorySet(), new UsersRoleHistory[] { entity });
                entity.IsPersisted = true;
                // Logged only inside the insert branch. An existing history row produces no log
                // line.
                log.Info("[" + this.TargetInfo + "] Added/Updated!");
            }
        }

        /// <summary>
        /// Proxies start as null and are created lazily by their Process overload. Each one keeps
        /// the address that was built from SinkBaseAddress at first use. Later changes to
        /// SinkBaseAddress do not affect proxies that already exist.
        /// </summary>
        private AnnouncementServiceProxy Announcement_repo = null;
        private Application_ServiceProxy Application__repo = null;
        private CommunicationServiceProxy Communication_repo = null;
        private CommunicationTypeServiceProxy CommunicationType_repo = null;
        private EventCalendarServiceProxy EventCalendar_repo = null;
        private EventCalendarShareCircleServiceProxy EventCalendarShareCircle_repo = null;
        private EventTypeServiceProxy EventType_repo = null;
        private MemberCallbackServiceProxy MemberCallback_repo = null;
        private MemberNotificationServiceProxy MemberNotification_repo = null;
        private MemberNotificationTypeServiceProxy MemberNotificationType_repo = null;
        private NotificationTaskScheduleServiceProxy NotificationTaskSchedule_repo = null;
        /// <summary>
        /// Role_repo is the only proxy whose overload also writes to Role_IDMap, both on insert and
        /// when a role is found.
        /// </summary>
        private RoleServiceProxy Role_repo = null;
        /// <summary>
        /// Maps source role ids to target role ids. Only Process(Role) fills it.
        /// Process(UserGroupAdminRole), Process(UsersInRole) and Process(UsersRoleHistory) read it
        /// with the indexer, so every role they reference must be processed first on the same
        /// instance.
        /// </summary>
        private Dictionary<int, int> Role_IDMap = new Dictionary<int, int>();
        /// <summary>
        /// The remaining proxy fields follow the same lazy pattern. Each stays null until the first
        /// Process call for its entity type.
        /// </summary>
        private ShortMessageAttachmentServiceProxy ShortMessageAttachment_repo = null;
        private ShortMessageAudienceServiceProxy ShortMessageAudience_repo = null;
        private ShortMessageServiceProxy ShortMessage_repo = null;
        private ShortMessageTypeServiceProxy ShortMessageType_repo = null;
        private SignalRHostStateServiceProxy SignalRHostState_repo = null;
        private SignalRMessageServiceProxy SignalRMessage_repo = null;
        private UserAppMemberServiceProxy UserAppMember_repo = null;
        private UserAssociationServiceProxy UserAssociation_repo = null;
        private UserAssociationTypeServiceProxy UserAssociationType_repo = null;
        private UserAssocInvitationServiceProxy UserAssocInvitation_repo = null;
        private UserDetailServiceProxy UserDetail_repo = null;
        private UserGroupAdminRoleServiceProxy UserGroupAdminRole_repo = null;
        private UserGroupMemberServiceProxy UserGroupMember_repo = null;
        private UserGroupServiceProxy UserGroup_repo = null;
        private UserGroupTypeServiceProxy UserGroupType_repo = null;
        private UserProfileServiceProxy UserProfile_repo = null;
        private UserProfileTypeServiceProxy UserProfileType_repo = null;
        private UserServiceProxy User_repo = null;
        private UsersInRoleServiceProxy UsersInRole_repo = null;
        private UsersRoleHistoryServiceProxy UsersRoleHistory_repo = null;

    }
}
