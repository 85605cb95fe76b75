/*
 * Enumerates ShortMessageAudience entities from a remote data service, hands each one to the
 * visitor's entity processor, and reports load and processing progress through the shared
 * MembershipPlusVisitor. InitDependencies must run first, because it binds the call context and
 * visitor and builds the service proxy that every later query uses. InitSetSummary fixes the
 * total, and GetEntityCount may gather the available MsgID/UserID pairs. After that, each MsgID or
 * UserID key announced by a related enumerator is paired with the keys already seen on the other
 * side, and the matching entities are queried in one call or in pages. The counters add their
 * changes into the visitor's totals, and SummarizeState closes a run with Done or Partial.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Exposes its counters publicly but changes them only through private setters, so the
    /// visitor's aggregate counts stay in step with this runner's own.
    /// </summary>
    internal class ShortMessageAudienceRunner : IDataSetRunner
    {
        /// <summary>
        /// Serves both as the page size for paged reads and as the cutoff in HandleConstraints: a
        /// pair with more matches than this is paged, a smaller one is read in a single query.
        /// </summary>
        private int _dataEntityBlockSize = 50;

        public int DataEntityBlockSize 
        {
            get { return _dataEntityBlockSize; }
	        set { _dataEntityBlockSize = value; }
        }
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;
        /// <summary>
        /// While true, each counter setter adds its change to the matching OpContext total.
        /// SummarizeState clears it briefly so it can zero the local counters without subtracting
        /// from the visitor's totals.
        /// </summary>
        private bool _updateContextState = true;
        public long TotalEntities
        {
            get { return _totalEntities; }
            // The change is added even when it is zero. Moving from 0 to 120 adds 120 to
            // OpContext.TotalEntities, and a later move to 150 adds only 30.
            private set { 
                if (_updateContextState)
                    OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value; 
            }
        }
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set
            {
                // Equal values are skipped. Going from 40 to 90 loaded adds 50 to
                // OpContext.LoadedEntities.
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
            get { return _processedEntities; }
            private set { 
                if (_processedEntities != value)
                {
                    if (_updateContextState)
                        OpContext.ProcessedEntities += (value - _processedEntities);
                    _processedEntities = value;
                }
            }
        }

        /// <summary>
        /// The same set instance goes to every repository call and carries the page and block sizes
        /// set in PagedEntityEnum.
        /// </summary>
        private ShortMessageAudienceSet _set = new ShortMessageAudienceSet();
        private MembershipPlusVisitor _opContext;
        private ShortMessageAudienceServiceProxy _repo;
        private CallContext _cntx;
        
        public MembershipPlusVisitor OpContext 
        { get { return _opContext; } private set { _opContext = value; } }

        /// <summary>
        /// The filter is stored on the visitor rather than here, so whatever is assigned is seen by
        /// every reader of ShortMessageAudienceFilter.
        /// </summary>
        public List<QToken> CurrFilter
        { get { return OpContext.ShortMessageAudienceFilter; } 
            set { OpContext.ShortMessageAudienceFilter = value; } 
        }

        public ShortMessageAudienceServiceProxy repo
        { get { return _repo; } private set { _repo = value; } }
        
        public CallContext cntx
        { get { return _cntx; } private set { _cntx = value; } }
        
        /// <summary>
        /// Minimum gap, in percentage points, between two progress events of the same kind.
        /// </summary>
        private double percent_threshold
        { get { return OpContext.PercentageQuanta; } }
        
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        /// <summary>
        /// Set by StartProcess and cleared only by InitDependencies, so the start events fire once
        /// per initialisation.
        /// </summary>
        private bool _StartVisited = false;

        /// <summary>
        /// Resets the loaded and processed counters and both key lists, but not TotalEntities, so
        /// the closing Idle event carries whatever total was last set.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            BasicHttpBinding binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed first, so a base address with or without a final '/'
            // yields the same service path.
            EndpointAddress addr = new EndpointAddress(baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/ShortMessageAudienceSet2.svc");
            repo = new ShortMessageAudienceServiceProxy(binding, addr);
            
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            _StartVisited = false;
            ShortMessageRefKeys = new List<ForeignKeyData<string>>();
            UserRefKeys = new List<ForeignKeyData<string>>();

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() 
                { SetType = EntitySetType.ShortMessageAudience, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Each call builds fresh token lists, so a caller that replaces FilterTks does not affect
        /// other queries. The order tokens come in name/direction pairs: MsgID ascending, then
        /// UserID ascending.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion baseQuery = new QueryExpresion();
            baseQuery.OrderTks = new List<QToken>();
            baseQuery.FilterTks = new List<QToken>();

            baseQuery.OrderTks.Add(new QToken() { TkName = "MsgID"});
            baseQuery.OrderTks.Add(new QToken() { TkName = "asc" });

            baseQuery.OrderTks.Add(new QToken() { TkName = "UserID" });
            baseQuery.OrderTks.Add(new QToken() { TkName = "asc" });

            return baseQuery;
        }

        /// <summary>
        /// A lazy iterator: no service call is made until the caller starts enumerating, and each
        /// new page is fetched only after the previous page's items have been yielded.
        /// </summary>
        private IEnumerable<ShortMessageAudience> PagedEntityEnum(CallContext cntx, 
            ShortMessageAudienceSetConstraints constraints, long total)
        {
            QueryExpresion baseQuery = getBaseQueryExpr();
            // Without a user filter the tokens read MsgID == "m" && UserID == "u". With one they
            // become ( MsgID == "m" && UserID == "u" ) && ( user tokens ), so the user tokens
            // cannot loosen the pair match.
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                baseQuery.FilterTks.Add(new QToken() { TkName = "MsgID" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "==" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "\"" + constraints.MsgIDWrap.KeyValue + "\"" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "&&" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "UserID" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "==" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
            }
            else
            {
                baseQuery.FilterTks.Add(new QToken() { TkName = "(" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "MsgID" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "==" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "\"" + constraints.MsgIDWrap.KeyValue + "\"" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "&&" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "UserID" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "==" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
                baseQuery.FilterTks.Add(new QToken() { TkName = ")" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "&&" });
                baseQuery.FilterTks.Add(new QToken() { TkName = "(" });
                baseQuery.FilterTks.AddRange(CurrFilter);
                baseQuery.FilterTks.Add(new QToken() { TkName = ")" });
            }

            // Pages hold DataEntityBlockSize items, and each NextPageBlock call describes up to 10
            // pages.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            ShortMessageAudiencePage prevPage = null;
            // A null resume item asks for the first block.
            ShortMessageAudiencePageBlock pageBlock = repo.NextPageBlock(cntx, _set, baseQuery, null);
            while (pageBlock != null)
            {
                for (int pgId = 0; pgId < pageBlock.Pages.Length; pgId++)
                {
                    ShortMessageAudiencePage page = pageBlock.Pages[pgId];
                    if ((pgId == 0) && (page.LastItem == null))
                    {
                        continue;   // This page has content but all entries are already visited
                    }

                    // Load entities in the page
                    page.Items = repo.GetPageItems(cntx, _set, baseQuery,
                        prevPage == null ? null : prevPage.Items[prevPage.Items.Count - 1]).ToList();
                    // Counted when the page is fetched, before any of its items are processed.
                    LoadedEntities += page.Items.Count;

                    // With 250 of 1000 loaded, percent is 25. If the threshold is 5 and the last
                    // reported value was 19, the gap of 6 raises an event and 25 becomes the new
                    // baseline.
                    double percent = (100.0 * LoadedEntities / TotalEntities);
                    if ((percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessageAudience, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }

                    foreach (ShortMessageAudience item in page.Items)
                    {
                        yield return item;
                    }

                    // The last item of this page is the resume point for the next page's items and
                    // for the next block request.
                    prevPage = page;
                }

                if (pageBlock.IsLastBlock) break;
                
                // Reaching here means the block was not marked last, so the next block is
                // requested from the last item loaded.
                pageBlock = repo.NextPageBlock(cntx, _set, baseQuery, prevPage.Items[prevPage.Items.Count - 1]);
                // A null or empty continuation block also ends enumeration.
                if ((pageBlock == null) || (pageBlock.Pages.Length == 0)) break;
                
                Debug.Assert(pageBlock.Pages.Length == pageBlock.BlockCount);
            }
        }

        /// <summary>
        /// Used as the callback given to EntityProc.Process. It loads the referenced ShortMessage
        /// and User, normalises them and builds their own dependencies through the visitor's
        /// enumerators. Each loaded reference is then marked changed. Only the ShortMessage
        /// reference gets LoadDelayLoads first, and a null reference is left as is.
        /// </summary>
        internal void BuildDependOns(ShortMessageAudience item)
        {
            item.ShortMessageRef = repo.MaterializeShortMessageRef(cntx, item);
            if (item.ShortMessageRef != null)
            {
                OpContext.ShortMessageEnum.LoadDelayLoads(item.ShortMessageRef);
                item.ShortMessageRef.NormalizeValues();
                OpContext.ShortMessageEnum.BuildDependOns(item.ShortMessageRef);
                item.ShortMessageRef.IsEntityChanged = true;
            }

            item.UserRef = repo.MaterializeUserRef(cntx, item);
            if (item.UserRef != null)
            {
                item.UserRef.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.UserRef);
                item.UserRef.IsEntityChanged = true;
            }

        }

        /// <summary>
        /// Every MsgID announced since InitDependencies. A repeated announcement adds the key
        /// again, so its pairs are formed again on later UserID announcements.
        /// </summary>
        private List<ForeignKeyData<string>> ShortMessageRefKeys { get; set; }

        /// <summary>
        /// Pairs the new MsgID with stored UserIDs. Without an available set, all pairs go to
        /// HandleConstraintBlock in batches of FKSetBlockSize so the service can report which ones
        /// match. With one, only pairs whose CacheKey is in that set are handled, one at a time,
        /// using the stored entry.
        /// </summary>
        public void ShortMessageRefKeyAvailable(string _MsgID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessageAudience,
                ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities
            });

            List<ShortMessageAudienceSetConstraints> consList = new List<ShortMessageAudienceSetConstraints>();

            ForeignKeyData<string> fk = new ForeignKeyData<string>()
            {
                KeyValue = _MsgID
            };
            ShortMessageRefKeys.Add(fk);

            Dictionary<string, ShortMessageAudienceSetConstraints> fkMap = null;
            // Dictionary.Add throws if two available pairs share a CacheKey.
            if (CurrAvailableCcs != null)
            {
                fkMap = new Dictionary<string, ShortMessageAudienceSetConstraints>();
                foreach (ShortMessageAudienceSetConstraints c in CurrAvailableCcs)
                    fkMap.Add(c.CacheKey, c);
            }


            ForeignKeyData<string>[] foreignKeys;
            // With available pairs (m1,u1) and (m2,u2) and stored UserIDs u1 and u3, only u1 is
            // kept, because u3 appears in no available pair.
            if (CurrAvailableCcs == null) foreignKeys = UserRefKeys.ToArray();
            else foreignKeys = UserRefKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (ForeignKeyData<string> foreignKey in foreignKeys)
            {
                ShortMessageAudienceSetConstraints item = new ShortMessageAudienceSetConstraints()
                {
                    MsgIDWrap = fk,
UserIDWrap = foreignKey               
                };
                if (fkMap == null)
                {
                    consList.Add(item);

                    // With FKSetBlockSize 20 and 45 pairs, blocks of 20 and 20 are sent here, and
                    // the last 5 are sent after the loop.
                    if (consList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[" + "[ShortMessageRefKeyAvailable" + "]]", consList.ToArray());
                        consList.Clear();
                    }
                }
                else
                {
                    ShortMessageAudienceSetConstraints foundOne;
                    // A pair with no entry in the available set has no matching rows and is
                    // skipped.
                    if (fkMap.TryGetValue(item.CacheKey, out foundOne))
                        HandleConstraints("[" + "[ShortMessageRefKeyAvailable" + "]]", foundOne);

                }
            }
            if (fkMap == null)
            {
                if (consList.Count > 0)
                {
                    HandleConstraintBlock("[" + "[ShortMessageRefKeyAvailable" + "]]", consList.ToArray());
                    consList.Clear();
                }
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessageAudience,
                ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities
            });

        }
        
        /// <summary>
        /// Every UserID announced since InitDependencies, kept the same way as ShortMessageRefKeys.
        /// </summary>
        private List<ForeignKeyData<string>> UserRefKeys { get; set; }

        /// <summary>
        /// Mirror of ShortMessageRefKeyAvailable with the roles swapped: the new UserID is paired
        /// with every stored MsgID, filtered by the MsgIDs of the available pairs when that set
        /// exists.
        /// </summary>
        public void UserRefKeyAvailable(string _UserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessageAudience,
                ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities
            });

            List<ShortMessageAudienceSetConstraints> consList = new List<ShortMessageAudienceSetConstraints>();

            ForeignKeyData<string> fk = new ForeignKeyData<string>()
            {
                KeyValue = _UserID
            };
            UserRefKeys.Add(fk);

            Dictionary<string, ShortMessageAudienceSetConstraints> fkMap = null;
            if (CurrAvailableCcs != null)
            {
                fkMap = new Dictionary<string, ShortMessageAudienceSetConstraints>();
                foreach (ShortMessageAudienceSetConstraints c in CurrAvailableCcs)
                    fkMap.Add(c.CacheKey, c);
            }


            ForeignKeyData<string>[] foreignKeys;
            if (CurrAvailableCcs == null) foreignKeys = ShortMessageRefKeys.ToArray();
            else foreignKeys = ShortMessageRefKeys.Where(d => CurrAvailableCcs.Where(x => x.MsgIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (ForeignKeyData<string> foreignKey in foreignKeys)
            {
                ShortMessageAudienceSetConstraints item = new ShortMessageAudienceSetConstraints()
                {
                    MsgIDWrap = foreignKey,
UserIDWrap = fk                
                };
                if (fkMap == null)
                {
                    consList.Add(item);

                    // Same batching rule as in ShortMessageRefKeyAvailable. Full blocks are sent
                    // as they fill, and the remainder is sent after the loop.
                    if (consList.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[" + "[UserRefKeyAvailable" + "]]", consList.ToArray());
                        consList.Clear();
                    }
                }
                else
                {
                    ShortMessageAudienceSetConstraints foundOne;
                    if (fkMap.TryGetValue(item.CacheKey, out foundOne))
                        HandleConstraints("[" + "[UserRefKeyAvailable" + "]]", foundOne);

                }
            }
            if (fkMap == null)
            {
                if (consList.Count > 0)
                {
                    HandleConstraintBlock("[" + "[UserRefKeyAvailable" + "]]", consList.ToArray());
                    consList.Clear();
                }
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessageAudience,
                ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities
            });

        }
        
        /// <summary>
        /// Asks the service which pairs in the block have matching rows. Each returned pointer
        /// names a pair by its index in fkeyslist together with its row count, and pairs without
        /// matches are simply absent. Unlike PagedEntityEnum, the user filter here replaces the
        /// filter tokens outright.
        /// </summary>
        private void HandleConstraintBlock(string name, ShortMessageAudienceSetConstraints[] fkeyslist)
        {
            QueryExpresion baseQuery = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                baseQuery.FilterTks = CurrFilter;

            ConstraintsPtr[] ptrs = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, baseQuery);
            // With no matches the runner reports Idle and handles nothing from this block.
            if (ptrs.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessageAudience,
                    ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities
                });

                return;
            }
            foreach (ConstraintsPtr ptr in ptrs)
            {
                ShortMessageAudienceSetConstraints constraints = fkeyslist[ptr.FkeysIndex];
                // The count is stored on the pair so HandleConstraints can choose between paging
                // and a single query.
                constraints.ItemCount = ptr.ItemCount;
                HandleConstraints(name, constraints);
            }
        }

        /// <summary>
        /// Logs the pair, then reads its entities and runs each through EntityProc. With
        /// DataEntityBlockSize 50, a pair with 120 rows is paged in pages of 50, while one with 30
        /// rows is fetched by a single ConstraintQuery.
        /// </summary>
        private void HandleConstraints(string name, ShortMessageAudienceSetConstraints constraints)
        {
            IEnumerable<ShortMessageAudience> items;
            LogConstraintQuery(name, constraints.ItemCount, constraints);

            if (constraints.ItemCount > DataEntityBlockSize)
                items = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                QueryExpresion baseQuery = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    baseQuery.FilterTks = CurrFilter;
                items = repo.ConstraintQuery(cntx, _set, constraints, baseQuery);
                // Debug.Assert is compiled only in DEBUG builds, so this extra enumeration of
                // items happens only there.
                Debug.Assert(constraints.ItemCount == items.Count());

                // The count comes from the pair's ItemCount rather than the rows returned. The
                // paged path counts in PagedEntityEnum instead.
                LoadedEntities += constraints.ItemCount;
                double percent = (100.0 * LoadedEntities / TotalEntities);
                // A value below the last reported one also raises an event, so the display can
                // move backwards.
                if ((percent < prev_loadpercent) || (percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessageAudience, IsLoadEvent = true, DonePercent = percent });
                    prev_loadpercent = percent;
                }
            }

            // On the paged path, this loop is what drives the page fetches.
            foreach (ShortMessageAudience item in items)
            {
                // Without an EntityProc the items are still counted as processed but are not
                // handled.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item, e => BuildDependOns(e));
                }
                ProcessedEntities += 1;

                double percent = (100.0 * ProcessedEntities / TotalEntities);
                if ((percent < prev_percent) || (percent - prev_percent > percent_threshold) || (LoadedEntities == TotalEntities))
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessageAudience, DonePercent = percent });
                    prev_percent = percent;
                }
            }
        }

        /// <summary>
        /// One logger is shared by all instances of the runner.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ShortMessageAudienceRunner));

        private void LogConstraintQuery(string name, long itemCount, ShortMessageAudienceSetConstraints fkeys)
        {
            // The wrapper objects are written through their string conversion, not through their
            // KeyValue.
            log.Info(name + ", " + itemCount + " found under condition (MsgID = " + fkeys.MsgIDWrap + ", UserID = " + fkeys.UserIDWrap + ")");
        }


        /// <summary>
        /// Stays null until GetEntityCount fills it. Once set, the key notifications switch from
        /// batched match discovery to lookups in this set.
        /// </summary>
        private ShortMessageAudienceSetConstraints[] CurrAvailableCcs = null;

        /// <summary>
        /// Stamps the current TotalEntities onto the set before querying. It then follows
        /// NextPageId until it is null, so CurrAvailableCcs ends up holding every available pair
        /// across all pages.
        /// </summary>
        public long GetEntityCount(ShortMessageAudienceSet set)
        {
            set.EntityCount = TotalEntities;

            QueryExpresion baseQuery = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                baseQuery.FilterTks = CurrFilter;

            ShortMessageAudienceSetConstraintsColl coll = repo.QuerySetConstraints(cntx,
                set, baseQuery, OpContext.RelationPageSize, null);
            string nextPageId = coll.NextPageId;
            if (nextPageId == null)
                CurrAvailableCcs = coll.AvailableOnes;
            else
            {
                List<ShortMessageAudienceSetConstraints> ccons = new List<ShortMessageAudienceSetConstraints>(coll.AvailableOnes);
                while (nextPageId != null)
                {
                    ShortMessageAudienceSetConstraintsColl coll2 = repo.QuerySetConstraints(cntx,
                        set, baseQuery, OpContext.RelationPageSize, nextPageId);
                    nextPageId = coll2.NextPageId;
                    ccons.AddRange(coll2.AvailableOnes);
                }
                CurrAvailableCcs = ccons.ToArray();
            }
            // AllCounts is taken from the first response only.
            return coll.AllCounts;
        }

        public void InitSetSummary()
        {
            QueryExpresion baseQuery = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                baseQuery.FilterTks = CurrFilter;
            // Setting the total also adds its change to OpContext.TotalEntities.
            TotalEntities = repo.QueryEntityCount(cntx, _set, baseQuery);
        }

        /// <summary>
        /// Only emits state events and does not enumerate anything. With a zero total, 100 percent
        /// is reported for both processing and loading so listeners see the set as complete. Both
        /// branches end with Idle.
        /// </summary>
        public void StartProcess()
        {
            if (_StartVisited)  // Prevent current loop being reset while processing is on
                return;

            _StartVisited = true;
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessageAudience,
                    ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities
                });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessageAudience, IsLoadEvent = false, DonePercent = 100 });
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessageAudience, IsLoadEvent = true, DonePercent = 100 });
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessageAudience,
                ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities
            });

        }

        public void SummarizeState()
        {
            // The run counts as complete only if every counted entity was processed. Any
            // shortfall, or an overshoot, is reported as Partial.
            if (ProcessedEntities == TotalEntities) // Otherwise process is interrupted prematurely
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessageAudience,
                    ProcState = EntitySetProcState.Done, TotalItems = TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessageAudience,
                    ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities
                });

            // Propagation is switched off so zeroing the counters leaves the visitor's totals
            // intact. Clearing repo means InitDependencies must run again before any further
            // query, and TotalEntities is kept.
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            repo = null;
            _updateContextState = true;
        }
    }
}
