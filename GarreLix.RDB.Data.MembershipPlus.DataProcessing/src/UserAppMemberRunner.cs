/*
 * Loads UserAppMember rows, each keyed by an ApplicationID and UserID pair, and hands them to the
 * visitor's EntityProc. Application keys and user keys arrive separately through the two key
 * callbacks. Each new key is stored and paired with every stored key of the other kind. The pairs
 * are then either matched in blocks against the service or, once GetEntityCount has loaded the
 * available constraints, looked up among those. Each matched pair is read in one query or paged,
 * processed, and checked for member callbacks, which go on to MemberCallbackEnum. Count changes
 * reach the visitor as differences, and SummarizeState reports Done or Partial, then resets
 * without changing the visitor's totals.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ServiceModel;
using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Runs the application member set for a visitor, one (application, user) key pair at a time,
    /// and passes each member on to the member callback runner. Counts kept here are mirrored into
    /// the shared OpContext as deltas.
    /// </summary>
    internal class UserAppMemberRunner : IDataSetRunner
    {
        #region Fields declarations
        /// <summary>
        /// Used as the page size, and as the item count above which a pair's rows are paged rather
        /// than read in one query.
        /// </summary>
        private int _dataEntityBlockSize = 50;
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        /// <summary>
        /// When false, changes to the three counts stay local. Only SummarizeState turns it off,
        /// for its reset.
        /// </summary>
        private bool _updateContextState = true;
        UserAppMemberSet _set = new UserAppMemberSet();
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        /// <summary>
        /// StartProcess sets it and InitDependencies clears it, so StartProcess acts once per
        /// binding.
        /// </summary>
        private bool _StartVisited = false;
        private static ILog log = LogManager.GetLogger(typeof(UserAppMemberRunner));
        /// <summary>
        /// Null until GetEntityCount loads the set's available constraints. While it is set, the
        /// key callbacks handle only pairs found in it and skip block matching.
        /// </summary>
        private UserAppMemberSetConstraints[] CurrAvailableCcs = null;
        #endregion

        #region Properties
        public Int32 DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }
        public Int64 TotalEntities
        {
            get { return _totalEntities; }
            private set
            {
                // Only the difference from the old value goes to the shared context.
                if (_updateContextState)
                    OpContext.TotalEntities += value - _totalEntities;
                _totalEntities = value;
            }
        }
        public Int64 LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                // Equal values are ignored, so assigning the same count sends nothing to the
                // visitor.
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += value - _loadedEntities;
                    _loadedEntities = value;
                }
            }
        }
        public Int64 ProcessedEntities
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
        private MembershipPlusVisitor _opContext;
        public MembershipPlusVisitor OpContext
        {
            get { return _opContext; }
            private set { _opContext = value; }
        }

        /// <summary>
        /// Stored on the visitor as UserAppMemberFilter. When set, it replaces the filter tokens of
        /// counting and matching queries, and it is joined to the key test in paged reads.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
            {
                return OpContext.UserAppMemberFilter;
            }
            set
            {
                OpContext.UserAppMemberFilter = value;
            }
        }

        private UserAppMemberServiceProxy _serviceClient;
        public UserAppMemberServiceProxy repo
        {
            get { return _serviceClient; }
            private set { _serviceClient = value; }
        }

        private CallContext _ccntx;
        public CallContext cntx
        {
            get { return _ccntx; }
            private set { _ccntx = value; }
        }

        private double percent_threshold
        {
            get { return OpContext.PercentageQuanta; }
        }

        /// <summary>
        /// Every application key received since the last InitDependencies, in arrival order. A key
        /// that arrives twice is stored twice and its pairs are formed again.
        /// </summary>
        private List<ForeignKeyData<string>> _Application_RefKeys;
        private List<ForeignKeyData<string>> Application_RefKeys
        {
            get { return _Application_RefKeys; }
            set { _Application_RefKeys = value; }
        }

        /// <summary>
        /// User keys received since InitDependencies. Each new application key is paired against
        /// this list.
        /// </summary>
        private List<ForeignKeyData<string>> _UserRefKeys;
        private List<ForeignKeyData<string>> UserRefKeys
        {
            get { return _UserRefKeys; }
            set { _UserRefKeys = value; }
        }

        /// <summary>
        /// This is the visitor's own MemberCallbackEnum instance, so the same runner is bound and
        /// started from here and summarized through the visitor.
        /// </summary>
        public MemberCallbackRunner MemberCallbackEnum
        {
            get { return OpContext.MemberCallbackEnum; }
        }

        #endregion

        #region InitDependencies and Runner
        /// <summary>
        /// Binds this runner and its child to the visitor and a new service proxy, clears the
        /// counts and both key lists, and reports Idle with the last counted total.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            BasicHttpBinding binding = OpContext.GetServiceBinding();
            EndpointAddress endpoint = new EndpointAddress(baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/UserAppMemberSet2.svc");
            repo = new UserAppMemberServiceProxy(binding, endpoint);
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            _StartVisited = false;
            // The key lists start empty, so pairs are formed only from keys received after this
            // binding.
            Application_RefKeys = new List<ForeignKeyData<string>>();
            UserRefKeys = new List<ForeignKeyData<string>>();

            // Init Children
            MemberCallbackEnum.InitDependencies(ccntxt, visitor, baseAddress);

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserAppMember,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Sorted by the key pair; paging uses the last item of a page as the cursor for the next,
        /// which needs a stable order.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion qryExpr = new QueryExpresion();
            qryExpr.OrderTks = new List<QToken>();
            qryExpr.FilterTks = new List<QToken>();
            qryExpr.OrderTks.Add(new QToken() { TkName = "ApplicationID" });
            qryExpr.OrderTks.Add(new QToken() { TkName = "asc" });
            qryExpr.OrderTks.Add(new QToken() { TkName = "UserID" });
            qryExpr.OrderTks.Add(new QToken() { TkName = "asc" });
            return qryExpr;
        }

        /// <summary>
        /// A lazy iterator over the members of one ApplicationID/UserID pair. A caller filter is
        /// ANDed on, both sides in parentheses.
        /// </summary>
        private IEnumerable<UserAppMember> PagedEntityEnum(CallContext cntx, UserAppMemberSetConstraints constraints, long total)
        {
            // Without a caller filter the tokens are just ApplicationID == "a" && UserID == "u".
            QueryExpresion where = getBaseQueryExpr();
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                where.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                where.FilterTks.Add(new QToken() { TkName = "==" });
                where.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                where.FilterTks.Add(new QToken() { TkName = "&&" });
                where.FilterTks.Add(new QToken() { TkName = "UserID" });
                where.FilterTks.Add(new QToken() { TkName = "==" });
                where.FilterTks.Add(new QToken() { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
            }
            else
            {
                where.FilterTks.Add(new QToken() { TkName = "(" });
                where.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                where.FilterTks.Add(new QToken() { TkName = "==" });
                where.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                where.FilterTks.Add(new QToken() { TkName = "&&" });
                where.FilterTks.Add(new QToken() { TkName = "UserID" });
                where.FilterTks.Add(new QToken() { TkName = "==" });
                where.FilterTks.Add(new QToken() { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
                where.FilterTks.Add(new QToken() { TkName = ")" });
                where.FilterTks.Add(new QToken() { TkName = "&&" });
                where.FilterTks.Add(new QToken() { TkName = "(" });
                where.FilterTks.AddRange(CurrFilter);
                where.FilterTks.Add(new QToken() { TkName = ")" });
            }
            // The page size follows DataEntityBlockSize; the block size is fixed at 10.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            UserAppMemberPage prevPage = null;
            // Each block is walked page by page. The loop ends on the last block, or when the next
            // block request returns nothing or no pages.
            for (var nextBlock = repo.NextPageBlock(cntx, _set, where, null); nextBlock != null; )
            {
                for (int blkId = 0; blkId < nextBlock.Pages.Length; blkId++)
                {
                    var page = nextBlock.Pages[blkId];
                    // A first page with no LastItem is skipped.
                    if (blkId == 0 && page.LastItem == null)
                        continue;
                    // Each page is fetched after the last item of the previous page, or from the
                    // start for the first page read.
                    page.Items = repo.GetPageItems(cntx, _set, where,
                        prevPage == null ? null : prevPage.Items[prevPage.Items.Count - 1]).ToList();
                    LoadedEntities += page.Items.Count;
                    // Example: 100 of 400 loaded is 25%. It is reported when it is more than
                    // PercentageQuanta above the last reported load percent, or once everything is
                    // loaded.
                    double currPercent = 100d * LoadedEntities / TotalEntities;
                    if ((currPercent - prev_loadpercent) > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                            SetType = EntitySetType.UserAppMember,
                            IsLoadEvent = true,
                            DonePercent = currPercent
                        });
                        prev_loadpercent = currPercent;
                    }
                    // Items are yielded lazily, so the next page is not requested until the caller
                    // has taken this page's items.
                    foreach (var item in page.Items)
                        yield return item;

                    prevPage = page;
                }
                if (nextBlock.IsLastBlock)
                    break;
                // The next block starts after the last item of the last page read.
                nextBlock = repo.NextPageBlock(cntx, _set, where, prevPage.Items[prevPage.Items.Count - 1]);
                if (nextBlock == null || nextBlock.Pages.Length == 0)
                    break;
                Debug.Assert(nextBlock.Pages.Length == nextBlock.BlockCount);
            }
        }
        /// <summary>
        /// Fetches the referenced application and user and lets their own runners resolve their
        /// references in turn.
        /// </summary>
        internal void BuildDependOns(UserAppMember item){
            // Each reference is fetched, normalized, resolved by its own runner and marked
            // changed. A null reference is left as it is.
            item.Application_Ref = repo.MaterializeApplication_Ref(cntx, item);
            if (item.Application_Ref != null){
                item.Application_Ref.NormalizeValues();
                OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
                item.Application_Ref.IsEntityChanged = true;
            }
            item.UserRef = repo.MaterializeUserRef(cntx, item);
            if (item.UserRef != null){
                item.UserRef.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.UserRef);
                item.UserRef.IsEntityChanged = true;
            }
        }
        /// <summary>
        /// Comment and IconImg are loaded on demand, once each.
        /// </summary>
        internal void LoadDelayLoads(UserAppMember item){
            // Each load asks the service by the item's ApplicationID and UserID and then sets its
            // flag, so a second call sends no request.
            if (item.IsCommentLoaded == false){
                item.Comment = repo.LoadEntityComment(cntx, item.ApplicationID, item.UserID);
                item.IsCommentLoaded = true;
            }
            if (item.IsIconImgLoaded == false){
                item.IconImg = repo.LoadEntityIconImg(cntx, item.ApplicationID, item.UserID);
                item.IsIconImgLoaded = true;
            }
        }
        #endregion

        #region constraints initializations

        /// <summary>
        /// Example: with user keys U1 and U2 stored, A1 arriving gives pairs (A1,U1) and (A1,U2). A
        /// later U3 is paired with A1 in UserRefKeyAvailable, so each pair of distinct keys is
        /// formed once.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserAppMember,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            List<UserAppMemberSetConstraints> PendingFkeys = new List<UserAppMemberSetConstraints>();
            ForeignKeyData<string> Application_RefKey = new ForeignKeyData<string>()
            {
                KeyValue = _ApplicationID
            };
            // Stored before pairing so that user keys arriving later pair with it.
            Application_RefKeys.Add(Application_RefKey);
            Dictionary<string, UserAppMemberSetConstraints> constraintsMap = null;
            if (CurrAvailableCcs != null)
            {
                constraintsMap = new Dictionary<string, UserAppMemberSetConstraints>();
                // Dictionary.Add throws if two available constraints share a CacheKey.
                foreach (var cc in CurrAvailableCcs)
                    constraintsMap.Add(cc.CacheKey, cc);
            }

            // With the available constraints loaded, only user keys that appear in one of them are
            // kept. The exact pair is then looked up by CacheKey.
            var CPairs = CurrAvailableCcs == null ?
                UserRefKeys.ToArray() :
                UserRefKeys.Where(d => CurrAvailableCcs.Any(x => x.UserIDWrap.KeyValue == d.KeyValue)).ToArray();

            foreach (var UserRefKey in CPairs)
            {
                UserAppMemberSetConstraints constraints = new UserAppMemberSetConstraints()
                {
                    ApplicationIDWrap = Application_RefKey,
                    UserIDWrap = UserRefKey
                };
                if (constraintsMap == null)
                {
                    PendingFkeys.Add(constraints);
                    // Pairs go out in blocks of FKSetBlockSize. With 120 user keys and the default
                    // 50, two blocks of 50 go out here and the last 20 after the loop.
                    if (PendingFkeys.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[Application_RefKeyAvailable]]", PendingFkeys.ToArray());
                        PendingFkeys.Clear();
                    }
                }
                else
                {
                    UserAppMemberSetConstraints currCC;
                    // A pair missing from the available constraints is skipped. A found one is
                    // handled with the service's constraint object, whose ItemCount decides
                    // between paging and a single query.
                    if (constraintsMap.TryGetValue(constraints.CacheKey, out currCC))
                    {
                        HandleConstraints("[[Application_RefKeyAvailable]]", currCC);
                    }
                }
            }

            if (constraintsMap == null)
            {
                // Sends the remainder that is smaller than one block.
                if (PendingFkeys.Count > 0)
                {
                    HandleConstraintBlock("[[Application_RefKeyAvailable]]", PendingFkeys.ToArray());
                    PendingFkeys.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserAppMember,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// Mirror of Application_RefKeyAvailable: this user key is paired with every application key
        /// already seen.
        /// </summary>
        public void UserRefKeyAvailable(string _UserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserAppMember,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            List<UserAppMemberSetConstraints> PendingFkeys = new List<UserAppMemberSetConstraints>();
            ForeignKeyData<string> UserRefKey = new ForeignKeyData<string>()
            {
                KeyValue = _UserID
            };
            // The user key is stored before pairing, so an application key arriving later is
            // paired with it.
            UserRefKeys.Add(UserRefKey);
            Dictionary<string, UserAppMemberSetConstraints> constraintsMap = null;
            if (CurrAvailableCcs != null)
            {
                constraintsMap = new Dictionary<string, UserAppMemberSetConstraints>();
                foreach (var cc in CurrAvailableCcs)
                    constraintsMap.Add(cc.CacheKey, cc);
            }

            // Narrows the application keys the same way the other callback narrows user keys, here
            // by ApplicationID.
            var CPairs = CurrAvailableCcs == null ?
                Application_RefKeys.ToArray() :
                Application_RefKeys.Where(d => CurrAvailableCcs.Any(x => x.ApplicationIDWrap.KeyValue == d.KeyValue)).ToArray();

            foreach (var Application_RefKey in CPairs)
            {
                UserAppMemberSetConstraints constraints = new UserAppMemberSetConstraints()
                {
                    ApplicationIDWrap = Application_RefKey,
                    UserIDWrap = UserRefKey
                };
                if (constraintsMap == null)
                {
                    PendingFkeys.Add(constraints);
                    if (PendingFkeys.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[UserRefKeyAvailable]]", PendingFkeys.ToArray());
                        PendingFkeys.Clear();
                    }
                }
                else
                {
                    UserAppMemberSetConstraints currCC;
                    if (constraintsMap.TryGetValue(constraints.CacheKey, out currCC))
                    {
                        HandleConstraints("[[UserRefKeyAvailable]]", currCC);
                    }
                }
            }

            if (constraintsMap == null)
            {
                if (PendingFkeys.Count > 0)
                {
                    HandleConstraintBlock("[[UserRefKeyAvailable]]", PendingFkeys.ToArray());
                    PendingFkeys.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserAppMember,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// The service reports only the pairs that have items; FkeysIndex points back into
        /// fkeyslist.
        /// </summary>
        private void HandleConstraintBlock(string name, UserAppMemberSetConstraints[] fkeyslist)
        {
            // Only the caller filter is sent as the filter tokens; the pairs travel as constraint
            // objects.
            QueryExpresion where = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                where.FilterTks = CurrFilter;

            // Example: a block of 50 pairs where only indexes 3 and 17 have rows gives two
            // entries, and only those two pairs are read.
            var retArray = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, where);

            // No pair matched, so the set is reported Idle and nothing is read.
            if (retArray.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserAppMember,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
            }
            else
            {
                foreach (var conspr in retArray)
                {
                    var constraints = fkeyslist[conspr.FkeysIndex];
                    // The matched count is stored on the pair because HandleConstraints uses it to
                    // choose between paging and a single query.
                    constraints.ItemCount = conspr.ItemCount;
                    HandleConstraints(name, constraints);
                }
            }
        }

        private void HandleConstraints(string name, UserAppMemberSetConstraints constraints)
        {
            IEnumerable<UserAppMember> results;

            // where is used only by the single query; the paged iterator builds its own tokens
            // from the pair.
            QueryExpresion where = getBaseQueryExpr();
            LogConstraintQuery(name, constraints.ItemCount, constraints);

            // More items than one block go through the paged iterator.
            if (constraints.ItemCount > DataEntityBlockSize)
                results = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                if (CurrFilter != null && CurrFilter.Count > 0)
                    where.FilterTks= CurrFilter;

                results = repo.ConstraintQuery(cntx, _set, constraints, where);
                Debug.Assert(constraints.ItemCount == results.Count());
                // A single query counts as loaded all at once, by the expected ItemCount.
                LoadedEntities += constraints.ItemCount;
                double currPercent = 100d * LoadedEntities / TotalEntities;
                // A percent below the last reported one is also reported, as is reaching the
                // total.
                if (currPercent < prev_loadpercent || (currPercent - prev_loadpercent) > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.UserAppMember,
                        IsLoadEvent = true,
                        DonePercent = currPercent
                    });
                    prev_loadpercent = currPercent;
                }
            }
            foreach (var item in results)
            {
                // With no EntityProc the items are still counted as processed and still checked
                // for callbacks.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    // References and delayed fields are passed as callbacks, so the processor
                    // decides whether they are fetched.
                    OpContext.EntityProc.Process(item, (e) =>
                    {
                        BuildDependOns(e);
                    },
                    (e) =>
                    {
                        LoadDelayLoads(e);
                    });
                }
                ProcessedEntities += 1;
                double currPercent = 100d * ProcessedEntities / TotalEntities;
                // Example: 200 of 400 processed is 50%. It is reported when it is more than
                // PercentageQuanta above the last reported percent, below it, or when loading is
                // complete.
                if (currPercent < prev_percent || (currPercent - prev_percent) > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.UserAppMember,
                        DonePercent = currPercent
                    });
                    prev_percent = currPercent;
                }

                // The member callback runner is told about this member only when it has callbacks;
                // its key is the (ApplicationID, UserID) pair.
                var memberCallbackSet = repo.MaterializeMemberCallbacks(cntx, item);
                // One MaterializeMemberCallbacks request is made for each member, whether or not
                // it has callbacks.
                if (MemberCallbackEnum.GetEntityCount(memberCallbackSet) > 0)
                    MemberCallbackEnum.UserAppMemberRefKeyAvailable(item.ApplicationID, item.UserID);
            }
        }

        private void LogConstraintQuery(string name, long itemCount, UserAppMemberSetConstraints fkeys)
        {
            log.Info(name + ", " + itemCount + " found under condition (ApplicationID = " + fkeys.ApplicationIDWrap + ", UserID = " + fkeys.UserIDWrap + ")");
        }
        #endregion
        /// <summary>
        /// Reads every page of available constraints until NextPageId is null and keeps them for
        /// the key callbacks. Returns AllCounts from the first response.
        /// </summary>
        public long GetEntityCount(UserAppMemberSet set)
        {
            // The set's EntityCount is set to this runner's current total before the constraints
            // are read.
            set.EntityCount = TotalEntities;

            QueryExpresion where = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                where.FilterTks = CurrFilter;

            // First page of available constraints, asked RelationPageSize at a time. A NextPageId
            // means more pages remain.
            UserAppMemberSetConstraintsColl aconstraints = repo.QuerySetConstraints(cntx, set, where, OpContext.RelationPageSize, null);
            string nextPgId = aconstraints.NextPageId;
            if (nextPgId == null)
                CurrAvailableCcs = aconstraints.AvailableOnes;
            else {
                List<UserAppMemberSetConstraints> entList = new List<UserAppMemberSetConstraints>(aconstraints.AvailableOnes);
                // Example: if pages hold 100 and 250 constraints are available, three requests are
                // made and all 250 end up in CurrAvailableCcs.
                while (nextPgId != null)
                {
                    var tmp = repo.QuerySetConstraints(cntx, set, where, OpContext.RelationPageSize, nextPgId);
                    nextPgId = tmp.NextPageId;
                    entList.AddRange(tmp.AvailableOnes);
                }

                CurrAvailableCcs = entList.ToArray();
            }
            return aconstraints.AllCounts;
        }
        public void InitSetSummary()
        {
            QueryExpresion where = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                where.FilterTks = CurrFilter;

            // Counts the filtered set. The setter carries the change to the visitor's total.
            TotalEntities = repo.QueryEntityCount(cntx, _set, where);
        }

        /// <summary>
        /// Runs only once per InitDependencies. An empty set reports 100% at once.
        /// </summary>
        public void StartProcess()
        {
            if (_StartVisited)
                return;

            _StartVisited = true;
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserAppMember,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = TotalEntities
                });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserAppMember,
                    IsLoadEvent = false,
                    DonePercent = 100
                });
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.UserAppMember,
                    IsLoadEvent = true,
                    DonePercent = 100
                });
            }

            // Start Children
            MemberCallbackEnum.InitSetSummary();
            // The child is counted just before and started here on the first start of this runner,
            // whether or not this set has rows.
            MemberCallbackEnum.StartProcess();

            // Ends Idle, because rows are read only when key pairs arrive through the callbacks.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserAppMember,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }

        public void SummarizeState()
        {
            // Done only when every counted item was processed, Partial otherwise.
            if (ProcessedEntities == TotalEntities)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserAppMember,
                    ProcState = EntitySetProcState.Done,
                    TotalItems = TotalEntities
                });
            }
            else
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.UserAppMember,
                    ProcState = EntitySetProcState.Partial,
                    TotalItems = TotalEntities
                });
            }

            // Publishing is off during the reset so the shared context keeps this run's totals.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            // With repo cleared, InitDependencies must run again before any further service call
            // here.
            repo = null;
            _updateContextState = true;
        }
    }
}
