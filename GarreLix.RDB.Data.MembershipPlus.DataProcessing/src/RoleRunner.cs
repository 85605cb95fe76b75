/*
 * Role IDs and application IDs reach this runner through Application_RefKeyAvailable and
 * UpperRefKeyAvailable, and each one is paired with every key of the other kind gathered so far
 * into (ApplicationID, ParentID) constraints. Those pairs are either checked against the service
 * in blocks or looked up among the combinations that GetEntityCount last stored. The roles of each
 * matching pair are fetched, by one query or in pages, and handed to the visitor's processor. Each
 * role then wakes the runners of the records that point at it, and this runner itself for its
 * child roles. InitDependencies must run first, since it sets OpContext, repo and both key lists,
 * and SummarizeState clears repo again.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Walks the roles of each application, parent roles before their child roles, hands each role
    /// to the visitor's processor and passes its ID on to the runners of the records that refer to
    /// it.
    /// </summary>
    internal class RoleRunner : IDataSetRunner
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RoleRunner));

        /// <summary>
        /// Used twice: a key combination with more roles than this goes through PagedEntityEnum
        /// instead of one ConstraintQuery, and it is also the page size there.
        /// </summary>
        private int _dataEntityBlockSize = 50;
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        /// <summary>
        /// Example: if the runner held 300 and a new count gives 320, the visitor's total grows by
        /// 20 and the runner then holds 320.
        /// </summary>
        private long _totalEntities = 0;
        /// <summary>
        /// Changes are also added, as differences, to the visitor's shared total.
        /// </summary>
        public long TotalEntities
        {
            get { return _totalEntities; }
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities = OpContext.TotalEntities + (value - _totalEntities);
                _totalEntities = value;
            }
        }

        private long _loadedEntities = 0;
        /// <summary>
        /// Only real changes reach the visitor, as the difference between the new and the old
        /// value.
        /// </summary>
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities = OpContext.LoadedEntities + (value - _loadedEntities);
                    _loadedEntities = value;
                }
            }
        }

        private long _processedEntities = 0;
        public long ProcessedEntities
        {
            get { return _processedEntities; }
            private set
            {
                if (_processedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.ProcessedEntities = OpContext.ProcessedEntities + (value - _processedEntities);
                    _processedEntities = value;
                }
            }
        }

        /// <summary>
        /// Set by InitDependencies; every counter setter, filter and child runner property reads
        /// it.
        /// </summary>
        public MembershipPlusVisitor OpContext { get; private set; }

        /// <summary>
        /// When false, counter changes stay local and do not reach the visitor's totals.
        /// </summary>
        private bool _updateContextState = true;

        /// <summary>
        /// The filter is kept on the visitor, so whatever is set here is also what the visitor's
        /// RoleFilter returns.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get { return OpContext.RoleFilter; }
            set { OpContext.RoleFilter = value; }
        }

        /// <summary>
        /// One set object serves every query of this runner; PagedEntityEnum writes its paging
        /// sizes into it.
        /// </summary>
        private RoleSet _set = new RoleSet();
        public RoleServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }

        /// <summary>
        /// The last load and process percentages that were reported; a new event needs a gain of
        /// more than percent_threshold over them.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        private double percent_threshold { get { return OpContext.PercentageQuanta; } }

        /// <summary>
        /// Stops StartProcess from running twice for the same walk; InitDependencies clears it.
        /// </summary>
        private bool _StartVisited = false;

        /// <summary>
        /// Every application ID received so far, kept so that later parent keys can be paired with
        /// each of them.
        /// </summary>
        private List<ForeignKeyData<string>> Application_RefKeys { get; set; }
        /// <summary>
        /// Parent role keys: null (top-level roles) and the ID of every role already processed, so
        /// a child role is only ever matched after its parent has reached the processor.
        /// </summary>
        private List<ForeignKeyData<int?>> UpperRefKeys { get; set; }

        /// <summary>
        /// When not null, the key combinations the service reported as present.
        /// </summary>
        private RoleSetConstraints[] CurrAvailableCcs = null;

        public UserGroupAdminRoleRunner UserGroupAdminRoleEnum
        {
            get { return OpContext.UserGroupAdminRoleEnum; }
        }
        public UsersInRoleRunner UsersInRoleEnum
        {
            get { return OpContext.UsersInRoleEnum; }
        }
        public UsersRoleHistoryRunner UsersRoleHistoryEnum
        {
            get { return OpContext.UsersRoleHistoryEnum; }
        }

        /// <summary>
        /// This runner itself: child roles are fed back into it through UpperRefKeyAvailable.
        /// </summary>
        public RoleRunner RoleEnum
        {
            get { return this; }
        }

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            // Turned back on in case an earlier reset left it off.
            _updateContextState = true;

            this.cntx = ccntxt;
            this.OpContext = visitor;

            // A fresh proxy is built each time, because SummarizeState sets repo to null after a
            // walk.
            var binding = OpContext.GetServiceBinding();
            var ep_address = new EndpointAddress(baseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/RoleSet2.svc");
            repo = new RoleServiceProxy(binding, ep_address);

            // With context updates on, these resets take the runner's old counts back out of the
            // visitor, for example 30 processed roles lower the visitor's processed count by 30.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;

            _StartVisited = false;

            // Keys gathered in an earlier walk are dropped, so no pair from that walk is matched
            // again.
            Application_RefKeys = new List<ForeignKeyData<string>>();
            UpperRefKeys = new List<ForeignKeyData<int?>>();
            // The null parent key lets top-level roles be matched as soon as their application
            // key arrives. PagedEntityEnum turns it into an "is null" test.
            UpperRefKeys.Add(new ForeignKeyData<int?> { KeyValue = null });

            // Init Children (not this runner itself, which would recurse)

            UserGroupAdminRoleEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UsersInRoleEnum.InitDependencies(ccntxt, visitor, baseAddress);
            UsersRoleHistoryEnum.InitDependencies(ccntxt, visitor, baseAddress);

            // TotalItems still holds the count from the last InitSetSummary, or zero before the
            // first one.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        #region Key Queries

        /// <summary>
        /// Ordered by ID ascending; paging continues after the last item, so it needs a stable order.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var query = new QueryExpresion();
            query.OrderTks = new List<QToken>();
            query.FilterTks = new List<QToken>();
            query.OrderTks.Add(new QToken { TkName = "ID" });
            query.OrderTks.Add(new QToken { TkName = "asc" });

            return query;
        }

        /// <summary>
        /// Streams the roles of one key combination, a block of pages at a time.
        /// </summary>
        private IEnumerable<Role> PagedEntityEnum(CallContext cntx, RoleSetConstraints constraints, long total)
        {
            var query = getBaseQueryExpr();

            // The opening parenthesis is needed only when a user filter is appended after the key
            // test.
            if (CurrFilter != null && CurrFilter.Count > 0)
                query.FilterTks.Add(new QToken { TkName = "(" });
            query.FilterTks.Add(new QToken { TkName = "ApplicationID" });
            query.FilterTks.Add(new QToken { TkName = "==" });
            // The application key is a string, so it is wrapped in double quotes.
            query.FilterTks.Add(new QToken { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
            query.FilterTks.Add(new QToken { TkName = "&&" });
            query.FilterTks.Add(new QToken { TkName = "ParentID" });
            if (constraints.ParentIDWrap.KeyValue == null)
            {
                query.FilterTks.Add(new QToken { TkName = "is null" });
            }
            else
            {
                // ParentID is an int key, so its value is not quoted.
                query.FilterTks.Add(new QToken { TkName = "==" });
                // Concatenation with an empty string turns the int value into its text form.
                query.FilterTks.Add(new QToken { TkName = "" + constraints.ParentIDWrap.KeyValue });
            }
            // A user filter is joined with &&, each side in parentheses.
            if (CurrFilter != null && CurrFilter.Count > 0)
            {
                query.FilterTks.Add(new QToken { TkName = ")" });
                query.FilterTks.Add(new QToken { TkName = "&&" });
                query.FilterTks.Add(new QToken { TkName = "(" });
                query.FilterTks.AddRange(CurrFilter);
                query.FilterTks.Add(new QToken { TkName = ")" });
            }

            // With the default 50 items per page and 10 pages per block, each NextPageBlock call
            // covers up to 500 roles.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            RolePage prev_page = null;
            // A null last item asks for the block that starts at the beginning of the ordered
            // results.
            var pgblock = repo.NextPageBlock(cntx, _set, query, null);

            while (true)
            {
                for (int p = 0; p < pgblock.Pages.Length; p++)
                {
                    var pg = pgblock.Pages[p];

                    // A first page of a block that has no LastItem is skipped and does not become
                    // prev_page.
                    if (p == 0 && pg.LastItem == null)
                        continue;

                    // Each page is read after the last item of the page before it; with no earlier
                    // page it starts from the beginning.
                    pg.Items = repo.GetPageItems(cntx, _set, query,
                                        prev_page == null ?
                                            null :
                                            prev_page.Items[prev_page.Items.Count - 1]).ToList();
                    // Example with a threshold of 1.0: 10% last reported and 11.5% now gives an
                    // event and moves the mark to 11.5; 12.2% afterwards gives none.
                    LoadedEntities += pg.Items.Count;
                    double loadPercent = (100.0 * LoadedEntities / TotalEntities);
                    if (((loadPercent - prev_loadpercent) > percent_threshold)
                        || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.Role, IsLoadEvent = true, DonePercent = loadPercent });
                        prev_loadpercent = loadPercent;
                    }
                    // The items are yielded lazily, so HandleConstraints processes each role, and
                    // any child roles it starts, before the next page is fetched.
                    foreach (var item in pg.Items)
                    {
                        yield return item;
                    }

                    prev_page = pg;
                }
                if (pgblock.IsLastBlock)
                    break;
                // The next block continues after the last item of the last page read.
                pgblock = repo.NextPageBlock(cntx, _set, query, prev_page.Items[prev_page.Items.Count - 1]);
                if (pgblock == null || pgblock.Pages.Length == 0)
                    break;
                // Checked only in debug builds.
                Debug.Assert(pgblock.Pages.Length == pgblock.BlockCount);
            }

            yield break;
        }

        #endregion Key Queries

        #region Contents

        /// <summary>
        /// Loads the application and the parent role of a role and builds their own references.
        /// </summary>
        internal void BuildDependOns(Role item)
        {
            // The application is loaded, normalized, given its own references by the application
            // runner, and marked changed so that the processor treats it as such.
            item.Application_Ref = repo.MaterializeApplication_Ref(cntx, item);

            if (item.Application_Ref != null)
            {
                item.Application_Ref.NormalizeValues();
                OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
                item.Application_Ref.IsEntityChanged = true;
            }

            // A role with a parent loads that parent's description and references in turn, so the
            // whole ancestor chain is loaded, one level per call.
            item.UpperRef = (item.ParentID == null) ? null : repo.MaterializeUpperRef(cntx, item);

            if (item.UpperRef != null)
            {
                OpContext.RoleEnum.LoadDelayLoads(item.UpperRef);
                item.UpperRef.NormalizeValues();
                OpContext.RoleEnum.BuildDependOns(item.UpperRef);
                item.UpperRef.IsEntityChanged = true;
            }
        }

        /// <summary>
        /// Loads the description once; the flag keeps repeat calls from going to the service.
        /// </summary>
        internal void LoadDelayLoads(Role item)
        {
            if (!item.IsDescriptionLoaded)
            {
                item.Description = repo.LoadEntityDescription(cntx, item.ID);
                item.IsDescriptionLoaded = true;
            }
        }

        #endregion Contents

        #region Parents

        /// <summary>
        /// Called when an application key appears. It is combined with every parent key known so
        /// far (null and the roles already processed).
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
            // Processing is announced for the duration of this call; Idle is announced again at
            // the end.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });

            var constraintsblock = new List<RoleSetConstraints>();

            var Application_RefKey = new ForeignKeyData<string> { KeyValue = _ApplicationID };

            // The key is stored before pairing, so parent keys that arrive later are paired with
            // this application by UpperRefKeyAvailable.
            Application_RefKeys.Add(Application_RefKey);

            Dictionary<string, RoleSetConstraints> ConstraintIndex = null;

            if (CurrAvailableCcs != null)
            {
                // Indexed by CacheKey; Dictionary.Add throws if two available combinations share a
                // key.
                ConstraintIndex = new Dictionary<string, RoleSetConstraints>();
                foreach (var ccs in CurrAvailableCcs)
                    ConstraintIndex.Add(ccs.CacheKey, ccs);
            }

            RoleSetConstraints cs = null;

            // A snapshot: parent keys added while this loop runs (roles processed below) are
            // combined with this application key by UpperRefKeyAvailable itself.
            ForeignKeyData<int?>[] fksUpperRef;

            // Once available combinations are known, only parent keys that occur in at least one
            // of them are paired.
            if (CurrAvailableCcs == null)
                fksUpperRef = UpperRefKeys.ToArray();
            else
                fksUpperRef = UpperRefKeys.Where(d => CurrAvailableCcs.Where(
                                                    x => x.ParentIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var fk1 in fksUpperRef)
            {
                RoleSetConstraints constraints = new RoleSetConstraints
                {
                    ApplicationIDWrap = Application_RefKey,
                    ParentIDWrap = fk1
                };

                // Without stored combinations, the pairs are sent to the service in blocks of
                // FKSetBlockSize to learn which of them have roles.
                if (ConstraintIndex == null)
                {
                    constraintsblock.Add(constraints);

                    if (constraintsblock.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[Application_RefKeyAvailable]]", constraintsblock.ToArray());
                        constraintsblock.Clear();
                    }
                }
                else
                {
                    // The stored combination, which carries the service's item count, is handled
                    // instead of the pair just built.
                    if (ConstraintIndex.TryGetValue(constraints.CacheKey, out cs))
                        HandleConstraints("[[Application_RefKeyAvailable]]", cs);
                }
            }

            if (ConstraintIndex == null)
            {
                // Sends the last partial block: with a block size of 50 and 120 pairs, blocks of
                // 50 and 50 go out in the loop and the remaining 20 go out here.
                if (constraintsblock.Count > 0)
                {
                    HandleConstraintBlock("[[Application_RefKeyAvailable]]", constraintsblock.ToArray());
                    constraintsblock.Clear();
                }
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Called with the ID of a role that was just processed and has child roles. It is combined
        /// with every known application key, so the child roles follow their parent.
        /// </summary>
        public void UpperRefKeyAvailable(int _ParentID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });

            var constraintsblock = new List<RoleSetConstraints>();

            var UpperRefKey = new ForeignKeyData<int?> { KeyValue = _ParentID };

            // Stored before pairing, so an application key that arrives later is also paired with
            // this parent.
            UpperRefKeys.Add(UpperRefKey);

            Dictionary<string, RoleSetConstraints> ConstraintIndex = null;

            if (CurrAvailableCcs != null)
            {
                ConstraintIndex = new Dictionary<string, RoleSetConstraints>();
                foreach (var ccs in CurrAvailableCcs)
                    ConstraintIndex.Add(ccs.CacheKey, ccs);
            }

            RoleSetConstraints cs = null;

            // Only application keys received so far are paired; roles handed on here came from a
            // pair that used their application key, so it is already in this list.
            ForeignKeyData<string>[] fksApplication_Ref;

            if (CurrAvailableCcs == null)
                fksApplication_Ref = Application_RefKeys.ToArray();
            else
                fksApplication_Ref = Application_RefKeys.Where(d => CurrAvailableCcs.Where(
                                                    x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            // HandleConstraints below can call back into this method for grandchild roles, so the
            // calls nest as deep as the role tree goes.
            foreach (var fk1 in fksApplication_Ref)
            {
                RoleSetConstraints constraints = new RoleSetConstraints
                {
                    ApplicationIDWrap = fk1,
                    ParentIDWrap = UpperRefKey
                };

                if (ConstraintIndex == null)
                {
                    constraintsblock.Add(constraints);

                    if (constraintsblock.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[UpperRefKeyAvailable]]", constraintsblock.ToArray());
                        constraintsblock.Clear();
                    }
                }
                else
                {
                    if (ConstraintIndex.TryGetValue(constraints.CacheKey, out cs))
                        HandleConstraints("[[UpperRefKeyAvailable]]", cs);
                }
            }

            if (ConstraintIndex == null)
            {
                if (constraintsblock.Count > 0)
                {
                    HandleConstraintBlock("[[UpperRefKeyAvailable]]", constraintsblock.ToArray());
                    constraintsblock.Clear();
                }
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        #endregion Parents

        /// <summary>
        /// Asks the service which combinations in the block have matches, then handles those.
        /// </summary>
        private void HandleConstraintBlock(string name, RoleSetConstraints[] fkeyslist)
        {
            var query = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                query.FilterTks = CurrFilter;
            // The result lists only the pairs that have roles, each with its count and its
            // position in the block.
            var fkeycounts = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, query);

            if (fkeycounts.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
                return;
            }

            foreach (var fkni in fkeycounts)
            {
                // FkeysIndex points into the block that was sent, so the count is written onto the
                // matching pair before it is handled.
                var foreignKeys = fkeyslist[fkni.FkeysIndex];
                foreignKeys.ItemCount = fkni.ItemCount;
                HandleConstraints(name, foreignKeys);
            }
        }

        /// <summary>
        /// Processes the roles of one key combination, then walks their dependent records and
        /// their child roles. The paged path is used only above one block.
        /// </summary>
        private void HandleConstraints(string name, RoleSetConstraints constraints)
        {
            IEnumerable<Role> entities;

            LogConstraintQuery(name, constraints.ItemCount, constraints);

            // Example with a block size of 50: a pair with 50 roles is read with one
            // ConstraintQuery, and one with 51 goes through PagedEntityEnum.
            if (constraints.ItemCount > DataEntityBlockSize)
                entities = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                var query = getBaseQueryExpr();

                if (CurrFilter != null && CurrFilter.Count > 0)
                    query.FilterTks = CurrFilter;

                // The filter, when given, replaces the empty filter of the base query; the key
                // pair is passed separately.
                entities = repo.ConstraintQuery(cntx, _set, constraints, query);
                Debug.Assert(constraints.ItemCount == entities.Count());
                // The loaded count grows by the service's count for the pair, not by the number of
                // items returned.
                LoadedEntities += constraints.ItemCount;
                double loadPercent = (100.0 * LoadedEntities / TotalEntities);
                // A percentage below the last reported one also raises an event, so restarted
                // counts are reported.
                if ((loadPercent < prev_loadpercent) ||
                    (loadPercent - prev_loadpercent) > percent_threshold
                    || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.Role, IsLoadEvent = true, DonePercent = loadPercent });
                    prev_loadpercent = loadPercent;
                }
            }

            foreach (var item in entities)
            {
                // Without a processor, roles are still counted and their dependents still walked.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    // The callbacks let the processor load the references and the description of a
                    // role only when it needs them.
                    OpContext.EntityProc.Process(item, e => BuildDependOns(e), e => LoadDelayLoads(e));
                }

                ProcessedEntities = ProcessedEntities + 1;
                double percent = (100.0 * ProcessedEntities / TotalEntities);
                // This test uses the loaded count, so once every role is loaded, each further
                // processed role raises an event.
                if (percent < prev_percent
                        || (percent - prev_percent) > percent_threshold
                        || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.Role, DonePercent = percent });
                    prev_percent = percent;
                }

                // Process children

                var userGroupAdminRoles = repo.MaterializeUserGroupAdminRoles(cntx, item);
                // A dependent runner is woken with this role's ID only when its count for the
                // role's materialized set is above zero.
                if (UserGroupAdminRoleEnum.GetEntityCount(userGroupAdminRoles) > 0)
                    UserGroupAdminRoleEnum.RoleRefKeyAvailable(item.ID);

                var usersInRoles = repo.MaterializeUsersInRoles(cntx, item);
                if (UsersInRoleEnum.GetEntityCount(usersInRoles) > 0)
                    UsersInRoleEnum.RoleRefKeyAvailable(item.ID);

                var usersRoleHistories = repo.MaterializeUsersRoleHistorys(cntx, item);
                if (UsersRoleHistoryEnum.GetEntityCount(usersRoleHistories) > 0)
                    UsersRoleHistoryEnum.RoleRefKeyAvailable(item.ID);

                // This role is now processed, so its ID becomes a parent key for its child roles.
                var childRoles = repo.MaterializeRoles(cntx, item);
                // This call also replaces CurrAvailableCcs with the combinations of this role's
                // children, so the UpperRefKeyAvailable call after it, and any later key arrival,
                // uses the index path with those combinations.
                if (RoleEnum.GetEntityCount(childRoles) > 0)
                    RoleEnum.UpperRefKeyAvailable(item.ID);
            }
        }

        private void LogConstraintQuery(string name, long itemCount, RoleSetConstraints fkeys)
        {
            log.Info(name + ", " + itemCount +
                " found under condition (ApplicationID = " +
                fkeys.ApplicationIDWrap +
                ", ParentID = " +
                fkeys.ParentIDWrap +
                ")");
        }

        /// <summary>
        /// Gets the available key combinations for the set, following NextPageId, and keeps them in
        /// CurrAvailableCcs. Returns the service's total count.
        /// </summary>
        public long GetEntityCount(RoleSet set)
        {
            // The set carries the runner's current total into the query.
            set.EntityCount = TotalEntities;
            var query = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                query.FilterTks = CurrFilter;
            var constraintSet = repo.QuerySetConstraints(cntx, set, query, OpContext.RelationPageSize, null);

            // Further pages of combinations are read while the service returns a next page ID;
            // their combinations are appended in order.
            String NextPageId = constraintSet.NextPageId;
            if (NextPageId == null)
                CurrAvailableCcs = constraintSet.AvailableOnes;
            else
            {
                var constraintList = new List<RoleSetConstraints>(constraintSet.AvailableOnes);
                while (NextPageId != null)
                {
                    var nextConstraintSet = repo.QuerySetConstraints(cntx, set, query, OpContext.RelationPageSize, NextPageId);
                    NextPageId = nextConstraintSet.NextPageId;
                    constraintList.AddRange(nextConstraintSet.AvailableOnes);
                }

                CurrAvailableCcs = constraintList.ToArray();
            }

            // The total comes from the first page only.
            return constraintSet.AllCounts;
        }

        public void InitSetSummary()
        {
            var query = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                query.FilterTks = CurrFilter;

            // Through the setter, the difference from the previous count is added to the visitor's
            // total.
            TotalEntities = repo.QueryEntityCount(cntx, _set, query);
        }

        /// <summary>
        /// Runs once per InitDependencies. An empty set reports 100% at once.
        /// </summary>
        public void StartProcess()
        {
            // Roles are not fetched here; they are reached only through
            // Application_RefKeyAvailable and UpperRefKeyAvailable.
            if (_StartVisited)
                return;

            _StartVisited = true;

            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
            else
            {
                // Both the process and the load progress are reported as complete so that
                // listeners see the empty set finished.
                OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.Role, IsLoadEvent = false, DonePercent = 100 });
                OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.Role, IsLoadEvent = true, DonePercent = 100 });
            }

            // Start Children

            UserGroupAdminRoleEnum.InitSetSummary();
            UserGroupAdminRoleEnum.StartProcess();

            UsersInRoleEnum.InitSetSummary();
            UsersInRoleEnum.StartProcess();

            UsersRoleHistoryEnum.InitSetSummary();
            UsersRoleHistoryEnum.StartProcess();

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Done when every counted role was processed, Partial otherwise; then clears the run state.
        /// </summary>
        public void SummarizeState()
        {
            // Compares this walk's processed count with the count from InitSetSummary.
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.Role, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities });

            // Context updates are off so these resets keep the shared totals.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;

            // Another walk needs InitDependencies first, since it rebuilds repo.
            repo = null;
            _updateContextState = true;
        }
    }
}
