/*
 * Streams SignalRHostState rows one ApplicationID at a time from a remote data service and passes
 * each to the visitor's entity processor, with a callback that loads its Application reference.
 * Progress for each key is reported to the shared visitor. Unlike ShortMessageTypeRunner,
 * StartProcess here reads no rows and only raises state and progress events. Rows are read in
 * Application_RefKeyAvailable, which handles the one key it is given and picks a single constraint
 * query or a lazy paged iterator by count. SummarizeState reports Done or Partial and clears
 * state, so InitDependencies must run again before this runner is reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// SignalRHostState retriever class
    /// </summary>
    class SignalRHostStateRunner : IDataSetRunner
    {
        public int DataEntityBlockSize { get { return _dataEntityBlockSize; } set { _dataEntityBlockSize = value; } }
        /// <summary>
        /// Only the change is forwarded to the visitor while _updateContextState is set: going from
        /// 0 to 200 adds 200 to OpContext.TotalEntities.
        /// </summary>
        public long TotalEntities { get { return _totalEntities; } private set { if (_updateContextState) OpContext.TotalEntities += (value - _totalEntities); _totalEntities = value; } }
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                // An equal value is skipped; a change from 20 to 70 adds 50 to
                // OpContext.LoadedEntities.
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
                    // Same change rule, feeding OpContext.ProcessedEntities.
                    if (_updateContextState) OpContext.ProcessedEntities += (value - _processedEntities);
                    _processedEntities = value;
                }
            }
        }

        public MembershipPlusVisitor OpContext { get; private set; }
        public List<QToken> CurrFilter { get { return OpContext.SignalRHostStateFilter; } set { OpContext.SignalRHostStateFilter = value; } }

        public SignalRHostStateServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }

        /// <summary>
        /// Minimum rise in percent, read from the visitor, before another progress event is raised.
        /// </summary>
        private double percent_threshold { get { return OpContext.PercentageQuanta; } }
        /// <summary>
        /// Binds the runner to one call context and visitor and builds a new proxy; SummarizeState
        /// clears repo, so this must run before each run. The Idle event carries the total held
        /// until InitSetSummary recounts it.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            var binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed so that the appended service path joins with exactly
            // one slash.
            var address = new EndpointAddress ( baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/SignalRHostStateSet2.svc");
            repo = new SignalRHostStateServiceProxy(binding, address);
            
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // Re-arms StartProcess, which returns at once after its first call.
            _StartVisited = false;

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRHostState,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }

        /// <summary>
        /// Rows are ordered by HostName and then ApplicationID, both ascending, giving the paging
        /// cursors below a stable order.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var expr = new QueryExpresion();
            expr.OrderTks = new List<QToken>();
            expr.FilterTks = new List<QToken>();
            expr.OrderTks.Add ( new QToken { TkName = "HostName" } );
            expr.OrderTks.Add ( new QToken { TkName = "asc" } );
            expr.OrderTks.Add ( new QToken { TkName = "ApplicationID" } );
            expr.OrderTks.Add ( new QToken { TkName = "asc" } );

            return expr;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SignalRHostStateRunner));
        private SignalRHostStateSet _set = new SignalRHostStateSet();
        private int _dataEntityBlockSize = 50;
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        private bool _updateContextState = true;
        private double prev_loadpercent = 0.0;
        private double prev_percent = 0.0;
        private bool _StartVisited = false;

        private SignalRHostStateSetConstraints[] CurrAvailableCcs = null;
        #region context relevant methods
        /// <summary>
        /// Puts the key into the filter tokens. With no current filter they read ApplicationID ==
        /// "k"; otherwise both parts are wrapped in parentheses and joined, so a filter of HostName
        /// == "h" becomes ( ApplicationID == "k" ) &amp;&amp; ( HostName == "h" ). The key value is
        /// wrapped in double quotes as text.
        /// </summary>
        private IEnumerable<SignalRHostState> PagedEntityEnum(CallContext cntx, SignalRHostStateSetConstraints constraints, long total)
        {
            var qexpr = getBaseQueryExpr();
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
            // Lazy iterator: pages of DataEntityBlockSize items, up to 10 pages per block, are
            // fetched only as the caller's foreach asks for items. Each request passes the last
            // item of the previous page or block as its cursor.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            SignalRHostStatePage prev_page = null;
            var page_block = repo.NextPageBlock(cntx, _set, qexpr, null);
            while (true)
            {
                for (int i = 0; i < page_block.Pages.Length; i++)
                {
                    var page = page_block.Pages[i];
                    // A skipped page does not become prev_page, so the next page's cursor still
                    // comes from the page before it.
                    if ((i == 0) && (page.LastItem == null)) continue;// this page is already fetched..
                    page.Items = repo.GetPageItems(cntx, _set, qexpr, prev_page == null ? null : prev_page.Items[prev_page.Items.Count - 1]).ToList();
                    LoadedEntities += page.Items.Count;
                    // For example, 60 loaded of 200 gives 30; with a quanta of 5 and 25 last
                    // reported, the event fires.
                    double percent = 100.0 * LoadedEntities / TotalEntities;
                    if ((percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.SignalRHostState, IsLoadEvent = true, DonePercent = percent });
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
        /// <summary>
        /// Callback given to the entity processor: it loads the referenced Application, normalizes
        /// it, lets the Application runner build that entity's own references, and marks it
        /// changed. A null reference leaves the item unchanged.
        /// </summary>
        internal void BuildDependOns(SignalRHostState item) 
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
		/// Processes the rows whose ApplicationID equals the given key. It announces Processing
		/// first and always ends with Idle, even when nothing matches. The count uses the current
		/// filter in qexpr plus the key as a separate constraint. Above DataEntityBlockSize rows,
		/// for example 51 with the default 50, the paged iterator puts the key into the filter
		/// tokens itself.
		/// </summary>
		public void Application_RefKeyAvailable(string _ApplicationID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRHostState,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });
            var currAvailableCcs = new List<SignalRHostStateSetConstraints>();

            var fkeyData = new ForeignKeyData<string>{ KeyValue = _ApplicationID };

            var constraints = new SignalRHostStateSetConstraints{ ApplicationIDWrap = fkeyData };

            var qexpr = getBaseQueryExpr();
            if ((CurrFilter != null) && (CurrFilter.Count > 0))
            {
                qexpr.FilterTks = CurrFilter;
            }
            var count = repo.ConstraintQueryEntityCount(cntx, _set, constraints, qexpr);
            // With no matching rows, Idle is still raised so that the Processing event sent above
            // is closed.
            if (count == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.SignalRHostState,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = this.TotalEntities
                });
                return;
            }
            LogConstraintQuery("[[Application_RefKeyAvailable]]", count, constraints);
			IEnumerable<SignalRHostState> enumerable;
            if (count > DataEntityBlockSize)
                enumerable = PagedEntityEnum(cntx, constraints, count); 
            else// retrieve the entities with a single database query..
            {
				enumerable = repo.ConstraintQuery(cntx, _set, constraints, qexpr);
                System.Diagnostics.Debug.Assert(count == enumerable.Count());
				// On this path the whole count is added as loaded before enumeration. Progress is
				// also reported when the percent falls below the last reported value.
				LoadedEntities += count;
				var percent = 100.0 * LoadedEntities / TotalEntities;
				if ((percent < prev_loadpercent) || (percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
				{
					OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.SignalRHostState, IsLoadEvent = true, DonePercent = percent });
					prev_loadpercent = percent;
				}
            }
            foreach (var item in enumerable)
            {
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    // BuildDependOns is passed as the callback, so the Application reference is
                    // resolved for each processed entity.
                    OpContext.EntityProc.Process(item, e => { BuildDependOns(e); });
                }
                // The row is counted whether or not a processor is set, so ProcessedEntities can
                // reach TotalEntities.
                ProcessedEntities++;
                var percent = 100.0 * ProcessedEntities / TotalEntities;
                if ((percent < prev_percent) || (percent - prev_percent > percent_threshold) || (LoadedEntities == TotalEntities))
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.SignalRHostState, DonePercent = percent });
                    prev_percent = percent;
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRHostState,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        /// <summary>
        /// The constraint wrapper object is joined into the text directly, so what is logged comes
        /// from its ToString.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, SignalRHostStateSetConstraints fkeys)
        {
            log.Info(name + ", " + itemCount + " found under condition"
                    + " (" + "ApplicationID" + " = " + fkeys.ApplicationIDWrap + ")");
        }
		/// <summary>
		/// Writes this runner's total into set.EntityCount and returns 1 whatever that total is.
		/// </summary>
		public long GetEntityCount(SignalRHostStateSet set) { set.EntityCount = TotalEntities; return 1; }

        /// <summary>
        /// The count takes no key constraint, so TotalEntities covers every application; percents
        /// in Application_RefKeyAvailable are measured against it, for example 20 rows of one key
        /// out of 200 gives 10.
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
        /// Runs once per InitDependencies and processes nothing: it reports Processing, or two 100%
        /// events when there are no rows, and then Idle at once.
        /// </summary>
        public void StartProcess()
        {
            // Global use case: StartProcess may be called by multiple DataSetRunners processing referencing ForeignKey
            if (_StartVisited) return;
            _StartVisited = true;
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.SignalRHostState,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = this.TotalEntities
                });
            else// Send notification events
            {
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.SignalRHostState,
                    IsLoadEvent = false,
                    DonePercent = 100.0
                });
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.SignalRHostState,
                    IsLoadEvent = true,
                    DonePercent = 100.0
                });
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.SignalRHostState,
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
                        SetType = EntitySetType.SignalRHostState,
                        ProcState = EntitySetProcState.Done,
                        TotalItems = this.TotalEntities
                    });
                else
                    OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                    {
                        SetType = EntitySetType.SignalRHostState,
                        ProcState = EntitySetProcState.Partial,
                        TotalItems = this.TotalEntities
                    });
            // With _updateContextState off, the resets below do not subtract this runner's counts
            // from the visitor's shared totals; TotalEntities is kept.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // Until InitDependencies builds a new proxy, any method that calls repo would throw on
            // the null reference.
            repo = null;
            _updateContextState = true;
        }
#endregion
    }
}
