
/*
 * Walks every Application_ entity that matches the visitor's current filter, loads it from the
 * MembershipPlus data service and hands each one to the visitor's entity processor.
 * InitDependencies wires the runner to a shared MembershipPlusVisitor and a service proxy, then
 * initializes each child runner. InitSetSummary counts the set, and StartProcess starts the child
 * runners before it iterates the entities. For each entity, StartProcess asks every related child
 * set whether it has rows and, if it does, passes that child the entity's ID. The loaded and
 * processed counters are mirrored into the visitor as deltas. SummarizeState then reports Done or
 * Partial and clears the runner for a later run.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;

using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Root-level runner for the Application_ set; its counters, filter and child runners all live
    /// in or report to the shared OpContext, so it must not be used before InitDependencies.
    /// </summary>
    class Application_Runner : IDataSetRunner
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(Application_Runner));

        //Private fields
        private int _dataEntityBlockSize = 50;

        /// <summary>
        /// Count from the last InitSetSummary; it is the denominator for every load and process
        /// percentage below.
        /// </summary>
        private long _totalEntities = 0L;

        private long _loadedEntities = 0L;

        private long _processedEntities = 0L;

        /// <summary>
        /// When true, each counter setter adds its change to the matching OpContext total;
        /// SummarizeState turns it off briefly so resetting local counters leaves the visitor
        /// totals untouched.
        /// </summary>
        private bool _updateContextState = true;

        /// <summary>
        /// Query descriptor sent with every service call; PagedEntityEnum sets its page sizes
        /// before paging.
        /// </summary>
        private Application_Set _set = new Application_Set();

        /// <summary>
        /// Last load percentage that raised an event, so small increments below percent_threshold
        /// are not reported.
        /// </summary>
        private double prev_loadpercent = 0.0;

        private double prev_percent = 0.0;

        /// <summary>
        /// Makes StartProcess run at most once per InitDependencies.
        /// </summary>
        private bool _StartVisited = false;

        /// <summary>
        /// Page size for paged loading and also the cut-off: a set with more matching entities than
        /// this is read page by page rather than in one query.
        /// </summary>
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set
            {
                _dataEntityBlockSize = value;
            }
        }

        public long TotalEntities
        {
            get { return _totalEntities; }
            // Adds the difference to the visitor, e.g. going from 0 to 120 adds 120 to
            // OpContext.TotalEntities, so several runners can sum into one total.
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value;
            }
        }

        public long LoadedEntities
        {
            get
            {
                return _loadedEntities;
            }
            private set
            {
                // Skipping equal values avoids pushing zero deltas; a change from 50 to 100 adds
                // 50 to OpContext.LoadedEntities.
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += (value - _loadedEntities);
                    _loadedEntities = value;
                }
            }
        }

        public long ProcessedEntities
        {
            get
            {
                return _processedEntities;
            }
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

        #region Working Resources
        /// <summary>
        /// Shared visitor that holds the filter, the child runners, the progress thresholds and the
        /// event sinks for the whole traversal.
        /// </summary>
        public MembershipPlusVisitor OpContext { get; private set; }

        /// <summary>
        /// Stored on the visitor, so a filter set here is seen by any other code reading
        /// OpContext.Application_Filter.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
            {
                return OpContext.Application_Filter;
            }
            set
            {
                OpContext.Application_Filter = value;
            }
        }

        /// <summary>
        /// Service proxy built in InitDependencies and cleared by SummarizeState.
        /// </summary>
        public Application_ServiceProxy repo { get; private set; }

        public CallContext cntx { get; private set; }

        /// <summary>
        /// Minimum percentage step between two progress events, taken from the visitor.
        /// </summary>
        private double percent_threshold
        {
            get
            {
                return OpContext.PercentageQuanta;
            }
        }
        #endregion Working Resources

        #region Runner references
        /// <summary>
        /// Child runners are held by the visitor; these properties only forward to them, so this
        /// runner and the visitor always use the same instances.
        /// </summary>
        public AnnouncementRunner AnnouncementEnum
        {
            get
            {
                return OpContext.AnnouncementEnum;
            }
        }

        public CommunicationRunner CommunicationEnum
        {
            get
            {
                return OpContext.CommunicationEnum;
            }
        }

        public EventCalendarRunner EventCalendarEnum
        {
            get
            {
                return OpContext.EventCalendarEnum;
            }
        }

        public MemberNotificationRunner MemberNotificationEnum
        {
            get
            {
                return OpContext.MemberNotificationEnum;
            }
        }

        public RoleRunner RoleEnum
        {
            get
            {
                return OpContext.RoleEnum;
            }
        }

        public ShortMessageRunner ShortMessageEnum
        {
            get
            {
                return OpContext.ShortMessageEnum;
            }
        }

        public SignalRHostStateRunner SignalRHostStateEnum
        {
            get
            {
                return OpContext.SignalRHostStateEnum;
            }
        }

        public SignalRMessageRunner SignalRMessageEnum
        {
            get
            {
                return OpContext.SignalRMessageEnum;
            }
        }

        public UserAppMemberRunner UserAppMemberEnum
        {
            get
            {
                return OpContext.UserAppMemberEnum;
            }
        }

        public UserDetailRunner UserDetailEnum
        {
            get
            {
                return OpContext.UserDetailEnum;
            }
        }

        public UserGroupRunner UserGroupEnum
        {
            get
            {
                return OpContext.UserGroupEnum;
            }
        }

        public UserProfileRunner UserProfileEnum
        {
            get
            {
                return OpContext.UserProfileEnum;
            }
        }
        #endregion Runner references

        #region Public methods
        /// <summary>
        /// Binds the runner to a call context and visitor and builds the proxy for the
        /// Application_Set2 service under baseAddress. It then resets this run's counters and
        /// initializes each child runner with the same arguments. Call it before InitSetSummary and
        /// StartProcess.
        /// </summary>
        public void InitDependencies
        (
            CallContext ccntxt,
            MembershipPlusVisitor visitor,
            string baseAddress
        )
        {
            // Must be true before the resets below, so that setting the counters to zero subtracts
            // this runner's previous contribution from the visitor totals.
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;

            var binding = OpContext.GetServiceBinding();

            // Trimming the trailing '/' lets a base address given with or without a final slash
            // produce the same service path.
            var endPntAdrs = new EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/Application_Set2.svc");

            repo = new Application_ServiceProxy(binding, endPntAdrs);
            
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // Re-arms StartProcess for a new run.
            _StartVisited = false;

            AnnouncementEnum.InitDependencies(ccntxt, visitor, baseAddress);
            CommunicationEnum.InitDependencies(ccntxt, visitor, baseAddress);
            EventCalendarEnum.InitDependencies(ccntxt, visitor, baseAddress);
            MemberNotificationEnum.InitDependencies(ccntxt, visitor, baseAddress);
            RoleEnum.InitDependencies(ccntxt, visitor, baseAddress);
            ShortMessageEnum.InitDependencies(ccntxt, visitor, baseAddress);
            SignalRHostStateEnum.InitDependencies(ccntxt, visitor, baseAddress);
            SignalRMessageEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserAppMemberEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserDetailEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserGroupEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserProfileEnum.InitDependencies(ccntxt, visitor, baseAddress);
    
            // TotalEntities is not reset here, so TotalItems carries whatever the last
            // InitSetSummary counted.
            OpContext.OnEnumStateChanged
            (
                new EnumProgressStateEvent
                {
                    SetType = EntitySetType.Application_,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                }
            );
        }

        /// <summary>
        /// Builds a new query ordered by ID ascending, with empty filter lists; each call gets
        /// fresh lists, so adding filter tokens to one query does not affect another. The ID order
        /// is what lets a page's last item act as the cursor for the next page.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion expr = new QueryExpresion();
            expr.OrderTks = new List<QToken>();
            expr.FilterTks = new List<QToken>();
            expr.OrderTks.Add(new QToken { TkName = "ID" });
            expr.OrderTks.Add(new QToken { TkName = "asc" });
            return expr;
        }

        /// <summary>
        /// Lazily yields the filtered entities one page at a time, fetching blocks of page
        /// descriptors and then each page's items. It raises load progress events as pages arrive.
        /// Because it is an iterator, no service call runs until the caller starts enumerating.
        /// </summary>
        private IEnumerable<Application_> PagedEntityEnum(CallContext cntx, long total)
        {
            var expr = getBaseQueryExpr();

            //If we are here then it means the total entities we have to deal with
            //is greater than the block size defined.

            //Just to be extra safe we are paranoid about the filter set on this
            //entity, because when there were self-referencing filters in the hierarchy,
            //there were issues encountered.
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks.AddRange(CurrFilter);

            // Ten pages per block: with a block size of 50, each NextPageBlock call covers up to
            // 500 entities.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;//Hardcoded for now, fetch ten pages at a time ...

            // Cursor for the next request: the last item of the most recently read page, or null
            // before any page is read.
            Application_Page lastPage = null;

            // A null last item asks for the first block from the start of the ordered set.
            var block = repo.NextPageBlock(cntx, _set, expr, null);

            while (block != null)
            {
                for (int i = 0; i < block.Pages.Length; i++)
                {
                    var page = block.Pages[i];

                    // A first page with no LastItem has no items to fetch, so it is skipped
                    // without moving the cursor.
                    if (i == 0 && page.LastItem == null)
                        continue;

                    // Items are requested after the previous page's last item, so each page
                    // continues where the last one ended in ID order.
                    page.Items = repo.GetPageItems(cntx, _set, expr, lastPage == null ? null : lastPage.Items[lastPage.Items.Count - 1]).ToList();

                    LoadedEntities += page.Items.Count;
                    // E.g. with 200 total, loading a third page of 50 gives 150 loaded and 75%;
                    // that is reported if it is more than percent_threshold above the last
                    // reported value, or when all 200 are loaded.
                    double cpercent = 100.0 * LoadedEntities / TotalEntities;
                    if ((cpercent - prev_loadpercent > percent_threshold) ||
                        LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress
                        (
                            new EnumProgressEvent
                            {
                                SetType = EntitySetType.Application_,
                                IsLoadEvent = true,
                                DonePercent = cpercent
                            }
                        );
                        prev_loadpercent = cpercent;
                    }

                    // Yielding page by page lets the caller process items before the next page is
                    // requested.
                    foreach (var item in page.Items) yield return item;

                    lastPage = page;
                }

                // The service marks the final block, so no further request is made.
                if (block.IsLastBlock)
                    break;

                // The next block starts after the last item read so far.
                block = repo.NextPageBlock(cntx, _set, expr, lastPage.Items[lastPage.Items.Count - 1]);

                if (block == null || block.Pages.Length == 0)
                    break;

                // Checked only in debug builds: a block should contain as many pages as it claims.
                System.Diagnostics.Debug.Assert(block.Pages.Length == block.BlockCount);
            }
        }

        internal void BuildDependOns(Application_ item)
        {
        }

        /// <summary>
        /// Counts the matching entities and stores the result in TotalEntities, which also adds the
        /// change to the visitor's total. The query uses the filter list object itself, not a copy.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion expr = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks = CurrFilter;

            TotalEntities = repo.QueryEntityCount(cntx, _set, expr);
        }

        /// <summary>
        /// Runs the whole traversal for this set: it reports the starting state, starts the child
        /// runners, walks every matching entity, and for each one notifies the children whose
        /// related sets are not empty. It finishes by reporting Idle.
        /// </summary>
        public void StartProcess()
        {
            // A second call after InitDependencies does nothing until InitDependencies clears the
            // flag again.
            if (_StartVisited == true)
                return;
            
            _StartVisited = true;

            // With nothing to walk, both the process and load progress are reported as complete
            // straight away.
            if (TotalEntities > 0)
            {
                OpContext.OnEnumStateChanged
                (
                    new EnumProgressStateEvent
                    {
                        SetType = EntitySetType.Application_,
                        ProcState = EntitySetProcState.Processing,
                        TotalItems = TotalEntities
                    }
                );
            }
            else
            {
                OpContext.OnEnumProgress
                (
                    new EnumProgressEvent
                    {
                        SetType = EntitySetType.Application_,
                        IsLoadEvent = false,
                        DonePercent = 100.0
                    }
                );

                OpContext.OnEnumProgress
                (
                    new EnumProgressEvent
                    {
                        SetType = EntitySetType.Application_,
                        IsLoadEvent = true,
                        DonePercent = 100.0
                    }
                );
            }

            // The children are summarized and started before any Application_ item is read, so
            // they run before receiving the RefKeyAvailable calls below.
            AnnouncementEnum.InitSetSummary();
            AnnouncementEnum.StartProcess();
            CommunicationEnum.InitSetSummary();
            CommunicationEnum.StartProcess();
            EventCalendarEnum.InitSetSummary();
            EventCalendarEnum.StartProcess();
            MemberNotificationEnum.InitSetSummary();
            MemberNotificationEnum.StartProcess();
            RoleEnum.InitSetSummary();
            RoleEnum.StartProcess();
            ShortMessageEnum.InitSetSummary();
            ShortMessageEnum.StartProcess();
            SignalRHostStateEnum.InitSetSummary();
            SignalRHostStateEnum.StartProcess();
            SignalRMessageEnum.InitSetSummary();
            SignalRMessageEnum.StartProcess();
            UserAppMemberEnum.InitSetSummary();
            UserAppMemberEnum.StartProcess();
            UserDetailEnum.InitSetSummary();
            UserDetailEnum.StartProcess();
            UserGroupEnum.InitSetSummary();
            UserGroupEnum.StartProcess();
            UserProfileEnum.InitSetSummary();
            UserProfileEnum.StartProcess();

            // Counted and read with the current filter, as TotalEntities is in InitSetSummary.
            QueryExpresion expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks.AddRange(CurrFilter);
            long count = repo.QueryEntityCount(cntx, _set, expr);

            log.Info("[[StartProcess]] Root entities of type <<Application_>>, " + count + " found ...");

            // Nothing to walk: report Idle and return, so no processing events are raised.
            if (count == 0)
            {
                OpContext.OnEnumStateChanged
                (
                    new EnumProgressStateEvent
                    {
                        SetType = EntitySetType.Application_,
                        ProcState = EntitySetProcState.Idle,
                        TotalItems = TotalEntities
                    }
                );

                return;
            }

            IEnumerable<Application_> set = null;

            // E.g. with a block size of 50, a count of 120 is read in pages while a count of 30 is
            // read with one QueryDatabase call.
            if (count > DataEntityBlockSize)
            {
                set = PagedEntityEnum(cntx, count);
            }
            else
            {
                set = repo.QueryDatabase(cntx, _set, expr);
                
                // The whole set is counted as loaded at once, since a single query returns it.
                LoadedEntities += count;
                double cpercent = 100.0 * LoadedEntities / TotalEntities;
                // A drop below the last reported value also raises an event, as does reaching the
                // full total.
                if (cpercent < prev_loadpercent || (cpercent - prev_loadpercent > percent_threshold) ||
                    LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress
                    (
                        new EnumProgressEvent
                        {
                            SetType = EntitySetType.Application_,
                            IsLoadEvent = true,
                            DonePercent = cpercent
                        }
                    );
                    prev_loadpercent = cpercent;
                }
            }

            // For a paged set, this loop is what drives the page requests in PagedEntityEnum.
            foreach (var item in set)
            {
                // Without an entity processor the item is still counted and its related sets are
                // still checked.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    // The completion callback passed to Process does nothing.
                    OpContext.EntityProc.Process(item, e => { });
                }

                ProcessedEntities ++;
                double percent = 100.0 * ProcessedEntities / TotalEntities;
                // Once LoadedEntities equals TotalEntities this condition holds for every
                // remaining item, so each of them raises a progress event.
                if (percent < prev_percent || (percent - prev_percent > percent_threshold) ||
                    LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress
                    (
                        new EnumProgressEvent
                        {
                            SetType = EntitySetType.Application_,
                            DonePercent = percent
                        }
                    );
                    prev_percent = percent;
                }

                // For each related set, the item's related rows are materialized and counted; only
                // a non-empty result passes the item's ID to that child runner.
                var record_Announcement = repo.MaterializeAnnouncements(cntx, item);
                if (AnnouncementEnum.GetEntityCount(record_Announcement) > 0)
                    AnnouncementEnum.Application_RefKeyAvailable(item.ID);

                var record_Communication = repo.MaterializeCommunications(cntx, item);
                if (CommunicationEnum.GetEntityCount(record_Communication) > 0)
                    CommunicationEnum.Application_RefKeyAvailable(item.ID);

                var record_EventCalendar = repo.MaterializeEventCalendars(cntx, item);
                if (EventCalendarEnum.GetEntityCount(record_EventCalendar) > 0)
                    EventCalendarEnum.Application_RefKeyAvailable(item.ID);

                var record_MemberNotification = repo.MaterializeMemberNotifications(cntx, item);
                if (MemberNotificationEnum.GetEntityCount(record_MemberNotification) > 0)
                    MemberNotificationEnum.Application_RefKeyAvailable(item.ID);

                var record_Role = repo.MaterializeRoles(cntx, item);
                if (RoleEnum.GetEntityCount(record_Role) > 0)
                    RoleEnum.Application_RefKeyAvailable(item.ID);

                var record_ShortMessage = repo.MaterializeShortMessages(cntx, item);
                if (ShortMessageEnum.GetEntityCount(record_ShortMessage) > 0)
                    ShortMessageEnum.Application_RefKeyAvailable(item.ID);

                var record_SignalRHostState = repo.MaterializeSignalRHostStates(cntx, item);
                if (SignalRHostStateEnum.GetEntityCount(record_SignalRHostState) > 0)
                    SignalRHostStateEnum.Application_RefKeyAvailable(item.ID);

                var record_SignalRMessage = repo.MaterializeSignalRMessages(cntx, item);
                if (SignalRMessageEnum.GetEntityCount(record_SignalRMessage) > 0)
                    SignalRMessageEnum.Application_RefKeyAvailable(item.ID);

                var record_UserAppMember = repo.MaterializeUserAppMembers(cntx, item);
                if (UserAppMemberEnum.GetEntityCount(record_UserAppMember) > 0)
                    UserAppMemberEnum.Application_RefKeyAvailable(item.ID);

                var record_UserDetail = repo.MaterializeUserDetails(cntx, item);
                if (UserDetailEnum.GetEntityCount(record_UserDetail) > 0)
                    UserDetailEnum.Application_RefKeyAvailable(item.ID);

                var record_UserGroup = repo.MaterializeUserGroups(cntx, item);
                if (UserGroupEnum.GetEntityCount(record_UserGroup) > 0)
                    UserGroupEnum.Application_RefKeyAvailable(item.ID);

                var record_UserProfile = repo.MaterializeUserProfiles(cntx, item);
                if (UserProfileEnum.GetEntityCount(record_UserProfile) > 0)
                    UserProfileEnum.Application_RefKeyAvailable(item.ID);

            }// End of IteratingEnum ...

            // Idle is reported after the walk, whether or not every item was processed.
            OpContext.OnEnumStateChanged
            (
                new EnumProgressStateEvent
                {
                    SetType = EntitySetType.Application_,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                }
            );
        }

        /// <summary>
        /// Done is reported only when every counted entity was processed; any other count is
        /// reported as Partial.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged
                (
                    new EnumProgressStateEvent
                    {
                        SetType = EntitySetType.Application_,
                        ProcState = EntitySetProcState.Done,
                        TotalItems = TotalEntities
                    }
                );
            else
                OpContext.OnEnumStateChanged
                (
                    new EnumProgressStateEvent
                    {
                        SetType = EntitySetType.Application_,
                        ProcState = EntitySetProcState.Partial,
                        TotalItems = TotalEntities
                    }
                );

            // With mirroring off, the counters and thresholds go back to zero without changing the
            // visitor totals, so those totals keep this run's figures.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // The proxy is dropped, so InitDependencies must run again before this runner can
            // query the service.
            repo = null;
            _updateContextState = true;
        }
        #endregion Public methods
    }
}
