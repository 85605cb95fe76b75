/*
 * Enumerates NotificationTaskSchedule entities from a remote data service as their three foreign
 * keys (EventID, NotificationID, AssignerID) are reported, and passes each entity to
 * OpContext.EntityProc. Each arriving key is crossed with the keys already seen of the other two
 * kinds to form constraint triples. Those triples are either looked up in the list GetEntityCount
 * fetched or sent in blocks for the service to find the ones with matches. Matching triples are
 * loaded in one query or page by page, then processed, while load and process counters push their
 * changes into OpContext and drive progress events. InitDependencies must come first, since it
 * creates repo, and SummarizeState last, since it drops it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// The three key lists and CurrAvailableCcs persist across key callbacks within a run.
    /// InitDependencies resets the key lists, while CurrAvailableCcs is assigned only by
    /// GetEntityCount.
    /// </summary>
    internal class NotificationTaskScheduleRunner : IDataSetRunner
    {
        //
        // Data-Row-Entity block size, 50 by default
        //
        private int _dataEntityBlockSize = 50;
        /// <summary>
        /// Serves both as the page size for paged loading and as the cut-off in HandleConstraints.
        /// At the default 50, a triple with 51 matches is paged, while one with 50 is fetched in a
        /// single query.
        /// </summary>
        public int DataEntityBlockSize
        {
            get
            {
                return _dataEntityBlockSize;
            }
            set
            {
                _dataEntityBlockSize = value;
            }
        }

        private long _totalEntities = 0;
        /// <summary>
        /// The setter has no equality check and, while _updateContextState is true, adds the
        /// difference to OpContext.TotalEntities. Setting 120 over a previous 100 therefore adds 20
        /// to the shared total.
        /// </summary>
        public long TotalEntities
        {
            get
            {
                return _totalEntities;
            }
            private set
            {
                if (_updateContextState)
                    OpContext.TotalEntities += value - _totalEntities;
                _totalEntities = value;
            }
        }
        private long _loadedEntities = 0;
        /// <summary>
        /// Like TotalEntities, only the change is forwarded to OpContext, and nothing is sent when
        /// the value is unchanged. InitDependencies setting it to 0 therefore takes back out any
        /// count this runner still holds.
        /// </summary>
        public long LoadedEntities
        {
            get
            {
                return _loadedEntities;
            }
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
        private long _processedEntities = 0;
        /// <summary>
        /// Counts items passed through the processing loop whether or not EntityProc is set.
        /// SummarizeState compares it to TotalEntities to choose between Done and Partial.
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
                        OpContext.ProcessedEntities += value - _processedEntities;
                    _processedEntities = value;
                }
            }
        }
        /// <summary>
        /// When false, the counter setters change only the local fields. SummarizeState clears it
        /// briefly so that resetting counters leaves OpContext's totals as they are.
        /// </summary>
        private bool _updateContextState = true;
        private MembershipPlusVisitor _opContext;
        public MembershipPlusVisitor OpContext
        {
            get
            {
                return _opContext;
            }
            private set
            {
                _opContext = value;
            }
        }
        /// <summary>
        /// The extra filter is stored on OpContext, so every reader of
        /// NotificationTaskScheduleFilter sees the same list. Queries here either use it as the
        /// whole filter or append it in parentheses after the key conditions.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
            {
                return OpContext.NotificationTaskScheduleFilter;
            }
            set
            {
                OpContext.NotificationTaskScheduleFilter = value;
            }
        }
        /// <summary>
        /// Carries the paging settings that PagedEntityEnum writes and that every service call
        /// receives.
        /// </summary>
        private NotificationTaskScheduleSet _set = new NotificationTaskScheduleSet();
        public NotificationTaskScheduleServiceProxy repo
        {
            get; private set;
        }
        public CallContext cntx { get; private set; }
        /// <summary>
        /// Minimum rise in percent between two progress events, read from OpContext each time it is
        /// used.
        /// </summary>
        private double percent_threshold
        {
            get
            {
                return OpContext.PercentageQuanta;
            }
        }
        /// <summary>
        /// Last reported load and process percentages. A new event fires once the current value
        /// rises past these by more than the threshold.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;
            OpContext = visitor;
            var binding = OpContext.GetServiceBinding();
            // Trailing slashes on baseAddress are trimmed before the service path is appended, so
            // a base with or without a final '/' yields exactly one separator.
            var addr = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/NotificationTaskScheduleSet2.svc");

            this.repo = new NotificationTaskScheduleServiceProxy(binding, addr);

            // These resets go through the setters with _updateContextState true, so counts left on
            // this runner are removed from OpContext.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            // Re-arms StartProcess, which otherwise runs only once.
            _StartVisited = false;

            // Key lists start fresh for each run; a triple can only be formed from keys reported
            // after this point.
            EventCalendarRefKeys = new List<ForeignKeyData<string>>();
            MemberNotificationRefKeys = new List<ForeignKeyData<string>>();
            UserRefKeys = new List<ForeignKeyData<string>>();
            // The seeded null key lets triples for schedules without an AssignerID be formed.
            // PagedEntityEnum turns a null AssignerID into an 'is null' test.
            UserRefKeys.Add(new ForeignKeyData<string>() { KeyValue = null });
            // Reports Idle with the current TotalEntities, which this method does not reset.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Returns a new expression on every call because callers add to or replace FilterTks.
        /// Order tokens come in name/direction pairs, sorting by EventID and then NotificationID,
        /// both ascending.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            var expression = new QueryExpresion();
            expression.OrderTks = new List<QToken>();
            expression.FilterTks = new List<QToken>();
            expression.OrderTks.Add(new QToken() { TkName = "EventID" });
            expression.OrderTks.Add(new QToken() { TkName = "asc" });
            expression.OrderTks.Add(new QToken() { TkName = "NotificationID" });
            expression.OrderTks.Add(new QToken() { TkName = "asc" });
            return expression;
        }

        /// <summary>
        /// Lazily streams every schedule matching one triple, loading a page only when the caller
        /// iterates that far, so load progress events interleave with processing. Without
        /// CurrFilter the tokens read EventID == "e" &amp;&amp; NotificationID == "n" &amp;&amp;
        /// AssignerID == "a", or AssignerID is null. With CurrFilter, that group is wrapped in
        /// parentheses and joined by &amp;&amp; to the parenthesized CurrFilter.
        /// </summary>
        private IEnumerable<NotificationTaskSchedule> PagedEntityEnum(CallContext cntx, NotificationTaskScheduleSetConstraints constraints, long total)
        {
            QueryExpresion expression = getBaseQueryExpr();

            // Filter the query with constraints
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                // Filter the query with constraints
                expression.FilterTks.Add(new QToken() { TkName = "EventID" });
                expression.FilterTks.Add(new QToken() { TkName = "==" });
                expression.FilterTks.Add(new QToken() { TkName = "\"" + constraints.EventIDWrap.KeyValue + "\"" });
                expression.FilterTks.Add(new QToken() { TkName = "&&" });
                expression.FilterTks.Add(new QToken() { TkName = "NotificationID" });
                expression.FilterTks.Add(new QToken() { TkName = "==" });
                expression.FilterTks.Add(new QToken() { TkName = "\"" + constraints.NotificationIDWrap.KeyValue + "\"" });
                expression.FilterTks.Add(new QToken() { TkName = "&&" });
                expression.FilterTks.Add(new QToken() { TkName = "AssignerID" });
                // A null AssignerID key becomes an 'is null' token instead of a quoted comparison.
                if (constraints.AssignerIDWrap.KeyValue == null)
                    expression.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expression.FilterTks.Add(new QToken() { TkName = "==" });
                    expression.FilterTks.Add(new QToken() { TkName = "\"" + constraints.AssignerIDWrap.KeyValue + "\"" });
                }
            }
            else
            {
                // Filter the query with constraints
                expression.FilterTks.Add(new QToken() { TkName = "(" });
                expression.FilterTks.Add(new QToken() { TkName = "EventID" });
                expression.FilterTks.Add(new QToken() { TkName = "==" });
                expression.FilterTks.Add(new QToken() { TkName = "\"" + constraints.EventIDWrap.KeyValue + "\"" });
                expression.FilterTks.Add(new QToken() { TkName = "&&" });
                expression.FilterTks.Add(new QToken() { TkName = "NotificationID" });
                expression.FilterTks.Add(new QToken() { TkName = "==" });
                expression.FilterTks.Add(new QToken() { TkName = "\"" + constraints.NotificationIDWrap.KeyValue + "\"" });
                expression.FilterTks.Add(new QToken() { TkName = "&&" });
                expression.FilterTks.Add(new QToken() { TkName = "AssignerID" });
                if (constraints.AssignerIDWrap.KeyValue == null)
                    expression.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    expression.FilterTks.Add(new QToken() { TkName = "==" });
                    expression.FilterTks.Add(new QToken() { TkName = "\"" + constraints.AssignerIDWrap.KeyValue + "\"" });
                }
                expression.FilterTks.Add(new QToken() { TkName = ")" });
                expression.FilterTks.Add(new QToken() { TkName = "&&" });
                expression.FilterTks.Add(new QToken() { TkName = "(" });
                // CurrFilter's tokens are copied into this expression's list, so the shared list
                // itself is not modified here.
                expression.FilterTks.AddRange(CurrFilter);
                expression.FilterTks.Add(new QToken() { TkName = ")" });
            }

            // Each page holds DataEntityBlockSize items and each block requests 10 pages. The
            // first block request passes null as its starting point.
            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            NotificationTaskSchedulePage prevPage = null;
            NotificationTaskSchedulePageBlock pageBlock = repo.NextPageBlock(cntx, _set, expression, null);
            while (true)
            {
                // Each page is loaded from the last item of the page before it, which carries over
                // across blocks. The very first load passes null.
                for (int i = 0; i < pageBlock.Pages.Length; ++i)
                {
                    var page = pageBlock.Pages[i];

                    // A block's first page whose LastItem is null is skipped without a load.
                    if (i == 0 && page.LastItem == null)
                        continue;

                    // Load page
                    page.Items = repo.GetPageItems(cntx, _set, expression, prevPage == null ? null : prevPage.Items[prevPage.Items.Count - 1]).ToList();
                    // With TotalEntities 200 and a threshold of 5, loading 50 items gives 25%,
                    // which beats the last report of 0 by more than 5 and fires an event. Reaching
                    // the total always fires one.
                    LoadedEntities += page.Items.Count;
                    var percent = 100.0 * LoadedEntities / TotalEntities;
                    if (percent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.NotificationTaskSchedule, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }

                    // Return items, for performance of dynamic table generation, paging is required
                    foreach (var item in page.Items)
                    {
                        yield return item;
                    }

                    prevPage = page;
                }
                // The last block ends the loop before any further request is made.
                if (pageBlock.IsLastBlock)
                    break;

                // The next block starts after the final item of the last page loaded. A null or
                // empty block also ends enumeration.
                pageBlock = repo.NextPageBlock(cntx, _set, expression, prevPage.Items[prevPage.Items.Count - 1]);
                if (pageBlock == null || pageBlock.Pages.Length == 0)
                    break;

                // Debug builds check the block's page array against its reported BlockCount.
                Debug.Assert(pageBlock.Pages.Count() == pageBlock.BlockCount);
            }
        }

        /// <summary>
        /// Used as the callback to EntityProc.Process. It fetches each referenced entity from the
        /// service, normalizes it, recursively builds that entity's own references through the
        /// matching enum on OpContext, and flags it as changed.
        /// </summary>
        internal void BuildDependOns(NotificationTaskSchedule item)
        {
            // MaterializeDependOn
            {
                // The event calendar and member notification references also get their delayed
                // loads filled before they are normalized.
                item.EventCalendarRef = repo.MaterializeEventCalendarRef(cntx, item);
                if (item.EventCalendarRef != null)
                {
                    OpContext.EventCalendarEnum.LoadDelayLoads(item.EventCalendarRef);
                    item.EventCalendarRef.NormalizeValues();
                    OpContext.EventCalendarEnum.BuildDependOns(item.EventCalendarRef);
                    item.EventCalendarRef.IsEntityChanged = true;
                }
            }
            // MaterializeDependOn
            {
                item.MemberNotificationRef = repo.MaterializeMemberNotificationRef(cntx, item);
                if (item.MemberNotificationRef != null)
                {
                    OpContext.MemberNotificationEnum.LoadDelayLoads(item.MemberNotificationRef);
                    item.MemberNotificationRef.NormalizeValues();
                    OpContext.MemberNotificationEnum.BuildDependOns(item.MemberNotificationRef);
                    item.MemberNotificationRef.IsEntityChanged = true;
                }
            }
            // MaterializeDependOn
            {
                // No service call is made when AssignerID is null, and UserRef is then set to
                // null.
                item.UserRef = item.AssignerID == null ? null : repo.MaterializeUserRef(cntx, item);
                if (item.UserRef != null)
                {
                    item.UserRef.NormalizeValues();
                    OpContext.UserEnum.BuildDependOns(item.UserRef);
                    item.UserRef.IsEntityChanged = true;
                }
            }
        }

        /// <summary>
        /// Every EventID reported so far, crossed with later NotificationID and AssignerID
        /// arrivals.
        /// </summary>
        private List<ForeignKeyData<string>> EventCalendarRefKeys { get; set; }
        /// <summary>
        /// Builds every triple from the new EventID and the known NotificationID and AssignerID
        /// keys. A new key joins only the other two lists, so each triple is formed by whichever of
        /// its keys arrives last. With no NotificationID reported yet, nothing is built. For
        /// example, 2 notification keys and UserRefKeys holding null plus one user give 4 triples.
        /// </summary>
        public void EventCalendarRefKeyAvailable(string _EventID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });

            List<NotificationTaskScheduleSetConstraints> constraintsList = new List<NotificationTaskScheduleSetConstraints>();
            ForeignKeyData<string> d = new ForeignKeyData<string>() { KeyValue = _EventID };
            EventCalendarRefKeys.Add(d);
            // Without CurrAvailableCcs, triples are sent in blocks for the service to find
            // matches. With it, only triples whose CacheKey appears there are handled, using the
            // stored constraint and its count. Dictionary.Add throws on a repeated key, so those
            // CacheKeys must be distinct.
            Dictionary<string, NotificationTaskScheduleSetConstraints> availableByCacheKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByCacheKey = new Dictionary<string, NotificationTaskScheduleSetConstraints>();
                foreach (var index in CurrAvailableCcs)
                    availableByCacheKey.Add(index.CacheKey, index);
            }
            // In lookup mode the other key lists are first pruned to values that occur in some
            // available constraint. This shrinks the cross product before the CacheKey lookups.
            var leftKeys = CurrAvailableCcs == null
                ? MemberNotificationRefKeys.ToArray()
                : MemberNotificationRefKeys.Where(delegate (ForeignKeyData<string> k)
                  {
                      return CurrAvailableCcs.Where(delegate (NotificationTaskScheduleSetConstraints x) { return x.NotificationIDWrap.KeyValue == k.KeyValue; }).Any();
                  }).ToArray();
            var rightKeys = CurrAvailableCcs == null
                ? UserRefKeys.ToArray()
                : UserRefKeys.Where(delegate (ForeignKeyData<string> k)
                  {
                      return CurrAvailableCcs.Where(delegate (NotificationTaskScheduleSetConstraints x) { return x.AssignerIDWrap.KeyValue == k.KeyValue; }).Any();
                  }).ToArray();
            foreach (var x in leftKeys)
            {
                foreach (var y in rightKeys)
                {
                    // The new EventID wrapper is shared by every triple built in this call.
                    var constraints = new NotificationTaskScheduleSetConstraints() { EventIDWrap = d, NotificationIDWrap = x, AssignerIDWrap = y };

                    if (availableByCacheKey == null)
                    {
                        constraintsList.Add(constraints);
                        // Blocks are flushed at OpContext.FKSetBlockSize. With 6 triples and a
                        // size of 4, one block of 4 is sent here and the remaining 2 after the
                        // loops.
                        if (constraintsList.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[EventCalendarRefKeyAvailable]]", constraintsList.ToArray());
                            constraintsList.Clear();
                        }
                    }
                    else
                    {
                        NotificationTaskScheduleSetConstraints ccitem;
                        if (availableByCacheKey.TryGetValue(constraints.CacheKey, out ccitem))
                            HandleConstraints("[[EventCalendarRefKeyAvailable]]", ccitem);
                    }
                }
            }

            if (availableByCacheKey == null)
            {
                if (constraintsList.Count > 0)
                {
                    HandleConstraintBlock("[[EventCalendarRefKeyAvailable]]", constraintsList.ToArray());
                    constraintsList.Clear();
                }
            }

            // State goes back to Idle after each key arrives. Processing holds only while
            // this call runs.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Every NotificationID reported so far.
        /// </summary>
        private List<ForeignKeyData<string>> MemberNotificationRefKeys { get; set; }
        /// <summary>
        /// Follows the same steps as EventCalendarRefKeyAvailable, placing the new NotificationID
        /// in the middle slot. It crosses that key with the known EventID and AssignerID keys.
        /// </summary>
        public void MemberNotificationRefKeyAvailable(string _NotificationID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });

            List<NotificationTaskScheduleSetConstraints> constraintsList = new List<NotificationTaskScheduleSetConstraints>();
            ForeignKeyData<string> d = new ForeignKeyData<string>() { KeyValue = _NotificationID };
            MemberNotificationRefKeys.Add(d);
            Dictionary<string, NotificationTaskScheduleSetConstraints> availableByCacheKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByCacheKey = new Dictionary<string, NotificationTaskScheduleSetConstraints>();
                foreach (var index in CurrAvailableCcs)
                    availableByCacheKey.Add(index.CacheKey, index);
            }
            var leftKeys = CurrAvailableCcs == null
                ? EventCalendarRefKeys.ToArray()
                : EventCalendarRefKeys.Where(delegate (ForeignKeyData<string> k)
                  {
                      return CurrAvailableCcs.Where(delegate (NotificationTaskScheduleSetConstraints x) { return x.EventIDWrap.KeyValue == k.KeyValue; }).Any();
                  }).ToArray();
            var rightKeys = CurrAvailableCcs == null
                ? UserRefKeys.ToArray()
                : UserRefKeys.Where(delegate (ForeignKeyData<string> k)
                  {
                      return CurrAvailableCcs.Where(delegate (NotificationTaskScheduleSetConstraints x) { return x.AssignerIDWrap.KeyValue == k.KeyValue; }).Any();
                  }).ToArray();
            foreach (var x in leftKeys)
            {
                foreach (var y in rightKeys)
                {
                    var constraints = new NotificationTaskScheduleSetConstraints() { EventIDWrap = x, NotificationIDWrap = d, AssignerIDWrap = y };

                    if (availableByCacheKey == null)
                    {
                        constraintsList.Add(constraints);
                        if (constraintsList.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[MemberNotificationRefKeyAvailable]]", constraintsList.ToArray());
                            constraintsList.Clear();
                        }
                    }
                    else
                    {
                        NotificationTaskScheduleSetConstraints ccitem;
                        if (availableByCacheKey.TryGetValue(constraints.CacheKey, out ccitem))
                            HandleConstraints("[[MemberNotificationRefKeyAvailable]]", ccitem);
                    }
                }
            }

            if (availableByCacheKey == null)
            {
                if (constraintsList.Count > 0)
                {
                    HandleConstraintBlock("[[MemberNotificationRefKeyAvailable]]", constraintsList.ToArray());
                    constraintsList.Clear();
                }
            }

            // Returns to Idle once all triples for this key are handled.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Every AssignerID reported so far, seeded with a null key by InitDependencies.
        /// </summary>
        private List<ForeignKeyData<string>> UserRefKeys { get; set; }
        /// <summary>
        /// Follows the same steps, placing the new AssignerID in the third slot. It crosses that
        /// key with the known EventID and NotificationID keys.
        /// </summary>
        public void UserRefKeyAvailable(string _AssignerID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });

            List<NotificationTaskScheduleSetConstraints> constraintsList = new List<NotificationTaskScheduleSetConstraints>();
            ForeignKeyData<string> d = new ForeignKeyData<string>() { KeyValue = _AssignerID };
            UserRefKeys.Add(d);
            Dictionary<string, NotificationTaskScheduleSetConstraints> availableByCacheKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByCacheKey = new Dictionary<string, NotificationTaskScheduleSetConstraints>();
                foreach (var index in CurrAvailableCcs)
                    availableByCacheKey.Add(index.CacheKey, index);
            }
            var leftKeys = CurrAvailableCcs == null
                ? EventCalendarRefKeys.ToArray()
                : EventCalendarRefKeys.Where(delegate (ForeignKeyData<string> k)
                  {
                      return CurrAvailableCcs.Where(delegate (NotificationTaskScheduleSetConstraints x) { return x.EventIDWrap.KeyValue == k.KeyValue; }).Any();
                  }).ToArray();
            var rightKeys = CurrAvailableCcs == null
                ? MemberNotificationRefKeys.ToArray()
                : MemberNotificationRefKeys.Where(delegate (ForeignKeyData<string> k)
                  {
                      return CurrAvailableCcs.Where(delegate (NotificationTaskScheduleSetConstraints x) { return x.NotificationIDWrap.KeyValue == k.KeyValue; }).Any();
                  }).ToArray();
            foreach (var x in leftKeys)
            {
                foreach (var y in rightKeys)
                {
                    var constraints = new NotificationTaskScheduleSetConstraints() { EventIDWrap = x, NotificationIDWrap = y, AssignerIDWrap = d };

                    if (availableByCacheKey == null)
                    {
                        constraintsList.Add(constraints);
                        if (constraintsList.Count >= OpContext.FKSetBlockSize)
                        {
                            HandleConstraintBlock("[[UserRefKeyAvailable]]", constraintsList.ToArray());
                            constraintsList.Clear();
                        }
                    }
                    else
                    {
                        NotificationTaskScheduleSetConstraints ccitem;
                        if (availableByCacheKey.TryGetValue(constraints.CacheKey, out ccitem))
                            HandleConstraints("[[UserRefKeyAvailable]]", ccitem);
                    }
                }
            }

            // Flushes the final partial block; in lookup mode nothing is pending.
            if (availableByCacheKey == null)
            {
                if (constraintsList.Count > 0)
                {
                    HandleConstraintBlock("[[UserRefKeyAvailable]]", constraintsList.ToArray());
                    constraintsList.Clear();
                }
            }

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Asks the service which triples in the block have matching rows under CurrFilter, or
        /// under no filter, then handles each hit with its count. Hits point back into the array by
        /// FkeysIndex, so the array must keep the order in which it was sent.
        /// </summary>
        private void HandleConstraintBlock(string name, NotificationTaskScheduleSetConstraints[] fkeyslist)
        {
            QueryExpresion expression = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expression.FilterTks = CurrFilter;

            var nonEmptyConstraints = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, expression);
            // With no hits, state is reported Idle and nothing is loaded.
            if (nonEmptyConstraints.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
                return;
            }

            foreach (var constraintPtr in nonEmptyConstraints)
            {
                var item = fkeyslist[constraintPtr.FkeysIndex];
                // The count from the service is stored on the triple, and HandleConstraints uses
                // it to choose between paged and single-query loading.
                item.ItemCount = constraintPtr.ItemCount;
                HandleConstraints(name, item);
            }
        }

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(NotificationTaskScheduleRunner));
        /// <summary>
        /// Loads the schedules for one triple and runs each one through EntityProc, updating the
        /// loaded and processed counters.
        /// </summary>
        private void HandleConstraints(string name, NotificationTaskScheduleSetConstraints constraints)
        {
            LogConstraintQuery(name, constraints.ItemCount, constraints);

            IEnumerable<NotificationTaskSchedule> items;

            // Counts above DataEntityBlockSize go through the lazy pager, which reports its own
            // load progress.
            if (constraints.ItemCount > DataEntityBlockSize)
            {
                items = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            }
            else
            {
                QueryExpresion expression = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    expression.FilterTks = CurrFilter;

                // Small sets arrive in one call. LoadedEntities grows by the expected ItemCount,
                // which debug builds check against the items actually returned.
                items = repo.ConstraintQuery(cntx, _set, constraints, expression);

                Debug.Assert(constraints.ItemCount == items.Count());

                LoadedEntities += constraints.ItemCount;
                var percent = 100.0 * LoadedEntities / TotalEntities;
                // A percent below the last reported one also fires an event and becomes the new
                // baseline.
                if (percent < prev_loadpercent || percent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.NotificationTaskSchedule, IsLoadEvent = true, DonePercent = percent });
                    prev_loadpercent = percent;
                }
            }

            foreach (var item in items)
            {
                // Normalization and the dependency callback run only when a processor is set, but
                // the item is counted as processed either way.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item, e => { this.BuildDependOns(e); });
                }

                ProcessedEntities += 1;

                // With TotalEntities 200 and a threshold of 5, the 11th item gives 5.5%, which
                // beats 0 by more than 5 and fires an event.
                var percent = 100.0 * ProcessedEntities / TotalEntities;
                if (percent < prev_percent || percent - prev_percent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.NotificationTaskSchedule, DonePercent = percent });
                    prev_percent = percent;
                }
            }
        }

        /// <summary>
        /// Writes one info line per handled triple, showing the three key wrappers as their
        /// ToString renders them.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, NotificationTaskScheduleSetConstraints fkeys)
        {
            log.Info(name + ", " + itemCount + " found under condition (EventID = " +
                     fkeys.EventIDWrap + ", NotificationID = " +
                     fkeys.NotificationIDWrap + ", AssignerID = " +
                     fkeys.AssignerIDWrap + ")");
        }

        /// <summary>
        /// Fetches every available triple under CurrFilter, following NextPageId in pages of
        /// OpContext.RelationPageSize. The results go into CurrAvailableCcs, which switches the key
        /// callbacks into lookup mode. set.EntityCount takes the TotalEntities already known, so
        /// InitSetSummary should run first. The returned AllCounts comes from the first response
        /// only.
        /// </summary>
        public long GetEntityCount(NotificationTaskScheduleSet set)
        {
            set.EntityCount = TotalEntities;

            QueryExpresion expression = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expression.FilterTks = CurrFilter;

            var res = repo.QuerySetConstraints(cntx, set, expression, OpContext.RelationPageSize, null);
            string pageId = res.NextPageId;
            // A single page is stored as returned; further pages are concatenated in order.
            if (pageId == null)
                CurrAvailableCcs = res.AvailableOnes;
            else
            {
                List<NotificationTaskScheduleSetConstraints> list
                    = new List<NotificationTaskScheduleSetConstraints>(res.AvailableOnes);
                while (pageId != null)
                {
                    var res2 = repo.QuerySetConstraints(cntx, set, expression, OpContext.RelationPageSize, pageId);
                    pageId = res2.NextPageId;
                    list.AddRange(res2.AvailableOnes);
                }
                CurrAvailableCcs = list.ToArray();
            }

            return res.AllCounts;
        }

        /// <summary>
        /// Null until GetEntityCount runs. While it is null, the key callbacks query the service by
        /// block instead of looking triples up.
        /// </summary>
        private NotificationTaskScheduleSetConstraints[] CurrAvailableCcs = null;
        /// <summary>
        /// Sets TotalEntities from the service's count under CurrFilter. The setter adds this to
        /// OpContext's total, and every percentage here divides by it.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion expression = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                expression.FilterTks = CurrFilter;

            TotalEntities = repo.QueryEntityCount(cntx, _set, expression);
        }

        private bool _StartVisited = false;
        /// <summary>
        /// Runs once after each InitDependencies. With no entities it reports both processing and
        /// loading as 100%, since no item loop will do so. It always ends by reporting Idle.
        /// </summary>
        public void StartProcess()
        {
            if (_StartVisited)
                return;

            _StartVisited = true;

            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
            else
            {
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.NotificationTaskSchedule, IsLoadEvent = false, DonePercent = 100 });
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.NotificationTaskSchedule, IsLoadEvent = true, DonePercent = 100 });
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Reports completion only when every counted entity was processed; otherwise the state is
        /// Partial. It then clears per-run state and drops repo, so InitDependencies must run
        /// again before further use.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.NotificationTaskSchedule, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities });

            // The flag is dropped while the counters reset, so OpContext keeps this run's totals.
            // TotalEntities is left unchanged.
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
