/*
 * Reads UserProfileType entities from a remote data service, passes each to the visitor's entity
 * processor, and reports load and processing progress through the shared MembershipPlusVisitor.
 * The expected order is InitDependencies to bind the service proxy, InitSetSummary to count
 * entities, StartProcess to read and process them, then SummarizeState to report the outcome and
 * reset. The counters push the change in each value into the matching totals on the visitor. For
 * each type read, the service is asked for that type's user profiles, and the UserProfileRunner is
 * told the type's ID when any exist.
 */
namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Diagnostics;
    
    
    internal class UserProfileTypeRunner : IDataSetRunner
    {
        private static ILog log = LogManager.GetLogger(typeof(UserProfileTypeRunner));
        /// <summary>
        /// Page size for paged reads, and the count above which StartProcess switches from one bulk
        /// query to paging.
        /// </summary>
        private int _dataEntityBlockSize = 50;

        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        /// <summary>
        /// When false, the counter setters change only the local values and leave the visitor's
        /// totals alone.
        /// </summary>
        private bool _updateContextState = true;

        private MembershipPlusVisitor _opContext;
        private UserProfileTypeServiceProxy _repo;
        private CallContext _cntx;

        private UserProfileTypeSet _set = new UserProfileTypeSet();

        /// <summary>
        /// Last load and processing percentages reported; a new progress event fires only after a
        /// rise of more than PercentageQuanta, or on the other conditions checked at each report.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;

        /// <summary>
        /// Makes a second StartProcess call return at once, until InitDependencies clears it again.
        /// </summary>
        private bool _StartVisited = false;
        
        public int DataEntityBlockSize 
        {
            get => _dataEntityBlockSize;
            set => _dataEntityBlockSize = value;
        }

        public long TotalEntities
        {
            get => _totalEntities;
            private set
            {
                // Adds the change rather than the value, e.g. going from 10 to 25 adds 15 to the
                // visitor's total.
                if (_updateContextState)
                    OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value;
            }
        }

        public long LoadedEntities
        {
            get => _loadedEntities;
            private set
            {
                // Equal values are skipped, so repeated assignments add nothing to the visitor.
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
            get => _processedEntities;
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

        public MembershipPlusVisitor OpContext { get => _opContext; private set => _opContext = value; }

        public List<QToken> CurrFilter
        {
            // The filter lives on the visitor, so this getter and setter read and write the
            // visitor's UserProfileTypeFilter.
            get => OpContext.UserProfileTypeFilter;
            set => OpContext.UserProfileTypeFilter = value;
        }

        public UserProfileTypeServiceProxy repo { get => _repo; private set => _repo = value; }
        public CallContext cntx { get => _cntx; private set => _cntx = value; }

        private double percent_threshold => OpContext.PercentageQuanta;
        public UserProfileRunner UserProfileEnum => OpContext.UserProfileEnum;

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            var bnd = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed from baseAddress so the service path is joined with
            // exactly one slash.
            var accAddr = new EndpointAddress($"{baseAddress.TrimEnd('/')}/Services/DataService/MembershipPlus/UserProfileTypeSet2.svc");
            repo = new UserProfileTypeServiceProxy(bnd, accAddr);
            // Zeroing goes through the setters, so the previous run's counts are subtracted from
            // the visitor's totals; TotalEntities is not reset here.
            LoadedEntities = ProcessedEntities = 0;
            prev_percent = prev_loadpercent = 0;
            _StartVisited = false;

            // The UserProfileRunner gets the same context, visitor and base address.
            UserProfileEnum.InitDependencies(ccntxt, visitor, baseAddress);
            // TotalItems here is whatever TotalEntities holds, which may come from an earlier
            // InitSetSummary.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent
            {
                SetType = EntitySetType.UserProfileType,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Every query is ordered by ID ascending; the paged reads ask for the next page using the
        /// last item of the previous page as the starting key.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion qterm = new QueryExpresion();
            qterm.OrderTks = new List<QToken>();
            qterm.FilterTks = new List<QToken>();
            qterm.OrderTks.Add(new QToken { TkName = "ID" });
            qterm.OrderTks.Add(new QToken { TkName = "asc" });
            return qterm;
        }

        /// <summary>
        /// Lazy iterator: blocks of up to 10 pages of DataEntityBlockSize items are requested, and
        /// more pages are fetched only as the caller pulls items.
        /// </summary>
        private IEnumerable<UserProfileType> PagedEntityEnum(CallContext cntx, long total) 
        {
            QueryExpresion qterm = getBaseQueryExpr();
            UserProfileTypePage prev_page = null;

            if (CurrFilter != null && CurrFilter.Count > 0)
                qterm.FilterTks.AddRange(CurrFilter);
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            
            UserProfileTypePageBlock blk = repo.NextPageBlock(cntx, _set, qterm, null);
            while (true)
            {
                for (int i=0; i<blk.Pages.Length; i++)
                {
                    UserProfileTypePage page = blk.Pages[i];
                    if (i == 0)
                    {
                        // In each block, a first page whose LastItem is null is skipped without
                        // fetching items.
                        if (page.LastItem == null)
                            continue;
                    }
                    // The first fetch passes null as the key; later ones pass the last item of the
                    // previous page.
                    page.Items = repo.GetPageItems(cntx, _set, qterm, 
                                    (prev_page == null) ? null : prev_page.Items[prev_page.Items.Count-1]).ToList();

                    LoadedEntities += page.Items.Count;
                    // For example 50 loaded of 200 gives 25%, reported if that exceeds the last
                    // load report by more than the quanta.
                    double dblPerc = 100.0 * LoadedEntities / TotalEntities;
                    if ((dblPerc - prev_loadpercent) > percent_threshold ||
                        LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent
                        {
                            SetType = EntitySetType.UserProfileType,
                            IsLoadEvent = true,
                            DonePercent = dblPerc
                        });
                        prev_loadpercent = dblPerc;
                    }

                    foreach (UserProfileType uaa in page.Items)
                    {
                        // Yielding here suspends loading until the consumer asks for the next
                        // item.
                        yield return uaa;
                    }

                    prev_page = page;
                }

                // if LastPage, then break this while loop
                if (blk.IsLastBlock)
                    break;
                // fetch next block
                blk = repo.NextPageBlock(cntx, _set, qterm, prev_page.Items[prev_page.Items.Count - 1]);
                // A null or empty block ends the enumeration even if the previous block was not
                // marked last.
                if (blk == null || blk.Pages.Length == 0)
                    break;
                // Checked only in debug builds.
                Debug.Assert(blk.Pages.Length == blk.BlockCount);
            }
        }

        internal void BuildDependOns(UserProfileType item) {
        }
        
        public void InitSetSummary()
        {
            QueryExpresion qterm = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qterm.FilterTks = CurrFilter;
            // The count uses the current filter, and assigning it pushes the difference into the
            // visitor's total.
            TotalEntities = repo.QueryEntityCount(cntx, _set, qterm);
        }

        public void StartProcess() {
            if (_StartVisited)
                return;
            _StartVisited = true;
            // With nothing counted, load and processing are each reported as 100% at once instead
            // of a Processing state.
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.UserProfileType,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = TotalEntities
                });
            else // fire 2 events immideately
            {
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.UserProfileType,
                    IsLoadEvent = false,
                    DonePercent = 100
                });
                OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.UserProfileType,
                    IsLoadEvent = true,
                    DonePercent = 100
                });
            }

            // The user profile set is counted and processed before this set's own items are read.
            UserProfileEnum.InitSetSummary();
            UserProfileEnum.StartProcess();

            // This count is taken without the filter, so it can differ from TotalEntities, which
            // was counted with it.
            long nNormalTotal = repo.QueryEntityCount(cntx, _set, null);
               
            log.Info($"[[StartProcess]] Root entities of type <<UserProfileType>>, {nNormalTotal} found ...");
            IEnumerable<UserProfileType> itms;
            if (nNormalTotal == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.UserProfileType,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
            }
            else
            {
                // Filtered sets and sets larger than one block are read page by page; smaller
                // unfiltered ones are read in a single call.
                if (nNormalTotal > DataEntityBlockSize || (CurrFilter != null && CurrFilter.Count > 0))
                    itms = PagedEntityEnum(cntx, nNormalTotal);
                else
                {
                    itms = repo.QueryDatabase(cntx, _set, null);
                    // The whole set is counted as loaded in one step, since a single call returns
                    // it.
                    LoadedEntities += nNormalTotal;
                    double dblPerc = 100.0 * LoadedEntities / TotalEntities;
                    // Unlike the paged path, a percentage that fell below the last report also
                    // triggers an event.
                    if (dblPerc < prev_loadpercent || (dblPerc - prev_loadpercent) > percent_threshold ||
                        LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent
                        {
                            SetType = EntitySetType.UserProfileType,
                            IsLoadEvent = true,
                            DonePercent = dblPerc
                        });
                        prev_loadpercent = dblPerc;
                    }
                }

                foreach (UserProfileType uaa in itms) {
                    // Without an entity processor, items are not normalized or processed, but
                    // ProcessedEntities still advances.
                    if (OpContext.EntityProc != null)
                    {
                        uaa.NormalizeValues();
                        OpContext.EntityProc.Process(uaa, e => { });
                    }
                    ProcessedEntities++;
                    // For example 3 processed of 12 gives 25%; once LoadedEntities equals
                    // TotalEntities, every item triggers a progress event.
                    double dblPerc = 100.0 * ProcessedEntities / TotalEntities;
                    if (dblPerc < prev_percent || (dblPerc - prev_percent) > percent_threshold ||
                        LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent
                        {
                            SetType = EntitySetType.UserProfileType,
                            DonePercent = dblPerc
                        });
                        prev_percent = dblPerc;
                    }
                    // select all user profiles of each user profile type
                    UserProfileSet prSet = repo.MaterializeUserProfiles(cntx, uaa);
                    if (UserProfileEnum.GetEntityCount(prSet) > 0)
                        UserProfileEnum.UserProfileTypeRefKeyAvailable(uaa.ID);
                }

                // Idle is reported after the loop ends, whether or not every item was processed.
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.UserProfileType,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
            }
        }

        /// <summary>
        /// Reports Done when every counted entity was processed, and Partial otherwise.
        /// </summary>
        public void SummarizeState() {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.UserProfileType,
                    ProcState = EntitySetProcState.Done,
                    TotalItems = TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.UserProfileType,
                    ProcState = EntitySetProcState.Partial,
                    TotalItems = TotalEntities
                });

            // Disabling updates lets the counters be zeroed without subtracting this run's counts
            // from the visitor's totals.
            _updateContextState = false;
            LoadedEntities = ProcessedEntities = 0;
            prev_percent = prev_loadpercent = 0;
            // The proxy is dropped, so InitDependencies must run again before another
            // StartProcess.
            repo = null;
            _updateContextState = true;
        }
    }
}
