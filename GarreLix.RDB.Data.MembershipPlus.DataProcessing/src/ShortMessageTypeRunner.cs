/*
 * Enumerates the ShortMessageType rows of a remote data service, hands each one to the visitor's
 * entity processor, and keeps load and processing progress in step with the shared visitor. The
 * expected call order is InitDependencies, InitSetSummary, StartProcess and then SummarizeState.
 * The counters pass their changes on to the visitor's totals, and progress events go out only in
 * steps larger than the visitor's percentage quanta. StartProcess first starts the dependent
 * ShortMessage runner. It then streams its own rows, either in one query or through a lazy paged
 * iterator, and for each row with materialized short messages it tells that runner the row's key
 * is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// ShortMessageType retriever class
    /// </summary>
    class ShortMessageTypeRunner : IDataSetRunner
    {
        public int DataEntityBlockSize { get { return _dataEntityBlockSize; } set { _dataEntityBlockSize = value; } }
        /// <summary>
        /// Only the change is forwarded to the visitor, and only while _updateContextState is set:
        /// going from 0 to 40 adds 40 to OpContext.TotalEntities, so several runners can add into
        /// one shared total.
        /// </summary>
        public long TotalEntities { get { return _totalEntities; } private set { if (_updateContextState) OpContext.TotalEntities += (value - _totalEntities); _totalEntities = value; } }
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                // An equal value is skipped, so no zero change reaches the visitor; a real change
                // such as 50 to 100 adds 50 to OpContext.LoadedEntities.
                if (_loadedEntities != value)
                {
                    if (_updateContextState) OpContext.LoadedEntities += (value - _loadedEntities);
                    _loadedEntities = value;
                }
            }
        }
        public long ProcessedEntities 
        {
            get { return _processedEntities; }
            private set
            {
                // Same change rule as LoadedEntities, feeding OpContext.ProcessedEntities.
                if (_processedEntities != value)
                {
                    if (_updateContextState) OpContext.ProcessedEntities += (value - _processedEntities);
                    _processedEntities = value;
                }
            }
        }

        public MembershipPlusVisitor OpContext { get; private set; }
        public List<QToken> CurrFilter { get { return OpContext.ShortMessageTypeFilter; } set { OpContext.ShortMessageTypeFilter = value; } }

        public ShortMessageTypeServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }

        /// <summary>
        /// Minimum rise in percent, read from the visitor, before another progress event is raised.
        /// </summary>
        private double percent_threshold { get { return OpContext.PercentageQuanta; } }

        public ShortMessageRunner ShortMessageEnum { get { return OpContext.ShortMessageEnum; } }

        /// <summary>
        /// Binds this runner to one call context and visitor and builds a new service proxy;
        /// SummarizeState clears repo, so this must run again before each new run. TotalEntities is
        /// not recounted here, so the Idle event carries the total already held until
        /// InitSetSummary runs.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            var binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed so that the appended service path joins with exactly
            // one slash.
            var address = new EndpointAddress ( baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/ShortMessageTypeSet2.svc");
            repo = new ShortMessageTypeServiceProxy(binding, address);
            
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // Re-arms StartProcess, which otherwise returns at once after its first call.
            _StartVisited = false;

            // The dependent ShortMessage runner is set up with the same context, visitor and base
            // address.
            ShortMessageEnum.InitDependencies(ccntxt, visitor, baseAddress);
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.ShortMessageType,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }

        /// <summary>
        /// Every query is ordered by ID ascending, so the pages and the last-item cursors below see
        /// rows in a stable order.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var expr = new QueryExpresion();
            expr.OrderTks = new List<QToken>();
            expr.FilterTks = new List<QToken>();
            expr.OrderTks.Add ( new QToken { TkName = "ID" } );
            expr.OrderTks.Add ( new QToken { TkName = "asc" } );

            return expr;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(ShortMessageTypeRunner));
        private ShortMessageTypeSet _set = new ShortMessageTypeSet();
        private int _dataEntityBlockSize = 50;
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        private bool _updateContextState = true;
        private double prev_loadpercent = 0.0;
        private double prev_percent = 0.0;
        private bool _StartVisited = false;
        #region context relevant methods
        /// <summary>
        /// Lazy iterator: no service call happens until the caller's foreach asks for the first
        /// item, and each page is fetched only after the previous page's items have been yielded,
        /// so loading and processing take turns. Pages hold DataEntityBlockSize items and each
        /// block describes up to 10 pages; at 50 per page, 730 rows take 15 pages over two blocks.
        /// Each page request passes the last item of the previous page as its cursor, and the next
        /// block starts after the last item seen. The loop stops on IsLastBlock or on a null or
        /// empty block.
        /// </summary>
        private IEnumerable<ShortMessageType> PagedEntityEnum(CallContext cntx, long total)
        {
            var qexpr = getBaseQueryExpr();
            if ((CurrFilter != null) && (CurrFilter.Count > 0))
            {
                qexpr.FilterTks.AddRange(CurrFilter);
            }
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            ShortMessageTypePage prev_page = null;
            var page_block = repo.NextPageBlock(cntx, _set, qexpr, null);
            while (true)
            {
                for (int i = 0; i < page_block.Pages.Length; i++)
                {
                    var page = page_block.Pages[i];
                    if ((i == 0) && (page.LastItem == null)) continue;// this page is already fetched..
                    page.Items = repo.GetPageItems(cntx, _set, qexpr, prev_page == null ? null : prev_page.Items[prev_page.Items.Count - 1]).ToList();
                    LoadedEntities += page.Items.Count;
                    // For example, 150 loaded of 600 gives 25; with a quanta of 5 and 20 last
                    // reported, the event fires. The final page always reports, because loaded
                    // then equals total.
                    double percent = 100.0 * LoadedEntities / TotalEntities;
                    if ((percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.ShortMessageType, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }
                    foreach (var e in page.Items)
                    {
                        yield return e;
                    }
                    prev_page = page;
                }
                if (page_block.IsLastBlock) break;
                page_block = repo.NextPageBlock(cntx, _set, qexpr, prev_page.Items[prev_page.Items.Count - 1]);
                if ((page_block == null) || (page_block.Pages.Length == 0)) break;
                System.Diagnostics.Debug.Assert(page_block.Pages.Length == page_block.BlockCount);
            }
        }
        internal void BuildDependOns(ShortMessageType item) { }

        public void InitSetSummary()
        {
            // Counts the rows under the current filter and stores the count in TotalEntities,
            // whose setter adds the difference to the visitor's total.
            var qexpr = getBaseQueryExpr();
            if ((CurrFilter != null) && (CurrFilter.Count > 0))
            {
                qexpr.FilterTks = CurrFilter;
            }
            TotalEntities = repo.QueryEntityCount(cntx, _set, qexpr);
        }
        /// <summary>
        /// Runs at most once per InitDependencies. If there are rows it announces Processing; if
        /// there are none it reports both processing and loading as 100% done. The ShortMessage
        /// runner is summarized and started before any ShortMessageType row is read.
        /// </summary>
        public void StartProcess()
        {
            // Global use case: StartProcess may be called by multiple DataSetRunners processing referencing ForeignKey
            if (_StartVisited) return;
            _StartVisited = true;
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.ShortMessageType,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = this.TotalEntities
                });
            else// Send notification events
            {
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.ShortMessageType,
                    IsLoadEvent = false,
                    DonePercent = 100.0
                });
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.ShortMessageType,
                    IsLoadEvent = true,
                    DonePercent = 100.0
                });
            }
            ShortMessageEnum.InitSetSummary();
            ShortMessageEnum.StartProcess();
            // Counts with the current filter, as TotalEntities does.
            var qexpr = getBaseQueryExpr();
            if ((CurrFilter != null) && (CurrFilter.Count > 0))
            {
                qexpr.FilterTks.AddRange(CurrFilter);
            }
            // This count picks the path: zero ends at once with Idle, up to DataEntityBlockSize
            // rows (50 by default) come from one QueryDatabase call, and more than that go through
            // PagedEntityEnum.
            var rootEntityCount = repo.QueryEntityCount(cntx, _set, qexpr);
            log.Info("[[StartProcess]] Root entities of type <<ShortMessageType>>, " + rootEntityCount + " found ...");

            if (rootEntityCount == 0)
            {

                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.ShortMessageType,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = this.TotalEntities
                });
            }
            else
            {
				IEnumerable<ShortMessageType> enumerable;
                if (rootEntityCount > DataEntityBlockSize)
                    enumerable = PagedEntityEnum(cntx, rootEntityCount); 
                else// retrieve the entities with a single database query..
                {
                    enumerable = repo.QueryDatabase(cntx, _set, qexpr);
                    // On this path the whole count is added as loaded before any item is
                    // enumerated. Progress is also reported when the percent has dropped below the
                    // last reported value.
                    LoadedEntities += rootEntityCount;
                    var percent = 100.0 * LoadedEntities / TotalEntities;
                    if ((percent < prev_loadpercent) || (percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.ShortMessageType, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }
                }
                foreach (var item in enumerable)
                {
                    if (OpContext.EntityProc != null)
                    {
                        // Values are normalized only when a processor is set; the callback is
                        // empty because nothing in this runner builds references for
                        // ShortMessageType.
                        item.NormalizeValues();
                        OpContext.EntityProc.Process(item, e => { });
                    }
                    // The row is counted even when no processor is set, so ProcessedEntities can
                    // reach TotalEntities and SummarizeState can report Done.
                    ProcessedEntities++;
                    var percent = 100.0 * ProcessedEntities / TotalEntities;
                    if ((percent < prev_percent) || (percent - prev_percent > percent_threshold) || (LoadedEntities == TotalEntities))
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.ShortMessageType, DonePercent = percent });
                        prev_percent = percent;
                    }

                    // Loads the short messages of this type; when the ShortMessage runner counts
                    // any, it is given item.ID so it can process the rows that refer to this type.
                    var ms = repo.MaterializeShortMessages(cntx, item);
                    if (ShortMessageEnum.GetEntityCount(ms) > 0) // For forward ref pump..
                    {
                        // Entity is being materialized as a referencing/child entity
                        ShortMessageEnum.ShortMessageTypeRefKeyAvailable(item.ID);
                    }
                }
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.ShortMessageType,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = this.TotalEntities
                });
            }
        }
        /// <summary>
        /// Reports Done only if every counted entity was processed, and Partial otherwise; it then
        /// resets the run.
        /// </summary>
        public void SummarizeState()
        {
                if (ProcessedEntities == TotalEntities)
                    OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                    {
                        SetType = EntitySetType.ShortMessageType,
                        ProcState = EntitySetProcState.Done,
                        TotalItems = this.TotalEntities
                    });
                else
                    OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                    {
                        SetType = EntitySetType.ShortMessageType,
                        ProcState = EntitySetProcState.Partial,
                        TotalItems = this.TotalEntities
                    });
            // Turning off _updateContextState stops the resets below from subtracting this
            // runner's counts from the visitor; without it, setting LoadedEntities from 30 to 0
            // would take 30 off the shared total. TotalEntities is left as it is.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // With repo cleared, InitSetSummary and StartProcess would throw on the null proxy
            // until InitDependencies builds a new one.
            repo = null;
            _updateContextState = true;
        }
#endregion
    }
}
