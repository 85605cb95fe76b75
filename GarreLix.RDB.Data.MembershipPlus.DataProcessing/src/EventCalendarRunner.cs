/*
 * Streams EventCalendar records from a remote data service and hands each one to the shared entity
 * processor on OpContext, keeping load and processing counts and raising progress and state
 * events. Records are reached through foreign-key combinations: StartProcess covers those whose
 * five foreign keys are all null, and each ...KeyAvailable method, called when a new value of one
 * key becomes known, queries the combinations of that value with the values already collected for
 * the other four keys. Matches are read either in one query or through PagedEntityEnum's lazy
 * page-block iterator. Each processed record is then offered to the two child runners so their own
 * rows can be queried. InitDependencies must run first, InitSetSummary sets the total that every
 * percentage divides by, GetEntityCount can narrow the work to combinations the service reports as
 * present, and SummarizeState closes the run and resets local counters.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    internal class EventCalendarRunner : IDataSetRunner 
    {
        /// <summary>
        /// One logger shared by every instance; LogConstraintQuery and StartProcess write through
        /// it.
        /// </summary>
        static ILog log = LogManager.GetLogger(typeof(EventCalendarRunner));
        /// <summary>
        /// Item-count threshold. A combination with more matches than this is read through
        /// PagedEntityEnum, which also uses it as the page size. With 50, a combination of 120
        /// items is paged, and one of 40 comes back from a single ConstraintQuery.
        /// </summary>
        private int _dataEntityBlockSize = 50;
 
        /// <summary>
        /// ATT: Queried items block size ( to meet query resource contraints ) 
        /// </summary>
	    public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        #region Context State & States
       
        /// <summary>
        /// Local counters mirrored into OpContext by the property setters below. The shared
        /// counters sum all runners, so only the differences are pushed to them.
        /// </summary>
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        /// <summary>
        /// When false, the setters change only the local values. SummarizeState clears it while
        /// zeroing the counters, so the shared totals keep this runner's contribution.
        /// </summary>
        private bool _updateContextState = true;

         /// <summary>
         /// The setter pushes the difference to OpContext even when it is zero. Going from 0 to 120
         /// adds 120, and a later change from 120 to 150 adds 30, so the shared total holds this
         /// runner's latest count exactly once.
         /// </summary>
         public long TotalEntities
        {
            get { return _totalEntities; }
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities += value - _totalEntities;
                _totalEntities = value;

            }
        }
        /// <summary>
        /// Unlike TotalEntities, an unchanged value is ignored. Raising the count from 50 to 80
        /// adds 30 to OpContext.LoadedEntities.
        /// </summary>
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += value - _loadedEntities;
                    _loadedEntities = value;
                }
            }
        }
        /// <summary>
        /// Follows the same difference rule as LoadedEntities. HandleConstraints and StartProcess
        /// add one for each record handed to the processor, and SummarizeState compares the result
        /// with TotalEntities to choose Done or Partial.
        /// </summary>
        public long ProcessedEntities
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

        /// <summary>
        /// Shared visitor that supplies the service binding, the processor, block sizes, the
        /// filter, progress events and the other runners. Only InitDependencies sets it, so
        /// InitDependencies must run before any other member touches it.
        /// </summary>
        public MembershipPlusVisitor OpContext { get; private set; }
        /// <summary>
        /// One set descriptor is reused for every query, and PagedEntityEnum writes its page sizes
        /// before each paged read.
        /// </summary>
        private EventCalendarSet _set = new EventCalendarSet();
        /// <summary>
        /// The filter lives on OpContext, so reading or assigning it here also affects other code
        /// that uses EventCalendarFilter. A null or empty list means the queries built below carry
        /// no extra filter.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get { return OpContext.EventCalendarFilter; }
            set { OpContext.EventCalendarFilter = value; }
        }
        #endregion

        #region Accessors & Services
        /// <summary>
        /// Service proxy created by InitDependencies and set to null by SummarizeState. After a
        /// summary, InitDependencies must run again before any member can query.
        /// </summary>
        public EventCalendarServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }
        
        /// <summary>
        /// Last percentages reported for loading and for processing. A new event fires only when
        /// the current value rises more than percent_threshold above these, falls below them, or
        /// the load reaches the total.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        private double percent_threshold { get { return OpContext.PercentageQuanta; } }

       
        /// <summary>
        /// Lets StartProcess run once per InitDependencies; a second call returns immediately.
        /// </summary>
        private bool _StartVisited = false;

        /// <summary>
        /// Known values for each foreign key, grown by the matching ...KeyAvailable method.
        /// InitDependencies seeds each list with a null key, so the combinations also cover rows
        /// where that key is null. Values are not checked for duplicates: passing the same value
        /// twice adds it twice and queries its combinations again.
        /// </summary>
        private List<ForeignKeyData<string>> Application_RefKeys { get; set; }
        private List<ForeignKeyData<int?>> EventTypeRefKeys { get; set; }
        private List<ForeignKeyData<string>> UserGroupRefKeys { get; set; }
        private List<ForeignKeyData<string>> User_UserIDKeys { get; set; }
        private List<ForeignKeyData<string>> User_CreatedUserIDKeys { get; set; }
        #endregion


#region Instance Methods

       
        /// <summary>
        /// ATT: Init instance with call context and initial data
        /// </summary>
        public void InitDependencies(CallContext ccntxt,MembershipPlusVisitor visitor,string baseAddress)
        {
            // Turned on before the counters are zeroed, so any nonzero local count is also
            // subtracted from OpContext's shared counts. Going from 40 to 0 adds -40.
            _updateContextState = true;

            cntx = ccntxt;

            this.OpContext = visitor;

            // The binding comes from the shared visitor, so every runner using it connects the
            // same way.
            var binding = OpContext.GetServiceBinding();
            // Trailing slashes on baseAddress are trimmed, so a base with or without a final '/'
            // gets exactly one slash before 'Services'.
            var endpoint = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/EventCalendarSet2.svc");

            repo = new EventCalendarServiceProxy( binding, endpoint);
            #region  Progress Init State
            // TotalEntities is not reset here; it keeps its value until InitSetSummary sets it
            // again.
            LoadedEntities = 0;
            ProcessedEntities = 0;

            prev_percent = 0;
            prev_loadpercent = 0;
            // Clearing the flag lets StartProcess run again for this initialization.
            _StartVisited = false;
            #endregion

            #region  Foreign Keys Init State
            // Each list starts with one null key. The first KeyAvailable call for another key type
            // therefore pairs its value with rows where this key is null.
            this.Application_RefKeys = new List<ForeignKeyData<string>>();
            this.Application_RefKeys.Add(new ForeignKeyData<string>() { KeyValue = null});


            this.EventTypeRefKeys = new List<ForeignKeyData<int?>>();
            this.EventTypeRefKeys.Add(new ForeignKeyData<int?>() { KeyValue = null});


            this.UserGroupRefKeys = new List<ForeignKeyData<string>>();
            this.UserGroupRefKeys.Add(new ForeignKeyData<string>() { KeyValue = null});


            this.User_UserIDKeys = new List<ForeignKeyData<string>>();
            this.User_UserIDKeys.Add(new ForeignKeyData<string>() { KeyValue = null});


            this.User_CreatedUserIDKeys = new List<ForeignKeyData<string>>();
            this.User_CreatedUserIDKeys.Add(new ForeignKeyData<string>() { KeyValue = null});


            #endregion
            
 
            // The child runners share this context and endpoint base. StartProcess starts them,
            // and HandleConstraints and StartProcess feed them record IDs as keys.
            EventCalendarShareCircleEnum.InitDependencies(ccntxt,visitor, baseAddress);

            NotificationTaskScheduleEnum.InitDependencies(ccntxt,visitor, baseAddress);

            // Reports the set as Idle with the current total. Until InitSetSummary runs, that
            // total is still zero or the value from the previous run.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        #region DelayLoad  & Typeref Related Methods

        /// <summary>
        /// Every query is ordered by ID ascending, so pages and blocks follow one fixed order.
        /// Callers that have a user filter replace FilterTks outright with CurrFilter.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var expr = new QueryExpresion();
            expr.OrderTks = new List<QToken>();
            expr.FilterTks = new List<QToken>();
            expr.OrderTks.Add(new QToken() { TkName = "ID" });
            expr.OrderTks.Add(new QToken() { TkName = "asc" });
            return expr;
        }

        /// <summary>
        /// Lazy iterator: no service call happens until the caller starts enumerating.
        /// LoadedEntities and load progress advance page by page as items are pulled. The total
        /// parameter is not read; progress uses TotalEntities instead.
        /// </summary>
        private IEnumerable<EventCalendar> PagedEntityEnum(CallContext cntx, EventCalendarSetConstraints constraints, long total)
        {
            var expr = getBaseQueryExpr();

            // Without a user filter, the tokens form a plain conjunction over all five foreign
            // keys, for example ApplicationID == "a" && CreatedUserID is null && EventTypeID == 7
            // && GroupID is null && UserID is null. String keys are quoted; EventTypeID is numeric
            // and is not.
            if( CurrFilter == null || CurrFilter.Count == 0 )
            {
                expr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                if (constraints.ApplicationIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "CreatedUserID" });
                if (constraints.CreatedUserIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.CreatedUserIDWrap.KeyValue + "\"" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "EventTypeID" });
                if (constraints.EventTypeIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = constraints.EventTypeIDWrap.KeyValue + "" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "GroupID" });
                if (constraints.GroupIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.GroupIDWrap.KeyValue + "\"" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "UserID" });
                if (constraints.UserIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
                }
            }
            else
            {
                // With a user filter, the same five-key conjunction is wrapped in parentheses and
                // ANDed with the parenthesized filter tokens. This keeps the filter's own
                // operators from binding to the key conditions.
                expr.FilterTks.Add(new QToken() { TkName = "(" });
                expr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                if (constraints.ApplicationIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "CreatedUserID" });
                if (constraints.CreatedUserIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.CreatedUserIDWrap.KeyValue + "\"" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "EventTypeID" });
                if (constraints.EventTypeIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = constraints.EventTypeIDWrap.KeyValue + "" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "GroupID" });
                if (constraints.GroupIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.GroupIDWrap.KeyValue + "\"" });
                }
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "UserID" });
                if (constraints.UserIDWrap.KeyValue == null)
                    expr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expr.FilterTks.Add(new QToken() { TkName = "==" });
                    expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
                }
                expr.FilterTks.Add(new QToken() { TkName = ")" });

                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "(" });
                expr.FilterTks.AddRange(CurrFilter);
                expr.FilterTks.Add(new QToken() { TkName = ")" });
            }

            // Pages hold DataEntityBlockSize items and a block holds 10 pages, so with the default
            // of 50 one block covers up to 500 items.
            _set.PageSize_ = this.DataEntityBlockSize;
            _set.PageBlockSize = 10;

            
            EventCalendarPage opage = null;
           
            // The first block is requested with a null position, from the start of the ordered
            // set.
            EventCalendarPageBlock opageBlock = repo.NextPageBlock(cntx, _set, expr, null);
            while (true)
            {
                for (int p = 0; p < opageBlock.Pages.Length; p++)
                {
                    var page = opageBlock.Pages[p];
                    
                    // The first page of a block is skipped without fetching items when its
                    // LastItem is null.
                    if (p == 0 && page.LastItem == null)
                        continue;
                    
                    // Items are fetched after the last item of the previously read page, or with
                    // null for the first page read. opage survives across blocks, so this position
                    // carries over from one block to the next.
                    page.Items = repo.GetPageItems(cntx,_set, expr,opage==null ? null : (opage.Items[opage.Items.Count - 1])).ToList();
                    LoadedEntities += page.Items.Count;

                    // Handle progress:
                    var cperc = 100.0 * LoadedEntities / TotalEntities;
                    // Example: with a threshold of 5, a total of 400 and a previous value of 10%,
                    // loading 64 items gives 16%, which is 6 above the previous value, so an event
                    // fires and the previous value becomes 16. Reaching the total always fires an
                    // event.
                    if (cperc - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.EventCalendar, IsLoadEvent = true, DonePercent = cperc });
                        prev_loadpercent = cperc;
                    }

                    foreach (var ojt in page.Items)
                    {
                        yield return ojt;
                    }

                    // Kept as the position for both the next page request and the next block
                    // request.
                    opage = page;
                }
                if (opageBlock.IsLastBlock)
                    break;
                // The next block starts after the last item of the last page read.
                opageBlock = repo.NextPageBlock(cntx, _set, expr, opage.Items[opage.Items.Count - 1]);
                // A null or empty block also ends the enumeration, even when the previous block
                // was not marked as the last.
                if (opageBlock == null || opageBlock.Pages.Length == 0)
                    break;

                // Debug-only check that a block holds as many pages as its BlockCount states.
                Debug.Assert(opageBlock.Pages.Length == opageBlock.BlockCount);
            }
        }

        /// <summary>
        /// Fills each reference property from its foreign key, and skips the service when the key
        /// is null. Each loaded reference is normalized, that type's runner on OpContext fills the
        /// reference's own references, and the reference is flagged as changed. HandleConstraints
        /// passes this method to EntityProc.Process as the dependency callback.
        /// </summary>
        internal void BuildDependOns(EventCalendar item)
        {
            #region typeref Application_Ref
            item.Application_Ref = (item.ApplicationID == null) ? null : repo.MaterializeApplication_Ref(cntx, item);
            if(item.Application_Ref != null)
            { 
            item.Application_Ref.NormalizeValues();
            OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
            item.Application_Ref.IsEntityChanged= true;
            }
            #endregion
                
            #region typeref EventTypeRef
            item.EventTypeRef = (item.EventTypeID == null) ? null : repo.MaterializeEventTypeRef(cntx, item);
            if(item.EventTypeRef != null)
            { 
            item.EventTypeRef.NormalizeValues();
            OpContext.EventTypeEnum.BuildDependOns(item.EventTypeRef);
            item.EventTypeRef.IsEntityChanged= true;
            }
            #endregion
                
            #region typeref UserGroupRef
            item.UserGroupRef = (item.GroupID == null) ? null : repo.MaterializeUserGroupRef(cntx, item);
            if(item.UserGroupRef != null)
            { 
            // The user-group reference is the only one whose delay-loaded fields are loaded here,
            // before it is normalized and its dependencies are built.
            OpContext.UserGroupEnum.LoadDelayLoads(item.UserGroupRef);
            item.UserGroupRef.NormalizeValues();
            OpContext.UserGroupEnum.BuildDependOns(item.UserGroupRef);
            item.UserGroupRef.IsEntityChanged= true;
            }
            #endregion
                
            #region typeref User_UserID
            item.User_UserID = (item.UserID == null) ? null : repo.MaterializeUser_UserID(cntx, item);
            if(item.User_UserID != null)
            { 
            item.User_UserID.NormalizeValues();
            // Both user references, by UserID and by CreatedUserID, go through the same UserEnum
            // runner.
            OpContext.UserEnum.BuildDependOns(item.User_UserID);
            item.User_UserID.IsEntityChanged= true;
            }
            #endregion
                
            #region typeref User_CreatedUserID
            item.User_CreatedUserID = (item.CreatedUserID == null) ? null : repo.MaterializeUser_CreatedUserID(cntx, item);
            if(item.User_CreatedUserID != null)
            { 
            item.User_CreatedUserID.NormalizeValues();
            OpContext.UserEnum.BuildDependOns(item.User_CreatedUserID);
            item.User_CreatedUserID.IsEntityChanged= true;
            }
            #endregion
                
 
        }

        /// <summary>
        /// Loads Description on demand. The loaded flag makes a later call for the same item skip
        /// the service.
        /// </summary>
        internal void LoadDelayLoads(EventCalendar item)
        {
            
            #region delayload Description
            if (!item.IsDescriptionLoaded)
            {
                item.Description = repo.LoadEntityDescription(cntx, item.ID);
                item.IsDescriptionLoaded = true;
            }
            #endregion
 
        }


        #region Foreign Key Related Methods ( Partial )

        /// <summary>
        /// Called when a new ApplicationID becomes known. It adds the value to Application_RefKeys
        /// and combines it with every value in the other four key lists. Without CurrAvailableCcs,
        /// the combinations go to the service in blocks of OpContext.FKSetBlockSize. With it, only
        /// combinations whose CacheKey appears in that list are handled, each with its own query.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
            
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });


            List<EventCalendarSetConstraints> ccallist = new List<EventCalendarSetConstraints>();
            var Application_RefKey = new ForeignKeyData<string>() { KeyValue = _ApplicationID };
            this.Application_RefKeys.Add(Application_RefKey);

            // Dictionary.Add throws on a repeated CacheKey, so the entries in CurrAvailableCcs
            // must have distinct keys.
            Dictionary<string, EventCalendarSetConstraints> acomp = null;
            if (CurrAvailableCcs != null)
            {
                acomp = new Dictionary<string, EventCalendarSetConstraints>();
                foreach(var ccons in CurrAvailableCcs) acomp.Add(ccons.CacheKey,ccons);
            }

            EventCalendarSetConstraints vcache;

            // With CurrAvailableCcs, each other key list is narrowed to values that appear in at
            // least one available combination. This shrinks the cross product before any lookup.
            var eventTypeKeys = (CurrAvailableCcs == null) ? this.EventTypeRefKeys.ToArray() : this.EventTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.EventTypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userGroupKeys = (CurrAvailableCcs == null) ? this.UserGroupRefKeys.ToArray() : this.UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userIdKeys = (CurrAvailableCcs == null) ? this.User_UserIDKeys.ToArray() : this.User_UserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var createdUserIdKeys = (CurrAvailableCcs == null) ? this.User_CreatedUserIDKeys.ToArray() : this.User_CreatedUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.CreatedUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            // The number of combinations is the product of the four list lengths. For example, 2
            // event types, 3 groups, 1 user and 2 creators give 12 combinations, each with the new
            // ApplicationID.
            foreach (var eventTypeKey in eventTypeKeys)
            {
            foreach (var userGroupKey in userGroupKeys)
            {
            foreach (var userIdKey in userIdKeys)
            {
            foreach (var createdUserIdKey in createdUserIdKeys)
            {
              
                    var key = new EventCalendarSetConstraints() { ApplicationIDWrap = Application_RefKey, CreatedUserIDWrap = createdUserIdKey, EventTypeIDWrap = eventTypeKey, GroupIDWrap = userGroupKey, UserIDWrap = userIdKey};
                    
                    if (acomp == null)
                    {
                        ccallist.Add(key);

                        // Example with FKSetBlockSize 5 and 12 combinations: two full blocks of 5
                        // are sent inside the loops, and the remaining 2 are sent after them.
                        if (ccallist.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[Application_RefKeyAvailable]]",ccallist.ToArray());
                            ccallist.Clear();
                        }
                   
                    }
                    else
                    {
                         // Handles the stored entry from CurrAvailableCcs rather than the new key
                         // object. Combinations absent from that list are skipped without a query.
                         if(acomp.TryGetValue(key.CacheKey,out vcache))
                            HandleConstraints("[[Application_RefKeyAvailable]]",vcache);
                    } 
            }}}}

            // Sends the partial block left over after the loops; nothing is sent when the list is
            // empty.
            if (acomp == null)
            {
                if (ccallist.Count > 0)
                {
                    HandleConstraintBlock("[[Application_RefKeyAvailable]]", ccallist.ToArray());
                    ccallist.Clear();
                }
            }
            // The Processing and Idle events around this method bracket each key event for
            // listeners.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar,ProcState = EntitySetProcState.Idle, TotalItems=TotalEntities});
        }
        
                
        /// <summary>
        /// Same flow as Application_RefKeyAvailable, with the new EventTypeID held fixed and the
        /// other four key lists combined around it.
        /// </summary>
        public void EventTypeRefKeyAvailable(int _EventTypeID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });


            List<EventCalendarSetConstraints> ccallist = new List<EventCalendarSetConstraints>();
            var EventTypeRefKey = new ForeignKeyData<int?>() { KeyValue = _EventTypeID };
            this.EventTypeRefKeys.Add(EventTypeRefKey);

            Dictionary<string, EventCalendarSetConstraints> acomp = null;
            if (CurrAvailableCcs != null)
            {
                acomp = new Dictionary<string, EventCalendarSetConstraints>();
                foreach(var ccons in CurrAvailableCcs) acomp.Add(ccons.CacheKey,ccons);
            }

            EventCalendarSetConstraints vcache;

            var applicationKeys = (CurrAvailableCcs == null) ? this.Application_RefKeys.ToArray() : this.Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userGroupKeys = (CurrAvailableCcs == null) ? this.UserGroupRefKeys.ToArray() : this.UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userIdKeys = (CurrAvailableCcs == null) ? this.User_UserIDKeys.ToArray() : this.User_UserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var createdUserIdKeys = (CurrAvailableCcs == null) ? this.User_CreatedUserIDKeys.ToArray() : this.User_CreatedUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.CreatedUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            // Four nested loops over the other keys; the new EventTypeRefKey is placed in every
            // combination.
            foreach (var applicationKey in applicationKeys)
            {
            foreach (var userGroupKey in userGroupKeys)
            {
            foreach (var userIdKey in userIdKeys)
            {
            foreach (var createdUserIdKey in createdUserIdKeys)
            {
              
                    var key = new EventCalendarSetConstraints() { ApplicationIDWrap = applicationKey, CreatedUserIDWrap = createdUserIdKey, EventTypeIDWrap = EventTypeRefKey, GroupIDWrap = userGroupKey, UserIDWrap = userIdKey};
                    
                    if (acomp == null)
                    {
                        ccallist.Add(key);

                        if (ccallist.Count >= OpContext.FKSetBlockSize)
                        {
                            // Each full block is matched and processed before the loops continue,
                            // so records are handled while combinations are still being built.
                            HandleConstraintBlock("[[EventTypeRefKeyAvailable]]",ccallist.ToArray());
                            ccallist.Clear();
                        }
                   
                    }
                    else
                    {
                         if(acomp.TryGetValue(key.CacheKey,out vcache))
                            HandleConstraints("[[EventTypeRefKeyAvailable]]",vcache);
                    } 
            }}}}

            if (acomp == null)
            {
                if (ccallist.Count > 0)
                {
                    HandleConstraintBlock("[[EventTypeRefKeyAvailable]]", ccallist.ToArray());
                    ccallist.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar,ProcState = EntitySetProcState.Idle, TotalItems=TotalEntities});
        }
        
                
        /// <summary>
        /// Same flow as Application_RefKeyAvailable, with the new GroupID held fixed in every
        /// combination.
        /// </summary>
        public void UserGroupRefKeyAvailable(string _GroupID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });


            List<EventCalendarSetConstraints> ccallist = new List<EventCalendarSetConstraints>();
            var UserGroupRefKey = new ForeignKeyData<string>() { KeyValue = _GroupID };
            this.UserGroupRefKeys.Add(UserGroupRefKey);

            Dictionary<string, EventCalendarSetConstraints> acomp = null;
            if (CurrAvailableCcs != null)
            {
                acomp = new Dictionary<string, EventCalendarSetConstraints>();
                foreach(var ccons in CurrAvailableCcs) acomp.Add(ccons.CacheKey,ccons);
            }

            EventCalendarSetConstraints vcache;

            var applicationKeys = (CurrAvailableCcs == null) ? this.Application_RefKeys.ToArray() : this.Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var eventTypeKeys = (CurrAvailableCcs == null) ? this.EventTypeRefKeys.ToArray() : this.EventTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.EventTypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userIdKeys = (CurrAvailableCcs == null) ? this.User_UserIDKeys.ToArray() : this.User_UserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var createdUserIdKeys = (CurrAvailableCcs == null) ? this.User_CreatedUserIDKeys.ToArray() : this.User_CreatedUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.CreatedUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var applicationKey in applicationKeys)
            {
            foreach (var eventTypeKey in eventTypeKeys)
            {
            foreach (var userIdKey in userIdKeys)
            {
            foreach (var createdUserIdKey in createdUserIdKeys)
            {
              
                    var key = new EventCalendarSetConstraints() { ApplicationIDWrap = applicationKey, CreatedUserIDWrap = createdUserIdKey, EventTypeIDWrap = eventTypeKey, GroupIDWrap = UserGroupRefKey, UserIDWrap = userIdKey};
                    
                    // Block mode is used only while GetEntityCount has not filled
                    // CurrAvailableCcs.
                    if (acomp == null)
                    {
                        ccallist.Add(key);

                        if (ccallist.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[UserGroupRefKeyAvailable]]",ccallist.ToArray());
                            ccallist.Clear();
                        }
                   
                    }
                    else
                    {
                         if(acomp.TryGetValue(key.CacheKey,out vcache))
                            HandleConstraints("[[UserGroupRefKeyAvailable]]",vcache);
                    } 
            }}}}

            if (acomp == null)
            {
                if (ccallist.Count > 0)
                {
                    HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", ccallist.ToArray());
                    ccallist.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar,ProcState = EntitySetProcState.Idle, TotalItems=TotalEntities});
        }
        
                
        /// <summary>
        /// Same flow as Application_RefKeyAvailable, with the new UserID held fixed in every
        /// combination.
        /// </summary>
        public void User_UserIDKeyAvailable(string _UserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });


            List<EventCalendarSetConstraints> ccallist = new List<EventCalendarSetConstraints>();
            var User_UserIDKey = new ForeignKeyData<string>() { KeyValue = _UserID };
            this.User_UserIDKeys.Add(User_UserIDKey);

            Dictionary<string, EventCalendarSetConstraints> acomp = null;
            if (CurrAvailableCcs != null)
            {
                acomp = new Dictionary<string, EventCalendarSetConstraints>();
                foreach(var ccons in CurrAvailableCcs) acomp.Add(ccons.CacheKey,ccons);
            }

            EventCalendarSetConstraints vcache;

            var applicationKeys = (CurrAvailableCcs == null) ? this.Application_RefKeys.ToArray() : this.Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var eventTypeKeys = (CurrAvailableCcs == null) ? this.EventTypeRefKeys.ToArray() : this.EventTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.EventTypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userGroupKeys = (CurrAvailableCcs == null) ? this.UserGroupRefKeys.ToArray() : this.UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var createdUserIdKeys = (CurrAvailableCcs == null) ? this.User_CreatedUserIDKeys.ToArray() : this.User_CreatedUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.CreatedUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var applicationKey in applicationKeys)
            {
            foreach (var eventTypeKey in eventTypeKeys)
            {
            foreach (var userGroupKey in userGroupKeys)
            {
            foreach (var createdUserIdKey in createdUserIdKeys)
            {
              
                    var key = new EventCalendarSetConstraints() { ApplicationIDWrap = applicationKey, CreatedUserIDWrap = createdUserIdKey, EventTypeIDWrap = eventTypeKey, GroupIDWrap = userGroupKey, UserIDWrap = User_UserIDKey};
                    
                    if (acomp == null)
                    {
                        ccallist.Add(key);

                        if (ccallist.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[User_UserIDKeyAvailable]]",ccallist.ToArray());
                            ccallist.Clear();
                        }
                   
                    }
                    else
                    {
                         if(acomp.TryGetValue(key.CacheKey,out vcache))
                            HandleConstraints("[[User_UserIDKeyAvailable]]",vcache);
                    } 
            }}}}

            if (acomp == null)
            {
                if (ccallist.Count > 0)
                {
                    HandleConstraintBlock("[[User_UserIDKeyAvailable]]", ccallist.ToArray());
                    ccallist.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar,ProcState = EntitySetProcState.Idle, TotalItems=TotalEntities});
        }
        
                
        /// <summary>
        /// Same flow as Application_RefKeyAvailable, with the new CreatedUserID held fixed in every
        /// combination.
        /// </summary>
        public void User_CreatedUserIDKeyAvailable(string _CreatedUserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });


            List<EventCalendarSetConstraints> ccallist = new List<EventCalendarSetConstraints>();
            var User_CreatedUserIDKey = new ForeignKeyData<string>() { KeyValue = _CreatedUserID };
            this.User_CreatedUserIDKeys.Add(User_CreatedUserIDKey);

            Dictionary<string, EventCalendarSetConstraints> acomp = null;
            if (CurrAvailableCcs != null)
            {
                acomp = new Dictionary<string, EventCalendarSetConstraints>();
                foreach(var ccons in CurrAvailableCcs) acomp.Add(ccons.CacheKey,ccons);
            }

            EventCalendarSetConstraints vcache;

            var applicationKeys = (CurrAvailableCcs == null) ? this.Application_RefKeys.ToArray() : this.Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var eventTypeKeys = (CurrAvailableCcs == null) ? this.EventTypeRefKeys.ToArray() : this.EventTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.EventTypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userGroupKeys = (CurrAvailableCcs == null) ? this.UserGroupRefKeys.ToArray() : this.UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var userIdKeys = (CurrAvailableCcs == null) ? this.User_UserIDKeys.ToArray() : this.User_UserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var applicationKey in applicationKeys)
            {
            foreach (var eventTypeKey in eventTypeKeys)
            {
            foreach (var userGroupKey in userGroupKeys)
            {
            foreach (var userIdKey in userIdKeys)
            {
              
                    var key = new EventCalendarSetConstraints() { ApplicationIDWrap = applicationKey, CreatedUserIDWrap = User_CreatedUserIDKey, EventTypeIDWrap = eventTypeKey, GroupIDWrap = userGroupKey, UserIDWrap = userIdKey};
                    
                    if (acomp == null)
                    {
                        ccallist.Add(key);

                        if (ccallist.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[User_CreatedUserIDKeyAvailable]]",ccallist.ToArray());
                            ccallist.Clear();
                        }
                   
                    }
                    else
                    {
                         if(acomp.TryGetValue(key.CacheKey,out vcache))
                            HandleConstraints("[[User_CreatedUserIDKeyAvailable]]",vcache);
                    } 
            }}}}

            if (acomp == null)
            {
                if (ccallist.Count > 0)
                {
                    HandleConstraintBlock("[[User_CreatedUserIDKeyAvailable]]", ccallist.ToArray());
                    ccallist.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar,ProcState = EntitySetProcState.Idle, TotalItems=TotalEntities});
        }
        
        /// <summary>
        /// Combinations the service reported as present, filled by GetEntityCount. While it is
        /// null, the ...KeyAvailable methods send every combination for block matching.
        /// </summary>
        private EventCalendarSetConstraints[] CurrAvailableCcs = null;
        
        /// <summary>
        /// Asks the service which of the given combinations have matching records under the current
        /// filter. Each returned pointer names a combination by its index in fkeyslist and carries
        /// an item count, which is stored on that combination before its records are read and
        /// processed. When nothing matches, the set is reported as Idle.
        /// </summary>
        private void HandleConstraintBlock(string name, EventCalendarSetConstraints[] fkeyslist)
        {
            
            var expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks = CurrFilter;
            ConstraintsPtr[] counts = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, expr);
            if (counts.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
            }
            else
            {
                foreach (var ctup in counts)
                {
                    var matched = fkeyslist[ctup.FkeysIndex];
                    matched.ItemCount = ctup.ItemCount;
                    HandleConstraints(name,matched);
                        
                }
            }

        }

        /// <summary>
        /// Reads the records for one combination and processes them. Above DataEntityBlockSize they
        /// are paged lazily. Otherwise one ConstraintQuery returns them all, and the load count and
        /// progress are updated at once.
        /// </summary>
        private void HandleConstraints( string name, EventCalendarSetConstraints constraints )
        {

            
            
            IEnumerable<EventCalendar> ojlist;
            double cperc;
                            
            LogConstraintQuery(name,constraints.ItemCount, constraints);

            if (constraints.ItemCount > this.DataEntityBlockSize )
                ojlist = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                var expr = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    expr.FilterTks = CurrFilter;
                ojlist = repo.ConstraintQuery(cntx, _set, constraints, expr);
                
                // Debug-only check that the query returned exactly the counted number of items.
                Debug.Assert(constraints.ItemCount == ojlist.Count());
               
                // LoadedEntities grows by the reported ItemCount, not by the number of items
                // returned.
                LoadedEntities +=  constraints.ItemCount;

                // Handle progress:
                cperc = 100.0 * LoadedEntities / TotalEntities;
                // The cperc < prev_loadpercent test makes an event fire after the counters are
                // reset, when the percentage restarts below the last reported value.
                if (cperc < prev_loadpercent || cperc - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.EventCalendar, IsLoadEvent = true, DonePercent = cperc });
                    prev_loadpercent = cperc;
                }
            }

            foreach (var oj in ojlist)
            {
                // Without a processor, records are still counted and offered to the child runners.
                if (OpContext.EntityProc != null)
                {
                    oj.NormalizeValues();
                    // The processor receives callbacks that fill references and delay-loaded
                    // fields, so it decides whether those service calls happen.
                    OpContext.EntityProc.Process(oj, (e) => { BuildDependOns(e); },(e)=>{LoadDelayLoads(e);});
                    
                }
              

                ProcessedEntities += 1;
                cperc = 100.0 * ProcessedEntities / TotalEntities;
                // Example: with a threshold of 5, a total of 200 and a previous value of 20%, the
                // 51st record gives 25.5%, which is 5.5 above the previous value, so an event
                // fires.
                if (cperc < prev_percent || cperc - prev_percent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.EventCalendar, DonePercent = cperc });
                    prev_percent = cperc;
                }

                // The record's share circles and notification schedules are queried. When any
                // exist, the child runner receives this record's ID as a new key and reads its own
                // rows right away, nested inside this loop.
                var pEventCalendarShareCircle_SetList = repo.MaterializeEventCalendarShareCircles(cntx, oj);
                if (EventCalendarShareCircleEnum.GetEntityCount(pEventCalendarShareCircle_SetList) > 0)
                    EventCalendarShareCircleEnum.EventCalendarRefKeyAvailable(oj.ID);
                var pNotificationTaskSchedule_SetList = repo.MaterializeNotificationTaskSchedules(cntx, oj);
                if (NotificationTaskScheduleEnum.GetEntityCount(pNotificationTaskSchedule_SetList) > 0)
                    NotificationTaskScheduleEnum.EventCalendarRefKeyAvailable(oj.ID);
            }

        }

        /// <summary>
        /// Logs the caller tag, the item count and the five key wrappers in their string forms.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, EventCalendarSetConstraints fkeys )
        {
            log.Info(name+ ", "+itemCount +" found under condition (ApplicationID = "+fkeys.ApplicationIDWrap+", CreatedUserID = "+fkeys.CreatedUserIDWrap+", EventTypeID = "+fkeys.EventTypeIDWrap+", GroupID = "+fkeys.GroupIDWrap+", UserID = "+fkeys.UserIDWrap+")");
        }


        /// <summary>
        /// Sets the set's EntityCount to the current total, then pages through the service's list
        /// of foreign-key combinations RelationPageSize at a time until NextPageId is null. All
        /// pages are stored in CurrAvailableCcs. The returned count is AllCounts from the first
        /// page.
        /// </summary>
        public long GetEntityCount(EventCalendarSet set)
        {
            set.EntityCount = TotalEntities;
            var expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks = CurrFilter;
            var cr = repo.QuerySetConstraints(cntx, set, expr, OpContext.RelationPageSize, null);
            string pageId = cr.NextPageId;
            // With a single page, its array is used directly. With more pages, they are appended
            // in order into one list.
            if (pageId == null) 
                CurrAvailableCcs = cr.AvailableOnes;
            else
            {
                List<EventCalendarSetConstraints> apartsList = new List<EventCalendarSetConstraints>(cr.AvailableOnes);
                while( pageId != null)
                {
                    var cpCcr = repo.QuerySetConstraints(cntx, set, expr, OpContext.RelationPageSize, pageId);
                    pageId = cpCcr.NextPageId;
                    apartsList.AddRange(cpCcr.AvailableOnes);
                }
                CurrAvailableCcs = apartsList.ToArray();
            }
                

            return cr.AllCounts;
        }

        #endregion


        /// <summary>
        /// Queries the filtered record count and stores it as TotalEntities, which also pushes the
        /// difference into OpContext. Every percentage divides by this value, so it needs to run
        /// before StartProcess for progress to reflect this run.
        /// </summary>
        public void InitSetSummary()
        {
            var expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks = CurrFilter;
            TotalEntities = repo.QueryEntityCount(cntx, _set, expr);
        }

        /// <summary>
        /// Runs once per InitDependencies. It reports the set as Processing, or reports 100% for
        /// both phases when the total is zero. It then starts both child runners, and finally reads
        /// and processes the records whose five foreign keys are all null.
        /// </summary>
        public void StartProcess()
        {
            if (_StartVisited)
                return;
            
            _StartVisited = true;
            
            if (TotalEntities > 0) 
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
            else
            {
                // Two 100% events, one for processing and one for loading, so listeners see an
                // empty set as finished in both phases.
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.EventCalendar, IsLoadEvent = false, DonePercent = 100 });
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.EventCalendar, IsLoadEvent = true, DonePercent = 100 });

            }

            // The child runners are summarized and started before this set's own records are read,
            // so their totals are in place when these records hand them keys.
            EventCalendarShareCircleEnum.InitSetSummary();
            EventCalendarShareCircleEnum.StartProcess();
            NotificationTaskScheduleEnum.InitSetSummary();
            NotificationTaskScheduleEnum.StartProcess();

            #region Independent Entities Query 
            
            var fkeys = new EventCalendarSetConstraints()
                {ApplicationIDWrap=new ForeignKeyData<string>() { KeyValue = null}
,CreatedUserIDWrap=new ForeignKeyData<string>() { KeyValue = null}
,EventTypeIDWrap=new ForeignKeyData<int?>() { KeyValue = null}
,GroupIDWrap=new ForeignKeyData<string>() { KeyValue = null}
,UserIDWrap=new ForeignKeyData<string>() { KeyValue = null}
};
            var expr = getBaseQueryExpr();
            if( CurrFilter != null && CurrFilter.Count > 0 )
                expr.FilterTks = CurrFilter;

            // Counts the records whose five foreign keys are all null under the current filter. A
            // count of zero ends the method with an Idle event.
            var ccount = repo.ConstraintQueryEntityCount(cntx,_set,fkeys,expr);
            log.Info("[[StartProcess]] independent entities of type <<EventCalendar>>, "+ccount+" found ...");


            if (ccount == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
                return;
            }

            IEnumerable<EventCalendar> ojtList;
            // Uses the same split as HandleConstraints: paged when the count exceeds
            // DataEntityBlockSize, otherwise a single query.
            if( ccount > DataEntityBlockSize )
                ojtList = PagedEntityEnum(cntx, fkeys, ccount);
            else
            {
                ojtList = repo.ConstraintQuery(cntx, this._set, fkeys, expr);
                
                // The load count grows by the reported count at once, before any record is
                // enumerated.
                LoadedEntities +=  ccount;

                // Handle progress:
                var cperc = 100.0 * LoadedEntities / TotalEntities;
                if (cperc < prev_loadpercent || cperc - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.EventCalendar, IsLoadEvent = true, DonePercent = cperc });
                    prev_loadpercent = cperc;
                }
            }

            foreach (var ojt in ojtList)
            {
                if (OpContext.EntityProc != null)
                {
                    ojt.NormalizeValues();
                    // The dependency callback is empty because, with all foreign keys null, there
                    // are no references to materialize.
                    OpContext.EntityProc.Process(ojt, (e) => { }, (e) => {LoadDelayLoads(e);});
                   
                }
              
                
                ProcessedEntities += 1;
                var cperc = 100.0 * ProcessedEntities / TotalEntities;
                if (cperc < prev_percent || cperc - prev_percent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.EventCalendar, DonePercent = cperc });
                    prev_percent = cperc;
                }

                // Each independent record is offered to the child runners in the same way as in
                // HandleConstraints.
                var pEventCalendarShareCircleSetList = repo.MaterializeEventCalendarShareCircles(cntx, ojt);
                if (EventCalendarShareCircleEnum.GetEntityCount(pEventCalendarShareCircleSetList) > 0)
                    EventCalendarShareCircleEnum.EventCalendarRefKeyAvailable(ojt.ID);
                var pNotificationTaskScheduleSetList = repo.MaterializeNotificationTaskSchedules(cntx, ojt);
                if (NotificationTaskScheduleEnum.GetEntityCount(pNotificationTaskScheduleSetList) > 0)
                    NotificationTaskScheduleEnum.EventCalendarRefKeyAvailable(ojt.ID);
            }

            // Marks the end of the independent pass; later key events bracket their own work with
            // Processing and Idle.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Idle, TotalItems=TotalEntities});

            #endregion
        }

        /// <summary>
        /// The child runners are owned by OpContext; these properties only forward to them.
        /// </summary>
        public EventCalendarShareCircleRunner EventCalendarShareCircleEnum
        {
            get { return OpContext.EventCalendarShareCircleEnum; }
        }
        public NotificationTaskScheduleRunner NotificationTaskScheduleEnum
        {
            get { return OpContext.NotificationTaskScheduleEnum; }
        }
        #endregion
       

        /// <summary>
        /// Reports Done when the processed count equals the total, otherwise Partial. It then
        /// zeroes the local counters and percentages with _updateContextState off, so the shared
        /// totals on OpContext keep this run's contribution. The proxy is released, so
        /// InitDependencies is needed before the runner can query again.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.EventCalendar, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities });

            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;

            prev_percent = 0;
            prev_loadpercent = 0;

            this.repo = null;

            // Switched back on so the next InitDependencies and later setter calls push
            // differences again.
            _updateContextState = true;
        }

#endregion

    }
}
