/*
 * Streams user profile records from a data service, one combination of application, profile type
 * and user key at a time, and hands each record to the visitor's entity processor. Keys arrive
 * through the three KeyAvailable methods. Each new key is crossed with the keys of the other two
 * kinds already seen, and the resulting combinations are either sent in blocks to the service to
 * learn which have records, or looked up among the combinations fetched earlier by GetEntityCount.
 * HandleConstraints then loads the records, in one call or page by page, and reports load and
 * processing progress to the shared visitor. InitDependencies must run first because it sets the
 * context and the service proxy. InitSetSummary sets the total that every percentage divides by,
 * and SummarizeState reports the end state and resets this runner's counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Loads and processes user profile records one foreign key combination (application, user,
    /// profile type) at a time. Every counter change is mirrored into the shared OpContext totals.
    /// </summary>
    internal class UserProfileRunner : IDataSetRunner
    {
        /// <summary>
        /// Passed to SOA Service to return back the given number of dataEntities into PageBlocks
        /// </summary>
        private int _dataEntityBlockSize = 50;
        /// <summary>
        /// Used as the page size in PagedEntityEnum and as the cut-off in HandleConstraints: a
        /// combination with more items than this is paged, one with this many or fewer is fetched
        /// in a single call.
        /// </summary>
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        #region Progress/State Fields
        /// <summary>
        /// Runner-local counters. Their setters forward each change to the matching OpContext
        /// total, so OpContext holds the sum over every runner that reports to it.
        /// </summary>
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        /// <summary>
        /// Determines whether the counter setters also update the counters of the context.
        /// </summary>
        private bool _updateContextState = true;
        #endregion
        /// <summary>
        /// Set descriptor passed to every service call; PagedEntityEnum writes its page size and
        /// page block size before paging.
        /// </summary>
        private UserProfileSet _set = new UserProfileSet();
        /// <summary>
        /// Last reported load and processing percentages. A new progress event is sent only after
        /// the current percentage moves more than percent_threshold past these, or in the other
        /// cases tested at each report.
        /// </summary>
        private double prev_loadpercent = 0.0;
        private double prev_percent = 0.0;
        /// <summary>
        /// We'll visit this only once per data entity action
        /// </summary>
        private bool _StartVisited = false;
        #region Public Members and Properties
        /// <summary>
        /// Adds only the difference to the context total.
        /// </summary>
        public long TotalEntities
        {
            get
            {
                return _totalEntities;
            }
            // Unlike the other two counters, equal values are not skipped here, but a zero
            // difference adds nothing. Example: a total going from 120 to 150 adds 30 to
            // OpContext.TotalEntities.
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
                // Example: LoadedEntities going from 40 to 90 adds 50 to OpContext.LoadedEntities.
                // Resetting to 0 takes this runner's share back out of the context total, unless
                // _updateContextState is off.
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
            // Same delta rule as LoadedEntities, applied to OpContext.ProcessedEntities.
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
        /// Shared visitor; it supplies the binding, the filter, thresholds, block sizes and the
        /// processor, and it receives every state and progress event.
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
        /// The filter lives on the visitor, so it can be read or set only after InitDependencies
        /// has assigned OpContext. A null or empty list means no extra filter.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
            {
                return OpContext.UserProfileFilter;
            }
            set
            {
                OpContext.UserProfileFilter = value;
            }
        }
        private UserProfileServiceProxy _repo = null;
        public UserProfileServiceProxy repo
        {
            get { return _repo; }
            private set { _repo = value; }
        }
        /// <summary>
        /// Call context passed through to every service request.
        /// </summary>
        private CallContext _cntx = null;
        public CallContext cntx
        {
            get { return _cntx; }
            private set { _cntx = value; }
        }
        #endregion
        #region Private Members and Properties
        /// <summary>
        /// Minimum percentage step between two progress events of the same kind, taken from the
        /// visitor on every read.
        /// </summary>
        private double percent_threshold
        {
            get
            {
                return OpContext.PercentageQuanta;
            }
        }
        /// <summary>
        /// Application keys seen so far.
        /// </summary>
        private List<ForeignKeyData<string>> Application_RefKeys;
        /// <summary>
        /// Profile type keys seen so far.
        /// </summary>
        private List<ForeignKeyData<int>> UserProfileTypeRefKeys;
        /// <summary>
        /// User keys seen so far.
        /// </summary>
        private List<ForeignKeyData<string>> UserRefKeys;
        /// <summary>
        /// When not null, the key combinations the service reported as present.
        /// </summary>
        private UserProfileSetConstraints[] CurrAvailableCcs = null;
        #endregion

        /// <summary>
        /// Must run before any member that uses OpContext or repo. Trailing slashes are trimmed
        /// from baseAddress so that exactly one '/' separates it from the service path. The
        /// counters are reset while context updates are on, so any counts still held are taken back
        /// out of the context totals. TotalEntities is not reset here; the Idle event carries its
        /// current value.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            BasicHttpBinding b = OpContext.GetServiceBinding();
            EndpointAddress adr = new EndpointAddress(String.Concat(
                baseAddress.TrimEnd(new char[] { '/' }),
                "/Services/DataService/MembershipPlus/UserProfileSet2.svc"));
            repo = new UserProfileServiceProxy(b, adr);
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            _StartVisited = false;
            Application_RefKeys = new List<ForeignKeyData<string>>();
            UserProfileTypeRefKeys = new List<ForeignKeyData<int>>();
            UserRefKeys = new List<ForeignKeyData<string>>();
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// Each call returns a new expression ordered by ID ascending, with an empty filter list.
        /// Callers can therefore add tokens to it or replace the list without touching another
        /// query.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion QExpr = new QueryExpresion();
            QExpr.OrderTks = new List<QToken>();
            QExpr.FilterTks = new List<QToken>();
            QExpr.OrderTks.Add(new QToken() { TkName = "ID" });
            QExpr.OrderTks.Add(new QToken() { TkName = "asc" });
            return QExpr;
        }
        /// <summary>
        /// Iterator method: nothing runs until the caller enumerates, and each service call happens
        /// only when the caller pulls past the items already fetched. The filter restricts results
        /// to the one key combination, optionally ANDed with the user filter.
        /// </summary>
        private IEnumerable<UserProfile> PagedEntityEnum(CallContext cntx, UserProfileSetConstraints constraints, long total)
        {
            QueryExpresion QExpr = getBaseQueryExpr();
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                // String keys are quoted in the filter text, the integer TypeID is not.
                QExpr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                QExpr.FilterTks.Add(new QToken() { TkName = "==" });
                QExpr.FilterTks.Add(new QToken() { TkName = String.Concat("\"", constraints.ApplicationIDWrap.KeyValue, "\"") });
                QExpr.FilterTks.Add(new QToken() { TkName = "&&" });
                QExpr.FilterTks.Add(new QToken() { TkName = "TypeID" });
                QExpr.FilterTks.Add(new QToken() { TkName = "==" });
                // String.Concat turns the int key into its text, so type key 3 becomes the bare
                // token 3.
                QExpr.FilterTks.Add(new QToken() { TkName = String.Concat(constraints.TypeIDWrap.KeyValue) });
                QExpr.FilterTks.Add(new QToken() { TkName = "&&" });
                QExpr.FilterTks.Add(new QToken() { TkName = "UserID" });
                QExpr.FilterTks.Add(new QToken() { TkName = "==" });
                QExpr.FilterTks.Add(new QToken() { TkName = String.Concat("\"", constraints.UserIDWrap.KeyValue, "\"") });
            }
            else
            {
                // The key conditions and the user filter are each put in parentheses and joined
                // with an AND.
                QExpr.FilterTks.Add(new QToken() { TkName = "(" });
                QExpr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                QExpr.FilterTks.Add(new QToken() { TkName = "==" });
                QExpr.FilterTks.Add(new QToken() { TkName = String.Concat("\"", constraints.ApplicationIDWrap.KeyValue, "\"") });
                QExpr.FilterTks.Add(new QToken() { TkName = "&&" });
                QExpr.FilterTks.Add(new QToken() { TkName = "TypeID" });
                QExpr.FilterTks.Add(new QToken() { TkName = "==" });
                QExpr.FilterTks.Add(new QToken() { TkName = String.Concat(constraints.TypeIDWrap.KeyValue) });
                QExpr.FilterTks.Add(new QToken() { TkName = "&&" });
                QExpr.FilterTks.Add(new QToken() { TkName = "UserID" });
                QExpr.FilterTks.Add(new QToken() { TkName = "==" });
                QExpr.FilterTks.Add(new QToken() { TkName = String.Concat("\"", constraints.UserIDWrap.KeyValue, "\"") });
                QExpr.FilterTks.Add(new QToken() { TkName = ")" });
                QExpr.FilterTks.Add(new QToken() { TkName = "&&" });
                QExpr.FilterTks.Add(new QToken() { TkName = "(" });
                QExpr.FilterTks.AddRange(CurrFilter);
                QExpr.FilterTks.Add(new QToken() { TkName = ")" });
            }
            // With the default of 50 items per page and 10 pages per block, one block spans up to
            // 500 records.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            UserProfilePage prev_page = null;
            // A null last item asks for the first block of the ordered set.
            UserProfilePageBlock block = this.repo.NextPageBlock(cntx, _set, QExpr, null);
            while (block != null)
            {
                for (int i = 0; i < block.Pages.Length; i++)
                {
                    UserProfilePage pg = block.Pages[i];
                    // The first page of a block is skipped when it has no LastItem. Later pages
                    // are loaded whether or not they have one.
                    if (i == 0 && pg.LastItem == null)
                        continue;
                    // Each page is fetched after the last item of the previous page.
                    pg.Items = repo.GetPageItems(cntx, _set, QExpr, prev_page == null ? null : prev_page.Items[prev_page.Items.Count - 1]).ToList();
                    // The load counter grows by the page's item count. Example: with 1000 in
                    // total, a previous report at 0 and 50 items now loaded, the step is 5
                    // percent, so an event is sent when the threshold is below 5.
                    this.LoadedEntities += pg.Items.Count;
                    double currpercent = (100.0 * this.LoadedEntities / this.TotalEntities);
                    if ((currpercent - prev_loadpercent) > percent_threshold ||
                        this.LoadedEntities == this.TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                            SetType = EntitySetType.UserProfile,
                            IsLoadEvent = true,
                            DonePercent = currpercent
                        });
                        prev_loadpercent = currpercent;
                    }
                    // Items are yielded before prev_page moves on, so the caller processes a page
                    // before the next page is requested.
                    foreach (UserProfile item in pg.Items)
                        yield return item;
                    prev_page = pg;
                }
                // The loop ends on IsLastBlock, a null block or an empty block. Otherwise the next
                // block starts after the last item of the last page read.
                if (block.IsLastBlock)
                    break;
                block = this.repo.NextPageBlock(cntx, _set, QExpr, prev_page.Items[prev_page.Items.Count - 1]);
                if (block == null || block.Pages.Length == 0)
                    break;
                // Checked only in debug builds: a block's page array must hold BlockCount pages.
                Debug.Assert(block.Pages.Length == block.BlockCount);
            }
        }
        #region DependOn LoadDelayLoad Management
        /// <summary>
        /// Loads the application, profile type and user of a profile and builds their references.
        /// </summary>
        internal void BuildDependOns(UserProfile item)
        {
            // Each reference is fetched from the service. When it is not null, its values are
            // normalized, its own references are built through the runner for that type on the
            // visitor, and it is marked changed. A null reference is left null. This method
            // reaches the processor only as a callback passed in HandleConstraints.
            item.Application_Ref = this.repo.MaterializeApplication_Ref(cntx, item);
            if (item.Application_Ref != null)
            {
                item.Application_Ref.NormalizeValues();
                OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
                item.Application_Ref.IsEntityChanged = true;
            }
            item.UserProfileTypeRef = this.repo.MaterializeUserProfileTypeRef(cntx, item);
            if (item.UserProfileTypeRef != null)
            {
                item.UserProfileTypeRef.NormalizeValues();
                OpContext.UserProfileTypeEnum.BuildDependOns(item.UserProfileTypeRef);
                item.UserProfileTypeRef.IsEntityChanged = true;
            }
            item.UserRef = this.repo.MaterializeUserRef(cntx, item);
            if (item.UserRef != null)
            {
                item.UserRef.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.UserRef);
                item.UserRef.IsEntityChanged = true;
            }
        }
        /// <summary>
        /// Loads BinaryValue and StringValue, each at most once per item.
        /// </summary>
        internal void LoadDelayLoads(UserProfile item)
        {
            // The loaded flags are set even when the service returns null, so a null value is not
            // requested again for the same item.
            if (!item.IsBinaryValueLoaded)
            {
                item.BinaryValue = this.repo.LoadEntityBinaryValue(cntx, item.ID);
                item.IsBinaryValueLoaded = true;
            }
            if (!item.IsStringValueLoaded)
            {
                item.StringValue = this.repo.LoadEntityStringValue(cntx, item.ID);
                item.IsStringValueLoaded = true;
            }
        }
        #endregion
        /// <summary>
        /// Called when a new application key becomes usable. It pairs the key with every known type
        /// and user key, so each full combination is handled once, when its last key arrives.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
            // The Processing event here and the Idle event at the end bracket the handling of this
            // one key.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            List<UserProfileSetConstraints> tmpList = new List<UserProfileSetConstraints>();
            // The new key is added to its list before the other two lists are read, so keys of
            // other kinds that arrive later are paired with it. Example: with 2 type keys and 3
            // user keys already known, a new application key yields 6 combinations. If either list
            // is still empty, it yields none, and its combinations are built when the missing keys
            // arrive.
            ForeignKeyData<string> _currKey = new ForeignKeyData<string>() { KeyValue = _ApplicationID };
            Application_RefKeys.Add(_currKey);
            var cachedForeignKeys = default(Dictionary<string, UserProfileSetConstraints>);
            // The lookup table is rebuilt from CurrAvailableCcs on every call. Dictionary.Add
            // throws ArgumentException if two cached combinations share a CacheKey.
            if (CurrAvailableCcs != null)
            {
                cachedForeignKeys = new Dictionary<string, UserProfileSetConstraints>();
                foreach (UserProfileSetConstraints cache in CurrAvailableCcs)
                    cachedForeignKeys.Add(cache.CacheKey, cache);
            }
            // When the available combinations are known, type and user keys that appear in none of
            // them are dropped before pairing, which shrinks the cross product. Each key is tested
            // on its own, so a surviving pair may still be absent, and the lookup below handles
            // that.
            ForeignKeyData<int>[] innerTypeRefKeys = CurrAvailableCcs == null ? UserProfileTypeRefKeys.ToArray() :
                (from d in UserProfileTypeRefKeys where CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            ForeignKeyData<string>[] innerUserRefKeys = CurrAvailableCcs == null ? UserRefKeys.ToArray() :
                (from d in UserRefKeys where CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            foreach (ForeignKeyData<int> tpkdt in innerTypeRefKeys)
            foreach (ForeignKeyData<string> uskdt in innerUserRefKeys)
            {
                UserProfileSetConstraints item = new UserProfileSetConstraints();
                item.ApplicationIDWrap = _currKey;
                item.TypeIDWrap = tpkdt;
                item.UserIDWrap = uskdt;

                // Without cached combinations, pairs are sent to the service in blocks of
                // FKSetBlockSize. Example: with a block size of 100 and 250 pairs,
                // HandleConstraintBlock runs on 100, then 100, then the remaining 50 after the
                // loop.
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
                    // With cached combinations, only pairs found by CacheKey are handled. The
                    // cached instance is passed on instead of the new one, so its stored fields,
                    // such as ItemCount, drive the load.
                    UserProfileSetConstraints cachedItem;
                    if (cachedForeignKeys.TryGetValue(item.CacheKey, out cachedItem))
                        HandleConstraints("[[Application_RefKeyAvailable]]", cachedItem);
                }
            }
            // Flushes the last partial block, which can hold fewer than FKSetBlockSize pairs.
            if (cachedForeignKeys == null)
            {
                if (tmpList.Count > 0)
                {
                    HandleConstraintBlock("[[Application_RefKeyAvailable]]", tmpList.ToArray());
                    tmpList.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// Same pairing as Application_RefKeyAvailable, for a new profile type key.
        /// </summary>
        public void UserProfileTypeRefKeyAvailable(int _TypeID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            // Same steps as for an application key, except the new type key is held fixed while
            // the application and user lists are crossed.
            List<UserProfileSetConstraints> tmpList = new List<UserProfileSetConstraints>();
            ForeignKeyData<int> _currKey = new ForeignKeyData<int>() { KeyValue = _TypeID };
            UserProfileTypeRefKeys.Add(_currKey);
            var cachedForeignKeys = default(Dictionary<string, UserProfileSetConstraints>);
            if (CurrAvailableCcs != null)
            {
                cachedForeignKeys = new Dictionary<string, UserProfileSetConstraints>();
                foreach (UserProfileSetConstraints cache in CurrAvailableCcs)
                    cachedForeignKeys.Add(cache.CacheKey, cache);
            }
            ForeignKeyData<string>[] innerApplicationRefKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() :
                (from d in Application_RefKeys where CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            ForeignKeyData<string>[] innerUserRefKeys = CurrAvailableCcs == null ? UserRefKeys.ToArray() :
                (from d in UserRefKeys where CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            foreach (ForeignKeyData<string> apkdt in innerApplicationRefKeys)
            foreach (ForeignKeyData<string> uskdt in innerUserRefKeys)
            {
                UserProfileSetConstraints item = new UserProfileSetConstraints();
                item.ApplicationIDWrap = apkdt;
                item.TypeIDWrap = _currKey;
                item.UserIDWrap = uskdt;

                if (cachedForeignKeys == null)
                {
                    tmpList.Add(item);
                    if (tmpList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[UserProfileTypeRefKeyAvailable]]", tmpList.ToArray());
                        tmpList.Clear();
                    }
                }
                else
                {
                    UserProfileSetConstraints cachedItem;
                    if (cachedForeignKeys.TryGetValue(item.CacheKey, out cachedItem))
                        HandleConstraints("[[UserProfileTypeRefKeyAvailable]]", cachedItem);
                }
            }
            if (cachedForeignKeys == null)
            {
                if (tmpList.Count > 0)
                {
                    HandleConstraintBlock("[[UserProfileTypeRefKeyAvailable]]", tmpList.ToArray());
                    tmpList.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// Same pairing for a new user key: it is crossed with every known application and type
        /// key, filtered through CurrAvailableCcs when that is set. The bracketed name passed on
        /// only labels the log line.
        /// </summary>
        public void UserRefKeyAvailable(string _UserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            List<UserProfileSetConstraints> tmpList = new List<UserProfileSetConstraints>();
            ForeignKeyData<string> _currKey = new ForeignKeyData<string>() { KeyValue = _UserID };
            UserRefKeys.Add(_currKey);
            var cachedForeignKeys = default(Dictionary<string, UserProfileSetConstraints>);
            if (CurrAvailableCcs != null)
            {
                cachedForeignKeys = new Dictionary<string, UserProfileSetConstraints>();
                foreach (UserProfileSetConstraints cache in CurrAvailableCcs)
                    cachedForeignKeys.Add(cache.CacheKey, cache);
            }
            ForeignKeyData<string>[] innerApplicationRefKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() :
                (from d in Application_RefKeys where CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            ForeignKeyData<int>[] innerTypeRefKeys = CurrAvailableCcs == null ? UserProfileTypeRefKeys.ToArray() :
                (from d in UserProfileTypeRefKeys where CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any() select d).ToArray();
            foreach (ForeignKeyData<string> apkdt in innerApplicationRefKeys)
            foreach (ForeignKeyData<int> tpkdt in innerTypeRefKeys)
            {
                UserProfileSetConstraints item = new UserProfileSetConstraints();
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
                    UserProfileSetConstraints cachedItem;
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
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// Asks the service which of the given combinations have matching records; each returned
        /// pointer gives an index into fkeyslist and that combination's item count.
        /// </summary>
        private void HandleConstraintBlock(string name, UserProfileSetConstraints[] fkeyslist)
        {
            // The key combinations go to the service as fkeyslist, and the user filter, when
            // present, replaces the empty filter list. When nothing matches, an Idle event is sent
            // and no records are loaded.
            QueryExpresion QExpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                QExpr.FilterTks = CurrFilter;
            ConstraintsPtr[] setPtrs = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, QExpr);
            if (setPtrs.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserProfile,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
                return;
            }
            foreach (ConstraintsPtr dt in setPtrs)
            {
                // FkeysIndex indexes the array that was sent. Example: a pointer with FkeysIndex 2
                // and ItemCount 7 means the third combination has 7 records. The count is written
                // onto that combination before HandleConstraints, which uses it to choose between
                // paging and a single fetch.
                UserProfileSetConstraints keys = fkeyslist[dt.FkeysIndex];
                keys.ItemCount = dt.ItemCount;
                HandleConstraints(name, keys);
            }
        }
        /// <summary>
        /// Logs the combination, loads its records and feeds each one to the processor. Example
        /// with a block size of 50: an ItemCount of 51 is paged, while 50 is fetched in one
        /// ConstraintQuery call.
        /// </summary>
        private void HandleConstraints(string name, UserProfileSetConstraints constraints)
        {
            LogConstraintQuery(name, constraints.ItemCount, constraints);
            IEnumerable<UserProfile> lst;
            // Sets larger than one block stream through PagedEntityEnum; smaller ones are fetched
            // in one call.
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
                // Checked only in debug builds: the service must return exactly the count it
                // reported.
                Debug.Assert(constraints.ItemCount == lst.Count());
                // On this path the load counter grows once, by the reported count. An event is
                // also sent when the percentage is lower than the last report, as after the
                // counters are reset. Example: with 200 in total, loaded going from 10 to 30 and a
                // last report at 5 percent, the step is 10 percent.
                LoadedEntities += constraints.ItemCount;
                double currpercent = (100.0 * LoadedEntities / TotalEntities);
                if (currpercent < prev_loadpercent ||
                    (currpercent - prev_loadpercent) > percent_threshold ||
                    LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.UserProfile,
                        IsLoadEvent = true,
                        DonePercent = currpercent
                    });
                    prev_loadpercent = currpercent;
                }
            }
            foreach (UserProfile item in lst)
            {
                // With no processor set, items are still counted as processed, but they are not
                // normalized. The two lambdas give the processor on-demand loading of references
                // and delay-loaded values.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item, e => BuildDependOns(e), e => LoadDelayLoads(e));
                }
                ProcessedEntities += 1;
                // The processing percentage has its own prev_percent, separate from the load
                // percentage, so the two kinds of event are throttled independently.
                double currpercent = (100.0 * ProcessedEntities / TotalEntities);
                if (currpercent < prev_percent ||
                        (currpercent - prev_percent) > percent_threshold ||
                        LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.UserProfile,
                        DonePercent = currpercent
                    });
                    prev_percent = currpercent;
                }
            }
        }
        /// <summary>
        /// Static, so every runner instance writes through the same logger.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(UserProfileRunner));
        private void LogConstraintQuery(string name, long itemCount, UserProfileSetConstraints fkeys)
        {
            // The key wrappers are concatenated as objects, so the logged text depends on their
            // ToString.
            log.Info(String.Concat(name, ", ", itemCount, " found under condition (", "ApplicationID = ", fkeys.ApplicationIDWrap, ", ", "TypeID = ", fkeys.TypeIDWrap, ", ", "UserID = ", fkeys.UserIDWrap, ")"));
        }
        /// <summary>
        /// Gathers every page of the available key combinations into CurrAvailableCcs and returns
        /// the count from the first page.
        /// </summary>
        public long GetEntityCount(UserProfileSet set)
        {
            // The current TotalEntities is written into set.EntityCount before the query. Storing
            // the result in CurrAvailableCcs switches the three KeyAvailable methods from block
            // queries to local lookups.
            set.EntityCount = TotalEntities;
            QueryExpresion QExpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                QExpr.FilterTks = CurrFilter;
            UserProfileSetConstraintsColl Con_Coll = repo.QuerySetConstraints(cntx, set, QExpr, OpContext.RelationPageSize, null);
            string PageId = Con_Coll.NextPageId;
            if (PageId == null)
            {
                CurrAvailableCcs = Con_Coll.AvailableOnes;
            }
            else
            {
                List<UserProfileSetConstraints> sc_list = new List<UserProfileSetConstraints>(Con_Coll.AvailableOnes);
                // Pages of RelationPageSize are requested until NextPageId comes back null. The
                // AllCounts value returned below comes only from the first collection.
                while (PageId != null)
                {
                    UserProfileSetConstraintsColl CurrColl = repo.QuerySetConstraints(cntx, set, QExpr, OpContext.RelationPageSize, PageId);
                    PageId = CurrColl.NextPageId;
                    sc_list.AddRange(CurrColl.AvailableOnes);
                }
                CurrAvailableCcs = sc_list.ToArray();
            }
            return Con_Coll.AllCounts;
        }

        public void InitSetSummary()
        {
            QueryExpresion QExpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                QExpr.FilterTks = CurrFilter;
            // Goes through the TotalEntities setter, so the change is added to the context total.
            // This needs to run before loading because every percentage divides by this value.
            TotalEntities = repo.QueryEntityCount(cntx, _set, QExpr);
        }
        public void StartProcess()
        {
            // Runs once per InitDependencies. An empty set is reported at once as 100 percent
            // loaded and processed.
            if (_StartVisited)
                return;
            _StartVisited = true;
            // With records, only a Processing event is sent, followed by the Idle event below. For
            // an empty set, a processing event and then a load event, each at 100 percent, come
            // before Idle.
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserProfile,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = TotalEntities
                });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserProfile,
                    IsLoadEvent = false,
                    DonePercent = 100.0
                });
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserProfile,
                    IsLoadEvent = true,
                    DonePercent = 100.0
                });
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserProfile,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        public void SummarizeState()
        {
            // Done only when every counted entity was processed, Partial otherwise.
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserProfile,
                    ProcState = EntitySetProcState.Done,
                    TotalItems = TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserProfile,
                    ProcState = EntitySetProcState.Partial,
                    TotalItems = TotalEntities
                });
            // Context updates are off so the resets below keep the totals already in OpContext.
            _updateContextState = false;
            // With context updates off, these resets change only this runner's fields.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0.0;
            prev_loadpercent = 0.0;
            // The proxy is dropped, so InitDependencies must run again before any further loading.
            repo = null;
            _updateContextState = true;
        }
    }
}
