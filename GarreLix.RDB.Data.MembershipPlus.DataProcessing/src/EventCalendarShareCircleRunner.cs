/*
 * Streams the share-circle records for each pair of event key and association-type key to the
 * visitor's entity processor, and reports load and processing progress to the visitor along the
 * way. InitDependencies binds the service proxy and resets the counters. InitSetSummary then sets
 * the total, and GetEntityCount can gather the pairs that exist. Each key callback stores its key
 * and pairs it with every stored key of the other kind. It sends those pairs either in blocks to a
 * service match query or, once the existing pairs are known, one by one to HandleConstraints,
 * which reads each pair's records in one query or page by page and hands each record to
 * EntityProc. Counter changes are forwarded as differences to the visitor's shared totals, and
 * SummarizeState reports Done or Partial before clearing the local counters without changing those
 * totals.
 */
#pragma warning disable 1591

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using log4net;

    /// <summary>
    /// Walks the share circles of calendar events, one (event, association type) key pair at a
    /// time, and hands each record to the visitor's processor.
    /// </summary>
    internal class EventCalendarShareCircleRunner : IDataSetRunner
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EventCalendarShareCircleRunner));

        /// <summary>
        /// Serves two purposes: the page size PagedEntityEnum requests, and the threshold in
        /// HandleConstraints above which a pair's records are paged instead of read in one query.
        /// </summary>
        private int _dataEntityBlockSize = 50;

        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        /// <summary>
        /// Local counts for this set only; each setter also applies the change to the matching
        /// total on OpContext while _updateContextState is true.
        /// </summary>
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;

        /// <summary>
        /// When false, the counter setters change only the local fields; SummarizeState turns it
        /// off just for its reset.
        /// </summary>
        private bool _updateContextState = true;

        /// <summary>
        /// One set descriptor reused by every proxy call except GetEntityCount; PagedEntityEnum
        /// writes the page sizes into it before each paged walk.
        /// </summary>
        private EventCalendarShareCircleSet _set = new EventCalendarShareCircleSet();

        public long TotalEntities
        {
            get { return _totalEntities; }
            private set
            {
                // Only the difference is forwarded, so several runners can add into one total.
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
                // Skipping equal values avoids a zero-delta update; for example LoadedEntities
                // going from 40 to 90 adds 50 to OpContext.LoadedEntities, and setting it to 90
                // again does nothing.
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
        /// Assigned only in InitDependencies, which must run first: the filter, the progress
        /// quantum and every event go through it.
        /// </summary>
        public MembershipPlusVisitor OpContext { get; private set; }

        /// <summary>
        /// The filter lives on the visitor, so writing it here changes what the visitor holds for
        /// this set; when non-empty it replaces the base filter in count and match queries and is
        /// ANDed with the pair condition when paging.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get { return OpContext.EventCalendarShareCircleFilter; }
            set { OpContext.EventCalendarShareCircleFilter = value; }
        }

        /// <summary>
        /// Built in InitDependencies and set to null by SummarizeState, so every walk needs a fresh
        /// InitDependencies before any proxy call.
        /// </summary>
        public EventCalendarShareCircleServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }

        /// <summary>
        /// Last percentages reported for loading and for processing; a new event goes out only when
        /// the value has grown by more than PercentageQuanta, reached the total, or (in
        /// HandleConstraints) fallen below the stored value.
        /// </summary>
        private double prev_loadpercent = 0.0;
        private double prev_percent = 0.0;
        private double percent_threshold
        {
            get { return OpContext.PercentageQuanta; }
        }

        /// <summary>
        /// Makes StartProcess run once per InitDependencies.
        /// </summary>
        private bool _StartVisited = false;

        // Propagated key values
        private List<ForeignKeyData<string>> EventCalendarRefKeys { get; set; }
        /// <summary>
        /// Keys seen so far of each kind, in arrival order; nothing removes repeats, so a key
        /// announced twice is stored twice and its pairs are handled again.
        /// </summary>
        private List<ForeignKeyData<int>> UserAssociationTypeRefKeys { get; set; }

        /// <summary>
        /// Null until GetEntityCount fills it. While null, pairs go in blocks to the service match
        /// query; once set, only pairs found in it are handled, using its own entries with their
        /// item counts.
        /// </summary>
        private EventCalendarShareCircleSetConstraints[] CurrAvailableCcs = null;

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;

            cntx = ccntxt;
            OpContext = visitor;
            var binding = OpContext.GetServiceBinding();

            // Trailing slashes are trimmed before the service path is appended, so a base address
            // with or without a final slash gives the same endpoint.
            var address = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/EventCalendarShareCircleSet2.svc");

            this.repo = new EventCalendarShareCircleServiceProxy(binding, address);

            // Resetting through the setters with updates on removes this runner's earlier counts
            // from the shared totals, e.g. 30 loaded going to 0 subtracts 30; TotalEntities is not
            // reset and is what the Idle event reports.
            LoadedEntities = 0;
            ProcessedEntities = 0;

            prev_percent = 0.0;
            prev_loadpercent = 0.0;

            _StartVisited = false;

            EventCalendarRefKeys = new List<ForeignKeyData<string>>();
            UserAssociationTypeRefKeys = new List<ForeignKeyData<int>>();

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventCalendarShareCircle
                , ProcState = EntitySetProcState.Idle
                , TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Returns a new expression on each call, so callers can add to or replace FilterTks
        /// without affecting one another.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var expr = new QueryExpresion();
            expr.OrderTks = new List<QToken>();
            expr.FilterTks = new List<QToken>();

            // Ordering by the key pair gives a stable sequence, which the last-item keyed paging
            // relies on.
            expr.OrderTks.Add(new QToken() { TkName = "AssocTypeID" });
            expr.OrderTks.Add(new QToken() { TkName = "asc" });
            expr.OrderTks.Add(new QToken() { TkName = "EventID" });
            expr.OrderTks.Add(new QToken() { TkName = "asc" });

            return expr;
        }

        /// <summary>
        /// An iterator: nothing is fetched until HandleConstraints enumerates it, and loading and
        /// processing then alternate page by page. With no filter the condition reads AssocTypeID
        /// == 3 &amp;&amp; EventID == "abc" for the pair (3, "abc").
        /// </summary>
        private IEnumerable<EventCalendarShareCircle> PagedEntityEnum(CallContext cntx, EventCalendarShareCircleSetConstraints constraints, long total)
        {
            QueryExpresion expr = getBaseQueryExpr();
            // AssocTypeID is numeric and goes in unquoted; EventID is a string key and is quoted.
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                expr.FilterTks.Add(new QToken() { TkName = "AssocTypeID" });
                expr.FilterTks.Add(new QToken() { TkName = "==" });
                expr.FilterTks.Add(new QToken() { TkName = "" + constraints.AssocTypeIDWrap.KeyValue });
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "EventID" });
                expr.FilterTks.Add(new QToken() { TkName = "==" });
                expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.EventIDWrap.KeyValue + "\"" });
            }
            else
            {
                // The parentheses give ( pair ) && ( filter ), so an || inside CurrFilter cannot
                // widen the result beyond the pair.
                expr.FilterTks.Add(new QToken() { TkName = "(" });
                expr.FilterTks.Add(new QToken() { TkName = "AssocTypeID" });
                expr.FilterTks.Add(new QToken() { TkName = "==" });
                expr.FilterTks.Add(new QToken() { TkName = "" + constraints.AssocTypeIDWrap.KeyValue });
                expr.FilterTks.Add(new QToken() { TkName = "&&" });
                expr.FilterTks.Add(new QToken() { TkName = "EventID" });
                expr.FilterTks.Add(new QToken() { TkName = "==" });
                expr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.EventIDWrap.KeyValue + "\"" });
                expr.FilterTks.Add(new QToken() { TkName = ")" });
                expr.FilterTks.Add(new QToken() { TkName = "&&" });

                expr.FilterTks.Add(new QToken() { TkName = "(" });
                expr.FilterTks.AddRange(CurrFilter);
                expr.FilterTks.Add(new QToken() { TkName = ")" });
            }

            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;

            EventCalendarShareCirclePage prev_page = null;
            // The first block is requested with no last item, so it starts from the beginning of
            // the ordered results.
            EventCalendarShareCirclePageBlock curr_block = repo.NextPageBlock(cntx, _set, expr, null);

            while (true)
            {
                for (int i = 0; i < curr_block.Pages.Length; i++)
                {
                    var curr_page = curr_block.Pages[i];
                    // Such a page is skipped without a read and does not become prev_page.
                    if (i == 0 && curr_page.LastItem == null)
                        continue;

                    // Pages are keyed by the last item of the previous page; null reads the first.
                    curr_page.Items = repo.GetPageItems(cntx, _set, expr, prev_page == null ? null : prev_page.Items[prev_page.Items.Count - 1]).ToList();

                    LoadedEntities += curr_page.Items.Count;

                    // The running load count is divided by the set total; for example 120 loaded
                    // of 400 gives 30.0.
                    double percent = 100.0 * LoadedEntities / TotalEntities;

                    // With a quantum of 5 and 30 last reported, 34 sends nothing, while 36 sends
                    // an event and becomes the new reference value.
                    if (percent - prev_loadpercent > percent_threshold ||
                        LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() {
                            SetType = EntitySetType.EventCalendarShareCircle, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }

                    // A page's items are yielded only after its load event, and prev_page moves on
                    // only after the consumer has taken every item of the page.
                    foreach (var item in curr_page.Items)
                        yield return item;

                    prev_page = curr_page;
                } //for

                // A block marked last ends the walk. Otherwise the next block starts after the
                // final item of the last page read, and a null or empty reply also ends it.
                if (curr_block.IsLastBlock) break;

                curr_block = repo.NextPageBlock(cntx, _set, expr, prev_page.Items[prev_page.Items.Count - 1]);
                if (curr_block == null || curr_block.Pages.Length == 0)
                    break;

                System.Diagnostics.Debug.Assert(curr_block.Pages.Length == curr_block.BlockCount);
            } //while
        }

        internal void BuildDependOns(EventCalendarShareCircle item)
        {
            // Each resolved reference gets its own delayed loads and dependencies, then is marked
            // changed.
            item.EventCalendarRef = repo.MaterializeEventCalendarRef(cntx, item);

            if (item.EventCalendarRef != null)
            {
                // Delayed loads are filled before normalizing and building the reference's own
                // dependencies, so those steps see the full record; the association-type reference
                // below has no such step.
                OpContext.EventCalendarEnum.LoadDelayLoads(item.EventCalendarRef);
                item.EventCalendarRef.NormalizeValues();
                OpContext.EventCalendarEnum.BuildDependOns(item.EventCalendarRef);
                item.EventCalendarRef.IsEntityChanged = true;
            }

            item.UserAssociationTypeRef = repo.MaterializeUserAssociationTypeRef(cntx, item);

            if (item.UserAssociationTypeRef != null)
            {
                item.UserAssociationTypeRef.NormalizeValues();
                OpContext.UserAssociationTypeEnum.BuildDependOns(item.UserAssociationTypeRef);
                item.UserAssociationTypeRef.IsEntityChanged = true;
            }
        }

        /// <summary>
        /// Each new EventID is paired with every association type key seen so far, so each pair is
        /// formed once, by whichever of its two keys arrives second.
        /// </summary>
        public void EventCalendarRefKeyAvailable(string _EventID)
        {
            // Each key arrival is bracketed by a Processing event and an Idle event, so the state
            // returns to Idle even when no pair matches.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventCalendarShareCircle
                , ProcState = EntitySetProcState.Processing
                , TotalItems = TotalEntities
            });

            var constraintslist = new List<EventCalendarShareCircleSetConstraints>();

            var currkey = new ForeignKeyData<string>() { KeyValue = _EventID };
            // The key is stored before pairing, so any association-type key that arrives later is
            // paired with it.
            EventCalendarRefKeys.Add(currkey);

            Dictionary<string, EventCalendarShareCircleSetConstraints> availableDict = null;
            if (CurrAvailableCcs != null)
            {
                // Dictionary.Add throws on a repeated key, so the CacheKeys in CurrAvailableCcs
                // must be distinct.
                availableDict = new Dictionary<string, EventCalendarShareCircleSetConstraints>();
                foreach (var x in CurrAvailableCcs)
                    availableDict.Add(x.CacheKey, x);
            }

            ForeignKeyData<int>[] foreignkeys;

            // When the existing pairs are known, stored keys that appear in none of them are
            // dropped before pairing, which keeps lookups down.
            if (CurrAvailableCcs == null)
                foreignkeys = UserAssociationTypeRefKeys.ToArray();
            else
                foreignkeys = UserAssociationTypeRefKeys.Where(d => CurrAvailableCcs.Any(x => x.AssocTypeIDWrap.KeyValue == d.KeyValue)).ToArray();

            foreach (var fkey in foreignkeys)
            {
                var constraints = new EventCalendarShareCircleSetConstraints
                {
                    AssocTypeIDWrap = fkey,
                    EventIDWrap = currkey
                };

                if (availableDict == null)
                {
                    constraintslist.Add(constraints);
                    // Pairs are flushed every FKSetBlockSize; with a block size of 25 and 60
                    // stored keys, blocks of 25 and 25 go out here and the last 10 after the loop.
                    if (constraintslist.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[EventCalendarRefKeyAvailable]]", constraintslist.ToArray());
                        constraintslist.Clear();
                    }
                }
                else
                {
                    EventCalendarShareCircleSetConstraints x = null;
                    // The pair built here serves only as a lookup key; the stored entry, which
                    // carries the item count, is what gets handled.
                    if (availableDict.TryGetValue(constraints.CacheKey, out x))
                        HandleConstraints("[[EventCalendarRefKeyAvailable]]", x);
                }
            }

            if (availableDict == null)
            {
                // Sends the final partial block, if any.
                if (constraintslist.Count > 0)
                {
                    HandleConstraintBlock("[[EventCalendarRefKeyAvailable]]", constraintslist.ToArray());
                    constraintslist.Clear();
                }
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventCalendarShareCircle
                , ProcState = EntitySetProcState.Idle
                , TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// This mirrors EventCalendarRefKeyAvailable with the two key roles swapped.
        /// </summary>
        public void UserAssociationTypeRefKeyAvailable(int _AssocTypeID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventCalendarShareCircle
                , ProcState = EntitySetProcState.Processing
                , TotalItems = TotalEntities
            });

            var constraintslist = new List<EventCalendarShareCircleSetConstraints>();

            var currkey = new ForeignKeyData<int>() { KeyValue = _AssocTypeID };
            // Stored before pairing, just as in the event-key callback, so later event keys are
            // paired with this one.
            UserAssociationTypeRefKeys.Add(currkey);

            Dictionary<string, EventCalendarShareCircleSetConstraints> availableDict = null;
            if (CurrAvailableCcs != null)
            {
                availableDict = new Dictionary<string, EventCalendarShareCircleSetConstraints>();
                foreach (var x in CurrAvailableCcs)
                    availableDict.Add(x.CacheKey, x);
            }

            ForeignKeyData<string>[] foreignkeys;

            if (CurrAvailableCcs == null)
                foreignkeys = EventCalendarRefKeys.ToArray();
            else
                foreignkeys = EventCalendarRefKeys.Where(d => CurrAvailableCcs.Any(x => x.EventIDWrap.KeyValue == d.KeyValue)).ToArray();

            foreach (var fkey in foreignkeys)
            {
                var constraints = new EventCalendarShareCircleSetConstraints
                {
                    AssocTypeIDWrap = currkey,
                    EventIDWrap = fkey
                };

                if (availableDict == null)
                {
                    constraintslist.Add(constraints);
                    if (constraintslist.Count >= OpContext.FKSetBlockSize)
                    {
                        HandleConstraintBlock("[[UserAssociationTypeRefKeyAvailable]]", constraintslist.ToArray());
                        constraintslist.Clear();
                    }
                }
                else
                {
                    EventCalendarShareCircleSetConstraints x = null;
                    if (availableDict.TryGetValue(constraints.CacheKey, out x))
                        HandleConstraints("[[UserAssociationTypeRefKeyAvailable]]", x);
                }
            }

            if (availableDict == null)
            {
                if (constraintslist.Count > 0)
                {
                    HandleConstraintBlock("[[UserAssociationTypeRefKeyAvailable]]", constraintslist.ToArray());
                    constraintslist.Clear();
                }
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventCalendarShareCircle
                , ProcState = EntitySetProcState.Idle
                , TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// The service returns only the pairs that match, each with its index into fkeyslist and
        /// its item count.
        /// </summary>
        private void HandleConstraintBlock(string name, EventCalendarShareCircleSetConstraints[] fkeyslist)
        {
            var expr = getBaseQueryExpr();
            // The filter replaces the base filter rather than joining it, because the pair
            // conditions travel separately in fkeyslist.
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks = CurrFilter;

            var ptrs = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, expr);
            // With no match, an Idle event is sent and no counters change.
            if (ptrs.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventCalendarShareCircle
                    , ProcState = EntitySetProcState.Idle
                    , TotalItems = TotalEntities
                });
                return;
            }

            foreach (var ptr in ptrs)
            {
                // FkeysIndex points back into the array that was sent. ItemCount is written into
                // that entry, and HandleConstraints uses it to choose between one query and
                // paging.
                var constraints = fkeyslist[ptr.FkeysIndex];
                constraints.ItemCount = ptr.ItemCount;

                HandleConstraints(name, constraints);
            }
        }

        private void HandleConstraints(string name, EventCalendarShareCircleSetConstraints constraints)
        {
            IEnumerable<EventCalendarShareCircle> currset;

            LogConstraintQuery(name, constraints.ItemCount, constraints);
            // Sets larger than one block are streamed page by page; smaller ones come in one query.
            if (constraints.ItemCount > DataEntityBlockSize)
            {
                // With a block size of 50, a pair with 51 records is paged and a pair with 50 is
                // read in one query.
                currset = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            }
            else
            {
                var expr = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    expr.FilterTks = CurrFilter;

                currset = repo.ConstraintQuery(cntx, _set, constraints, expr);

                // Checked only in debug builds: the query must return the count the match step
                // reported.
                System.Diagnostics.Debug.Assert(constraints.ItemCount == currset.Count());

                // The whole query is counted as loaded at once, using ItemCount rather than the
                // number of items returned.
                LoadedEntities += constraints.ItemCount;

                double percent = 100.0 * LoadedEntities / TotalEntities;

                if (percent < prev_loadpercent || percent - prev_loadpercent > percent_threshold ||
                    LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.EventCalendarShareCircle
                        , IsLoadEvent = true
                        , DonePercent = percent
                    });
                    prev_loadpercent = percent;
                }
            }

            foreach (var item in currset)
            {
                // Without EntityProc, items are still counted as processed, so progress events and
                // the final Done state come out the same.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    // BuildDependOns is passed as the dependency callback, and the processor
                    // decides whether to call it.
                    OpContext.EntityProc.Process(item, (e) => { BuildDependOns(e); });
                }

                ProcessedEntities += 1;

                double percent = 100.0 * ProcessedEntities / TotalEntities;

                // Once everything is loaded the last condition is always true, so each remaining
                // processed item sends its own event.
                if (percent < prev_percent || percent - prev_percent > percent_threshold ||
                    LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent()
                    {
                        SetType = EntitySetType.EventCalendarShareCircle
                        , IsLoadEvent = false
                        , DonePercent = percent });
                    prev_percent = percent;
                }
            }
        }

        private void LogConstraintQuery(string name, long itemCount, EventCalendarShareCircleSetConstraints fkeys)
        {
            // The key wrappers are concatenated as they are, so the log shows whatever their
            // ToString produces.
            log.Info(name + ", " + itemCount + " found under condition (" + "AssocTypeID = " + fkeys.AssocTypeIDWrap + ", " + "EventID = " + fkeys.EventIDWrap + ")");
        }

        /// <summary>
        /// Gathers every page of the available key pairs into CurrAvailableCcs and returns AllCounts
        /// from the first page.
        /// </summary>
        public long GetEntityCount(EventCalendarShareCircleSet set)
        {
            // The caller's set gets the current total, and the queries below use that set rather
            // than _set.
            set.EntityCount = TotalEntities;

            var expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks = CurrFilter;

            // The first page is requested with a null page id, and the loop below follows
            // NextPageId until it is null, collecting every page into one array.
            var constraints_coll = repo.QuerySetConstraints(cntx, set, expr, OpContext.RelationPageSize, null);

            var nextPageId = constraints_coll.NextPageId;

            if (nextPageId == null)
                CurrAvailableCcs = constraints_coll.AvailableOnes;
            else
            {
                var coll = new List<EventCalendarShareCircleSetConstraints>(constraints_coll.AvailableOnes);

                while (nextPageId != null)
                {
                    var next_coll = repo.QuerySetConstraints(cntx, set, expr, OpContext.RelationPageSize, nextPageId);
                    nextPageId = next_coll.NextPageId;
                    coll.AddRange(next_coll.AvailableOnes);
                }

                CurrAvailableCcs = coll.ToArray();
            }

            return constraints_coll.AllCounts;
        }

        public void InitSetSummary()
        {
            var expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expr.FilterTks = CurrFilter;

            // Assigning through the setter changes the visitor total by the difference: 0 to 400
            // adds 400, and a later call returning 380 subtracts 20.
            TotalEntities = repo.QueryEntityCount(cntx, _set, expr);
        }

        /// <summary>
        /// Runs only once per InitDependencies. An empty set reports 100% at once.
        /// </summary>
        public void StartProcess()
        {
            // Later calls return at once until InitDependencies clears the flag.
            if (_StartVisited)
                return;

            _StartVisited = true;

            // Both branches end in the Idle event below. A non-empty set just marks Processing
            // here, because its records are handled later from the key callbacks.
            if (TotalEntities > 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventCalendarShareCircle
                    , ProcState = EntitySetProcState.Processing
                    , TotalItems = TotalEntities
                });
            }
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.EventCalendarShareCircle
                    , IsLoadEvent = false
                    , DonePercent = 100
                });
                OpContext.OnEnumProgress(new EnumProgressEvent()
                {
                    SetType = EntitySetType.EventCalendarShareCircle
                    , IsLoadEvent = true
                    , DonePercent = 100
                });
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.EventCalendarShareCircle
                , ProcState = EntitySetProcState.Idle
                , TotalItems = TotalEntities
            });
        }

        /// <summary>
        /// Done when the number processed equals the total, Partial otherwise.
        /// </summary>
        public void SummarizeState()
        {
            // This compares the local counters, which the earlier InitDependencies reset, against
            // the total.
            if (ProcessedEntities == TotalEntities)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventCalendarShareCircle
                    , ProcState = EntitySetProcState.Done
                    , TotalItems = TotalEntities
                });
            }
            else
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.EventCalendarShareCircle
                    , ProcState = EntitySetProcState.Partial
                    , TotalItems = TotalEntities
                });
            }

            // The counters are reset with context updates off, so the shared totals keep what this
            // set contributed.
            _updateContextState = false;

            LoadedEntities = 0;
            ProcessedEntities = 0;

            prev_percent = 0.0;
            prev_loadpercent = 0.0;

            // TotalEntities is left untouched; any further proxy call requires InitDependencies to
            // build a new proxy.
            repo = null;

            _updateContextState = true;
        }
    }
}
