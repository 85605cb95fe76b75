/*
 * Pulls UserGroupMember rows from a remote data service, selecting them by pairs of UserGroupID
 * and UserID keys, and passes each row to the visitor's entity processor. InitDependencies must
 * run first, because it sets the service proxy, the call context and the shared
 * MembershipPlusVisitor that every other method uses. InitSetSummary fixes the total and
 * GetEntityCount collects the key pairs the service reports. Each time a group or user key is
 * announced, the runner pairs it with every key of the other kind seen so far and queries the
 * matching rows. Counter setters push their changes into the visitor's totals, and progress events
 * are throttled by a percentage quanta.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Runner for the UserGroupMember set. Its state is reset per run by InitDependencies and
    /// SummarizeState.
    /// </summary>
    class UserGroupMemberRunner : IDataSetRunner
    {
        static ILog log = LogManager.GetLogger(typeof(UserGroupMemberRunner));
        /// <summary>
        /// Row count above which HandleConstraints switches to paged loading; also used as the page
        /// size for that paging.
        /// </summary>
        private int _dataEntityBlockSize = 50;

        /// <summary>
        /// The three counters change only through their property setters, which also add each
        /// change to the visitor's matching totals.
        /// </summary>
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;

        /// <summary>
        /// When false, the counter setters change only the local fields; SummarizeState uses this
        /// to zero the counters without subtracting them from the visitor.
        /// </summary>
        private bool _updateContextState = true;
        /// <summary>
        /// Set object passed on every repository call; PagedEntityEnum writes its paging settings
        /// here.
        /// </summary>
        private UserGroupMemberSet _set = new UserGroupMemberSet();
        /// <summary>
        /// Last load and processing percentages that were reported; events fire only when the new
        /// value has moved far enough from these.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        /// <summary>
        /// Makes StartProcess act only once between calls to InitDependencies.
        /// </summary>
        private bool _StartVisited = false;
        public int DataEntityBlockSize { get => _dataEntityBlockSize; set => _dataEntityBlockSize = value; }
        public long TotalEntities
        {
            get => _totalEntities; 
            // Adds the change to the visitor total, for example 0 to 120 adds 120, so several
            // runners can share one grand total.
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities += value - _totalEntities;
                _totalEntities = value;
            }
        }
        public long LoadedEntities
        {
            get => _loadedEntities;
            private set
            {
                // Only a real change is forwarded; 30 to 80 adds 50 to the visitor's loaded count.
                if(_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += value - _loadedEntities;
                    _loadedEntities = value;
                }
            }
        }
        public long ProcessedEntities
        {
            get => _processedEntities;
            private set
            {
                if(_processedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.ProcessedEntities += value - _processedEntities;
                    _processedEntities = value;
                }
            }
        }

        private MembershipPlusVisitor _opcntx;
        private UserGroupMemberServiceProxy _repo;
        private CallContext _cntx;
        /// <summary>
        /// Group keys announced so far; each later user key is paired with all of them.
        /// </summary>
        private List<ForeignKeyData<string>> _UserGroupRefKeys;
        /// <summary>
        /// User keys announced so far; each later group key is paired with all of them.
        /// </summary>
        private List<ForeignKeyData<string>> _UserRefKeys;
        public MembershipPlusVisitor OpContext { get => _opcntx; private set => _opcntx = value; }
        /// <summary>
        /// The filter is stored on the visitor, so setting it here changes what every query built
        /// by this runner selects.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get => OpContext.UserGroupMemberFilter;
            set => OpContext.UserGroupMemberFilter = value; 
        }
       
        public UserGroupMemberServiceProxy repo { get => _repo; private set => _repo = value; }
        public CallContext cntx { get => _cntx; private set => _cntx = value; }

        private double percent_threshold {get => OpContext.PercentageQuanta;}

        /// <summary>
        /// Key pairs the service reported in GetEntityCount. While null, the key handlers try every
        /// pairing in blocks. Once set, they handle only pairs found in this array.
        /// </summary>
        private UserGroupMemberSetConstraints[] CurrAvailableCcs = null;
        private List<ForeignKeyData<string>> UserGroupRefKeys { get => _UserGroupRefKeys; set => _UserGroupRefKeys = value; }
        private List<ForeignKeyData<string>> UserRefKeys { get => _UserRefKeys; set => _UserRefKeys = value; }

        /// <summary>
        /// Connects the proxy to the set's service endpoint and resets per-run state. TotalEntities
        /// is not reset here, and the Idle event reports its current value.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;

            cntx = ccntxt;
            OpContext = visitor;
            BasicHttpBinding binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed so a base address ending in '/' does not produce a
            // double slash before the service path.
            EndpointAddress endpoint = new EndpointAddress(
                    baseAddress.TrimEnd(new char[] { '/' }) +
                    "/Services/DataService/MembershipPlus/UserGroupMemberSet2.svc"); 

            repo = new UserGroupMemberServiceProxy(binding, endpoint);

            // _updateContextState is true at this point, so zeroing these counters also subtracts
            // their old values from the visitor's totals.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            _StartVisited = false;
            UserGroupRefKeys = new List<ForeignKeyData<string>>();
            UserRefKeys = new List<ForeignKeyData<string>>();

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                ProcState = EntitySetProcState.Idle,
                SetType = EntitySetType.UserGroupMember,
                TotalItems = TotalEntities,                                                                 
            });
        }

        /// <summary>
        /// Returns an expression ordered by UserGroupID then UserID, both ascending, with an empty
        /// filter list. The fixed order lets paging resume after the last row it returned.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion qexpr = new QueryExpresion();
            qexpr.OrderTks = new List<QToken>();
            qexpr.FilterTks = new List<QToken>();

            qexpr.OrderTks.Add(new QToken() {TkName = "UserGroupID"});
            qexpr.OrderTks.Add(new QToken() {TkName = "asc"});
            qexpr.OrderTks.Add(new QToken() {TkName = "UserID"});
            qexpr.OrderTks.Add(new QToken() {TkName = "asc"});

            return qexpr;
        }

        /// <summary>
        /// Lazy iterator over the rows of one key pair. Pages are fetched only as the caller
        /// enumerates, so loading and processing take turns row by row.
        /// </summary>
        private IEnumerable<UserGroupMember> PagedEntityEnum(CallContext cntx, UserGroupMemberSetConstraints constraints, long  total)
        {
            QueryExpresion qexpr = getBaseQueryExpr();
            
            // With no user filter, the query selects only the exact UserGroupID and UserID pair.
            if (CurrFilter == null ||
                    CurrFilter.Count == 0)
            {

                qexpr.FilterTks.Add(new QToken() { TkName = "UserGroupID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = $"\"{constraints.UserGroupIDWrap.KeyValue}\"" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "UserID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = $"\"{constraints.UserIDWrap.KeyValue}\"" });
            }
            else
            {
                // The pair test and the user filter are each wrapped in parentheses, so an OR
                // inside the user filter cannot bind across the AND.
                qexpr.FilterTks.Add(new QToken() { TkName = "(" });
                qexpr.FilterTks.Add(new QToken() { TkName = "UserGroupID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = $"\"{constraints.UserGroupIDWrap.KeyValue}\"" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "UserID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = $"\"{constraints.UserIDWrap.KeyValue}\"" });
                qexpr.FilterTks.Add(new QToken() { TkName = ")" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "(" });
                qexpr.FilterTks.AddRange(CurrFilter);
                qexpr.FilterTks.Add(new QToken() { TkName = ")" });
            }

            _set.PageSize_ = DataEntityBlockSize;
            // Each block describes up to 10 pages of DataEntityBlockSize rows.
            _set.PageBlockSize = 10;
            
            UserGroupMemberPage prev_page = null;
            
            // A null last item asks the service for the first block.
            var bpage = repo.NextPageBlock(cntx, _set, qexpr, null);
            while (bpage != null)
            {
                for(int blki = 0; blki < bpage.Pages.Length; blki++)
                {
                    UserGroupMemberPage page = bpage.Pages[blki];

                    // A first page in a block with no LastItem is skipped and nothing is fetched
                    // for it.
                    if (blki == 0 && page.LastItem == null)
                        continue;

                    // Page items are fetched starting after the last row of the previous page, or
                    // from the start when no page has been loaded yet.
                    page.Items = repo.GetPageItems(cntx, _set, qexpr, prev_page == null ? null : prev_page.Items[prev_page.Items.Count - 1]).ToList();

                    LoadedEntities += page.Items.Count;
                    double loadpercent = 100.0 * LoadedEntities / TotalEntities;
                    // A load event fires when the percentage has grown by more than the quanta, or
                    // when everything is loaded. With a quanta of 5 and a previous value of 10, a
                    // value of 16 reports and 14 does not.
                    if (loadpercent - prev_loadpercent > this.percent_threshold ||
                            LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                            SetType = EntitySetType.UserGroupMember,
                            IsLoadEvent = true,
                            DonePercent = loadpercent
                        });
                        prev_loadpercent = loadpercent;
                    }

                    foreach (var row in page.Items)
                    {
                        yield return row;
                    }
                    prev_page = page;
                }
                // A block marked last ends the enumeration without another request.
                if (bpage.IsLastBlock)
                    break;

                // The next block starts after the last row already returned. This assumes prev_page
                // was set in the loop above, which means at least one page in the block had to be
                // loaded.
                bpage = repo.NextPageBlock(cntx, _set, qexpr, prev_page.Items[prev_page.Items.Count - 1]);
                // An empty or null next block also ends the enumeration.
                if (bpage != null && bpage.Pages.Length > 0)
                {
                    System.Diagnostics.Debug.Assert(bpage.Pages.Length == bpage.BlockCount);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Callback given to the entity processor. It loads the group and the user that the row
        /// refers to and builds their own dependencies through the visitor's enumerators. Only the
        /// group also gets its delayed fields loaded.
        /// </summary>
        internal void BuildDependOns(UserGroupMember item)
        {
            item.UserGroupRef = repo.MaterializeUserGroupRef(cntx, item);
            if (item.UserGroupRef != null)
            {
                OpContext.UserGroupEnum.LoadDelayLoads(item.UserGroupRef);
                item.UserGroupRef.NormalizeValues();
                OpContext.UserGroupEnum.BuildDependOns(item.UserGroupRef);

                item.UserGroupRef.IsEntityChanged = true; //keep the ref 
            }

            item.UserRef = repo.MaterializeUserRef(cntx, item);
            if (item.UserRef != null)
            {
                item.UserRef.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.UserRef);

                item.UserRef.IsEntityChanged = true; //keep the ref 
            }
        }

        /// <summary>
        /// Records a new group key and pairs it with each user key already known. Without an
        /// available-pairs list, pairs are sent in blocks of FKSetBlockSize for counting. With the
        /// list, each pair is looked up by CacheKey and handled on its own. The set goes to
        /// Processing at the start and back to Idle at the end.
        /// </summary>
        public void UserGroupRefKeyAvailable(string _UserGroupID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                ProcState = EntitySetProcState.Processing,
                SetType = EntitySetType.UserGroupMember,
                TotalItems = TotalEntities,
            });
            List<UserGroupMemberSetConstraints> ConsBlockList = new List<UserGroupMemberSetConstraints>();
	        var UserGroupIDWrapX = new ForeignKeyData<string>()
	        {
		        KeyValue = _UserGroupID
	        };
	
	        // The key is stored before pairing, so a user key announced later is paired with it. A
	        // key announced twice is stored twice and its pairs are handled again.
	        UserGroupRefKeys.Add(UserGroupIDWrapX);

            Dictionary<string, UserGroupMemberSetConstraints> constraints = null;
            if(CurrAvailableCcs != null)
            {
                // Dictionary.Add throws if two available pairs share a CacheKey.
                constraints = new Dictionary<string, UserGroupMemberSetConstraints>();
                foreach (var currcc in CurrAvailableCcs)
                    constraints.Add(currcc.CacheKey, currcc);
            }
           
            ForeignKeyData<string>[] UserIDWrapList;
	        if (CurrAvailableCcs == null)
                UserIDWrapList = UserRefKeys.ToArray();
            else UserIDWrapList = UserRefKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
       
            foreach (var UserIDWrap in UserIDWrapList)
	        {
		        var constr = new UserGroupMemberSetConstraints()
		        {
			        UserGroupIDWrap = UserGroupIDWrapX, 
			        UserIDWrap = UserIDWrap
		        };
                if (constraints == null)
                {
                    ConsBlockList.Add(constr);
                    // Full blocks are sent as soon as they fill. With a block size of 20 and 45
                    // user keys, two blocks of 20 are sent here and the remaining 5 after the
                    // loop.
                    if (ConsBlockList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", ConsBlockList.ToArray());
                        ConsBlockList.Clear();
                    }
                }
                else
                {
                    
                    UserGroupMemberSetConstraints currcc = null;
                    // A pair missing from the available list has no rows and is skipped.
                    if (constraints.TryGetValue(constr.CacheKey, out currcc))
                        HandleConstraints("[[UserGroupRefKeyAvailable]]", currcc);

                }
	        }
            if (constraints == null)
            {
                if (ConsBlockList.Count>0)
                {
                    HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", ConsBlockList.ToArray());
                    ConsBlockList.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                ProcState = EntitySetProcState.Idle,
                SetType = EntitySetType.UserGroupMember,
                TotalItems = TotalEntities
            });
        }
        
        /// <summary>
        /// Mirror of UserGroupRefKeyAvailable. It records a user key, pairs it with each known
        /// group key, and handles the pairs the same way.
        /// </summary>
        public void UserRefKeyAvailable(string _UserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                ProcState = EntitySetProcState.Processing,
                SetType = EntitySetType.UserGroupMember,
                TotalItems = TotalEntities
            });
            List<UserGroupMemberSetConstraints> ConsBlockList = new List<UserGroupMemberSetConstraints>();
	        var UserIDWrapX = new ForeignKeyData<string>()
	        {
		        KeyValue = _UserID
	        };
	
	        UserRefKeys.Add(UserIDWrapX);

            Dictionary<string, UserGroupMemberSetConstraints> constraints = null;
            if (CurrAvailableCcs != null)
            {
                constraints = new Dictionary<string, UserGroupMemberSetConstraints>();
                foreach (var currcc in CurrAvailableCcs)
                    constraints.Add(currcc.CacheKey, currcc);
            }

            ForeignKeyData<string>[] UserGroupIDWrapList;
	        if (CurrAvailableCcs == null)
                UserGroupIDWrapList = UserGroupRefKeys.ToArray();
            else UserGroupIDWrapList = UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.UserGroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
       
            foreach (var UserGroupIDWrap in UserGroupIDWrapList)
	        {
		        var constr = new UserGroupMemberSetConstraints()
		        {
			        UserGroupIDWrap = UserGroupIDWrap, 
			        UserIDWrap = UserIDWrapX
		        };
                if (constraints == null)
                {
                    ConsBlockList.Add(constr);
                    if (ConsBlockList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[UserRefKeyAvailable]]", ConsBlockList.ToArray());
                        ConsBlockList.Clear();
                    }
                }
                else
                {
                    UserGroupMemberSetConstraints currcc = null;
                    // The lookup returns the stored available pair, which carries the row count
                    // that HandleConstraints needs.
                    if (constraints.TryGetValue(constr.CacheKey, out currcc))
                        HandleConstraints("[[UserRefKeyAvailable]]", currcc);

                }
	        }
            if (constraints == null)
            {
                if (ConsBlockList.Count > 0)
                {
                    HandleConstraintBlock("[[UserRefKeyAvailable]]", ConsBlockList.ToArray());
                    ConsBlockList.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                ProcState = EntitySetProcState.Idle,
                SetType = EntitySetType.UserGroupMember,
                TotalItems = TotalEntities
            });
        }


        /// <summary>
        /// Asks the service which pairs of the block have matching rows under the current filter.
        /// Each pair that matches is handled with the count the service returned.
        /// </summary>
        private void HandleConstraintBlock(string name, UserGroupMemberSetConstraints[] fkeyslist)
        {
            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;

            var cntsblock = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, qexpr);
            // No matches leaves the set in the Idle state. The caller also sends Idle
            // afterwards.
            if (cntsblock.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    ProcState = EntitySetProcState.Idle,
                    SetType = EntitySetType.UserGroupMember,
                    TotalItems = TotalEntities
                });
                return;
            }

            foreach(var rcnt in cntsblock)
            {
                // FkeysIndex points back into the array that was sent, so the count goes onto the
                // right pair.
                var _fkeybox = fkeyslist[rcnt.FkeysIndex];
                _fkeybox.ItemCount = rcnt.ItemCount;
                HandleConstraints(name, _fkeybox);
            }            
        }

        /// <summary>
        /// Loads the rows of one pair and processes them. Above DataEntityBlockSize rows, for
        /// example 120 against 50, the paged iterator is used and reports load progress itself.
        /// Otherwise one query fetches the rows and load progress is reported here. Each row then
        /// updates processing progress.
        /// </summary>
        private void HandleConstraints(string name, UserGroupMemberSetConstraints constraints)
        {
            IEnumerable<UserGroupMember> rowEnum;

            LogConstraintQuery(name, constraints.ItemCount, constraints);

            if (constraints.ItemCount > DataEntityBlockSize)
                rowEnum = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                QueryExpresion qexpr = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    qexpr.FilterTks = CurrFilter;

                rowEnum = repo.ConstraintQuery(cntx, _set, constraints, qexpr);

                // Count() enumerates the result a second time; this check runs only in debug
                // builds.
                System.Diagnostics.Debug.Assert(constraints.ItemCount == rowEnum.Count());

                LoadedEntities += constraints.ItemCount;
                double loadpercent = 100.0 * LoadedEntities / TotalEntities;
                // A drop below the last reported value, as after a counter reset, also raises an
                // event.
                if (loadpercent < prev_loadpercent ||
                        loadpercent - prev_loadpercent > this.percent_threshold ||
                        LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.UserGroupMember,
                        IsLoadEvent = true,
                        DonePercent = loadpercent
                    });
                    prev_loadpercent = loadpercent;
                }
            }

            foreach (var row in rowEnum)
            {
                // Without an entity processor, rows are still counted as processed.
                if (OpContext.EntityProc != null)
                {
                    row.NormalizeValues();
                    OpContext.EntityProc.Process(row, (e) => BuildDependOns(e));
                }

                ProcessedEntities++;
                // For example, 30 processed out of 200 gives 15 percent.
                double percent = 100.0 * ProcessedEntities / TotalEntities;
                // Once every row is loaded, the last condition holds, so each processed row raises
                // an event from then on.
                if (percent < prev_percent ||
                        percent - prev_percent > this.percent_threshold ||
                        LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.UserGroupMember,
                        DonePercent = percent
                    });
                    prev_percent = percent;
                }
            }
        }

        /// <summary>
        /// Writes the pair and its row count to the log, tagged with the name of the calling
        /// handler.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, UserGroupMemberSetConstraints fkeys)
        {
            log.Info(name + ", " + itemCount + " found under condition (UserGroupID = " + fkeys.UserGroupIDWrap + ", UserID = " + fkeys.UserIDWrap + ")");
        }

        /// <summary>
        /// Copies the current total into the set, then pages through the available key pairs in
        /// pages of RelationPageSize, following NextPageId until it is null. Storing the result
        /// switches both key handlers to lookup mode. The return value is AllCounts from the first
        /// response.
        /// </summary>
        public long GetEntityCount(UserGroupMemberSet set)
        {
            set.EntityCount = TotalEntities;

            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;

            var res = repo.QuerySetConstraints(cntx, set, qexpr, OpContext.RelationPageSize, null);

            var token = res.NextPageId;
            if (token == null)
                CurrAvailableCcs = res.AvailableOnes;
            else
            {
                List<UserGroupMemberSetConstraints> buffercc = new List<UserGroupMemberSetConstraints>(res.AvailableOnes);
                while (token != null)
                {
                    var res2 = repo.QuerySetConstraints(cntx, set, qexpr, OpContext.RelationPageSize, token);
                    token = res2.NextPageId;
                    buffercc.AddRange(res2.AvailableOnes);
                }

                CurrAvailableCcs = buffercc.ToArray();
            }
            return res.AllCounts;
        }

        /// <summary>
        /// Queries the filtered row count. Assigning it to TotalEntities also adds the difference
        /// to the visitor's total, so progress percentages depend on this call.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion qexpr = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;

            TotalEntities = repo.QueryEntityCount(cntx, _set, qexpr);
        }

        /// <summary>
        /// Runs once per run. An empty set at once reports 100 percent for both processing and
        /// loading, so listeners see it as finished. Either way the set ends in Idle.
        /// </summary>
        public void StartProcess()
        {
            if (_StartVisited)
                return;
            _StartVisited = true;

            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    ProcState = EntitySetProcState.Processing,
                    SetType = EntitySetType.UserGroupMember,
                    TotalItems = TotalEntities
                });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserGroupMember,
                    IsLoadEvent = false,
                    DonePercent = 100
                });
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserGroupMember,
                    IsLoadEvent = true,
                    DonePercent = 100
                });
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                ProcState = EntitySetProcState.Idle,
                SetType = EntitySetType.UserGroupMember,
                TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Reports the final state of the run, then clears counters and the proxy for the next run.
        /// </summary>
        public void SummarizeState()
        {
            EnumProgressStateEvent state = new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserGroupMember,
                TotalItems = TotalEntities
            };
            // Anything short of every counted row being processed is reported as Partial.
            if (ProcessedEntities == TotalEntities)
                state.ProcState = EntitySetProcState.Done;
            else state.ProcState = EntitySetProcState.Partial;

            OpContext.OnEnumStateChanged(state);

            // The counters are zeroed with forwarding switched off, so the visitor's totals keep
            // this run's counts.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;

            // With no proxy left, InitDependencies must run again before any further query.
            repo = null;
            _updateContextState = true;
        }

	}
}
