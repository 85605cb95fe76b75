/*
 * Enumerates Communication entities from a remote data service and hands each one to the visitor's
 * entity processor, raising load and processing progress events along the way. InitDependencies
 * binds the runner to a call context, a visitor and a service address. InitSetSummary or
 * GetEntityCount then fetch the total, and GetEntityCount also caches the available key
 * combinations. Each time an application, type or user key is announced, the runner pairs it with
 * the keys already seen of the other two kinds, looks up the entities for each triple and
 * processes them, paging the larger ones. SummarizeState reports the outcome and clears the
 * per-run counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
	/// <summary>
	/// The single CommunicationSet _set is passed to every service call and carries the page sizes
	/// that PagedEntityEnum writes onto it.
	/// </summary>
	internal class CommunicationRunner : IDataSetRunner
	{
		/// <summary>
        /// Passed to SOA Service to return back the given number of dataEntities into PageBlocks
        /// </summary>
        private int _dataEntityBlockSize           = 50;		
		/// <summary>
        /// Passed to SOA Service to return back the given number of dataEntities into PageBlocks
        /// </summary>
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }
		
		#region Progress/State Fields
		/// <summary>
		/// Local counters for this entity set. The setters below forward each change as a delta to
		/// the matching counter on OpContext, so the visitor can hold a sum over several runners.
		/// </summary>
		private long _totalEntities     = 0;
        private long _loadedEntities    = 0;
        private long _processedEntities = 0;
		/// <summary>
        /// Determines whether the counter setters also update the counters of the context.
        /// </summary>
        private bool _updateContextState = true;
		
		#endregion
		#region Data Entities
		/// <summary>
        /// A single data entity to work with
        /// </summary>
        private CommunicationSet _set = new CommunicationSet();
		#endregion
		/// <summary>
		/// Percentages at which the last load event and the last processing event were raised; a
		/// new event waits until the percentage moves more than percent_threshold past these.
		/// </summary>
		private double prev_loadpercent = 0.0;
        private double prev_percent     = 0.0;
		/// <summary>
        /// We'll visit this only once per data entity action
        /// </summary>
        private bool _StartVisited = false;
        #region Public Members and Properties
		/// <summary>
        /// This is the total entity count which must be determined by your code
        /// </summary>
        public long TotalEntities
        {
            get
            {
                return _totalEntities;
            }
            private set
            {
                // The context receives only the difference: going from 0 to 120 adds 120 there,
                // and a later set to 100 subtracts 20.
                if (_updateContextState)
                    OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value;
            }
        }
		/// <summary>
        /// Total entities loaded so far.
        /// </summary>
        public long LoadedEntities
        {
            get
            {
                return _loadedEntities;
            }
            private set
            {
                // An equal value changes nothing, so repeated resets to zero send no delta to the
                // context.
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += (value - _loadedEntities);
                    _loadedEntities = value;
                }
            }
        }
        /// <summary>
        /// Number of entities that finished their processing so far.
        /// </summary>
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
		/// <summary>
		/// Visitor that supplies the filter, the block and page sizes, the event hooks and the
		/// entity processor this runner reads.
		/// </summary>
		private MembershipPlusVisitor _OpContext;
		public MembershipPlusVisitor OpContext
        {
            get
            {
                return _OpContext;
            }
            private set
            {
                _OpContext = value;
            }
        }
        /// <summary>
        /// Query filter expression. OpContext.CommunicationFilter=[] must be set.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
            {
                // Reads and writes go straight to the visitor, so the filter is the one stored in
                // OpContext.CommunicationFilter, and OpContext must be set by InitDependencies
                // before this is used.
                return OpContext.CommunicationFilter;
            }
            set
            {
                OpContext.CommunicationFilter = value;
            }
        }
		/// <summary>
		/// Proxy created in InitDependencies and set to null by SummarizeState, so data calls only
		/// work between those two.
		/// </summary>
		private CommunicationServiceProxy _repo = null;
        public CommunicationServiceProxy repo
        {
            get { return _repo; }
            private set { _repo = value; }
        }
        private CallContext _cntx = null;
        public CallContext cntx
        {
            get { return _cntx; }
            private set { _cntx = value; }
        }
        #endregion 
        #region Private Members and Properties
		/// <summary>
		/// Minimum rise in percentage points before another progress event; read from the visitor
		/// on every use.
		/// </summary>
		private double percent_threshold
        {
            get
            {
                return OpContext.PercentageQuanta;
            }
        }
		/// <summary>
        /// All unique FImpFkey of Application_Ref available, ensured at least one existence due to other fkeys values
        /// </summary>
        private List<ForeignKeyData<string>> Application_RefKeys;
        /// <summary>
        /// All unique FImpFkey of CommunicationTypeRef available, ensured at least one existence due to other fkeys values
        /// </summary>
        private List<ForeignKeyData<int>> CommunicationTypeRefKeys;
        /// <summary>
        /// All unique FImpFkey of UserRef available, ensured at least one existence due to other fkeys values
        /// </summary>
        private List<ForeignKeyData<string>> UserRefKeys;
		/// <summary>
        /// All available fkeys sets, ensured at least one existence due to other fkeys values
        /// </summary>
        private CommunicationSetConstraints[] CurrAvailableCcs = null;
		#endregion
        
        /// <summary>
        /// Must run before any other member, since all the others read OpContext or repo. It resets
        /// the per-run counters and the three key lists and lets StartProcess run again.
        /// TotalEntities is left as it is; InitSetSummary sets it.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            // Turned on before the counters are zeroed, so any leftover loaded or processed count
            // is taken back out of the visitor's counters.
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            //
            BasicHttpBinding b = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed, so a base address with or without one gives a single
            // slash before the service path.
            EndpointAddress adr = new EndpointAddress(String.Concat(
                baseAddress.TrimEnd(new char[] { '/' }), 
                "/Services/DataService/MembershipPlus/CommunicationSet2.svc"));
            repo = new CommunicationServiceProxy(b, adr);
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            _StartVisited = false;
            //Init ReferKeys
            Application_RefKeys = new List<ForeignKeyData<string>>();
            CommunicationTypeRefKeys = new List<ForeignKeyData<int>>();
            UserRefKeys = new List<ForeignKeyData<string>>();
            // Reports the set as Idle with its current total, which still holds any earlier count
            // because TotalEntities is not reset here.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Communication,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
		private QueryExpresion getBaseQueryExpr()
        {
            // New lists on every call, so a caller may append filter tokens without touching
            // another query. The order tokens read ID then asc, an ascending sort on ID.
            QueryExpresion QExpr = new QueryExpresion();
            QExpr.OrderTks   = new List<QToken>();
            QExpr.FilterTks  = new List<QToken>();
            ///[OrderBy]
            QExpr.OrderTks.Add(new QToken() {TkName = "ID"});
            QExpr.OrderTks.Add(new QToken() {TkName = "asc"});
            return QExpr;
        }
		/// <summary>
		/// Lazy iterator: service calls happen only as the caller enumerates, so the loading and
		/// processing of a large triple interleave page by page.
		/// </summary>
		private IEnumerable<Communication> PagedEntityEnum(CallContext cntx, CommunicationSetConstraints constraints, long total)
        {
            QueryExpresion QExpr = getBaseQueryExpr();
            //add fixed filters
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                // With no user filter, the query is just the three key equalities joined by &&.
                // String keys are wrapped in double quotes; the integer TypeID is not.
                QExpr.FilterTks.Add(new QToken() {TkName = "ApplicationID"});
                QExpr.FilterTks.Add(new QToken() {TkName = "=="});
                QExpr.FilterTks.Add(new QToken() {TkName = String.Concat("\"", constraints.ApplicationIDWrap.KeyValue, "\"")});
                QExpr.FilterTks.Add(new QToken() {TkName = "&&"});
                QExpr.FilterTks.Add(new QToken() {TkName = "TypeID"});
                QExpr.FilterTks.Add(new QToken() {TkName = "=="});
                QExpr.FilterTks.Add(new QToken() {TkName = String.Concat(constraints.TypeIDWrap.KeyValue)});
                QExpr.FilterTks.Add(new QToken() {TkName = "&&"});
                QExpr.FilterTks.Add(new QToken() {TkName = "UserID"});
                QExpr.FilterTks.Add(new QToken() {TkName = "=="});
                QExpr.FilterTks.Add(new QToken() {TkName = String.Concat("\"", constraints.UserIDWrap.KeyValue, "\"")});
            }
            else
            {
                // With a user filter, the key clause and the filter are each put in parentheses
                // and joined by &&, as in (ApplicationID == "a" && TypeID == 3 && UserID == "u")
                // && (filter), so operators inside the filter cannot bind across the key clause.
                QExpr.FilterTks.Add(new QToken() {TkName = "("});
                QExpr.FilterTks.Add(new QToken() {TkName = "ApplicationID"});
                QExpr.FilterTks.Add(new QToken() {TkName = "=="});
                QExpr.FilterTks.Add(new QToken() {TkName = String.Concat("\"", constraints.ApplicationIDWrap.KeyValue, "\"")});
                QExpr.FilterTks.Add(new QToken() {TkName = "&&"});
                QExpr.FilterTks.Add(new QToken() {TkName = "TypeID"});
                QExpr.FilterTks.Add(new QToken() {TkName = "=="});
                QExpr.FilterTks.Add(new QToken() {TkName = String.Concat(constraints.TypeIDWrap.KeyValue)});
                QExpr.FilterTks.Add(new QToken() {TkName = "&&"});
                QExpr.FilterTks.Add(new QToken() {TkName = "UserID"});
                QExpr.FilterTks.Add(new QToken() {TkName = "=="});
                QExpr.FilterTks.Add(new QToken() {TkName = String.Concat("\"", constraints.UserIDWrap.KeyValue, "\"")});
                QExpr.FilterTks.Add(new QToken() {TkName = ")"});
                QExpr.FilterTks.Add(new QToken() {TkName = "&&"});
                QExpr.FilterTks.Add(new QToken() {TkName = "("});
                QExpr.FilterTks.AddRange(CurrFilter);
                QExpr.FilterTks.Add(new QToken() {TkName = ")"});
            }
            ///[PageSize]
            _set.PageSize_ = DataEntityBlockSize;
            ///[PageBlockSize]
            _set.PageBlockSize = 10;
            // The page settings are written onto the shared _set. With the default block size of
            // 50 and 10 pages per block, one block covers up to 500 items.
            CommunicationPage currpage = null;
            // The first block is requested with no start item, so it begins at the head of the
            // ordered set.
            CommunicationPageBlock block = this.repo.NextPageBlock(cntx, _set, QExpr, null);
            while (block != null)
            {
                for (int i = 0; i < block.Pages.Length; i++)
                {
                    CommunicationPage pg = block.Pages[i];
                    // A first page whose LastItem is null is skipped without fetching its items.
                    if (i == 0 && pg.LastItem == null)
                        continue;
                    // Items are fetched after the last item of the previous page. currpage keeps
                    // that page across blocks, and the first page read passes null.
                    pg.Items = repo.GetPageItems(cntx, _set, QExpr, currpage == null ? null : currpage.Items[currpage.Items.Count - 1]).ToList();
                    // Load progress counts whole pages. With 1000 entities and a threshold of 1, a
                    // 50-item page adds 5 points, so every page raises an event; the final page
                    // raises one in any case because the loaded count then equals the total.
                    this.LoadedEntities += pg.Items.Count;
                    ///LoadedEntities is increased for a block of items, not a single one.
                    double currpercent = (100.0 * this.LoadedEntities / this.TotalEntities);
                    ///prev_loadpercent shows the current percent of entities loaded
                    if ((currpercent - prev_loadpercent) > percent_threshold ||
                        this.LoadedEntities == this.TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                            SetType = EntitySetType.Communication,
                            IsLoadEvent = true,
                            DonePercent = currpercent
                        });
                        prev_loadpercent = currpercent;
                    }
                    // Items are yielded only after the load event for their page, so the caller
                    // processes a page before the next one is requested.
                    foreach (Communication item in pg.Items)
                        yield return item;
                    currpage = pg;
                }
                // Enumeration stops on the service's last-block flag, or just below when the next
                // block is missing or empty.
                if (block.IsLastBlock)
                    break;
                // The next block starts after the last item of the last page read.
                block = this.repo.NextPageBlock(cntx, _set, QExpr, currpage.Items[currpage.Items.Count - 1]);
                if (block == null || block.Pages.Length == 0)
                    break;
                // Checked only in debug builds: a block should hold as many pages as its
                // BlockCount.
                Debug.Assert(block.Pages.Length == block.BlockCount);
            }
        }
        #region DependOn LoadDelayLoad Management
        /// <summary>
        /// This Sets all Depend on members
        /// </summary>
        internal void BuildDependOns(Communication item)
        {
					// Each of the three references is read from the service. When one is present,
					// it is normalised, its own references are built by the matching runner on the
					// visitor (so the chain is followed recursively), and it is flagged as
					// changed. A missing reference stays null and is not followed.
					item.Application_Ref = this.repo.MaterializeApplication_Ref(cntx, item);
					if(item.Application_Ref != null)
					{
						item.Application_Ref.NormalizeValues();
						OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
						item.Application_Ref.IsEntityChanged = true;
					}
					item.CommunicationTypeRef = this.repo.MaterializeCommunicationTypeRef(cntx, item);
					if(item.CommunicationTypeRef != null)
					{
						item.CommunicationTypeRef.NormalizeValues();
						OpContext.CommunicationTypeEnum.BuildDependOns(item.CommunicationTypeRef);
						item.CommunicationTypeRef.IsEntityChanged = true;
					}
					item.UserRef = this.repo.MaterializeUserRef(cntx, item);
					if(item.UserRef != null)
					{
						item.UserRef.NormalizeValues();
						OpContext.UserEnum.BuildDependOns(item.UserRef);
						item.UserRef.IsEntityChanged = true;
					}
        }
        /// <summary>
        /// This Loads all Delay members
        /// </summary>
        internal void LoadDelayLoads(Communication item)
        {
			// The loaded flag means the comment is fetched from the service at most once per item,
			// however often the processor calls back.
			if (!item.IsCommentLoaded)
			{
				item.Comment = this.repo.LoadEntityComment(cntx, item.ID);
				item.IsCommentLoaded = true;
			}
        }
        #endregion
        /// <summary>
        /// Called when an application key becomes available. The key is remembered and paired with
        /// every type key and user key seen so far, so a triple is formed when the last of its
        /// three keys arrives. For example, with 2 type keys and 3 user keys known, a new
        /// application key gives 6 triples; if no key of one kind has arrived yet, it gives none.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
	        {
                SetType = EntitySetType.Communication,
	            ProcState = EntitySetProcState.Processing,
	            TotalItems = TotalEntities
	        });
            // Triples collect here until FKSetBlockSize of them are gathered, and then they are
            // looked up in one service call: with a block size of 100, 250 triples go as 100, 100
            // and 50.
            List<CommunicationSetConstraints> tmpList = new List<CommunicationSetConstraints>();
            ForeignKeyData<string> _currKey = new ForeignKeyData<string>() { KeyValue = _ApplicationID };
		    Application_RefKeys.Add(_currKey);
            var cachedForeignKeys = default(Dictionary<string, CommunicationSetConstraints>);
            // Once GetEntityCount has cached the available combinations, triples are matched
            // against that cache instead of being queried. Dictionary.Add throws if two cached
            // sets share a CacheKey.
            if (CurrAvailableCcs != null)
            {
                cachedForeignKeys = new Dictionary<string, CommunicationSetConstraints>();
                foreach (CommunicationSetConstraints cache in CurrAvailableCcs)
                    cachedForeignKeys.Add(cache.CacheKey, cache);
            }
            // With a cache, only keys that appear in at least one cached combination take part,
            // which cuts down the pairs tried before the lookup.
            ForeignKeyData<int>[] innerTypeRefKeys = CurrAvailableCcs == null ? CommunicationTypeRefKeys.ToArray() :
                (from d in CommunicationTypeRefKeys where CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            ForeignKeyData<string>[] innerUserRefKeys = CurrAvailableCcs == null ? UserRefKeys.ToArray() :
                (from d in UserRefKeys where CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            foreach (ForeignKeyData<int> tpkdt in innerTypeRefKeys)
            foreach (ForeignKeyData<string> uskdt in innerUserRefKeys)
	            {
                CommunicationSetConstraints item = new CommunicationSetConstraints();
                item.ApplicationIDWrap = _currKey;
                item.TypeIDWrap = tpkdt;
                item.UserIDWrap = uskdt;
                
	            if (cachedForeignKeys == null)
	            {
                    tmpList.Add(item);
                    if (tmpList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[Application_RefKeyAvailable]]", tmpList.ToArray());
                        tmpList.Clear();
                    }
	            }
	            else
	            {
	                CommunicationSetConstraints cachedItem;
	                // A cached combination already carries its ItemCount, so it is handled at
	                // once; a triple absent from the cache is skipped.
	                if (cachedForeignKeys.TryGetValue(item.CacheKey, out cachedItem))
	                    HandleConstraints("[[Application_RefKeyAvailable]]", cachedItem);
	            }
	            }
			if (cachedForeignKeys == null)
			{
                // Sends the remainder that is smaller than a full block. In cached mode, every
                // triple was already handled inside the loop.
                if (tmpList.Count > 0)
                {
                    HandleConstraintBlock("[[Application_RefKeyAvailable]]", tmpList.ToArray());
                    tmpList.Clear();
                }
			}
            //else nothing to do with cachedset
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Communication,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
		}
        /// <summary>
        /// Same steps as Application_RefKeyAvailable, with the type key as the new one, paired with
        /// all known application and user keys.
        /// </summary>
        public void CommunicationTypeRefKeyAvailable(int _TypeID)
        {
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
	        {
                SetType = EntitySetType.Communication,
	            ProcState = EntitySetProcState.Processing,
	            TotalItems = TotalEntities
	        });
            List<CommunicationSetConstraints> tmpList = new List<CommunicationSetConstraints>();
            ForeignKeyData<int> _currKey = new ForeignKeyData<int>() { KeyValue = _TypeID };
		    CommunicationTypeRefKeys.Add(_currKey);
            var cachedForeignKeys = default(Dictionary<string, CommunicationSetConstraints>);
            if (CurrAvailableCcs != null)
            {
                cachedForeignKeys = new Dictionary<string, CommunicationSetConstraints>();
                foreach (CommunicationSetConstraints cache in CurrAvailableCcs)
                    cachedForeignKeys.Add(cache.CacheKey, cache);
            }
            ForeignKeyData<string>[] innerApplicationRefKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() :
                (from d in Application_RefKeys where CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            ForeignKeyData<string>[] innerUserRefKeys = CurrAvailableCcs == null ? UserRefKeys.ToArray() :
                (from d in UserRefKeys where CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            foreach (ForeignKeyData<string> apkdt in innerApplicationRefKeys)
            foreach (ForeignKeyData<string> uskdt in innerUserRefKeys)
	            {
                CommunicationSetConstraints item = new CommunicationSetConstraints();
                item.ApplicationIDWrap = apkdt;
                item.TypeIDWrap = _currKey;
                item.UserIDWrap = uskdt;
                
	            if (cachedForeignKeys == null)
	            {
                    tmpList.Add(item);
                    if (tmpList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[CommunicationTypeRefKeyAvailable]]", tmpList.ToArray());
                        tmpList.Clear();
                    }
	            }
	            else
	            {
	                CommunicationSetConstraints cachedItem;
	                if (cachedForeignKeys.TryGetValue(item.CacheKey, out cachedItem))
	                    HandleConstraints("[[CommunicationTypeRefKeyAvailable]]", cachedItem);
	            }
	            }
			if (cachedForeignKeys == null)
			{
                if (tmpList.Count > 0)
                {
                    HandleConstraintBlock("[[CommunicationTypeRefKeyAvailable]]", tmpList.ToArray());
                    tmpList.Clear();
                }
			}
            //else nothing to do with cachedset
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Communication,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
		}
        /// <summary>
        /// Same steps as Application_RefKeyAvailable, with the user key as the new one, paired with
        /// all known application and type keys.
        /// </summary>
        public void UserRefKeyAvailable(string _UserID)
        {
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
	        {
                SetType = EntitySetType.Communication,
	            ProcState = EntitySetProcState.Processing,
	            TotalItems = TotalEntities
	        });
            List<CommunicationSetConstraints> tmpList = new List<CommunicationSetConstraints>();
            ForeignKeyData<string> _currKey = new ForeignKeyData<string>() { KeyValue = _UserID };
		    UserRefKeys.Add(_currKey);
            var cachedForeignKeys = default(Dictionary<string, CommunicationSetConstraints>);
            if (CurrAvailableCcs != null)
            {
                cachedForeignKeys = new Dictionary<string, CommunicationSetConstraints>();
                foreach (CommunicationSetConstraints cache in CurrAvailableCcs)
                    cachedForeignKeys.Add(cache.CacheKey, cache);
            }
            ForeignKeyData<string>[] innerApplicationRefKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() :
                (from d in Application_RefKeys where CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            ForeignKeyData<int>[] innerTypeRefKeys = CurrAvailableCcs == null ? CommunicationTypeRefKeys.ToArray() :
                (from d in CommunicationTypeRefKeys where CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            foreach (ForeignKeyData<string> apkdt in innerApplicationRefKeys)
            foreach (ForeignKeyData<int> tpkdt in innerTypeRefKeys)
	            {
                CommunicationSetConstraints item = new CommunicationSetConstraints();
                item.ApplicationIDWrap = apkdt;
                item.TypeIDWrap = tpkdt;
                item.UserIDWrap = _currKey;
                
	            if (cachedForeignKeys == null)
	            {
                    tmpList.Add(item);
                    if (tmpList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[UserRefKeyAvailable]]", tmpList.ToArray());
                        tmpList.Clear();
                    }
	            }
	            else
	            {
	                CommunicationSetConstraints cachedItem;
	                if (cachedForeignKeys.TryGetValue(item.CacheKey, out cachedItem))
	                    HandleConstraints("[[UserRefKeyAvailable]]", cachedItem);
	            }
	            }
			if (cachedForeignKeys == null)
			{
                if (tmpList.Count > 0)
                {
                    HandleConstraintBlock("[[UserRefKeyAvailable]]", tmpList.ToArray());
                    tmpList.Clear();
                }
			}
            //else nothing to do with cachedset
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Communication,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
		}
        /// <summary>
        /// Asks the service which of the given triples have entities under the current filter. Each
        /// pointer returned names a triple by its index into fkeyslist and gives its item count,
        /// which is stored on the triple before the triple is handled.
        /// </summary>
        private void HandleConstraintBlock(string name, CommunicationSetConstraints[] fkeyslist)
        {
            QueryExpresion QExpr = getBaseQueryExpr();
            //add currFilter to base query expression
            if (CurrFilter != null && CurrFilter.Count > 0)
                QExpr.FilterTks = CurrFilter;
            //get list of pointers to data in memory
            ConstraintsPtr[] setPtrs = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, QExpr);
            // When nothing matches, the set is reported Idle here, and the caller still sends its
            // remaining triples in later blocks.
            if (setPtrs.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.Communication,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
                return;
            }
            foreach (ConstraintsPtr dt in setPtrs)
            {
                // FkeysIndex refers to positions in the array sent, so fkeyslist must keep its
                // order between the call and this loop.
                CommunicationSetConstraints keys = fkeyslist[dt.FkeysIndex];
                keys.ItemCount = dt.ItemCount;
                HandleConstraints(name, keys);
            }
        }
        /// <summary>
        /// Reads the entities of one triple and runs them through the processor. The item count,
        /// taken from the block lookup or the cache, decides the path: above DataEntityBlockSize
        /// the items are paged lazily; otherwise they are fetched in one call and counted as loaded
        /// at once.
        /// </summary>
        private void HandleConstraints(string name, CommunicationSetConstraints constraints)
        {
            LogConstraintQuery(name, constraints.ItemCount, constraints);
            IEnumerable<Communication> lst;
            if (constraints.ItemCount > DataEntityBlockSize)
            {
                lst = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            }
            else
            {
                QueryExpresion QExpr = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    QExpr.FilterTks = CurrFilter;
                lst = repo.ConstraintQuery(cntx, _set, constraints, QExpr);
                Debug.Assert(constraints.ItemCount == lst.Count());
                ///LoadedEntities is increased for a block of items, not a single one.
                LoadedEntities += constraints.ItemCount;
                // Unlike the paged path, an event is also raised when the percentage falls below
                // the last one, as happens after the counters were reset for a new run.
                double currpercent = (100.0 * LoadedEntities / TotalEntities);
                ///prev_loadpercent shows the current percent of entities loaded
                if (currpercent < prev_loadpercent ||
                    (currpercent - prev_loadpercent) > percent_threshold ||
                    LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.Communication,
                        IsLoadEvent = true,
                        DonePercent = currpercent
                    });
                    prev_loadpercent = currpercent;
                }
            }
            foreach (Communication item in lst)
            {
                // With no EntityProc, items are only counted. Otherwise each item is normalised
                // and processed, with BuildDependOns and LoadDelayLoads handed over as callbacks
                // for the processor to invoke.
                if(OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item, e => BuildDependOns(e), e => LoadDelayLoads(e));
                }
                ProcessedEntities += 1;
                // Processing progress uses the same threshold. With 400 entities and a threshold
                // of 1, each item adds 0.25 points, so the first event comes at the fifth item
                // (1.25). Once LoadedEntities has reached the total, every further item raises an
                // event.
                double currpercent = (100.0 * ProcessedEntities / TotalEntities);
                ///prev_percent shows the current percent of entities processed
                if (currpercent < prev_percent ||
                        (currpercent - prev_percent) > percent_threshold ||
                        LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.Communication,
                        DonePercent = currpercent
                    });
                    prev_percent = currpercent;
                }
            }
        }
        /// <summary>
        /// One logger for all instances, named after this class.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CommunicationRunner));
        private void LogConstraintQuery(string name, long itemCount, CommunicationSetConstraints fkeys)
        {
            // The key wrappers are written through their string conversion, so the message shows
            // whatever ForeignKeyData renders.
            log.Info(String.Concat(name, ", ", itemCount, " found under condition (", "ApplicationID = ", fkeys.ApplicationIDWrap, ", ", "TypeID = ", fkeys.TypeIDWrap, ", ", "UserID = ", fkeys.UserIDWrap, ")"));
        }
        /// <summary>
        /// We just need to know the total entity count
        /// so we gather minimum set of content
        /// </summary>
        public long GetEntityCount(CommunicationSet set)
        {
            // Copies the current total onto the given set, then fetches every available key
            // combination under the filter, RelationPageSize per call, following NextPageId until
            // it is null. Storing them in CurrAvailableCcs switches the key-available methods to
            // cached mode.
            set.EntityCount = TotalEntities;
            QueryExpresion QExpr = getBaseQueryExpr();
            //add filter to base query expression
            if (CurrFilter != null && CurrFilter.Count > 0)
                QExpr.FilterTks = CurrFilter;
            CommunicationSetConstraintsColl Con_Coll = repo.QuerySetConstraints(cntx, set, QExpr, OpContext.RelationPageSize, null);
            string PageId = Con_Coll.NextPageId;
            if (PageId == null)
            {
                CurrAvailableCcs = Con_Coll.AvailableOnes;
            }
            else
            {
                List<CommunicationSetConstraints> sc_list = new List<CommunicationSetConstraints>(Con_Coll.AvailableOnes);
                while (PageId != null)
                {
                    CommunicationSetConstraintsColl CurrColl = repo.QuerySetConstraints(cntx, set, QExpr, OpContext.RelationPageSize, PageId);
                    PageId = CurrColl.NextPageId;
                    sc_list.AddRange(CurrColl.AvailableOnes);
                }
                CurrAvailableCcs = sc_list.ToArray();
            }
            // The count returned comes from the first page only.
            return Con_Coll.AllCounts;
        }
        
        public void InitSetSummary()
        {
            QueryExpresion QExpr = getBaseQueryExpr();
            //add filter to base query expression
            if (CurrFilter != null && CurrFilter.Count > 0)
                QExpr.FilterTks = CurrFilter;
            // The setter passes the change on to the visitor's total, and every progress
            // percentage later divides by this value.
            TotalEntities = repo.QueryEntityCount(cntx, _set, QExpr);
        }
        public void StartProcess()
        {
            // Runs once per InitDependencies: repeat calls return at once until the flag is reset
            // there.
            if (_StartVisited)
                return;
            _StartVisited = true;
				// Only the Processing event depends on the count. With no entities, both
				// processing and loading are reported complete at 100 percent. Either way, the
				// state ends at Idle.
				if (TotalEntities > 0)
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Communication,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
        else
        {
            OpContext.OnEnumProgress(new EnumProgressEvent()
            {
                SetType = EntitySetType.Communication,
                IsLoadEvent = false,
                DonePercent = 100.0
            });
            OpContext.OnEnumProgress(new EnumProgressEvent()
            {
                SetType = EntitySetType.Communication,
                IsLoadEvent = true,
                DonePercent = 100.0
            });
        }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Communication,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        public void SummarizeState()
        {
            // Done is reported only when every counted entity was processed. Any shortfall, such
            // as a key combination that was never offered, is reported as Partial.
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.Communication,
                    ProcState = EntitySetProcState.Done,
                    TotalItems = TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.Communication,
                    ProcState = EntitySetProcState.Partial,
                    TotalItems = TotalEntities
                });
            // Updates to the visitor are cut off while the counters are zeroed, so the totals
            // already added there remain. repo is dropped and TotalEntities is kept.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            repo = null;
            _updateContextState = true;
        }
    }
}
