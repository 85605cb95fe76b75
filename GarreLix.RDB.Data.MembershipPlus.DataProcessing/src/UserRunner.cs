/*
 * Walks every User record held by a remote data service, hands each one to the visitor's entity
 * processor, and tells the runners of each dependent entity set which user keys have related rows.
 * The expected call order is InitDependencies, then InitSetSummary to fix the filtered total, then
 * StartProcess, then SummarizeState. Records come either from one query or from a lazy paged
 * enumeration, so loading and processing interleave. The loaded, processed and total counters
 * mirror their changes into the shared MembershipPlusVisitor, which also receives state and
 * percentage progress events. All child runners are taken from that visitor rather than owned
 * here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using GarreLix.RDB.Data.MembershipPlus.DataProcessing;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    class UserRunner : IDataSetRunner
    {
        #region Public_Members

        /// <summary>
        /// Page size used for paged loading, and the count above which StartProcess switches from a
        /// single query to paging; defaults to 50.
        /// </summary>
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        /// <summary>
        /// The setter adds the difference to the visitor's total rather than overwriting it.
        /// Several runners can therefore share one aggregate; e.g. a total going from 100 to 120
        /// adds 20 to OpContext.TotalEntities.
        /// </summary>
        public long TotalEntities
        {
            get { return _totalEntities; }
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value;
            }
        }

        /// <summary>
        /// Only a real change is pushed into the visitor, as a delta, so assigning the current
        /// value leaves the shared count untouched.
        /// </summary>
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += (value - _loadedEntities);

                    _loadedEntities = value;
                }
            }
        }

        /// <summary>
        /// Mirrors into the visitor exactly like LoadedEntities, as a delta and only when the value
        /// changes.
        /// </summary>
        public long ProcessedEntities
        {
            get { return _processedEntities; }
            private set
            {
                if (_processedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.ProcessedEntities += (value - _processedEntities);

                    _processedEntities = value;
                }
            }
        }

        public MembershipPlusVisitor OpContext { get; private set; }

        /// <summary>
        /// Reads and writes the visitor's user filter directly, so any list set here is shared with
        /// the visitor and other readers of it.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get { return OpContext.UserFilter; }
            set { OpContext.UserFilter = value; }
        }

        /// <summary>
        /// Service proxy built by InitDependencies and cleared by SummarizeState; it must be
        /// rebuilt before another run.
        /// </summary>
        public UserServiceProxy repo { get; private set; }

        public CallContext cntx { get; private set; }


        /// <summary>
        /// Minimum rise in percent between two progress events, taken from the visitor's
        /// PercentageQuanta.
        /// </summary>
        private double percent_threshold { get { return OpContext.PercentageQuanta; } }

        public AnnouncementRunner AnnouncementEnum { get { return OpContext.AnnouncementEnum; } }

        public CommunicationRunner CommunicationEnum { get { return OpContext.CommunicationEnum; } }

        public EventCalendarRunner EventCalendar_UserIDEnum { get { return OpContext.EventCalendarEnum; } }

        /// <summary>
        /// Returns the same runner as EventCalendar_UserIDEnum, so both names reach one instance.
        /// The other paired From/To, UserID/AdminID and UserID/OperatorID properties below work the
        /// same way.
        /// </summary>
        public EventCalendarRunner EventCalendar_CreatedUserIDEnum { get { return OpContext.EventCalendarEnum; } }

        public MemberNotificationRunner MemberNotificationEnum { get { return OpContext.MemberNotificationEnum; } }

        public NotificationTaskScheduleRunner NotificationTaskScheduleEnum { get { return OpContext.NotificationTaskScheduleEnum; } }

        public ShortMessageAudienceRunner ShortMessageAudienceEnum { get { return OpContext.ShortMessageAudienceEnum; } }

        public ShortMessageRunner ShortMessage_FromIDEnum { get { return OpContext.ShortMessageEnum; } }

        public ShortMessageRunner ShortMessage_ToIDEnum { get { return OpContext.ShortMessageEnum; } }

        public UserAppMemberRunner UserAppMemberEnum { get { return OpContext.UserAppMemberEnum; } }

        public UserAssociationRunner UserAssociation_FromUserIDEnum { get { return OpContext.UserAssociationEnum; } }

        public UserAssociationRunner UserAssociation_ToUserIDEnum { get { return OpContext.UserAssociationEnum; } }

        public UserAssocInvitationRunner UserAssocInvitation_FromUserIDEnum { get { return OpContext.UserAssocInvitationEnum; } }

        public UserAssocInvitationRunner UserAssocInvitation_ToUserIDEnum { get { return OpContext.UserAssocInvitationEnum; } }

        public UserDetailRunner UserDetailEnum { get { return OpContext.UserDetailEnum; } }

        public UserGroupMemberRunner UserGroupMemberEnum { get { return OpContext.UserGroupMemberEnum; } }

        public UserProfileRunner UserProfileEnum { get { return OpContext.UserProfileEnum; } }

        public UsersInRoleRunner UsersInRole_UserIDEnum { get { return OpContext.UsersInRoleEnum; } }

        public UsersInRoleRunner UsersInRole_AdminIDEnum { get { return OpContext.UsersInRoleEnum; } }

        public UsersRoleHistoryRunner UsersRoleHistory_UserIDEnum { get { return OpContext.UsersRoleHistoryEnum; } }

        public UsersRoleHistoryRunner UsersRoleHistory_OperatorIDEnum { get { return OpContext.UsersRoleHistoryEnum; } }
        #endregion

        #region Public_Methods
        /// <summary>
        /// Must run before InitSetSummary and StartProcess, since both use repo and OpContext set
        /// here. It also rearms StartProcess by clearing _StartVisited, and passes the same
        /// context, visitor and address on to every child runner.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            // Counter writes below must reach the visitor again after a SummarizeState reset.
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;

            var _binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed so the service path joins the base address with a
            // single slash.
            var _address = new EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/UserSet2.svc");
            repo = new UserServiceProxy(_binding, _address);

            // Resets run counters as deltas into the visitor; TotalEntities is left as it was.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            _StartVisited = false;

            AnnouncementEnum.InitDependencies(ccntxt, visitor, baseAddress);
            CommunicationEnum.InitDependencies(ccntxt, visitor, baseAddress);
            EventCalendar_UserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            EventCalendar_CreatedUserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            MemberNotificationEnum.InitDependencies(ccntxt, visitor, baseAddress);
            NotificationTaskScheduleEnum.InitDependencies(ccntxt, visitor, baseAddress);
            ShortMessageAudienceEnum.InitDependencies(ccntxt, visitor, baseAddress);
            ShortMessage_FromIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            ShortMessage_ToIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserAppMemberEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserAssociation_FromUserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserAssociation_ToUserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserAssocInvitation_FromUserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserAssocInvitation_ToUserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserDetailEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserGroupMemberEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserProfileEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UsersInRole_UserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UsersInRole_AdminIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UsersRoleHistory_UserIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UsersRoleHistory_OperatorIDEnum.InitDependencies(ccntxt, visitor, baseAddress);
            // Reports Idle with whatever TotalEntities holds now. InitSetSummary has not
            // run yet at this point.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.User, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }
        #endregion

        #region Private_Methods

        /// <summary>
        /// Builds a fresh query that orders by ID ascending with an empty filter list. Each caller
        /// gets its own lists and may add filter tokens without touching other queries.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion qe = new QueryExpresion();
            qe.OrderTks = new List<QToken>();
            qe.FilterTks = new List<QToken>();
            qe.OrderTks.Add(new QToken { TkName = "ID" });
            qe.OrderTks.Add(new QToken { TkName = "asc" });

            return qe;
        }

        /// <summary>
        /// Lazy iterator: each page is requested only when the caller's foreach needs more items.
        /// LoadedEntities and load progress therefore advance a page at a time while processing
        /// runs. The total parameter is not read; percentages use TotalEntities.
        /// </summary>
        private IEnumerable<User> PagedEntityEnum(CallContext cntx, long total)
        {
            QueryExpresion qel = null;
            UserPage page_prev = null;
            UserPageBlock page_blk = null;
            int i;
            UserPage page;
            double percent;

            qel = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qel.FilterTks.AddRange(CurrFilter);

            // Pages hold DataEntityBlockSize items and each server round trip returns a block of
            // 10 page descriptors. With the default 50, one block covers up to 500 users.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            page_prev = null;
            // The first block is asked for with a null key, meaning from the start of the ID
            // order.
            page_blk = this.repo.NextPageBlock(cntx, _set, qel, null);

            do
            {
                // A non-null result is expected, otherwise exception is thrown at
                // the server-side
                for (i = 0; i < page_blk.Pages.Length; i++)
                {
                    page = page_blk.Pages[i];
                    // Check for sentinel Page, client must honor a sentinel result wherever available
                    if (i != 0 || page.LastItem != null)
                    {
                        // Items are requested after the last item of the previous fetched page,
                        // which works because the query is ordered by ID. Only the very first page
                        // of the run starts from null.
                        page.Items = repo.GetPageItems(cntx, _set, qel, page_prev == null ? null : page_prev.Items[page_prev.Items.Count - 1]).ToList();
                        LoadedEntities += page.Items.Count;
                        // E.g. TotalEntities 200, threshold 5: after the first 50 users percent is
                        // 25, which exceeds 0 by more than 5, so an event is sent and 25 becomes
                        // the new baseline. Reaching the full total always reports.
                        percent = (100.0 * LoadedEntities) / TotalEntities;
                        if (percent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                        {
                            OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.User, IsLoadEvent = true, DonePercent = percent });
                            prev_loadpercent = percent;
                        }

                        foreach (var item in page.Items)
                        {
                            yield return item;
                        }

                        // Remembered so the next page and next block continue after its last item.
                        page_prev = page;
                    }
                }

                // Prepare for next iteration
                if (page_blk.IsLastBlock)
                    break;

                // Retrieve New block
                page_blk = this.repo.NextPageBlock(cntx, _set, qel, page_prev.Items[page_prev.Items.Count - 1]);
                // Ends the enumeration when the server returns no further block or an empty one,
                // even if IsLastBlock was false.
                if (page_blk == null || page_blk.Pages.Length == 0)
                    break;

                // In debug builds, checks that the block holds as many pages as it declares.
                Debug.Assert(page_blk.Pages.Length == page_blk.BlockCount);
            } while (true);
        }

        internal void BuildDependOns(User item)
        {

        }

        /// <summary>
        /// InitSetSummary
        /// 
        /// Use User RunnerSet root item details to configure self
        /// </summary>
        public void InitSetSummary()
        {
            // Unlike the other queries, the filter list itself is assigned rather than copied, so
            // qe shares the visitor's filter list.
            QueryExpresion qe = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qe.FilterTks = CurrFilter;

            // The filtered count becomes TotalEntities, the base for every percentage and the Done
            // check in SummarizeState.
            TotalEntities = repo.QueryEntityCount(cntx, _set, qe);
        }

        // Initiate Process Actions
        public void StartProcess()
        {
            // Makes the call idempotent until InitDependencies clears the flag; SummarizeState
            // does not clear it.
            if (_StartVisited)
                return;

            _StartVisited = true;

            // With an empty filtered set, no Processing state is sent; both processing and loading
            // are reported as 100% at once.
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.User, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.User, IsLoadEvent = false, DonePercent = 100 });
                OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.User, IsLoadEvent = true, DonePercent = 100 });
            }

            // Every child runner is summarized and started before any user is processed, so all
            // are ready when user keys are announced to them below.
            AnnouncementEnum.InitSetSummary();
            AnnouncementEnum.StartProcess();
            CommunicationEnum.InitSetSummary();
            CommunicationEnum.StartProcess();
            EventCalendar_UserIDEnum.InitSetSummary();
            EventCalendar_UserIDEnum.StartProcess();
            EventCalendar_CreatedUserIDEnum.InitSetSummary();
            EventCalendar_CreatedUserIDEnum.StartProcess();
            MemberNotificationEnum.InitSetSummary();
            MemberNotificationEnum.StartProcess();
            NotificationTaskScheduleEnum.InitSetSummary();
            NotificationTaskScheduleEnum.StartProcess();
            ShortMessageAudienceEnum.InitSetSummary();
            ShortMessageAudienceEnum.StartProcess();
            ShortMessage_FromIDEnum.InitSetSummary();
            ShortMessage_FromIDEnum.StartProcess();
            ShortMessage_ToIDEnum.InitSetSummary();
            ShortMessage_ToIDEnum.StartProcess();
            UserAppMemberEnum.InitSetSummary();
            UserAppMemberEnum.StartProcess();
            UserAssociation_FromUserIDEnum.InitSetSummary();
            UserAssociation_FromUserIDEnum.StartProcess();
            UserAssociation_ToUserIDEnum.InitSetSummary();
            UserAssociation_ToUserIDEnum.StartProcess();
            UserAssocInvitation_FromUserIDEnum.InitSetSummary();
            UserAssocInvitation_FromUserIDEnum.StartProcess();
            UserAssocInvitation_ToUserIDEnum.InitSetSummary();
            UserAssocInvitation_ToUserIDEnum.StartProcess();
            UserDetailEnum.InitSetSummary();
            UserDetailEnum.StartProcess();
            UserGroupMemberEnum.InitSetSummary();
            UserGroupMemberEnum.StartProcess();
            UserProfileEnum.InitSetSummary();
            UserProfileEnum.StartProcess();
            UsersInRole_UserIDEnum.InitSetSummary();
            UsersInRole_UserIDEnum.StartProcess();
            UsersInRole_AdminIDEnum.InitSetSummary();
            UsersInRole_AdminIDEnum.StartProcess();
            UsersRoleHistory_UserIDEnum.InitSetSummary();
            UsersRoleHistory_UserIDEnum.StartProcess();
            UsersRoleHistory_OperatorIDEnum.InitSetSummary();
            UsersRoleHistory_OperatorIDEnum.StartProcess();
            // Process downstream items
            var total_entities = repo.QueryEntityCount(cntx, this._set, null);
            log.Info("[[StartProcess]] Root entities of type <<User>>, " + total_entities + " found ...");
            // With no users at all, Idle is still reported so the set's state is closed.
            if (total_entities == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.User, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
                return;
            }

            IEnumerable<User> items;
            double percent;
            // E.g. with block size 50, 120 users go through PagedEntityEnum while 40 are loaded by
            // one query.
            if (total_entities > DataEntityBlockSize)
                items = PagedEntityEnum(cntx, total_entities);
            else
            {
                QueryExpresion qe = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    qe.FilterTks.AddRange(CurrFilter);
                // ToList forces the single query now, so LoadedEntities and the load event are
                // settled before processing starts.
                var loaded = repo.QueryDatabase(cntx, this._set, qe).ToList();
                items = loaded;
                LoadedEntities += loaded.Count;
                percent = (100.0 * LoadedEntities) / TotalEntities;
                // Also reports when percent fell below the last reported value, which resets the
                // baseline downward.
                if (percent < prev_loadpercent || percent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.User, IsLoadEvent = true, DonePercent = percent });
                    prev_loadpercent = percent;
                }
            }

            foreach (var item in items)
            {
                // Values are normalized only when a processor is set; the processor's callback is
                // a no-op. The counters still advance without one.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item, e => { });
                }

                // Progress is checked per user. After a full single-query load LoadedEntities
                // equals TotalEntities, so every user then sends an event.
                ProcessedEntities = ProcessedEntities + 1;
                percent = (100.0 * ProcessedEntities) / TotalEntities;
                if (percent < prev_percent || percent - prev_percent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.User, DonePercent = percent });
                    prev_percent = percent;
                }
                //---! Materialize N Dependent Set(s)

                if (AnnouncementEnum.GetEntityCount(repo.MaterializeAnnouncements(cntx, item)) > 0)
                    AnnouncementEnum.UserRefKeyAvailable(item.ID);
                if (CommunicationEnum.GetEntityCount(repo.MaterializeCommunications(cntx, item)) > 0)
                    CommunicationEnum.UserRefKeyAvailable(item.ID);
                if (EventCalendar_UserIDEnum.GetEntityCount(repo.MaterializeEventCalendar_UserIDs(cntx, item)) > 0)
                    EventCalendar_UserIDEnum.User_UserIDKeyAvailable(item.ID);
                if (EventCalendar_CreatedUserIDEnum.GetEntityCount(repo.MaterializeEventCalendar_CreatedUserIDs(cntx, item)) > 0)
                    EventCalendar_CreatedUserIDEnum.User_CreatedUserIDKeyAvailable(item.ID);
                if (MemberNotificationEnum.GetEntityCount(repo.MaterializeMemberNotifications(cntx, item)) > 0)
                    MemberNotificationEnum.UserRefKeyAvailable(item.ID);
                if (NotificationTaskScheduleEnum.GetEntityCount(repo.MaterializeNotificationTaskSchedules(cntx, item)) > 0)
                    NotificationTaskScheduleEnum.UserRefKeyAvailable(item.ID);
                if (ShortMessageAudienceEnum.GetEntityCount(repo.MaterializeShortMessageAudiences(cntx, item)) > 0)
                    ShortMessageAudienceEnum.UserRefKeyAvailable(item.ID);
                if (ShortMessage_FromIDEnum.GetEntityCount(repo.MaterializeShortMessage_FromIDs(cntx, item)) > 0)
                    ShortMessage_FromIDEnum.User_FromIDKeyAvailable(item.ID);
                if (ShortMessage_ToIDEnum.GetEntityCount(repo.MaterializeShortMessage_ToIDs(cntx, item)) > 0)
                    ShortMessage_ToIDEnum.User_ToIDKeyAvailable(item.ID);
                if (UserAppMemberEnum.GetEntityCount(repo.MaterializeUserAppMembers(cntx, item)) > 0)
                    UserAppMemberEnum.UserRefKeyAvailable(item.ID);
                if (UserAssociation_FromUserIDEnum.GetEntityCount(repo.MaterializeUserAssociation_FromUserIDs(cntx, item)) > 0)
                    UserAssociation_FromUserIDEnum.User_FromUserIDKeyAvailable(item.ID);
                if (UserAssociation_ToUserIDEnum.GetEntityCount(repo.MaterializeUserAssociation_ToUserIDs(cntx, item)) > 0)
                    UserAssociation_ToUserIDEnum.User_ToUserIDKeyAvailable(item.ID);
                if (UserAssocInvitation_FromUserIDEnum.GetEntityCount(repo.MaterializeUserAssocInvitation_FromUserIDs(cntx, item)) > 0)
                    UserAssocInvitation_FromUserIDEnum.User_FromUserIDKeyAvailable(item.ID);
                if (UserAssocInvitation_ToUserIDEnum.GetEntityCount(repo.MaterializeUserAssocInvitation_ToUserIDs(cntx, item)) > 0)
                    UserAssocInvitation_ToUserIDEnum.User_ToUserIDKeyAvailable(item.ID);
                if (UserDetailEnum.GetEntityCount(repo.MaterializeUserDetails(cntx, item)) > 0)
                    UserDetailEnum.UserRefKeyAvailable(item.ID);
                if (UserGroupMemberEnum.GetEntityCount(repo.MaterializeUserGroupMembers(cntx, item)) > 0)
                    UserGroupMemberEnum.UserRefKeyAvailable(item.ID);
                if (UserProfileEnum.GetEntityCount(repo.MaterializeUserProfiles(cntx, item)) > 0)
                    UserProfileEnum.UserRefKeyAvailable(item.ID);
                if (UsersInRole_UserIDEnum.GetEntityCount(repo.MaterializeUsersInRole_UserIDs(cntx, item)) > 0)
                    UsersInRole_UserIDEnum.User_UserIDKeyAvailable(item.ID);
                if (UsersInRole_AdminIDEnum.GetEntityCount(repo.MaterializeUsersInRole_AdminIDs(cntx, item)) > 0)
                    UsersInRole_AdminIDEnum.User_AdminIDKeyAvailable(item.ID);
                if (UsersRoleHistory_UserIDEnum.GetEntityCount(repo.MaterializeUsersRoleHistory_UserIDs(cntx, item)) > 0)
                    UsersRoleHistory_UserIDEnum.User_UserIDKeyAvailable(item.ID);
                if (UsersRoleHistory_OperatorIDEnum.GetEntityCount(repo.MaterializeUsersRoleHistory_OperatorIDs(cntx, item)) > 0)
                    UsersRoleHistory_OperatorIDEnum.User_OperatorIDKeyAvailable(item.ID);
            }

            // Idle is sent after every user and every dependent notification has been
            // handled.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.User, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }


        /// <summary>
        /// Call after StartProcess. E.g. 200 of 200 processed yields Done, while 150 of 200 yields
        /// Partial. It then clears this runner's run state.
        /// </summary>
        public void SummarizeState()
        {
            // Done is reported only when the processed count equals the filtered total. Any
            // other outcome is reported as Partial.
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.User, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.User, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities });

            // With mirroring turned off, the counters return to zero locally while the visitor
            // keeps the totals already added.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            // The proxy is dropped; InitDependencies must run again before the next StartProcess.
            repo = null;
            _updateContextState = true;
        }

        #endregion

        private int _dataEntityBlockSize = 50;
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        private bool _updateContextState = true;
        /// <summary>
        /// One set object is reused for every count, query and page call. PagedEntityEnum writes
        /// its paging sizes onto it.
        /// </summary>
        private UserSet _set = new UserSet();

        private static readonly global::log4net.ILog log = global::log4net.LogManager.GetLogger(typeof(UserRunner));

        /// <summary>
        /// Last load and processing percentages that were reported, used as baselines for the
        /// threshold test.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        /// <summary>
        /// Set by StartProcess and cleared by InitDependencies, so each initialization allows a
        /// single run.
        /// </summary>
        private bool _StartVisited = false;
    }
}
