/*
 * Loads UserAssociationType entities from a remote data service, passes each one to the visitor's
 * entity processor, and reports load and processing progress to the shared visitor.
 * InitDependencies sets up the service proxy and the two child runners. InitSetSummary counts the
 * matching entities, and StartProcess loads them either in one query or page by page and then
 * processes them. SummarizeState reports Done or Partial and resets the counters. The counters add
 * only their change to the visitor's totals, so several runners can share one total. For each
 * processed entity, a child runner is given the entity's ID when it has related share circles or
 * user associations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

using System.Net.Sockets;
using System.Linq.Expressions;
using System.Xml.XPath;

using log4net;



namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    internal class UserAssociationTypeRunner : IDataSetRunner
    {
        static ILog log = LogManager.GetLogger(typeof(UserAssociationTypeRunner));
        /// <summary>
        /// Page size for paged loading, and also the limit up to which StartProcess fetches
        /// everything in a single query.
        /// </summary>
        int                         _dataEntityBlockSize = 50;
        long                        _totalEntities = 0L;
        long                        _loadedEntities = 0L;
        long                        _processedEntities = 0L;
        /// <summary>
        /// When false, the counter setters change only the local values and leave OpContext alone;
        /// SummarizeState turns it off while zeroing so the visitor keeps the totals it was given.
        /// </summary>
        bool                        _updateContextState = true;

        MembershipPlusVisitor       _opContext = null;
        UserAssociationTypeServiceProxy     _repo = null;
        CallContext                 _cntx = null;
        UserAssociationTypeSet         _set = new UserAssociationTypeSet();
        /// <summary>
        /// Last reported load and processing percentages; a progress event is raised only when the
        /// new value moves past these by more than the threshold.
        /// </summary>
        double prev_loadpercent = 0.0D, prev_percent = 0.0D;
        /// <summary>
        /// Makes a second StartProcess call return at once until InitDependencies clears it.
        /// </summary>
        bool _StartVisited = false;

        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        public long TotalEntities
        {
            get { return _totalEntities; }
            private set
            {
                // Adds only the difference to the visitor. For example, going from 40 to 55 adds
                // 15, so totals from several runners sum into one figure.
                if (_updateContextState)
                    OpContext.TotalEntities += value - _totalEntities;
                _totalEntities = value;
            }
        }

        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                // An unchanged value leaves the visitor untouched.
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += value - _loadedEntities;
                    _loadedEntities = value;
                }
            }
        }

        public long ProcessedEntities
        {
            get { return _processedEntities; }
            private set
            {
                if (_processedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.ProcessedEntities += value - _processedEntities;
                    _processedEntities = value;
                }
            }
        }

        public MembershipPlusVisitor OpContext
        {
            get { return _opContext; }
            private set { _opContext = value; }
        }
        
        /// <summary>
        /// The filter lives on the shared visitor, so setting it here also changes what every other
        /// reader of UserAssociationTypeFilter sees.
        /// </summary>
        public List<QToken> CurrFilter { get { return OpContext.UserAssociationTypeFilter; } set { OpContext.UserAssociationTypeFilter = value; } }

        public UserAssociationTypeServiceProxy repo { get { return _repo; } private set { _repo = value; } }

        public CallContext cntx { get { return _cntx; } private set { _cntx = value; } }

        double percent_threshold { get { return OpContext.PercentageQuanta; } }
        
        public EventCalendarShareCircleRunner EventCalendarShareCircleEnum { get { return OpContext.EventCalendarShareCircleEnum; } }

        public UserAssociationRunner UserAssociationEnum { get { return OpContext.UserAssociationEnum; } }

        /// <summary>
        /// Must run before InitSetSummary and StartProcess. It zeroes the load and process
        /// counters, which subtracts any earlier counts from the visitor, but leaves TotalEntities
        /// as it was.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            this._updateContextState = true;
            this.cntx = ccntxt; OpContext = visitor;
            var basicHttpBinding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed so a base address ending in '/' does not produce a
            // doubled slash before the service path.
            var endpointAddress = new EndpointAddress(string.Format("{0}/Services/DataService/MembershipPlus/UserAssociationTypeSet2.svc", baseAddress.TrimEnd(new char[] { '/' })));
            repo = new UserAssociationTypeServiceProxy(basicHttpBinding, endpointAddress);
            LoadedEntities = 0L;
            ProcessedEntities = 0L;
            prev_percent = 0.0D;
            prev_loadpercent = 0.0D;
            _StartVisited = false;
            EventCalendarShareCircleEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UserAssociationEnum.InitDependencies(ccntxt, visitor, baseAddress);
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
            SetType = EntitySetType.UserAssociationType, 
            ProcState = EntitySetProcState.Idle, 
            TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Sorts by ID ascending, given as a name token followed by a direction token. Fresh lists
        /// are created on each call, so callers can append filters without affecting other queries.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion qexpr = new QueryExpresion();
            qexpr.OrderTks = new List<QToken>();
            qexpr.FilterTks = new List<QToken>();

            qexpr.OrderTks.Add(new QToken() { TkName = "ID" });
            qexpr.OrderTks.Add(new QToken() { TkName = "asc" });

            return qexpr;
        }

        /// <summary>
        /// Lazy iterator over blocks of up to 10 pages of DataEntityBlockSize items. Each page's
        /// items are fetched separately, starting after the last item of the previous page.
        /// </summary>
        private IEnumerable<UserAssociationType> PagedEntityEnum(CallContext cntx, long total)
        {
            var qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks.AddRange(CurrFilter);

            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            UserAssociationTypePage prev_page = null;
            var pageBlock = repo.NextPageBlock(cntx, _set, qexpr, null);
            while (true)
            {
                for (int pgindx = 0; pgindx < pageBlock.Pages.Length; pgindx++)
                {
                    var pg = pageBlock.Pages[pgindx];
                    // The first page of a block is skipped when it has no LastItem.
                    if (pgindx == 0 && pg.LastItem == null)
                        continue;

                    // For the very first page the start key is null, so fetching begins at the
                    // start of the ordered set.
                    pg.Items = repo.GetPageItems(cntx, _set, qexpr, prev_page != null ? prev_page.Items.Last() : null).ToList();

                    LoadedEntities += pg.Items.Count();
                    // Example: 120 loaded of 400 gives 30.0; if 25.0 was last reported and the
                    // threshold is 2, an event is raised.
                    var percentDone = ((100.0 * LoadedEntities) / TotalEntities);
                    if (percentDone - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                        SetType = EntitySetType.UserAssociationType,
                        IsLoadEvent = true,
                        DonePercent = percentDone
                        });
                        prev_loadpercent = percentDone;
                    }

                    foreach (var item in pg.Items)
                    {
                        yield return item;
                    }
                    // Kept across blocks so the next block request and the next page fetch
                    // continue after this page's last item.
                    prev_page = pg;
                }

                if (pageBlock.IsLastBlock)
                    break;

                // The next block is requested starting from the last item already loaded.
                pageBlock = repo.NextPageBlock(cntx, _set, qexpr, prev_page.Items.Last());
                if (pageBlock == null || pageBlock.Pages.Length == 0)
                    break;
                Debug.Assert(pageBlock.Pages.Length == pageBlock.BlockCount);
            }
        }

        internal void BuildDependOns(UserAssociationType item)
        {
        }

        /// <summary>
        /// With a filter present, FilterTks is set to the visitor's own filter list rather than a
        /// new list holding its tokens.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;
            // Goes through the TotalEntities setter, so the visitor's total changes by the
            // difference from the previous count.
            TotalEntities = repo.QueryEntityCount(cntx, _set, qexpr);
        }
        
        /// <summary>
        /// Order of steps: report the state (or report completion when there is nothing to do),
        /// summarize and start both child runners, then enumerate and process this set's own
        /// entities.
        /// </summary>
        public void StartProcess()
        {
            if (_StartVisited)
                return;
            _StartVisited = true;
            // With no matching entities, both the load and the processing progress are reported as
            // 100 percent at once.
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                  SetType = EntitySetType.UserAssociationType,
                  ProcState = EntitySetProcState.Processing,
                  TotalItems = TotalEntities
                });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserAssociationType,
                    IsLoadEvent = false,
                    DonePercent = 100.0
                });
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserAssociationType,
                    IsLoadEvent = true,
                    DonePercent = 100.0
                });
            }

            this.EventCalendarShareCircleEnum.InitSetSummary();
            this.EventCalendarShareCircleEnum.StartProcess();
            this.UserAssociationEnum.InitSetSummary();
            this.UserAssociationEnum.StartProcess();
            
            // Passes no query expression, unlike InitSetSummary, so this count can differ from
            // TotalEntities. It decides only between the early exit, the single query and paging.
            long total = repo.QueryEntityCount(cntx, _set, null);
            log.InfoFormat("[[StartProcess]] Root entities of type <<UserAssociationType>>, {0} found ...", total);
            if (total == 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserAssociationType,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
            else
            {
                IEnumerable<UserAssociationType> entities;
                // With a block size of 50, a total of 30 takes one QueryDatabase call, while 51
                // switches to PagedEntityEnum.
                if (total <= DataEntityBlockSize)
                {
                    var qexpr = getBaseQueryExpr();
                    if (CurrFilter != null && CurrFilter.Count > 0)
                        qexpr.FilterTks.AddRange(CurrFilter);
                    var loaded = repo.QueryDatabase(cntx, _set, qexpr).ToList();
                    entities = loaded;
                    LoadedEntities += loaded.Count;
                    var percentDone = (100.0 * LoadedEntities) / TotalEntities;
                    // An event is also raised when the percentage falls below the last reported
                    // one.
                    if (percentDone < prev_loadpercent || percentDone - prev_loadpercent > percent_threshold ||
                        LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                            SetType = EntitySetType.UserAssociationType,
                            IsLoadEvent = true,
                            DonePercent = percentDone
                        });
                        prev_loadpercent = percentDone;
                    }
                }
                else
                    entities = PagedEntityEnum(cntx, total);
                foreach (var item in entities)
                {
                    // Entities are normalized and processed only when the visitor has a processor;
                    // counting and child notification happen either way.
                    if (OpContext.EntityProc != null)
                    {
                        item.NormalizeValues();
                        // The completion callback does nothing.
                        OpContext.EntityProc.Process(item, (e) => { });
                    }
                    ProcessedEntities++;
                    // Example: 10 processed of 40 gives 25.0, measured against TotalEntities
                    // rather than the local total.
                    var percentDone = (100.0 * ProcessedEntities) / TotalEntities;
                    if (percentDone < prev_percent || percentDone - prev_percent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                        SetType = EntitySetType.UserAssociationType,
                        DonePercent = percentDone
                        });
                        prev_percent = percentDone;
                    }
                    
                    // Each item's related share circles are fetched from the service, and the
                    // child runner gets the item's ID only when at least one exists; user
                    // associations are handled the same way below.
                    EventCalendarShareCircleSet eventCalendarShareCircles = repo.MaterializeEventCalendarShareCircles(cntx, item);
                    if (this.EventCalendarShareCircleEnum.GetEntityCount(eventCalendarShareCircles) > 0)
                        this.EventCalendarShareCircleEnum.UserAssociationTypeRefKeyAvailable(item.ID);

                    UserAssociationSet userAssociations = repo.MaterializeUserAssociations(cntx, item);
                    if (this.UserAssociationEnum.GetEntityCount(userAssociations) > 0)
                        this.UserAssociationEnum.UserAssociationTypeRefKeyAvailable(item.ID);
                }
                // Returns the set to Idle after the last item, whether or not every item was
                // processed.
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserAssociationType,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
            }
        }

        /// <summary>
        /// Reports Done when the processed count equals TotalEntities and Partial otherwise, then
        /// clears the per-run state.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                SetType = EntitySetType.UserAssociationType,
                ProcState = EntitySetProcState.Done,
                TotalItems = TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                SetType = EntitySetType.UserAssociationType,
                ProcState = EntitySetProcState.Partial,
                TotalItems = TotalEntities
                });

            // reset runner for repeated calls
            _updateContextState = false;
            // Counters are zeroed while visitor updates are off, so the visitor's totals keep this
            // run's counts. Clearing repo means InitDependencies must run again before the next
            // StartProcess.
            LoadedEntities = 0L;
            ProcessedEntities = 0L;
            prev_percent = 0.0D;
            prev_loadpercent = 0.0D;
            repo = null;
            _updateContextState = true;
        }
    }
}
