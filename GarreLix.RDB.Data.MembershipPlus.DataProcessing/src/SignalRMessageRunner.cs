/*
 * Loads SignalRMessage rows one ApplicationID at a time and hands each to the visitor's
 * EntityProc. InitDependencies binds the runner to a visitor and a fresh service proxy, and
 * InitSetSummary counts the filtered set. Rows are read only when Application_RefKeyAvailable is
 * called with a key; StartProcess just reports state. Every change to the total, loaded and
 * processed counts is added to the visitor's matching count as a difference, and progress goes out
 * through the visitor once a percentage grows past PercentageQuanta. SummarizeState reports Done
 * or Partial and resets the counts without changing the visitor's totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// SignalRMessage retriever class
    /// </summary>
    class SignalRMessageRunner : IDataSetRunner
    {
        /// <summary>
        /// Used as the page size in the paged read, and as the count above which a key's rows are
        /// paged instead of read in one query; 50 unless set.
        /// </summary>
        public int DataEntityBlockSize { get { return _dataEntityBlockSize; } set { _dataEntityBlockSize = value; } }
        /// <summary>
        /// With publishing on, each assignment adds new minus old to the visitor total: going from
        /// 0 to 120 adds 120, and a later recount to 130 adds only 10.
        /// </summary>
        public long TotalEntities { get { return _totalEntities; } private set { if (_updateContextState) OpContext.TotalEntities += (value - _totalEntities); _totalEntities = value; } }
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                // Assigning an equal value sends nothing; any change reaches the visitor as a
                // difference, as with the total.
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
                if (_processedEntities != value)
                {
                    if (_updateContextState) OpContext.ProcessedEntities += (value - _processedEntities);
                    _processedEntities = value;
                }
            }
        }

        public MembershipPlusVisitor OpContext { get; private set; }
        /// <summary>
        /// Reads and writes the visitor's SignalRMessageFilter, so setting it here changes it on
        /// the visitor.
        /// </summary>
        public List<QToken> CurrFilter { get { return OpContext.SignalRMessageFilter; } set { OpContext.SignalRMessageFilter = value; } }

        public SignalRMessageServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }

        private double percent_threshold { get { return OpContext.PercentageQuanta; } }
        /// <summary>
        /// Binds the runner to a visitor and a new proxy for the message service, and clears the
        /// run state so StartProcess can act again.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            var binding = OpContext.GetServiceBinding();
            var address = new EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/SignalRMessageSet2.svc");
            repo = new SignalRMessageServiceProxy(binding, address);

            // Zeroing with publishing on takes any counts left here off the visitor's totals. The
            // total is kept; only InitSetSummary replaces it.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            _StartVisited = false;

            // TotalItems is still the last counted total here, because counting happens later in
            // InitSetSummary.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }

        /// <summary>
        /// Sorting on ID gives each row a stable position, which paging needs in order to resume
        /// after a given item.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var expr = new QueryExpresion();
            expr.OrderTks = new List<QToken>();
            expr.FilterTks = new List<QToken>();
            expr.OrderTks.Add(new QToken { TkName = "ID" });
            expr.OrderTks.Add(new QToken { TkName = "asc" });

            return expr;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SignalRMessageRunner));
        /// <summary>
        /// One set object serves every query of this runner; the paged read sets its page fields.
        /// </summary>
        private SignalRMessageSet _set = new SignalRMessageSet();
        private int _dataEntityBlockSize = 50;
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        /// <summary>
        /// Only SummarizeState turns this off, for the span of its reset.
        /// </summary>
        private bool _updateContextState = true;
        private double prev_loadpercent = 0.0;
        private double prev_percent = 0.0;
        private bool _StartVisited = false;

        #region context relevant methods
        /// <summary>
        /// Lazy: nothing is requested until the caller enumerates. Load progress is raised page by
        /// page as the caller's loop pulls items, so it interleaves with processing.
        /// </summary>
        private IEnumerable<SignalRMessage> PagedEntityEnum(CallContext cntx, SignalRMessageSetConstraints constraints, long total)
        {
            var qexpr = getBaseQueryExpr();
            // The key test goes into the filter tokens here. With a caller filter the result reads
            // ( ApplicationID == "k" ) && ( filter ).
            if ((CurrFilter == null) || (CurrFilter.Count == 0))
            {
                qexpr.FilterTks.Add(new QToken { TkName = "ApplicationID" });
                qexpr.FilterTks.Add(new QToken { TkName = "==" });
                qexpr.FilterTks.Add(new QToken { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
            }
            else
            {
                qexpr.FilterTks.Add(new QToken { TkName = "(" });
                qexpr.FilterTks.Add(new QToken { TkName = "ApplicationID" });
                qexpr.FilterTks.Add(new QToken { TkName = "==" });
                qexpr.FilterTks.Add(new QToken { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                qexpr.FilterTks.Add(new QToken { TkName = ")" });
                qexpr.FilterTks.Add(new QToken { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken { TkName = "(" });
                qexpr.FilterTks.AddRange(CurrFilter);
                qexpr.FilterTks.Add(new QToken { TkName = ")" });
            }
            // The page size follows DataEntityBlockSize; the block size is fixed at 10.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            SignalRMessagePage prev_page = null;
            var page_block = repo.NextPageBlock(cntx, _set, qexpr, null);
            while (true)
            {
                for (int i = 0; i < page_block.Pages.Length; i++)
                {
                    var page = page_block.Pages[i];
                    // A first page with no LastItem is skipped.
                    if ((i == 0) && (page.LastItem == null)) continue;
                    // Items are fetched after the last item of the previous page, or from the
                    // start when there is none; the ID order keeps this cursor stable.
                    page.Items = repo.GetPageItems(cntx, _set, qexpr, prev_page == null ? null : prev_page.Items[prev_page.Items.Count - 1]).ToList();
                    LoadedEntities += page.Items.Count;
                    // Example: with TotalEntities 400, 50 loaded gives 12.5%. That is more than
                    // the default quanta of 1 above a previous 0, so it is reported.
                    double percent = 100.0 * LoadedEntities / TotalEntities;
                    if ((percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.SignalRMessage, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }
                    foreach (var e in page.Items)
                    {
                        yield return e;
                    }
                    prev_page = page;
                }
                if (page_block.IsLastBlock) break;
                // The next block starts after the last item seen. A missing block or one with no
                // pages ends the walk.
                page_block = repo.NextPageBlock(cntx, _set, qexpr, prev_page.Items[prev_page.Items.Count - 1]);
                if ((page_block == null) || (page_block.Pages.Length == 0)) break;
                System.Diagnostics.Debug.Assert(page_block.Pages.Length == page_block.BlockCount);
            }
        }
        /// <summary>
        /// Given to the processor as a callback, so the referenced application is fetched, resolved
        /// by its own runner and marked changed only if the processor calls it.
        /// </summary>
        internal void BuildDependOns(SignalRMessage item)
        {
            item.Application_Ref = repo.MaterializeApplication_Ref(cntx, item);
            if (item.Application_Ref != null)
            {
                item.Application_Ref.NormalizeValues();
                OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
                item.Application_Ref.IsEntityChanged = true;
            }
        }
        /// <summary>
        /// Called by the Application side once an Application ID exists; processes only the
        /// messages that reference that key.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRMessage,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });

            // Counts the rows for this single key under the caller's filter, if any. The key
            // travels in the constraints, not in the filter tokens.
            var fkeyData = new ForeignKeyData<string> { KeyValue = _ApplicationID };

            var constraints = new SignalRMessageSetConstraints { ApplicationIDWrap = fkeyData };

            var qexpr = getBaseQueryExpr();
            if ((CurrFilter != null) && (CurrFilter.Count > 0))
            {
                qexpr.FilterTks = CurrFilter;
            }
            var count = repo.ConstraintQueryEntityCount(cntx, _set, constraints, qexpr);
            // With no rows for this key the set goes back to Idle and nothing is loaded.
            if (count == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.SignalRMessage,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = this.TotalEntities
                });
                return;
            }
            LogConstraintQuery("[[Application_RefKeyAvailable]]", count, constraints);
            IEnumerable<SignalRMessage> enumerable;
            // Example: 30 rows are read in one query and counted as loaded at once. 120 rows go
            // through the paged iterator, which counts loading as pages arrive.
            if (count > DataEntityBlockSize)
                enumerable = PagedEntityEnum(cntx, constraints, count);
            else
            {
                enumerable = repo.ConstraintQuery(cntx, _set, constraints, qexpr);
                System.Diagnostics.Debug.Assert(count == enumerable.Count());
                LoadedEntities += count;
                var percent = 100.0 * LoadedEntities / TotalEntities;
                // A percent below the last reported one is also reported, as is reaching the
                // total, not only a rise past the quanta.
                if ((percent < prev_loadpercent) || (percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.SignalRMessage, IsLoadEvent = true, DonePercent = percent });
                    prev_loadpercent = percent;
                }
            }
            foreach (var item in enumerable)
            {
                // With no EntityProc the rows are still counted as processed, but nothing is done
                // with them.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item, e => { BuildDependOns(e); });
                }
                // Counted even without a processor, so SummarizeState can still reach Done.
                ProcessedEntities++;
                var percent = 100.0 * ProcessedEntities / TotalEntities;
                if ((percent < prev_percent) || (percent - prev_percent > percent_threshold) || (LoadedEntities == TotalEntities))
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.SignalRMessage, DonePercent = percent });
                    prev_percent = percent;
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        private void LogConstraintQuery(string name, long itemCount, SignalRMessageSetConstraints fkeys)
        {
            log.Info(name + ", " + itemCount + " found under condition"
                    + " (" + "ApplicationID" + " = " + fkeys.ApplicationIDWrap + ")");
        }
        /// <summary>
        /// Writes the total into the set and always returns 1: the proxy has no QuerySetConstraints,
        /// so the count per key is asked in Application_RefKeyAvailable.
        /// </summary>
        public long GetEntityCount(SignalRMessageSet set) { set.EntityCount = TotalEntities; return 1; }

        /// <summary>
        /// Counts the whole set under the caller filter. Through the TotalEntities setter the
        /// change also reaches the visitor's total.
        /// </summary>
        public void InitSetSummary()
        {
            var qexpr = getBaseQueryExpr();
            if ((CurrFilter != null) && (CurrFilter.Count > 0))
            {
                qexpr.FilterTks = CurrFilter;
            }
            TotalEntities = repo.QueryEntityCount(cntx, _set, qexpr);
        }
        /// <summary>
        /// Runs once per InitDependencies; rows are handled only per key in
        /// Application_RefKeyAvailable.
        /// </summary>
        public void StartProcess()
        {
            // The flag makes later calls return at once until InitDependencies clears it.
            if (_StartVisited) return;
            _StartVisited = true;
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.SignalRMessage,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = this.TotalEntities
                });
            else
            {
                // An empty set is reported as fully processed and loaded.
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.SignalRMessage,
                    IsLoadEvent = false,
                    DonePercent = 100.0
                });
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.SignalRMessage,
                    IsLoadEvent = true,
                    DonePercent = 100.0
                });
            }
            // Both branches end Idle, because rows arrive only through key callbacks.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        /// <summary>
        /// Reports Done only when every counted entity was processed, otherwise Partial, and then
        /// clears the run state.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.SignalRMessage,
                    ProcState = EntitySetProcState.Done,
                    TotalItems = this.TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.SignalRMessage,
                    ProcState = EntitySetProcState.Partial,
                    TotalItems = this.TotalEntities
                });
            // Without this, zeroing 120 processed rows would also take 120 off the visitor's
            // ProcessedEntities.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // With repo cleared, InitDependencies must run again before any method here calls the
            // service.
            repo = null;
            _updateContextState = true;
        }
        #endregion
    }
}
