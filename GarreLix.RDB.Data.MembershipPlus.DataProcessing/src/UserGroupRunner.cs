/*
 * Walks the UserGroup set of a remote data service and hands each group to the shared visitor's
 * entity processor. InitDependencies binds the runner to a visitor and a service proxy.
 * InitSetSummary and GetEntityCount then fetch the total and the key combinations that have
 * groups, and StartProcess starts the child runners. Groups are pulled as keys arrive through the
 * three ...KeyAvailable methods: each new key is paired with every key of the other two parents
 * seen so far, and each matching combination is queried (paged when large), processed, and used to
 * wake child runners and, for sub-groups, this runner again. Counters are mirrored into the
 * visitor as deltas, and SummarizeState closes a run.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using System.Diagnostics;
#pragma warning disable 0162

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
/// <summary>
/// Runner for the UserGroup set. Its key lists, counters and filter state last from
/// InitDependencies to SummarizeState, and nested calls through UpperRefKeyAvailable share them on
/// the same instance.
/// </summary>
internal class UserGroupRunner : IDataSetRunner
 {
        #region Constructors and Initializers

        
        /// <summary>
        /// Used only by LogConstraintQuery to write one info line per key combination.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UserGroupRunner));

        /////////////////////////////////////////////////////////////
        // Data Entity Block Size
    private int _dataEntityBlockSize = 50;
        /// <summary>
        /// Page size for paged reads, and the ItemCount above which HandleConstraints pages instead
        /// of fetching a combination in one ConstraintQuery; the default is 50.
        /// </summary>
        public int DataEntityBlockSize 
            {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        /////////////////////////////////////////////////////////////
        // Numbers

        private long _totalEntities = 0;
        /// <summary>
        /// The setter pushes only the change into OpContext, so several runners can add into one
        /// shared total; for example going from 0 to 120 adds 120 to OpContext.TotalEntities.
        /// Unlike the other two counters it does not skip an unchanged value, which then adds zero.
        /// </summary>
        public long TotalEntities 
        { 
            get{ return _totalEntities; }
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities = OpContext.TotalEntities + ( value - _totalEntities);
                _totalEntities = value;
            } 
        }

        private long _loadedEntities = 0;
        /// <summary>
        /// Count of groups fetched from the service so far; the setter adds only the difference to
        /// OpContext.LoadedEntities and skips unchanged values.
        /// </summary>
        public long LoadedEntities 
        { 
            get{ return _loadedEntities; }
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
        /// <summary>
        /// Count of groups passed through HandleConstraints, mirrored into
        /// OpContext.ProcessedEntities by difference in the same way as LoadedEntities.
        /// </summary>
        public long ProcessedEntities 
        { 
            get{ return _processedEntities; }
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

        /////////////////////////////////////////////////////////////
        // Dependencies

        public MembershipPlusVisitor OpContext
         {
             get;
             private set;
         }

        /// <summary>
        /// Computation context state aside from totalEntities,loadedEntities,processedEntities
        /// </summary>
        private bool _updateContextState = true;

        /// <summary>
        /// The extra filter tokens live on the shared visitor, so setting this changes
        /// OpContext.UserGroupFilter; a null or empty list means no extra filter.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
                {
                return OpContext.UserGroupFilter;
                }

            set
            {
                OpContext.UserGroupFilter = value;
            }
        }

        /// <summary>
        /// Set descriptor passed with every service call made by this runner; PagedEntityEnum
        /// writes its page sizes into it before paging.
        /// </summary>
        private UserGroupSet _set = new UserGroupSet();
        /// <summary>
        /// Built by InitDependencies and cleared by SummarizeState, so every query method needs
        /// InitDependencies to have run first.
        /// </summary>
        public UserGroupServiceProxy repo {get; private set;}
        public CallContext cntx {get; private set;}

        /// <summary>
        /// Fire a progress event when the delta percentage is higher than
        /// than the threshold.
        /// </summary>

        double prev_loadpercent = 0;
        /// <summary>
        /// Last processed percentage reported. Together with prev_loadpercent for loading, it lets
        /// a progress event fire only when the value has moved by more than percent_threshold or
        /// reached the end, or, in HandleConstraints, dropped below the last value.
        /// </summary>
        double prev_percent = 0;
        /// <summary>
        /// Read from the visitor on each check, so a change there takes effect on the next progress
        /// test.
        /// </summary>
        private double percent_threshold { get{ return OpContext.PercentageQuanta;} }

        /// <summary>
        /// Set by StartProcess so that it runs at most once until InitDependencies clears it.
        /// </summary>
        private bool _StartVisited = false;

        /// <summary>
        /// Keys seen so far for each parent relation. Each ...KeyAvailable call adds its key to one
        /// list and pairs it with all keys in the other two, so a combination is queried once the
        /// last of its three keys has arrived.
        /// </summary>
        private List<ForeignKeyData<string>> Application_RefKeys { get; set; }
        private List<ForeignKeyData<string>> UpperRefKeys { get; set; }
        private List<ForeignKeyData<int>> UserGroupTypeRefKeys { get; set; }

        /// <summary>
        /// Key combinations that GetEntityCount reported as having groups. When set, the
        /// key-available methods skip any combination not listed and handle listed ones directly,
        /// without a count query. While null, every combination is counted through
        /// HandleConstraintBlock.
        /// </summary>
        private UserGroupSetConstraints[] CurrAvailableCcs = null;
        #endregion Private Declarations

        /// <summary>
        /// Child runners are held by the visitor; these properties only forward to it, so this
        /// runner and the visitor share the same instances.
        /// </summary>
        public AnnouncementRunner AnnouncementEnum
            {
            get
            {
                return OpContext.AnnouncementEnum;
            }
        }
        public EventCalendarRunner EventCalendarEnum
            {
            get
            {
                return OpContext.EventCalendarEnum;
            }
        }
        public ShortMessageRunner ShortMessageEnum
            {
            get
            {
                return OpContext.ShortMessageEnum;
            }
        }
        public UserGroupAdminRoleRunner UserGroupAdminRoleEnum
            {
            get
            {
                return OpContext.UserGroupAdminRoleEnum;
            }
        }
        public UserGroupMemberRunner UserGroupMemberEnum
            {
            get
            {
                return OpContext.UserGroupMemberEnum;
            }
        }

        /// <summary>
        /// Returns this runner, so sub-groups found in HandleConstraints go back through
        /// UpperRefKeyAvailable on the same instance, with the same key lists and counters.
        /// </summary>
        public UserGroupRunner UserGroupEnum
        { 
           get
            { 
                return this; 
            }
        }

        /// <summary>
        /// Initialize the entity enumerator dependencies
        /// </summary>
        /// <param name="ccntxt"></param>
        /// <param name="visitor"></param>
        /// <param name="baseAddress"></param>

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
            {
            // Enabled before the counter resets below, so those resets subtract this runner's old
            // counts from the visitor's totals.
            _updateContextState = true;

            // Setup our context

            this.cntx = ccntxt;
            this.OpContext = visitor;

            // Setup the data service proxy

            var binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed so that a base address ending in '/' does not yield a
            // doubled slash before Services.
            var ep_address = new EndpointAddress(baseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UserGroupSet2.svc");
            repo = new UserGroupServiceProxy(binding, ep_address);

            // Initialize numeric counters

            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;

            // Lets StartProcess run again for this initialization.
            _StartVisited = false;

            Application_RefKeys = new List<ForeignKeyData<string>>();
            UpperRefKeys = new List<ForeignKeyData<string>>();
            // A null parent key is seeded so top-level groups, whose ParentID is null, are reached
            // as soon as an application key and a group type key have arrived; PagedEntityEnum
            // turns it into an 'is null' test.
            UpperRefKeys.Add(new ForeignKeyData<string>{KeyValue = null});
            UserGroupTypeRefKeys = new List<ForeignKeyData<int>>();

            // Init Children

                AnnouncementEnum.InitDependencies(ccntxt, visitor, baseAddress);
                EventCalendarEnum.InitDependencies(ccntxt, visitor, baseAddress);
                ShortMessageEnum.InitDependencies(ccntxt, visitor, baseAddress);
                UserGroupAdminRoleEnum.InitDependencies(ccntxt, visitor, baseAddress);
                UserGroupMemberEnum.InitDependencies(ccntxt, visitor, baseAddress);

                // Reports Idle with the current TotalEntities, which at this point is whatever
                // value the runner already held.
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities});
            }

        #region Key Queries

        /// <summary>
        /// Every query starts ordered by ID ascending, with an empty filter; callers either append
        /// filter tokens or replace FilterTks with CurrFilter.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var query = new QueryExpresion();
            query.OrderTks = new List<QToken>();
            query.FilterTks = new List<QToken>();
            query.OrderTks.Add(new QToken { TkName = "ID"});
            query.OrderTks.Add(new QToken { TkName = "asc"});

            return query;
        }

        /// <summary>
        /// Lazily yields every group matching one key combination. It reads pages of
        /// DataEntityBlockSize items in blocks of up to 10 pages, using the last item of the
        /// previous page as the cursor for the next read. Because it is an iterator, no service
        /// call happens until the caller enumerates it, and LoadedEntities and load progress
        /// advance page by page.
        /// </summary>
        private IEnumerable<UserGroup> PagedEntityEnum(
            CallContext cntx, 
            UserGroupSetConstraints constraints,
            long total)
            {
            var query = getBaseQueryExpr();

            // Without a filter the tokens read, for example, ApplicationID == "A" && GroupTypeID
            // == 3 && ParentID is null; string keys are wrapped in quotes, while the integer
            // GroupTypeID is not.
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
            query.FilterTks.Add(new QToken { TkName = "ApplicationID" });
            query.FilterTks.Add(new QToken { TkName = "==" });
            query.FilterTks.Add(new QToken { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
            query.FilterTks.Add(new QToken { TkName = "&&" });
            query.FilterTks.Add(new QToken { TkName = "GroupTypeID" });
            query.FilterTks.Add(new QToken { TkName = "==" });
            query.FilterTks.Add(new QToken { TkName = "" + constraints.GroupTypeIDWrap.KeyValue + "" });
            query.FilterTks.Add(new QToken { TkName = "&&" });
            query.FilterTks.Add(new QToken { TkName = "ParentID" });
            // A null parent key selects top-level groups through an 'is null' test instead of an
            // equality.
            if (constraints.ParentIDWrap.KeyValue == null)
                {
                query.FilterTks.Add(new QToken { TkName = "is null" });
                }
                else
                {
                query.FilterTks.Add(new QToken { TkName = "==" });
                query.FilterTks.Add(new QToken { TkName = "\"" + constraints.ParentIDWrap.KeyValue + "\"" });
            }
            }
            else
            {
            // With a filter, the key test is bracketed and joined to the bracketed CurrFilter
            // tokens, as ( key test ) && ( filter ).
            query.FilterTks.Add(new QToken { TkName = "(" });
            query.FilterTks.Add(new QToken { TkName = "ApplicationID" });
            query.FilterTks.Add(new QToken { TkName = "==" });
            query.FilterTks.Add(new QToken { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
            query.FilterTks.Add(new QToken { TkName = "&&" });
            query.FilterTks.Add(new QToken { TkName = "GroupTypeID" });
            query.FilterTks.Add(new QToken { TkName = "==" });
            query.FilterTks.Add(new QToken { TkName = "" + constraints.GroupTypeIDWrap.KeyValue + "" });
            query.FilterTks.Add(new QToken { TkName = "&&" });
            query.FilterTks.Add(new QToken { TkName = "ParentID" });
            if (constraints.ParentIDWrap.KeyValue == null)
                {
                query.FilterTks.Add(new QToken { TkName = "is null" });
                }
                else
                {
                query.FilterTks.Add(new QToken { TkName = "==" });
                query.FilterTks.Add(new QToken { TkName = "\"" + constraints.ParentIDWrap.KeyValue + "\"" });
            }
            query.FilterTks.Add(new QToken { TkName = ")" });
            query.FilterTks.Add(new QToken { TkName = "&&" });
            query.FilterTks.Add(new QToken { TkName = "(" });
            query.FilterTks.AddRange(CurrFilter);
            query.FilterTks.Add(new QToken { TkName = ")" });
            }


            // With the default size of 50 and 10 pages per block, one NextPageBlock call covers up
            // to 500 groups.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            UserGroupPage prev_page = null;
            // The first block is requested with a null cursor, meaning the start of the ordered
            // set.
            var pgblock = repo.NextPageBlock(cntx, _set, query, null);

            while (true)
            {
                for (int p = 0; p < pgblock.Pages.Length; p++)
                    {
                    var pg = pgblock.Pages[p];

                    // A first page of a block whose LastItem is null is passed over without a
                    // read.
                    if (p == 0 && pg.LastItem == null)
                        continue;

                    // Each page is read starting after the last item of the previous page read, or
                    // from the start when none has been read yet; prev_page carries across blocks.
                    pg.Items = repo.GetPageItems(cntx, _set, query, 
                                        prev_page == null? 
                                            null : 
                                            prev_page.Items[prev_page.Items.Count - 1]).ToList();
                    LoadedEntities += pg.Items.Count;
                // For example, 120 loaded out of 400 gives 30; with a threshold of 5 and 24 last
                // reported, the change of 6 fires an event.
                double loadPercent = (100.0 * LoadedEntities / TotalEntities);
                    if (((loadPercent - prev_loadpercent) > percent_threshold)
                        || LoadedEntities == TotalEntities)
                        {
                        OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.UserGroup, IsLoadEvent = true, DonePercent = loadPercent });
                        prev_loadpercent = loadPercent;
                    }
                // Control returns to the caller for each group, so processing of one group,
                // including any nested key-available calls, runs before the next page is read.
                foreach (var item in pg.Items)
                        {
                        yield return item;
                    }

                    prev_page = pg;
                    }
                // Ends after the last block, or further down when the service returns no further
                // block.
                if (pgblock.IsLastBlock)
                    break;
                // The next block continues after the final item of the last page read.
                pgblock = repo.NextPageBlock(cntx, _set, query, prev_page.Items[prev_page.Items.Count - 1]);
                if (pgblock == null || pgblock.Pages.Length == 0)
                    break;
                Debug.Assert(pgblock.Pages.Length == pgblock.BlockCount);
            }

            yield break;
            }

        #endregion Key Queries

        #region Relationship Properties

        #region Contents
    
        /// <summary>
        /// Loads the three parent entities of a group. For each one found, it normalizes it,
        /// recurses into that entity's own parents through the matching runner, and marks it
        /// changed. Passed as a callback to OpContext.EntityProc.Process in HandleConstraints.
        /// </summary>
        internal void BuildDependOns(UserGroup item)
            {
            // get on-demand ref keys from repo

       	    // 1. Get Application_Ref by key
            item.Application_Ref = repo
                .MaterializeApplication_Ref(cntx, item);

            if (item.Application_Ref != null)
            {
            item.Application_Ref.NormalizeValues();

            // Process Dependencies

            OpContext.Application_Enum
                .BuildDependOns(item.Application_Ref);

             item.Application_Ref.IsEntityChanged = true;
            }

       	    // 2. Get UpperRef by key
            item.UpperRef = (item.ParentID == null)? null : repo
                .MaterializeUpperRef(cntx, item);

            // The service is asked for a parent group only when ParentID is set. Parent groups go
            // through this same runner, which loads their delay-loaded fields and recurses upward
            // until a group with a null ParentID ends the chain.
            if (item.UpperRef != null)
            {
            OpContext.UserGroupEnum.LoadDelayLoads(item.UpperRef);
            item.UpperRef.NormalizeValues();

            // Process Dependencies
            OpContext.UserGroupEnum.BuildDependOns(item.UpperRef);
             item.UpperRef.IsEntityChanged = true;
            }

       	    // 3. Get UserGroupTypeRef by key
            item.UserGroupTypeRef = repo
                .MaterializeUserGroupTypeRef(cntx, item);

            if (item.UserGroupTypeRef != null)
            {
            item.UserGroupTypeRef.NormalizeValues();

            // Process Dependencies

            OpContext.UserGroupTypeEnum
                .BuildDependOns(item.UserGroupTypeRef);

             item.UserGroupTypeRef.IsEntityChanged = true;
            }
            }
    
        /// <summary>
        /// Fetches the group description on demand; the loaded flag makes repeat calls free, so it
        /// can run for the same group both from the entity processor and from BuildDependOns.
        /// </summary>
        internal void LoadDelayLoads(UserGroup item)
        {
            
            if (!item.IsGroupDescriptionLoaded)
            {
            item.GroupDescription = repo.LoadEntityGroupDescription(cntx, item.ID);
            item.IsGroupDescriptionLoaded = true;
            }
            
            
        }

        #endregion Contents

        #region Parents

        /// <summary>
        /// Called when an application key becomes known. Each known parent key is paired with each
        /// known group type key under this application; for example, parent keys [null, g1] and
        /// type keys [1, 2] give four combinations. These go in blocks to HandleConstraintBlock or,
        /// once GetEntityCount has run, are looked up in CurrAvailableCcs and handled directly.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
             {
            
                // State goes to Processing for the duration of the call and back to Idle at its
                // end.
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities});

                var constraintsblock = new List<UserGroupSetConstraints>();

                var Application_RefKey = new ForeignKeyData<string> 
                { KeyValue = _ApplicationID };

                // Stored before pairing, so later parent or type keys also combine with this
                // application.
                Application_RefKeys.Add(Application_RefKey);

                #region Index the Constraints
                Dictionary<string, UserGroupSetConstraints> ConstraintIndex = null;

                // Indexing by CacheKey lets each built combination be matched in one lookup;
                // Dictionary.Add throws if two available constraints share a CacheKey.
                if (CurrAvailableCcs != null)
                {
                    ConstraintIndex = new Dictionary<string, UserGroupSetConstraints>();

                    foreach (var ccs in CurrAvailableCcs)
                        {
                            ConstraintIndex.Add(ccs.CacheKey, ccs);
                        }
                 }
                 #endregion Index the Constraints

                 UserGroupSetConstraints cs = null;

                 ForeignKeyData<string>[] fksUpperRef;

                 // When the available combinations are known, keys that appear in none of them are
                 // dropped first, which shrinks the cross product.
                 if (CurrAvailableCcs == null)
                    fksUpperRef = UpperRefKeys.ToArray();
                 else
                    fksUpperRef = UpperRefKeys.Where( d=> CurrAvailableCcs.Where(
                                                        x=>x.ParentIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

                 ForeignKeyData<int>[] fksUserGroupTypeRef;

                 if (CurrAvailableCcs == null)
                    fksUserGroupTypeRef = UserGroupTypeRefKeys.ToArray();
                 else
                    fksUserGroupTypeRef = UserGroupTypeRefKeys.Where( d=> CurrAvailableCcs.Where(
                                                        x=>x.GroupTypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
                        
            // The nested loops form the cross product; if there are no parent keys or no type keys
            // yet, nothing is queried.
            foreach(var fk1 in fksUpperRef)
            foreach(var fk2 in fksUserGroupTypeRef)
                {
                UserGroupSetConstraints constraints = new UserGroupSetConstraints 
                    { 
                    ApplicationIDWrap = Application_RefKey, 
                    GroupTypeIDWrap = fk2, 
                    ParentIDWrap = fk1
                    };

                if (ConstraintIndex == null)
                    {
                    constraintsblock.Add(constraints);

                    // Combinations are flushed in blocks of FKSetBlockSize; for example, with a
                    // size of 3 and four combinations, three are sent inside the loop and the last
                    // one after it.
                    if (constraintsblock.Count >= OpContext.FKSetBlockSize  )
                        {
                            HandleConstraintBlock("[[Application_RefKeyAvailable]]", constraintsblock.ToArray());
                            constraintsblock.Clear();

                    }
                }
                else
                    {
                    // Only combinations listed as available are handled, and the listed constraint
                    // with its ItemCount is used rather than the one just built.
                    if (ConstraintIndex.TryGetValue(constraints.CacheKey,out cs))
                            HandleConstraints("[[Application_RefKeyAvailable]]", cs);
                    }
                }

                // Sends any combinations left over after the last full block.
                if (ConstraintIndex == null)
                    {
                        if (constraintsblock.Count > 0 ){
                        HandleConstraintBlock("[[Application_RefKeyAvailable]]", constraintsblock.ToArray());                 
                        constraintsblock.Clear();
                    }

        }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities});
            }

        /// <summary>
        /// Same as Application_RefKeyAvailable with the roles turned: the new parent group key is
        /// paired with every known application key and group type key. It is also called from
        /// HandleConstraints for each group that has sub-groups, so the walk down the group tree
        /// nests here.
        /// </summary>
        public void UpperRefKeyAvailable(string _ParentID)
             {
            
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities});

                var constraintsblock = new List<UserGroupSetConstraints>();

                var UpperRefKey = new ForeignKeyData<string> 
                { KeyValue = _ParentID };

                // The parent key is kept, so a later application or type key also reaches the
                // sub-groups of this parent.
                UpperRefKeys.Add(UpperRefKey);

                #region Index the Constraints
                Dictionary<string, UserGroupSetConstraints> ConstraintIndex = null;

                if (CurrAvailableCcs != null)
                {
                    ConstraintIndex = new Dictionary<string, UserGroupSetConstraints>();

                    foreach (var ccs in CurrAvailableCcs)
                        {
                            ConstraintIndex.Add(ccs.CacheKey, ccs);
                        }
                 }
                 #endregion Index the Constraints

                 UserGroupSetConstraints cs = null;

                 ForeignKeyData<string>[] fksApplication_Ref;

                 if (CurrAvailableCcs == null)
                    fksApplication_Ref = Application_RefKeys.ToArray();
                 else
                    fksApplication_Ref = Application_RefKeys.Where( d=> CurrAvailableCcs.Where(
                                                        x=>x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

                 ForeignKeyData<int>[] fksUserGroupTypeRef;

                 if (CurrAvailableCcs == null)
                    fksUserGroupTypeRef = UserGroupTypeRefKeys.ToArray();
                 else
                    fksUserGroupTypeRef = UserGroupTypeRefKeys.Where( d=> CurrAvailableCcs.Where(
                                                        x=>x.GroupTypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
                        
            foreach(var fk1 in fksApplication_Ref)
            foreach(var fk2 in fksUserGroupTypeRef)
                {
                UserGroupSetConstraints constraints = new UserGroupSetConstraints 
                    { 
                    ApplicationIDWrap = fk1, 
                    GroupTypeIDWrap = fk2, 
                    ParentIDWrap = UpperRefKey
                    };

                if (ConstraintIndex == null)
                    {
                    constraintsblock.Add(constraints);

                    if (constraintsblock.Count >= OpContext.FKSetBlockSize  )
                        {
                            HandleConstraintBlock("[[UpperRefKeyAvailable]]", constraintsblock.ToArray());
                            constraintsblock.Clear();

                    }
                }
                else
                    {
                    if (ConstraintIndex.TryGetValue(constraints.CacheKey,out cs))
                            HandleConstraints("[[UpperRefKeyAvailable]]", cs);
                    }
                }

                if (ConstraintIndex == null)
                    {
                        if (constraintsblock.Count > 0 ){
                        HandleConstraintBlock("[[UpperRefKeyAvailable]]", constraintsblock.ToArray());                 
                        constraintsblock.Clear();
                    }

        }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities});
            }

        /// <summary>
        /// Same pattern for a new group type key, which is paired with every known application key
        /// and parent key, including the seeded null parent.
        /// </summary>
        public void UserGroupTypeRefKeyAvailable(int _GroupTypeID)
             {
            
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities});

                var constraintsblock = new List<UserGroupSetConstraints>();

                var UserGroupTypeRefKey = new ForeignKeyData<int> 
                { KeyValue = _GroupTypeID };

                // Kept so that later application or parent keys combine with this type.
                UserGroupTypeRefKeys.Add(UserGroupTypeRefKey);

                #region Index the Constraints
                Dictionary<string, UserGroupSetConstraints> ConstraintIndex = null;

                if (CurrAvailableCcs != null)
                {
                    ConstraintIndex = new Dictionary<string, UserGroupSetConstraints>();

                    foreach (var ccs in CurrAvailableCcs)
                        {
                            ConstraintIndex.Add(ccs.CacheKey, ccs);
                        }
                 }
                 #endregion Index the Constraints

                 UserGroupSetConstraints cs = null;

                 ForeignKeyData<string>[] fksApplication_Ref;

                 if (CurrAvailableCcs == null)
                    fksApplication_Ref = Application_RefKeys.ToArray();
                 else
                    fksApplication_Ref = Application_RefKeys.Where( d=> CurrAvailableCcs.Where(
                                                        x=>x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

                 ForeignKeyData<string>[] fksUpperRef;

                 if (CurrAvailableCcs == null)
                    fksUpperRef = UpperRefKeys.ToArray();
                 else
                    fksUpperRef = UpperRefKeys.Where( d=> CurrAvailableCcs.Where(
                                                        x=>x.ParentIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
                        
            foreach(var fk1 in fksApplication_Ref)
            foreach(var fk2 in fksUpperRef)
                {
                UserGroupSetConstraints constraints = new UserGroupSetConstraints 
                    { 
                    ApplicationIDWrap = fk1, 
                    GroupTypeIDWrap = UserGroupTypeRefKey, 
                    ParentIDWrap = fk2
                    };

                if (ConstraintIndex == null)
                    {
                    constraintsblock.Add(constraints);

                    if (constraintsblock.Count >= OpContext.FKSetBlockSize  )
                        {
                            HandleConstraintBlock("[[UserGroupTypeRefKeyAvailable]]", constraintsblock.ToArray());
                            constraintsblock.Clear();

                    }
                }
                else
                    {
                    if (ConstraintIndex.TryGetValue(constraints.CacheKey,out cs))
                            HandleConstraints("[[UserGroupTypeRefKeyAvailable]]", cs);
                    }
                }

                if (ConstraintIndex == null)
                    {
                        if (constraintsblock.Count > 0 ){
                        HandleConstraintBlock("[[UserGroupTypeRefKeyAvailable]]", constraintsblock.ToArray());                 
                        constraintsblock.Clear();
                    }

        }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities});
            }

        #endregion Parents

        #endregion Relationship Properties

        /// <summary>
        /// Asks the service which of the given combinations have groups and how many, then handles
        /// each one that does. The returned FkeysIndex values point into fkeyslist, and the count
        /// is written onto that constraint before it is handled.
        /// </summary>
        private void HandleConstraintBlock(string name, UserGroupSetConstraints[] fkeyslist)
        {
            var query = getBaseQueryExpr();
            // Here CurrFilter replaces the filter tokens, unlike PagedEntityEnum, which appends it
            // to the key test.
            if (CurrFilter != null && CurrFilter.Count > 0)
                query.FilterTks = CurrFilter;
            var fkeycounts = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, query);

            // Reports Idle when none of the combinations has any groups.
            if (fkeycounts.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });

                return;
            }

            foreach (var fkni in fkeycounts)
            {
                var foreignKeys = fkeyslist[fkni.FkeysIndex];
                foreignKeys.ItemCount = fkni.ItemCount;
                HandleConstraints(name, foreignKeys);

            }


        }

         /// <summary>
         /// Fetches the groups of one combination and passes each to the visitor's entity
         /// processor, updating progress as it goes. For each group it also wakes the child runners
         /// that have rows under it. The ItemCount on the constraint passed in decides the fetch
         /// path and the load count.
         /// </summary>
         private void HandleConstraints(string name, UserGroupSetConstraints constraints)
            {
            IEnumerable<UserGroup> entities;

            LogConstraintQuery(name, constraints.ItemCount, constraints);

            // More than DataEntityBlockSize groups, for example 120 against 50, go through the
            // paged enumerator; otherwise a single query fetches them all.
            if (constraints.ItemCount > DataEntityBlockSize)
                entities = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                var query = getBaseQueryExpr();

                if (CurrFilter != null && CurrFilter.Count > 0)
                    query.FilterTks = CurrFilter;

                entities = repo.ConstraintQuery(cntx, _set, constraints, query);
                Debug.Assert(constraints.ItemCount == entities.Count());
                // In this branch, loading is counted at once from ItemCount, since all items
                // arrive in one call.
                LoadedEntities += constraints.ItemCount;
                double loadPercent = (100.0 * LoadedEntities / TotalEntities);
                // For example, with a threshold of 5 and 24 last reported: 30 fires, 28 does not,
                // and 20 fires because it dropped below.
                if ((loadPercent < prev_loadpercent) ||
                    (loadPercent - prev_loadpercent) > percent_threshold
                    || LoadedEntities == TotalEntities)
                    {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.UserGroup, IsLoadEvent = true, DonePercent = loadPercent });
                    prev_loadpercent = loadPercent;
                }


            }

            foreach(var item in entities)
                {
                // Without an entity processor, groups are only counted and used to wake child
                // runners.
                if (OpContext.EntityProc != null)
                    {
                    // Normalize internal item state
                item.NormalizeValues();


                	// BuildDependOns and LoadDelayLoads are passed as callbacks for the processor
                	// to invoke on the group.
                	OpContext.EntityProc.Process(item, e=>BuildDependOns(e), e=>LoadDelayLoads(e));

                }

                // Process children

                ProcessedEntities = ProcessedEntities + 1;
                // For example, 45 processed out of 300 gives 15; an event fires on a drop, on a
                // rise above the threshold, or once LoadedEntities reaches TotalEntities.
                double percent = (100.0 * ProcessedEntities / TotalEntities);
                if (percent < prev_percent
                        || (percent - prev_percent) > percent_threshold
                        || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.UserGroup, DonePercent = percent });
                    prev_percent = percent;
                }

                    // Each child relation is materialized for this group, and when it has any rows
                    // the child runner is told that this group's ID is available, so it can query
                    // rows under it.
                    var announcements = repo.MaterializeAnnouncements(cntx, item);
                    if (AnnouncementEnum.GetEntityCount(announcements) > 0)
                    AnnouncementEnum.UserGroupRefKeyAvailable(item.ID);

                    var eventCalendars = repo.MaterializeEventCalendars(cntx, item);
                    if (EventCalendarEnum.GetEntityCount(eventCalendars) > 0)
                    EventCalendarEnum.UserGroupRefKeyAvailable(item.ID);

                    var shortMessages = repo.MaterializeShortMessages(cntx, item);
                    if (ShortMessageEnum.GetEntityCount(shortMessages) > 0)
                    ShortMessageEnum.UserGroupRefKeyAvailable(item.ID);

                    var userGroupAdminRoles = repo.MaterializeUserGroupAdminRoles(cntx, item);
                    if (UserGroupAdminRoleEnum.GetEntityCount(userGroupAdminRoles) > 0)
                    UserGroupAdminRoleEnum.UserGroupRefKeyAvailable(item.ID);

                    var userGroupMembers = repo.MaterializeUserGroupMembers(cntx, item);
                    if (UserGroupMemberEnum.GetEntityCount(userGroupMembers) > 0)
                    UserGroupMemberEnum.UserGroupRefKeyAvailable(item.ID);

                    // Sub-groups go back through UpperRefKeyAvailable on this runner, which
                    // processes them before this loop moves to the next group, walking the tree
                    // depth first.
                    var subGroups = repo.MaterializeUserGroups(cntx, item);
                    if (UserGroupEnum.GetEntityCount(subGroups) > 0)
                    UserGroupEnum.UpperRefKeyAvailable(item.ID);

                }

            }

        /// <summary>
        /// Writes one info line per combination; the key wrappers are concatenated directly, so
        /// their text comes from ForeignKeyData's ToString.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, UserGroupSetConstraints fkeys)
            {
            log.Info(name + ", " + itemCount +
                " found under condition (ApplicationID = " + 
                fkeys.ApplicationIDWrap + 
                ", GroupTypeID = " + 
                fkeys.GroupTypeIDWrap + 
                ", ParentID = " + 
                fkeys.ParentIDWrap + 
                ")");
             }


        #region Query Entity Count 

        /// <summary>
        /// Reads the key combinations that have groups, following NextPageId page by page with
        /// RelationPageSize entries per request, and stores them in CurrAvailableCcs for the
        /// key-available methods. Returns the AllCounts value of the first page.
        /// </summary>
        public long GetEntityCount(UserGroupSet set)
        {
            // The passed set's EntityCount is set to this runner's TotalEntities before the query.
            set.EntityCount = TotalEntities;
            var query = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                query.FilterTks = CurrFilter;
            var constraintSet = repo.QuerySetConstraints(cntx, set, query, OpContext.RelationPageSize, null);

            String NextPageId = constraintSet.NextPageId;
            // A single page is used as returned; otherwise pages are gathered until NextPageId
            // comes back null.
            if (NextPageId == null)
                CurrAvailableCcs = constraintSet.AvailableOnes;
            else
            {
                var constraintList = new List<UserGroupSetConstraints>(constraintSet.AvailableOnes);
                while (NextPageId != null)
                {
                    var nextConstraintSet = repo.QuerySetConstraints(cntx, set, query, OpContext.RelationPageSize, NextPageId);
                    NextPageId = nextConstraintSet.NextPageId;

                    constraintList.AddRange(nextConstraintSet.AvailableOnes);

                }

                CurrAvailableCcs = constraintList.ToArray();
            }

            return constraintSet.AllCounts;
        }

        #endregion Query Entity Count

        public void InitSetSummary()
        {

            var query = getBaseQueryExpr();

            if (CurrFilter != null && CurrFilter.Count > 0)
                query.FilterTks = CurrFilter;

            // Assigning through the setter also adds the change to the visitor's TotalEntities;
            // the query uses CurrFilter as a replacement filter.
            TotalEntities =  repo.QueryEntityCount(cntx, _set, query);
            
        }

        /// <summary>
        /// Reports the start state, then summarizes and starts each child runner in turn. Repeated
        /// calls do nothing until InitDependencies runs again.
        /// </summary>
        public void StartProcess()
        {

            if (_StartVisited)
                return;

            _StartVisited = true;

            // With no groups, both processing and loading are reported as 100 percent at once.
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
            else
                {
                OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.UserGroup, IsLoadEvent = false, DonePercent = 100 });
                OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.UserGroup, IsLoadEvent = true, DonePercent = 100 });
            }

            // Start Children

            AnnouncementEnum.InitSetSummary();
            AnnouncementEnum.StartProcess();

            EventCalendarEnum.InitSetSummary();
            EventCalendarEnum.StartProcess();

            ShortMessageEnum.InitSetSummary();
            ShortMessageEnum.StartProcess();

            UserGroupAdminRoleEnum.InitSetSummary();
            UserGroupAdminRoleEnum.StartProcess();

            UserGroupMemberEnum.InitSetSummary();
            UserGroupMemberEnum.StartProcess();


            // Returns to Idle; groups are processed later, when keys arrive through the
            // key-available methods.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent{SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities});
        }

        /// <summary>
        /// Reports Done when every counted group was processed and Partial otherwise, then resets
        /// this runner's counters and drops the proxy.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserGroup, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities });

            // Mirroring is turned off so that the counter resets below leave the visitor's totals
            // intact, and it is turned back on afterwards.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;

            // InitDependencies must run again before any further query, since each query method
            // calls repo.
            repo = null;
            _updateContextState = true;
        }
    }
 

}
