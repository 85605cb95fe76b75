/*
 * Streams Announcement entities from a remote data service into the visitor's entity processor and
 * reports load and processing progress as percentages. InitDependencies binds the runner to a
 * visitor and a service endpoint. InitSetSummary and GetEntityCount fetch the total count and the
 * foreign-key combinations the service reports as available. StartProcess handles announcements
 * that have no application, group or user reference. Each key-available method records a new key
 * for one reference, pairs it with every key already seen for the other two, and reads and
 * processes the matching announcements. The counters copy their changes into the shared visitor,
 * and SummarizeState reports Done or Partial and then clears the per-run counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data;
using log4net;
using GarreLix.RDB.Data.MembershipPlus;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// InitDependencies has to run before any other member, because it creates the service proxy,
    /// binds the visitor and seeds the three key lists that the other methods read.
    /// </summary>
    internal class AnnouncementRunner : IDataSetRunner
    {
        /// <summary>
        /// Page size for paged reads, and also the cut-off between the two read paths: a
        /// combination with more matching items than this is read page by page, otherwise with a
        /// single query. The default is 50.
        /// </summary>
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }
        private int _dataEntityBlockSize = 50;

        public long TotalEntities
        {
            get { return _totalEntities; }
            // Adds the change to the visitor's total, so several runners can add into one sum. For
            // example, going from 0 to 120 adds 120. Unlike the other two counters, it does this
            // even when the value is unchanged, which adds zero.
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value;
            }
        }
        private long _totalEntities = 0;

        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                // Equal values are skipped, and only the difference is sent, so the visitor's sum
                // across all runners stays correct when this counter is raised or reset.
                if (_loadedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.LoadedEntities += (value - _loadedEntities);
                    _loadedEntities = value;
                }
            }
        }
        private long _loadedEntities = 0;
        /// <summary>
        /// Counts items that have passed through the processing loop, whether or not an entity
        /// processor is set. SummarizeState compares it with TotalEntities to choose Done or
        /// Partial.
        /// </summary>
        public long ProcessedEntities
        {
            get { return _processedEntities; }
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
        private long _processedEntities = 0;

        /// <summary>
        /// While this is false, the counter setters change only the local fields. SummarizeState
        /// turns it off briefly so that resetting the counters to zero does not subtract this run's
        /// work from the visitor's totals.
        /// </summary>
        private bool _updateContextState = true;

        public MembershipPlusVisitor OpContext { get; private set; }
        /// <summary>
        /// The filter lives on the visitor, not on this runner, so reading or setting it changes
        /// OpContext. Null or an empty list means no extra filter.
        /// </summary>
        public List<QToken> CurrFilter { get { return OpContext.AnnouncementFilter; } set { OpContext.AnnouncementFilter = value; } }

        public AnnouncementServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }
        /// <summary>
        /// Set descriptor passed to every service call. PagedEntityEnum sets its page sizes before
        /// paging.
        /// </summary>
        private AnnouncementSet _set = new AnnouncementSet();
        /// <summary>
        /// Last load percentage that was reported. A new load event fires only once the percentage
        /// moves past this by more than the quantum.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        /// <summary>
        /// Makes StartProcess run once. Only InitDependencies clears it; SummarizeState leaves it
        /// set.
        /// </summary>
        private bool _StartVisited = false;
        /// <summary>
        /// Stays null until GetEntityCount fills it. Once it is set, the key-available methods look
        /// up combinations in it instead of asking the service which ones match.
        /// </summary>
        private AnnouncementSetConstraints[] CurrAvailableCcs = null;
        /// <summary>
        /// Minimum rise in percentage, taken from the visitor, before another progress event is
        /// sent.
        /// </summary>
        private double percent_threshold
        {
            get
            {
                return OpContext.PercentageQuanta;
            }
        } 

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            Binding httpbinding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed so the base and the service path are joined by exactly
            // one slash, whether the base address ends in '/' or not.
            EndpointAddress httpepa = new EndpointAddress((baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/AnnouncementSet2.svc"));
            repo = new AnnouncementServiceProxy(httpbinding, httpepa);

            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            _StartVisited = false;
            // Each key list starts with a null key, so the cross products built by the
            // key-available methods include the case where that reference is absent. With only the
            // seeds, a new application key pairs with a null group and a null user.
            Application_RefKeys = new List<ForeignKeyData<string>>();
            Application_RefKeys.Add(new ForeignKeyData<string>() { KeyValue = null });
            UserGroupRefKeys = new List<ForeignKeyData<string>>();
            UserGroupRefKeys.Add(new ForeignKeyData<string>() { KeyValue = null });
            UserRefKeys = new List<ForeignKeyData<string>>();
            UserRefKeys.Add(new ForeignKeyData<string>() { KeyValue = null });
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Orders by ID ascending. Paging depends on this order, because each page continues after
        /// the last item of the previous page. The filter list starts empty; callers either append
        /// tokens to it or replace it with CurrFilter.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion newqryexpr = new QueryExpresion();
            newqryexpr.OrderTks = new List<QToken>();
            newqryexpr.FilterTks = new List<QToken>();
            newqryexpr.OrderTks.Add(new QToken() { TkName = "ID" });
            newqryexpr.OrderTks.Add(new QToken() { TkName = "asc" });
            return newqryexpr;
        }

        /// <summary>
        /// A lazy iterator: no service call is made until the caller enumerates it. Loaded items
        /// are counted page by page as they are fetched, so load progress is reported in between
        /// the caller's processing.
        /// </summary>
        private IEnumerable<Announcement> PagedEntityEnum(CallContext cntx, AnnouncementSetConstraints constraints, long total)
        {
            QueryExpresion qryexpr = getBaseQueryExpr();
            // Each reference becomes either "is null" or an equality against the quoted key,
            // joined by &&. For application "a", no user and group "g", the tokens read
            // ApplicationID == "a" && CreatedUserID is null && GroupID == "g".
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                qryexpr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                if (constraints.ApplicationIDWrap.KeyValue == null)
                    qryexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qryexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qryexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                }
                qryexpr.FilterTks.Add(new QToken() { TkName = "&&" });

                qryexpr.FilterTks.Add(new QToken() { TkName = "CreatedUserID" });
                if (constraints.CreatedUserIDWrap.KeyValue == null)
                    qryexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qryexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qryexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.CreatedUserIDWrap.KeyValue + "\"" });
                }
                qryexpr.FilterTks.Add(new QToken() { TkName = "&&" });

                qryexpr.FilterTks.Add(new QToken() { TkName = "GroupID" });
                if (constraints.GroupIDWrap.KeyValue == null)
                    qryexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qryexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qryexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.GroupIDWrap.KeyValue + "\"" });
                }
            }
            else
            {
                // When a user filter exists, the constraint terms and the filter are each put in
                // parentheses and joined by &&. This keeps any || inside the filter from binding
                // to the constraint terms.
                qryexpr.FilterTks.Add(new QToken() { TkName = "(" });
                qryexpr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                if (constraints.ApplicationIDWrap.KeyValue == null)
                    qryexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qryexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qryexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                }
                qryexpr.FilterTks.Add(new QToken() { TkName = "&&" });

                qryexpr.FilterTks.Add(new QToken() { TkName = "CreatedUserID" });
                if (constraints.CreatedUserIDWrap.KeyValue == null)
                    qryexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qryexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qryexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.CreatedUserIDWrap.KeyValue + "\"" });
                }
                qryexpr.FilterTks.Add(new QToken() { TkName = "&&" });

                qryexpr.FilterTks.Add(new QToken() { TkName = "GroupID" });
                if (constraints.GroupIDWrap.KeyValue == null)
                    qryexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qryexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qryexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.GroupIDWrap.KeyValue + "\"" });
                }
                qryexpr.FilterTks.Add(new QToken() { TkName = ")" });

                qryexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qryexpr.FilterTks.Add(new QToken() { TkName = "(" });
                qryexpr.FilterTks.AddRange(this.CurrFilter);
                qryexpr.FilterTks.Add(new QToken() { TkName = ")" });
            }

            // Pages hold DataEntityBlockSize items, and each NextPageBlock call describes up to 10
            // pages.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            AnnouncementPage lastpage = null;
            // The first block is requested with a null position, so it starts at the beginning of
            // the ordered set.
            AnnouncementPageBlock pageblock = repo.NextPageBlock(cntx, _set, qryexpr, null);
            while (true)
            {
                for (int i = 0; i < pageblock.Pages.Length; i++)
                {
                    AnnouncementPage page = pageblock.Pages[i];
                    // When the first page of a block has no LastItem, it is skipped without a
                    // fetch, and lastpage keeps pointing at the page read before it.
                    if (i == 0 && page.LastItem == null)
                        continue;
                    // Items are fetched after the last item of the previously read page, or from
                    // the start for the very first page. This relies on the ID ordering from
                    // getBaseQueryExpr.
                    page.Items = repo.GetPageItems(cntx, _set , qryexpr , lastpage == null ? null : lastpage.Items[lastpage.Items.Count - 1]).ToList();
                    LoadedEntities += page.Items.Count;
                    // Example with a total of 400, pages of 50 and a quantum of 10: the first page
                    // gives 12.5%, which is 12.5 above 0, so an event fires and 12.5 is stored.
                    // The second page gives 25%, which is also more than 10 above, so it fires
                    // again.
                    double ldonepercent = (100.0 * LoadedEntities / this.TotalEntities);
                    if (ldonepercent - this.prev_loadpercent > percent_threshold || LoadedEntities == this.TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent()
                        {
                            SetType = EntitySetType.Announcement,
                            IsLoadEvent = true,
                            DonePercent = ldonepercent
                        });
                        this.prev_loadpercent = ldonepercent;
                    }
                    // A page's items are all handed to the caller before the next page is fetched,
                    // so at most one page is held at a time.
                    foreach (Announcement item in page.Items)
                        yield return item;
                    lastpage = page;
                }
                // Reading stops after the block the service marks as last, or when it returns a
                // null or empty block.
                if (pageblock.IsLastBlock)
                    break;
                
                pageblock = repo.NextPageBlock(cntx, _set, qryexpr, lastpage.Items[lastpage.Items.Count - 1]);
                if (pageblock == null || pageblock.Pages.Length == 0)
                    break;
                System.Diagnostics.Debug.Assert(pageblock.Pages.Length == pageblock.BlockCount);
            }
        }

        /// <summary>
        /// For each non-null foreign key, this materializes the referenced entity through the
        /// service, normalizes it, recurses into that entity's own runner on the visitor, and marks
        /// it as changed. A null key sets the reference to null without any service call.
        /// </summary>
        internal void BuildDependOns(Announcement item) 
        {
            item.Application_Ref = (item.ApplicationID == null) ? null : repo.MaterializeApplication_Ref(cntx, item);
            if (item.Application_Ref != null)
            {
                item.Application_Ref.NormalizeValues();
                OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
                item.Application_Ref.IsEntityChanged = true;
            }
            item.UserGroupRef = (item.GroupID == null) ? null : repo.MaterializeUserGroupRef(cntx, item);
            if (item.UserGroupRef != null)
            {
                // The group is filled with its own delayed fields before it is normalized and its
                // dependencies are built.
                OpContext.UserGroupEnum.LoadDelayLoads(item.UserGroupRef);
                item.UserGroupRef.NormalizeValues();
                OpContext.UserGroupEnum.BuildDependOns(item.UserGroupRef);
                item.UserGroupRef.IsEntityChanged = true;
            }
            item.UserRef = (item.CreatedUserID == null) ? null : repo.MaterializeUserRef(cntx, item);
            if (item.UserRef != null)
            {
                item.UserRef.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.UserRef);
                item.UserRef.IsEntityChanged = true;
            }
        }

        /// <summary>
        /// Description is fetched separately by ID. The loaded flag keeps it from being fetched a
        /// second time for the same item.
        /// </summary>
        internal void LoadDelayLoads(Announcement item) 
        {
            if (!item.IsDescriptionLoaded)
            {
                item.Description = repo.LoadEntityDescription(cntx, item.ID);
                item.IsDescriptionLoaded = true;
            }
        }


        /// <summary>
        /// Sends Processing at the start and Idle at the end. The new key stays in the list, so
        /// later calls to the other two key-available methods also pair with it.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            List<AnnouncementSetConstraints> fkconslist = new List<AnnouncementSetConstraints>();
            ForeignKeyData<string> fkeys = new ForeignKeyData<string>() { KeyValue = _ApplicationID };
            Application_RefKeys.Add(fkeys);

            // Indexes the cached combinations by CacheKey. Dictionary.Add throws if two cached
            // combinations share a CacheKey.
            Dictionary<string, AnnouncementSetConstraints> pscollmap = null;
            if (CurrAvailableCcs != null)
            {
                pscollmap = new Dictionary<string, AnnouncementSetConstraints>();
                foreach (AnnouncementSetConstraints item in CurrAvailableCcs)
                    pscollmap.Add(item.CacheKey, item);
            }
            // When the cache exists, the other keys are narrowed to those that appear in at least
            // one cached combination, which makes the cross product smaller.
            ForeignKeyData<string>[] this_UserGroupRefKeys = (CurrAvailableCcs == null) ? 
                                                           this.UserGroupRefKeys.ToArray() :
                                                           UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            ForeignKeyData<string>[] this_UserRefKeys = (CurrAvailableCcs == null) ? 
                                                           this.UserRefKeys.ToArray() :
                                                           UserRefKeys.Where(d => CurrAvailableCcs.Where(x => x.CreatedUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            // Example: group keys {null, g1} and user keys {null, u1, u2} give 2 × 3 = 6
            // combinations with the new application key.
            foreach (ForeignKeyData<string> _UserGroupRefkey in this_UserGroupRefKeys)
                foreach (ForeignKeyData<string> _UserRefkey in this_UserRefKeys)
                {
                    AnnouncementSetConstraints constraints = new AnnouncementSetConstraints()
                    {
                        ApplicationIDWrap=fkeys,
                        CreatedUserIDWrap=_UserRefkey,
                        GroupIDWrap=_UserGroupRefkey
                    };
                    AnnouncementSetConstraints retcons;
                    // Without a cache, combinations are collected into blocks of FKSetBlockSize,
                    // and each block goes to the service to find which ones match. With a cache,
                    // only combinations found in it are handled, using the cached entry and the
                    // ItemCount it already carries.
                    if (pscollmap == null)
                    {
                        fkconslist.Add(constraints);
                        if (fkconslist.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[Application_RefKeyAvailable]]", fkconslist.ToArray());
                            fkconslist.Clear();
                        }
                    }
                    else
                    {
                        if (pscollmap.TryGetValue(constraints.CacheKey, out retcons))
                            HandleConstraints("[[Application_RefKeyAvailable]]", retcons);
                    }
                }
            // Sends the last partial block. With 6 combinations and a block size of 4, the loop
            // sends 4 and this step sends the other 2.
            if (pscollmap == null)
            {
                if (fkconslist.Count > 0)
                {
                    HandleConstraintBlock("[[Application_RefKeyAvailable]]", fkconslist.ToArray());
                    fkconslist.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// Application keys seen so far, starting with the null seed. The list only grows until
        /// InitDependencies replaces it.
        /// </summary>
        private List<ForeignKeyData<string>> Application_RefKeys { get; set; }
        /// <summary>
        /// Works the same way as Application_RefKeyAvailable, except that the new group key is
        /// fixed and the application and user keys are crossed.
        /// </summary>
        public void UserGroupRefKeyAvailable(string _GroupID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            List<AnnouncementSetConstraints> fkconslist = new List<AnnouncementSetConstraints>();
            ForeignKeyData<string> fkeys = new ForeignKeyData<string>() { KeyValue = _GroupID };
            UserGroupRefKeys.Add(fkeys);

            Dictionary<string, AnnouncementSetConstraints> pscollmap = null;
            if (CurrAvailableCcs != null)
            {
                pscollmap = new Dictionary<string, AnnouncementSetConstraints>();
                foreach (AnnouncementSetConstraints item in CurrAvailableCcs)
                    pscollmap.Add(item.CacheKey, item);
            }
            ForeignKeyData<string>[] this_Application_RefKeys = (CurrAvailableCcs == null) ? 
                                                           this.Application_RefKeys.ToArray() :
                                                           Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            ForeignKeyData<string>[] this_UserRefKeys = (CurrAvailableCcs == null) ? 
                                                           this.UserRefKeys.ToArray() :
                                                           UserRefKeys.Where(d => CurrAvailableCcs.Where(x => x.CreatedUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            foreach (ForeignKeyData<string> _Application_Refkey in this_Application_RefKeys)
                foreach (ForeignKeyData<string> _UserRefkey in this_UserRefKeys)
                {
                    AnnouncementSetConstraints constraints = new AnnouncementSetConstraints()
                    {
                        ApplicationIDWrap=_Application_Refkey,
                        CreatedUserIDWrap=_UserRefkey,
                        GroupIDWrap=fkeys
                    };
                    AnnouncementSetConstraints retcons;
                    if (pscollmap == null)
                    {
                        fkconslist.Add(constraints);
                        if (fkconslist.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", fkconslist.ToArray());
                            fkconslist.Clear();
                        }
                    }
                    else
                    {
                        if (pscollmap.TryGetValue(constraints.CacheKey, out retcons))
                            HandleConstraints("[[UserGroupRefKeyAvailable]]", retcons);
                    }
                }
            if (pscollmap == null)
            {
                if (fkconslist.Count > 0)
                {
                    HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", fkconslist.ToArray());
                    fkconslist.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// Group keys seen so far, starting with the null seed.
        /// </summary>
        private List<ForeignKeyData<string>> UserGroupRefKeys { get; set; }
        /// <summary>
        /// Works the same way as Application_RefKeyAvailable, except that the new user key is fixed
        /// and the application and group keys are crossed.
        /// </summary>
        public void UserRefKeyAvailable(string _CreatedUserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Processing,
                TotalItems = TotalEntities
            });
            List<AnnouncementSetConstraints> fkconslist = new List<AnnouncementSetConstraints>();
            ForeignKeyData<string> fkeys = new ForeignKeyData<string>() { KeyValue = _CreatedUserID };
            UserRefKeys.Add(fkeys);

            Dictionary<string, AnnouncementSetConstraints> pscollmap = null;
            if (CurrAvailableCcs != null)
            {
                pscollmap = new Dictionary<string, AnnouncementSetConstraints>();
                foreach (AnnouncementSetConstraints item in CurrAvailableCcs)
                    pscollmap.Add(item.CacheKey, item);
            }
            ForeignKeyData<string>[] this_Application_RefKeys = (CurrAvailableCcs == null) ? 
                                                           this.Application_RefKeys.ToArray() :
                                                           Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            ForeignKeyData<string>[] this_UserGroupRefKeys = (CurrAvailableCcs == null) ? 
                                                           this.UserGroupRefKeys.ToArray() :
                                                           UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            foreach (ForeignKeyData<string> _Application_Refkey in this_Application_RefKeys)
                foreach (ForeignKeyData<string> _UserGroupRefkey in this_UserGroupRefKeys)
                {
                    AnnouncementSetConstraints constraints = new AnnouncementSetConstraints()
                    {
                        ApplicationIDWrap=_Application_Refkey,
                        CreatedUserIDWrap=fkeys,
                        GroupIDWrap=_UserGroupRefkey
                    };
                    AnnouncementSetConstraints retcons;
                    if (pscollmap == null)
                    {
                        fkconslist.Add(constraints);
                        if (fkconslist.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[UserRefKeyAvailable]]", fkconslist.ToArray());
                            fkconslist.Clear();
                        }
                    }
                    else
                    {
                        if (pscollmap.TryGetValue(constraints.CacheKey, out retcons))
                            HandleConstraints("[[UserRefKeyAvailable]]", retcons);
                    }
                }
            if (pscollmap == null)
            {
                if (fkconslist.Count > 0)
                {
                    HandleConstraintBlock("[[UserRefKeyAvailable]]", fkconslist.ToArray());
                    fkconslist.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }
        /// <summary>
        /// User keys seen so far, starting with the null seed.
        /// </summary>
        private List<ForeignKeyData<string>> UserRefKeys { get; set; }

        /// <summary>
        /// Sends a whole block of combinations to the service in one call. The filter here is only
        /// CurrFilter, because the key combinations are sent as a separate argument.
        /// </summary>
        private void HandleConstraintBlock(string name, AnnouncementSetConstraints[] fkeyslist)
        {
            QueryExpresion qryexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qryexpr.FilterTks = this.CurrFilter;
            ConstraintsPtr[] ptrs = repo.ConstraintsFindMatches(cntx, this._set, fkeyslist, qryexpr);

            // When nothing matches, Idle is sent and the method returns. The calling key-available
            // method still sends its own Idle afterwards.
            if (ptrs.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.Announcement,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
                return;
            }
            foreach (ConstraintsPtr ptr in ptrs)
            {
                // FkeysIndex points back into the submitted array. Copying ItemCount onto that
                // entry lets HandleConstraints choose between the paged read and the single read.
                AnnouncementSetConstraints consrt = fkeyslist[ptr.FkeysIndex];
                consrt.ItemCount = ptr.ItemCount;
                HandleConstraints(name, consrt);
            }
        }

        /// <summary>
        /// Reads the announcements of one key combination and passes each one through the entity
        /// processor, updating both counters.
        /// </summary>
        private void HandleConstraints(string name, AnnouncementSetConstraints constraints)
        {
            LogConstraintQuery(name, constraints.ItemCount, constraints);
            IEnumerable<Announcement> readerSource;
            // Above the block size, the paged iterator is used, and it reports load progress
            // itself. Otherwise one query reads everything, and the full ItemCount is counted as
            // loaded before processing starts.
            if (constraints.ItemCount > DataEntityBlockSize)
                readerSource = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                QueryExpresion qryexpr = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    qryexpr.FilterTks = this.CurrFilter;
                readerSource = repo.ConstraintQuery(cntx, _set ,constraints, qryexpr);
                System.Diagnostics.Debug.Assert(constraints.ItemCount == readerSource.Count());
                LoadedEntities += constraints.ItemCount;
                double ldonepercent = (100.0 * LoadedEntities / this.TotalEntities);
                // A load event fires when the percentage has dropped below the last reported one
                // (after counters are reset), has risen by more than the quantum, or when
                // everything is loaded.
                if (ldonepercent < this.prev_loadpercent ||
                    ldonepercent - this.prev_loadpercent > percent_threshold ||
                    LoadedEntities == this.TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.Announcement,
                        IsLoadEvent = true,
                        DonePercent = ldonepercent
                    });
                    this.prev_loadpercent = ldonepercent;
                }
            }
            foreach (Announcement item in readerSource)
            {
                // With no entity processor, items are neither normalized nor passed on, but they
                // are still counted as processed.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    // Process receives two callbacks: one builds the referenced entities and one
                    // loads the Description. When they run is decided by the EntityProc
                    // implementation.
                    OpContext.EntityProc.Process(item,
                                                 (e) => { 
                                                     BuildDependOns(e); 
                                                 },
                                                 (e) => { 
                                                     LoadDelayLoads(e); 
                                                 }
                                                );
                }
                ProcessedEntities++;
                // Example with a total of 200 and a quantum of 5: the 11th item gives 5.5%, which
                // fires and stores 5.5. The next event needs more than 10.5%, which first happens
                // at the 22nd item (11%).
                double pdonepercent = (100.0 * ProcessedEntities / this.TotalEntities);
                // Once LoadedEntities equals the total, this condition is true for every remaining
                // item, so each one sends an event.
                if (pdonepercent < this.prev_percent ||
                    pdonepercent - this.prev_percent > percent_threshold ||
                    LoadedEntities == this.TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.Announcement,
                        DonePercent = pdonepercent
                    });
                    this.prev_percent = pdonepercent;
                }
            }
        }

        /// <summary>
        /// Writes the caller's tag, the item count and the three key wrappers, in their string
        /// form, to the Info log.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, AnnouncementSetConstraints fkeys)
        {
            log.Info(name +  ", " + itemCount + " found under condition" +

                                " (" + 
                                "ApplicationID" + " = " + fkeys.ApplicationIDWrap + ", " +
                                "CreatedUserID" + " = " + fkeys.CreatedUserIDWrap + ", " +
                                "GroupID" + " = " + fkeys.GroupIDWrap +  
                                ")");

        }

        
        /// <summary>
        /// The current TotalEntities is written into the set before the query is sent. The result
        /// is returned as AllCounts from the first response.
        /// </summary>
        public long GetEntityCount(AnnouncementSet set)
        {
            set.EntityCount = this.TotalEntities;
            
            QueryExpresion qryexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qryexpr.FilterTks = this.CurrFilter;
            // The first page of combinations is requested with a null page id. Later pages follow
            // NextPageId until it is null, each page sized by RelationPageSize.
            AnnouncementSetConstraintsColl pconscoll = repo.QuerySetConstraints(cntx, set, qryexpr, OpContext.RelationPageSize, null);
            string pagid = pconscoll.NextPageId;
            // A single page uses its array directly. Multiple pages are gathered into one list,
            // and all of them end up in CurrAvailableCcs.
            if (pagid == null)
                CurrAvailableCcs = pconscoll.AvailableOnes;
            else
            {
                List<AnnouncementSetConstraints> temppslist = new List<AnnouncementSetConstraints>(pconscoll.AvailableOnes);
                while (pagid != null)
                {
                    AnnouncementSetConstraintsColl sconss = repo.QuerySetConstraints(cntx, set, qryexpr, OpContext.RelationPageSize, pagid);
                    pagid = sconss.NextPageId;
                    temppslist.AddRange(sconss.AvailableOnes);
                }
                CurrAvailableCcs = temppslist.ToArray();
            }
            return pconscoll.AllCounts;
        }

        /// <summary>
        /// Gets the filtered total from the service. The setter adds the difference to the
        /// visitor's total, and this value is the denominator of every percentage.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion qryexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qryexpr.FilterTks = this.CurrFilter;
            TotalEntities = repo.QueryEntityCount(cntx , this._set , qryexpr);
        }

        /// <summary>
        /// Handles the announcements that reference no application, user or group. It sends
        /// Processing, or two 100% events when the total is zero, and ends with Idle.
        /// </summary>
        public void StartProcess()
        {
            if (this._StartVisited)
                return;
            this._StartVisited = true;

            // With a total of zero, 100% is sent for both processing and loading. The method still
            // goes on to query the unreferenced entities.
            if (this.TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.Announcement,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = TotalEntities
                });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.Announcement,
                    IsLoadEvent = false,
                    DonePercent = 100.0
                });
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.Announcement,
                    IsLoadEvent = true,
                    DonePercent = 100.0
                });
            }
            // Setting all three keys to null selects announcements that have none of the three
            // references.
            AnnouncementSetConstraints fkeys = new AnnouncementSetConstraints()
            {
                ApplicationIDWrap=new ForeignKeyData<string>() { KeyValue = null },
                CreatedUserIDWrap=new ForeignKeyData<string>() { KeyValue = null },
                GroupIDWrap=new ForeignKeyData<string>() { KeyValue = null }
            };
            QueryExpresion qryexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qryexpr.FilterTks = this.CurrFilter;
            long count = repo.ConstraintQueryEntityCount(cntx, this._set, fkeys, qryexpr);
            log.Info("[[StartProcess]] independent entities of type <<Announcement>>, " + count + " found ...");
            // When there are no unreferenced entities, Idle is sent and processing of this group
            // ends here.
            if (count == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.Announcement,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
                return;
            }
            IEnumerable<Announcement> readerSource;
            // Uses the same two read paths as HandleConstraints, with the same block-size cut-off
            // and load-progress rules.
            if (count > DataEntityBlockSize)
                readerSource = PagedEntityEnum(cntx, fkeys, count);
            else
            {
                readerSource = repo.ConstraintQuery(cntx, this._set, fkeys, qryexpr);
                LoadedEntities += count;
                double ldonepercent = (100.0 * LoadedEntities / this.TotalEntities);
                if (ldonepercent < this.prev_loadpercent ||
                    ldonepercent - this.prev_loadpercent > percent_threshold ||
                    LoadedEntities == this.TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.Announcement,
                        IsLoadEvent = true,
                        DonePercent = ldonepercent
                    });
                    this.prev_loadpercent = ldonepercent;
                }
            }

            foreach (Announcement item in readerSource)
            {
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item,
                                                 (e) => {

                                                 },
                                                 (e) => { 
                                                     LoadDelayLoads(e); 
                                                 }
                                                );
                }
                ProcessedEntities++;
                double pdonepercent = (100.0 * ProcessedEntities / this.TotalEntities);
                if (pdonepercent < this.prev_percent ||
                    pdonepercent - this.prev_percent > percent_threshold ||
                    LoadedEntities == this.TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.Announcement,
                        DonePercent = pdonepercent
                    });
                    this.prev_percent = pdonepercent;
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.Announcement,
                ProcState = EntitySetProcState.Idle,
                TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Sends Done when every counted entity was processed, otherwise Partial, and then resets
        /// the per-run counters.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext 
                    .OnEnumStateChanged(new EnumProgressStateEvent() 
                                        { 
                                            SetType = EntitySetType.Announcement, 
                                            ProcState = EntitySetProcState.Done,
                                            TotalItems = TotalEntities
                                        });
            else
            {
                OpContext 
                    .OnEnumStateChanged(new EnumProgressStateEvent()
                                        {
                                            SetType = EntitySetType.Announcement, 
                                            ProcState = EntitySetProcState.Partial,
                                            TotalItems = TotalEntities
                                        });
            }

            // Context updates are switched off during the reset, so the visitor keeps this run's
            // counts. TotalEntities, the key lists, CurrAvailableCcs and _StartVisited are kept.
            // The proxy is cleared, so InitDependencies must run again before the next use.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            repo = null;
            _updateContextState = true;
        }

        /// <summary>
        /// One static logger shared by all instances of this runner.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(AnnouncementRunner));
    }
}
