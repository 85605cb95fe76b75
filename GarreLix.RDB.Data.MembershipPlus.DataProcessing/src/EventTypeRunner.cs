/*
 * Enumerates EventType entities from a remote data service, hands each one to the shared visitor's
 * entity processor, and reports load and processing progress through that visitor. The expected
 * order is InitDependencies (binds the service proxy, resets counters, initializes the
 * EventCalendar runner), then InitSetSummary (fetches the total count), then StartProcess (runs
 * once per initialization), then SummarizeState (reports Done or Partial and resets). Counter
 * setters push their deltas into the visitor's totals, so the visitor holds sums across runners.
 * Larger sets are fetched page by page through a lazy iterator, and smaller ones in a single
 * query. Defining DEBUG keeps the Debug.Assert in the paging loop compiled in.
 */
#define DEBUG
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Runner for the EventType set; it also drives the dependent EventCalendar runner held by the
    /// shared visitor.
    /// </summary>
    class EventTypeRunner : IDataSetRunner
    {
        /// <summary>
        /// Items per page in paged retrieval, and also the size limit above which StartProcess
        /// switches from a one-shot query to paging.
        /// </summary>
        private int _dataEntityBlockSize = 50;
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        long _totalEntities = 0L;
        public long TotalEntities
        {
            get { return this._totalEntities; }
            // Adds only the difference to the context total, so the context keeps the sum over all
            // runners; for example 0 to 120 adds 120, and a later recount to 100 subtracts 20.
            private set
            {
                if (this._updateContextState)
                    OpContext.TotalEntities += value - this._totalEntities;
                this._totalEntities = value;
            }
        }

        long _loadedEntities = 0L;
        public long LoadedEntities
        {
            get { return this._loadedEntities; }
            private set
            {
                // Skipping unchanged values avoids a zero-delta write to the shared context.
                if (this._loadedEntities != value)
                {
                    if (this._updateContextState)
                        OpContext.LoadedEntities += value - this._loadedEntities;

                    this._loadedEntities = value;
                }
            }
        }

        long _processedEntities = 0L;
        public long ProcessedEntities
        {
            get { return _processedEntities; }
            private set
            {
                if (_processedEntities != value)
                {
                    if (this._updateContextState)
                        OpContext.ProcessedEntities += value - this._processedEntities;

                    this._processedEntities = value;
                }
            }
        }
        /// <summary>
        /// Set to false only during the reset in SummarizeState, so zeroing the local counters does
        /// not subtract them from the context totals.
        /// </summary>
        bool _updateContextState = true;
        MembershipPlusVisitor _opContext;
        public MembershipPlusVisitor OpContext
        {
            get { return _opContext; }
            private set { _opContext = value; }
        }
        /// <summary>
        /// The filter lives on the shared visitor rather than on this runner, so it is the same
        /// list the visitor exposes to others.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
            {
                return OpContext.EventTypeFilter;
            }
            set
            {
                OpContext.EventTypeFilter = value;
            }
        }
        EventTypeServiceProxy _repo;
        public EventTypeServiceProxy repo
        {
            get { return _repo; }
            private set { _repo = value; }
        }
        CallContext _cntx;
        public CallContext cntx
        {
            get {  return _cntx; }
            private set { _cntx = value; }
        }

        /// <summary>
        /// Carries the paging settings (page size and pages per block) sent with every service
        /// call.
        /// </summary>
        private EventTypeSet _set = new EventTypeSet();

        /// <summary>
        /// Last reported percentages; a new progress event fires only when the change exceeds the
        /// visitor's PercentageQuanta.
        /// </summary>
        double prev_loadpercent = 0.0;
        double prev_percent = 0.0;
        private double percent_threshold
        {
            get { return OpContext.PercentageQuanta; }
        }

        public EventCalendarRunner EventCalendarEnum
        {
            get { return OpContext.EventCalendarEnum; }
        }

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            this._updateContextState = true;

            cntx = ccntxt;
            OpContext = visitor;

            var binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed from the base address so exactly one slash joins it to
            // the service path.
            var endp = new EndpointAddress($"{baseAddress.TrimEnd('/')}/Services/DataService/MembershipPlus/EventTypeSet2.svc");

            repo = new EventTypeServiceProxy(binding, endp);

            // Because _updateContextState is true here, any leftover counts are subtracted from
            // the context totals as they are zeroed.
            this.LoadedEntities = this.ProcessedEntities = 0L;
            prev_percent = prev_loadpercent = 0.0;
            // Clearing the guard lets StartProcess run again after a fresh initialization.
            _StartVisited = false;

            //create dependent runners
            EventCalendarEnum.InitDependencies(ccntxt, visitor, baseAddress);
            //end create dependent runners

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventType,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Order tokens are given as a column name followed by a direction, so results come back by
        /// ID ascending.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion query_expression = new QueryExpresion();

            query_expression.OrderTks = new List<QToken>();
            query_expression.FilterTks = new List<QToken>();

            //iniitial order
            query_expression.OrderTks.Add(new QToken() { TkName = "ID" });
            query_expression.OrderTks.Add(new QToken() { TkName = "asc" });

            return query_expression;
        }

        /// <summary>
        /// An iterator: service calls happen only as the caller advances the enumeration,
        /// interleaved with the processing of each yielded item.
        /// </summary>
        private IEnumerable<EventType> PagedEntityEnum(CallContext cntx, long total)
        {
            var query_expr = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                query_expr.FilterTks.AddRange(CurrFilter);

            // With the default of 50 per page and 10 pages per block, one block spans up to 500
            // items.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;

            EventTypePage prev_page = null;

            //first block
            EventTypePageBlock subset = repo.NextPageBlock(cntx, _set, query_expr, null);

            while (true)
            {
                for (int i = 0; i < subset.Pages.Length; ++i)
                {
                    var page = subset.Pages[i];

                    // Pages after the first in a block are always fetched; the first page is
                    // fetched only when it reports a LastItem. Each fetch is keyed on the last
                    // item of the previously fetched page, or null for the very first page.
                    if (i > 0 || page.LastItem != null)
                    {
                        //*** call data-service to extract one page-worth of
                        //    eventtype items
                        page.Items = repo.GetPageItems(cntx, _set, query_expr
                                        , prev_page != null ? prev_page.Items[(prev_page.Items.Count - 1)] : null)
                                        .ToList();

                        // For example, 150 loaded of 1000 gives 15.0; an event fires if that is
                        // more than the quanta above the last reported value, or once everything
                        // is loaded.
                        this.LoadedEntities += page.Items.Count;

                        double cur_percent = (100.0 * this.LoadedEntities) / this.TotalEntities;
                        if (cur_percent - prev_loadpercent > percent_threshold || this.LoadedEntities == this.TotalEntities)
                        {
                            OpContext.OnEnumProgress(new EnumProgressEvent()
                            {
                                SetType = EntitySetType.EventType,
                                IsLoadEvent = true,
                                DonePercent = cur_percent
                            });

                            prev_loadpercent = cur_percent;
                        }
                        //*** end data-service call

                        foreach (var item in page.Items)
                            yield return item;

                        // Recorded after yielding so the next fetch continues after this page's
                        // last item.
                        prev_page = page;
                    }
                }
                if (subset.IsLastBlock)
                    break;
                // The next block is keyed on the last item already yielded, so paging relies on
                // the stable ID ascending order set in getBaseQueryExpr. prev_page is only set
                // after a page was fetched; a block whose pages were all skipped leaves it null
                // here.
                subset = repo.NextPageBlock(cntx, _set, query_expr, prev_page.Items[prev_page.Items.Count - 1]);
                // A null or empty block also ends enumeration, even when the previous block did
                // not claim to be the last.
                if (subset == null || subset.Pages.Length == 0)
                    break;
                Debug.Assert(subset.Pages.Length == subset.BlockCount);
            }
        }

        internal void BuildDependOns(EventType item)
        {
        }

        /// <summary>
        /// Unlike the other queries, the filter list is assigned as FilterTks rather than appended,
        /// and the count goes through the TotalEntities setter so the context total is adjusted.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion query_expression = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                query_expression.FilterTks = CurrFilter;

            this.TotalEntities = repo.QueryEntityCount(cntx, this._set, query_expression);
        }

        public void StartProcess()
        {
            // Guard so repeated calls do nothing until InitDependencies clears the flag.
            if (_StartVisited)
                return;

            _StartVisited = true;

            // For an empty set, both processing and load are reported at 100 percent so listeners
            // still see completion.
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventType,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = this.TotalEntities
                });
            else
            {//empty set message
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.EventType,
                    IsLoadEvent = false,
                    DonePercent = 100.0
                });

                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.EventType,
                    IsLoadEvent = true,
                    DonePercent = 100.0
                });
            }

            // The child runner is summarized and processed before this runner's items are
            // enumerated; later loop iterations only notify it of EventType keys.
            EventCalendarEnum.InitSetSummary();
            EventCalendarEnum.StartProcess();
            //get root set summary (required)
            QueryExpresion query_expression = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                query_expression.FilterTks.AddRange(CurrFilter);
            // This fresh count decides between paged and one-shot retrieval, while the percentages
            // below divide by TotalEntities from InitSetSummary.
            long total = repo.QueryEntityCount(cntx, this._set, query_expression);
            log.Info("[[StartProcess]] Root entities of type <<EventType>>, " + total + " found ...");

            IEnumerable<EventType> data_enum = null;

            // Nothing to enumerate: report Idle and return before the loop.
            if (total == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventType,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = this.TotalEntities
                });

                return;
            }

            //if total entities is more than our specified block-size, 
            //fetch types based on incremental blocks
            if (total > DataEntityBlockSize)
                //we make use of our own custom enumerator here, to allow for blockwise
                //data-retrieval ...
                data_enum = PagedEntityEnum(cntx, total);
            else
            {//or, fetch all at once (this one-shot retrieval happens only for smaller entities)
                //count this
                data_enum = this.repo.QueryDatabase(cntx, this._set, query_expression);

                // In the one-shot case the whole count is marked as loaded up front, before any
                // item is iterated.
                this.LoadedEntities += total;

                double cur_loadpercent = (100.0 * LoadedEntities) / this.TotalEntities;
                // A drop below the previous value also forces an event, so a restarted run reports
                // its new lower percentage.
                if ((cur_loadpercent < prev_loadpercent) || (cur_loadpercent - prev_loadpercent > percent_threshold) || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.EventType,
                        IsLoadEvent = true,
                        DonePercent = cur_loadpercent
                    });

                    prev_loadpercent = cur_loadpercent;
                }
            }

            foreach (EventType item in data_enum)
            {
                //massage incoming item (if any action defined)
                if (this.OpContext.EntityProc != null)
                {
                    // Values are normalized only when a processor is set.
                    item.NormalizeValues();

                    //*** process
                    OpContext.EntityProc.Process(item, (e) =>
                    {/*do nothing*/});
                }

                //count this
                this.ProcessedEntities++;

                double cur_percent = (100.0 * ProcessedEntities) / this.TotalEntities;
                // Once everything is loaded, the last clause holds, so from then on an event fires
                // for every processed item.
                if ((cur_percent < prev_percent) || (cur_percent - prev_percent > percent_threshold) || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.EventType,
                        DonePercent = cur_percent
                    });

                    prev_percent = cur_percent;
                }
                // One service call per item materializes its calendars; the child runner receives
                // the item's ID only when at least one exists.
                EventCalendarSet child_list = repo.MaterializeEventCalendars(cntx, item);
                if (EventCalendarEnum.GetEntityCount(child_list) > 0)
                    EventCalendarEnum.EventTypeRefKeyAvailable(item.ID);
            }

            // Processing of this set ends by returning to Idle; Done or Partial is reported later
            // by SummarizeState.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventType,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }

        /// <summary>
        /// Set by StartProcess and cleared by InitDependencies.
        /// </summary>
        bool _StartVisited = false;

        public void SummarizeState()
        {
            // Done only when every counted entity was processed; any shortfall or excess is
            // reported as Partial.
            if (this.ProcessedEntities == this.TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventType,
                    ProcState = EntitySetProcState.Done,
                    TotalItems = this.TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventType,
                    ProcState = EntitySetProcState.Partial,
                    TotalItems = this.TotalEntities
                });

            // Mirroring is turned off so the local counters can be zeroed while the context keeps
            // its aggregated counts. TotalEntities is not reset, and because repo is dropped,
            // InitDependencies must run again before further processing.
            _updateContextState = false;
            LoadedEntities = 0L;
            ProcessedEntities = 0L;
            prev_percent = prev_loadpercent = 0.0;
            repo = null;
            _updateContextState = true;
        }

        /// <summary>
        /// One logger is shared by all runner instances.
        /// </summary>
        static ILog log = LogManager.GetLogger(typeof(EventTypeRunner));
    }
}
