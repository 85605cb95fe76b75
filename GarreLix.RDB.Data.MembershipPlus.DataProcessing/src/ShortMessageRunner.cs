/*
 * Walks the short messages reachable from foreign keys that other runners announce. It reads them
 * from a data service, either in pages or in one query, and hands each one to the visitor's entity
 * processor together with callbacks that load the entities it refers to and its delayed data. Each
 * of the six ...KeyAvailable methods records one new key and crosses it with the keys already
 * recorded for the other five references, so a combination is queried only once every reference
 * has a key. Candidates go in batches through HandleConstraintBlock, which asks the service for
 * counts; when GetEntityCount has stored the combinations known to exist, matching ones go
 * straight to HandleConstraints. After a message is processed, its ID is announced to the
 * attachment, audience and reply runners, the last of which is this runner itself.
 * InitDependencies must run first, InitSetSummary sets the total that every percentage divides by,
 * and SummarizeState ends a pass and drops the service proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    class ShortMessageRunner : IDataSetRunner
    {
        #region IDataSetRunner Members

        /// <summary>
        /// Page size for PagedEntityEnum and the threshold HandleConstraints uses to choose how to
        /// read: with the default of 50, a combination holding 51 or more messages is read page by
        /// page, and one holding 50 or fewer is read in one query.
        /// </summary>
        private int _dataEntityBlockSize = 50;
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
        /// <summary>
        /// Expected number of messages in the set, as counted by InitSetSummary; every load and
        /// processing percentage divides by it.
        /// </summary>
        private long _totalEntities = 0;
        public long TotalEntities
        {
            get
            {
                return _totalEntities;
            }
            private set
            {
                // While _updateContextState is set, only the change is added to the visitor's
                // aggregate, so several runners can sum into one total: going from 0 to 120 adds
                // 120, and then going to 100 adds -20.
                if (this._updateContextState)
                    OpContext.TotalEntities += (value - this._totalEntities);
                this._totalEntities = value;

            }
        }
        private long _loadedEntities = 0;
        public long LoadedEntities
        {
            get
            {
                return _loadedEntities;
            }
            private set
            {
                // Skipping equal values keeps a no-op assignment from sending anything to the
                // visitor; otherwise the same delta rule as TotalEntities applies.
                if (this._loadedEntities != value)
                {
                    if (this._updateContextState)
                        OpContext.LoadedEntities += (value - this._loadedEntities);
                    this._loadedEntities = value;
                }
            }
        }

        /// <summary>
        /// Count of messages that passed through the processing loop in HandleConstraints, mirrored
        /// into the visitor by delta like LoadedEntities.
        /// </summary>
        private long _processedEntities = 0;
        public long ProcessedEntities
        {
            get
            {
                return _processedEntities;
            }
            private set
            {
                if (this._processedEntities != value)
                {
                    if (this._updateContextState)
                        OpContext.ProcessedEntities += (value - this._processedEntities);
                    this._processedEntities = value;
                }
            }
        }

        /// <summary>
        /// Visitor shared by the runners of one pass. It supplies the binding, block sizes, filter
        /// and child runners, and it receives every progress and state event.
        /// </summary>
        private MembershipPlusVisitor _OpContext;
        public MembershipPlusVisitor OpContext
        {
            get { return _OpContext; }
            private set { _OpContext = value; }
        }

        /// <summary>
        /// Reads and writes the visitor's short message filter, so every user of that visitor sees
        /// the same token list; null or empty means no extra filter.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get { return OpContext.ShortMessageFilter; }
            set { OpContext.ShortMessageFilter = value; }
        }

        /// <summary>
        /// When false, the counter setters change only the local fields. SummarizeState clears it
        /// briefly so that resetting the counters does not subtract from the visitor's totals.
        /// </summary>
        private bool _updateContextState = true;

        /// <summary>
        /// Set descriptor passed to every service call. PagedEntityEnum overwrites its page sizes,
        /// and those values stay for later calls.
        /// </summary>
        private ShortMessageSet _set = new ShortMessageSet();
        public ShortMessageServiceProxy repo { get; private set; }
        public CallContext cntx { get; private set; }
        /// <summary>
        /// Last load and processing percentages that raised a progress event; a new event fires
        /// only after the value moves more than percent_threshold past them.
        /// </summary>
        private double prev_loadpercent = 0.0;
        private double prev_percent = 0.0;

        /// <summary>
        /// Minimum step, in percentage points, between progress events, read from the visitor at
        /// each use.
        /// </summary>
        private double percent_threshold
        {
            get
            {
                return OpContext.PercentageQuanta;
            }
        }


        /// <summary>
        /// Must be called before any other member. It binds the runner to the visitor, builds the
        /// service proxy, clears the counters and per-key lists, and readies the attachment and
        /// audience runners with the same arguments.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            this._updateContextState = true;

            this.cntx = ccntxt;
            this.OpContext = visitor;

            System.ServiceModel.BasicHttpBinding defaultBinding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed first, so a base with or without a final slash yields
            // the same endpoint path.
            System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/ShortMessageSet2.svc");
            repo = new ShortMessageServiceProxy(defaultBinding, address);


            // _updateContextState is true here, so nonzero counters would be taken back out of the
            // visitor's aggregates; after SummarizeState they are already zero and nothing
            // changes. TotalEntities is not reset.
            this.LoadedEntities = 0;
            this.ProcessedEntities = 0;
            this.prev_percent = 0.0;
            this.prev_loadpercent = 0.0;

            // Clearing the flag lets StartProcess run again for this pass.
            this._StartVisited = false;
            // Each list collects the keys seen so far for one reference. The three nullable
            // references (ReplyToID, GroupID, ToID) start with a null key, so messages with no
            // parent, no group or no recipient can be matched. The other three lists start empty,
            // so no combination is built until each of them has received a key.
            Application_RefKeys = new List<ForeignKeyData<string>>();
            UpperRefKeys = new List<ForeignKeyData<string>>();
            UpperRefKeys.Add(new ForeignKeyData<string>() { KeyValue = null });
            ShortMessageTypeRefKeys = new List<ForeignKeyData<int>>();
            UserGroupRefKeys = new List<ForeignKeyData<string>>();
            UserGroupRefKeys.Add(new ForeignKeyData<string>() { KeyValue = null });
            User_FromIDKeys = new List<ForeignKeyData<string>>();
            User_ToIDKeys = new List<ForeignKeyData<string>>();
            User_ToIDKeys.Add(new ForeignKeyData<string>() { KeyValue = null });


            ShortMessageAttachmentEnum.InitDependencies(ccntxt, visitor, baseAddress);
            ShortMessageAudienceEnum.InitDependencies(ccntxt, visitor, baseAddress);
            // Announces Idle with the current total; nothing is read until a key arrives.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }

        /// <summary>
        /// Every query sorts on ID ascending and starts with an empty filter. The paged reads pass
        /// the last item of the previous page as the start point, so this sort must stay the same
        /// for every call of one enumeration.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion qexpr = new QueryExpresion();
            qexpr.OrderTks = new List<QToken>();
            qexpr.FilterTks = new List<QToken>();
            qexpr.OrderTks.Add(new QToken() { TkName = "ID" });
            qexpr.OrderTks.Add(new QToken() { TkName = "asc" });
            return qexpr;
        }

        /// <summary>
        /// Lazy iterator: no service call happens until the caller starts enumerating, and each
        /// page is fetched only after the previous one has been consumed, so loading and processing
        /// in HandleConstraints interleave. The total argument is not read.
        /// </summary>
        private IEnumerable<ShortMessage> PagedEntityEnum(CallContext cntx, ShortMessageSetConstraints constraints, long total)
        {

            QueryExpresion qexpr;
            qexpr = getBaseQueryExpr();
            // Without a user filter, the tokens are only the six key tests joined by &&. For
            // example, application a, sender f, type 3, no group, no parent and recipient r give
            // ApplicationID == "a" && FromID == "f" && TypeID == 3 && GroupID is null && ReplyToID
            // is null && ToID == "r".
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                qexpr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                // String keys are placed between double quotes to form literals; the value is
                // inserted as it is.
                qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "FromID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.FromIDWrap.KeyValue + "\"" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "TypeID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                // TypeIDWrap.KeyValue is an int, so the token is a bare number with no quotes.
                qexpr.FilterTks.Add(new QToken() { TkName = constraints.TypeIDWrap.KeyValue.ToString() });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "GroupID" });
                // A null key is written as an is null test rather than as an equality.
                if (constraints.GroupIDWrap.KeyValue == null)
                    qexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.GroupIDWrap.KeyValue + "\"" });
                }
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "ReplyToID" });
                if (constraints.ReplyToIDWrap.KeyValue == null)
                    qexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ReplyToIDWrap.KeyValue + "\"" });
                }
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "ToID" });
                if (constraints.ToIDWrap.KeyValue == null)
                    qexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ToIDWrap.KeyValue + "\"" });
                }
            }
            else
            {
                // With a user filter, the key tests are wrapped in parentheses and joined by && to
                // the user's tokens, which are also parenthesised, so an || inside the user filter
                // cannot loosen the key conditions.
                qexpr.FilterTks.Add(new QToken() { TkName = "(" });
                qexpr.FilterTks.Add(new QToken() { TkName = "ApplicationID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "FromID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.FromIDWrap.KeyValue + "\"" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "TypeID" });
                qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                qexpr.FilterTks.Add(new QToken() { TkName = constraints.TypeIDWrap.KeyValue.ToString() });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "GroupID" });
                if (constraints.GroupIDWrap.KeyValue == null)
                    qexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.GroupIDWrap.KeyValue + "\"" });
                }
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "ReplyToID" });
                if (constraints.ReplyToIDWrap.KeyValue == null)
                    qexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ReplyToIDWrap.KeyValue + "\"" });
                }
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "ToID" });
                if (constraints.ToIDWrap.KeyValue == null)
                    qexpr.FilterTks.Add(new QToken() { TkName = "is null" });
                else
                {
                    qexpr.FilterTks.Add(new QToken() { TkName = "==" });
                    qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ToIDWrap.KeyValue + "\"" });
                }
                qexpr.FilterTks.Add(new QToken() { TkName = ")" });
                qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
                qexpr.FilterTks.Add(new QToken() { TkName = "(" });
                // The user's tokens are copied into this expression's own list, so the visitor's
                // filter list is not changed here.
                qexpr.FilterTks.AddRange(CurrFilter);
                qexpr.FilterTks.Add(new QToken() { TkName = ")" });
            }
            // Pages hold DataEntityBlockSize items and one block describes 10 pages, so with the
            // default of 50 each block call covers up to 500 messages.
            _set.PageSize_ = this.DataEntityBlockSize;
            _set.PageBlockSize = 10;

            // Last page whose items were read. Its final item is the start point for the next page
            // and the next block, and null means start from the beginning.
            ShortMessagePage prevPage = null;
            
            // The first block is requested from the start of the ordered set.
            ShortMessagePageBlock currBlock = repo.NextPageBlock(cntx, _set, qexpr, null);
            while (true)
            {
                for (int j = 0; j < currBlock.Pages.Length; j++)
                {
                    ShortMessagePage currPage = currBlock.Pages[j];
                    // A block's first page that has no LastItem is skipped without reading any
                    // items.
                    if (j == 0 && currPage.LastItem == null)
                        continue;
                    // Items are fetched after the last item of the previous page, or from the
                    // beginning when no page has been read yet.
                    currPage.Items = repo.GetPageItems(cntx, _set, qexpr, prevPage == null ? null : prevPage.Items[prevPage.Items.Count - 1]).ToList();
                    // Adding here also moves the visitor's aggregate by the page's item count.
                    // Example: with a total of 1000 and a threshold of 5, a last report at 5
                    // percent and 100 loaded give 10 percent, a step of exactly 5, which is not
                    // more than 5, so no event fires; at 150 loaded (15 percent) one does.
                    this.LoadedEntities += currPage.Items.Count;
                    double percent = (100.0 * this.LoadedEntities) / this.TotalEntities;
                    // Reaching the total always reports, even after a small step, so a final load
                    // event at 100 percent is sent.
                    if (percent - prev_loadpercent > percent_threshold || this.LoadedEntities == this.TotalEntities)
                    {

                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessage, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }
                    foreach (var item in currPage.Items)
                    {
                        yield return item;
                    }
                    // prevPage advances only after all of its items were yielded, so the next
                    // request starts after the last item handed out.
                    prevPage = currPage;
                }
                // Stops when the service marks this block as the last; otherwise it asks for the
                // block that follows the last item read.
                if (currBlock.IsLastBlock)
                    break;
                currBlock = repo.NextPageBlock(cntx, _set, qexpr, prevPage.Items[prevPage.Items.Count - 1]);
                // A null or empty block also ends the enumeration.
                if (currBlock == null || currBlock.Pages.Length == 0)
                    break;
                // In debug builds, checks that the block carries as many pages as it declares.
                System.Diagnostics.Debug.Assert(currBlock.Pages.Length == currBlock.BlockCount);
            }
            yield break;
        }

        /// <summary>
        /// Passed as a callback to the entity processor. For each of the six references it fetches
        /// the related entity, normalizes it, lets that entity's own runner fill its references in
        /// turn, and marks it changed. A chain of parent messages recurses through this method via
        /// UpperRef.
        /// </summary>
        internal void BuildDependOns(ShortMessage item)
        {
            item.Application_Ref = repo.MaterializeApplication_Ref(cntx, item);
            if (item.Application_Ref != null)
            {
                item.Application_Ref.NormalizeValues();
                OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
                item.Application_Ref.IsEntityChanged = true;
            }
            // For the nullable keys ReplyToID, GroupID and ToID, a null key skips the service call
            // and leaves the reference null.
            item.UpperRef = item.ReplyToID == null ? null : repo.MaterializeUpperRef(cntx, item);
            if (item.UpperRef != null)
            {
                // The parent message and the group get their delayed data loaded before
                // normalizing; the other references are not passed to LoadDelayLoads here.
                OpContext.ShortMessageEnum.LoadDelayLoads(item.UpperRef);
                item.UpperRef.NormalizeValues();
                OpContext.ShortMessageEnum.BuildDependOns(item.UpperRef);
                item.UpperRef.IsEntityChanged = true;
            }
            item.ShortMessageTypeRef = repo.MaterializeShortMessageTypeRef(cntx, item);
            if (item.ShortMessageTypeRef != null)
            {
                item.ShortMessageTypeRef.NormalizeValues();
                OpContext.ShortMessageTypeEnum.BuildDependOns(item.ShortMessageTypeRef);
                item.ShortMessageTypeRef.IsEntityChanged = true;
            }
            item.UserGroupRef = item.GroupID == null ? null : repo.MaterializeUserGroupRef(cntx, item);
            if (item.UserGroupRef != null)
            {
                OpContext.UserGroupEnum.LoadDelayLoads(item.UserGroupRef);
                item.UserGroupRef.NormalizeValues();
                OpContext.UserGroupEnum.BuildDependOns(item.UserGroupRef);
                item.UserGroupRef.IsEntityChanged = true;
            }
            item.User_FromID = repo.MaterializeUser_FromID(cntx, item);
            if (item.User_FromID != null)
            {
                item.User_FromID.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.User_FromID);
                item.User_FromID.IsEntityChanged = true;
            }
            item.User_ToID = item.ToID == null ? null : repo.MaterializeUser_ToID(cntx, item);
            if (item.User_ToID != null)
            {
                item.User_ToID.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.User_ToID);
                item.User_ToID.IsEntityChanged = true;
            }
        }
        /// <summary>
        /// Passed as the second callback to the entity processor. It fetches MsgData by ID once and
        /// sets the flag, so later calls for the same object make no service call.
        /// </summary>
        internal void LoadDelayLoads(ShortMessage item)
        {
            if (!item.IsMsgDataLoaded)
            {
                item.MsgData = repo.LoadEntityMsgData(cntx, item.ID);
                item.IsMsgDataLoaded = true;
            }
        }

        /// <summary>
        /// Keys recorded by Application_RefKeyAvailable. Each of the six lists grows with every
        /// announced key, duplicates included, and only InitDependencies clears them.
        /// </summary>
        private List<ForeignKeyData<string>> Application_RefKeys;

        private List<ForeignKeyData<string>> UpperRefKeys;

        /// <summary>
        /// TypeID keys are ints, so this list has its own generic type.
        /// </summary>
        private List<ForeignKeyData<int>> ShortMessageTypeRefKeys;

        private List<ForeignKeyData<string>> UserGroupRefKeys;

        private List<ForeignKeyData<string>> User_FromIDKeys;

        private List<ForeignKeyData<string>> User_ToIDKeys;

        #region Application_RefKeyAvailable
        /// <summary>
        /// Called when an application key becomes available. The key is recorded and then crossed
        /// with every recorded key of the five other references. For example, 2 parent keys (null
        /// and one ID), 1 type, 1 group (null), 1 sender and 2 recipient keys build 2 x 1 x 1 x 1 x
        /// 2 = 4 candidates. Processing is announced on entry.
        /// </summary>
        public void Application_RefKeyAvailable(string _ApplicationID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });
            // Candidates waiting to be sent to the service in one batch.
            List<ShortMessageSetConstraints> pendingConstraints = new List<ShortMessageSetConstraints>();

            var kdata = new ForeignKeyData<string>()
            {
                KeyValue = _ApplicationID
            };
            // The key is recorded before the cross product, so keys that arrive later for other
            // references will pair with it too.
            this.Application_RefKeys.Add(kdata);
            Dictionary<string, ShortMessageSetConstraints> availableByKey = null;
            // When GetEntityCount has stored the combinations known to exist, they are indexed by
            // CacheKey; Dictionary.Add throws if two of them share a key.
            if (CurrAvailableCcs != null)
            {
                availableByKey = new Dictionary<string, ShortMessageSetConstraints>();
                foreach (var c in CurrAvailableCcs)
                    availableByKey.Add(c.CacheKey, c);
            }

            // With stored combinations, each key list is cut down to the keys that occur in at
            // least one of them, which shrinks the cross product; without them the full lists are
            // used.
            var avReplyToIDKeys = CurrAvailableCcs == null ? UpperRefKeys.ToArray() : UpperRefKeys.Where(d => CurrAvailableCcs.Where(x => x.ReplyToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avTypeIDKeys = CurrAvailableCcs == null ? ShortMessageTypeRefKeys.ToArray() : ShortMessageTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avGroupIDKeys = CurrAvailableCcs == null ? UserGroupRefKeys.ToArray() : UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avFromIDKeys = CurrAvailableCcs == null ? User_FromIDKeys.ToArray() : User_FromIDKeys.Where(d => CurrAvailableCcs.Where(x => x.FromIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avToIDKeys = CurrAvailableCcs == null ? User_ToIDKeys.ToArray() : User_ToIDKeys.Where(d => CurrAvailableCcs.Where(x => x.ToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var ftype_5 in avReplyToIDKeys)
            {
                foreach (var ftype_1 in avTypeIDKeys)
                {
                    foreach (var key_0 in avGroupIDKeys)
                    {
                        foreach (var ftype_2 in avFromIDKeys)
                        {
                            foreach (var key_2 in avToIDKeys)
                            {
                                var candidate = new ShortMessageSetConstraints()
                                {
                                    ApplicationIDWrap = kdata,
                                    FromIDWrap = ftype_2, TypeIDWrap = ftype_1, GroupIDWrap = key_0, ReplyToIDWrap = ftype_5, ToIDWrap = key_2
                                };
                                // Without stored combinations, candidates are batched, and each
                                // time FKSetBlockSize of them accumulate the batch is sent and
                                // cleared. Example: with a block size of 100 and 250 candidates,
                                // two full batches go during the loops and 50 remain for
                                // afterwards.
                                if (availableByKey == null)
                                {
                                    pendingConstraints.Add(candidate);
                                    if (pendingConstraints.Count >= OpContext.FKSetBlockSize)
                                    {
                                        HandleConstraintBlock("[[Application_RefKeyAvailable]]", pendingConstraints.ToArray());
                                        pendingConstraints.Clear();
                                    }
                                }
                                else
                                {
                                    // With stored combinations, only a candidate whose CacheKey
                                    // matches is handled. The stored object is passed rather than
                                    // the candidate, so its ItemCount decides between paged and
                                    // single reads.
                                    ShortMessageSetConstraints c;
                                    if (availableByKey.TryGetValue(candidate.CacheKey, out c))
                                        HandleConstraints("[[Application_RefKeyAvailable]]", c);
                                }
                            }
                        }
                    }
                }
            }

            // Sends the last partial batch; nothing is left over when the count was an exact
            // multiple of the block size.
            if (availableByKey == null)
            {
                if (pendingConstraints.Count > 0)
                {
                    HandleConstraintBlock("[[Application_RefKeyAvailable]]", pendingConstraints.ToArray());
                    pendingConstraints.Clear();
                }
            }
            // Restores the Idle state that was left on entry, when Processing was announced.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        #endregion

        #region UpperRefKeyAvailable
        /// <summary>
        /// Same scheme as Application_RefKeyAvailable, with a ReplyToID key held fixed.
        /// HandleConstraints calls this on the same runner with the ID of each message that has
        /// replies, so reply chains are walked level by level. Because the ID stays in
        /// UpperRefKeys, keys that arrive later for other references also pair with it.
        /// </summary>
        public void UpperRefKeyAvailable(string _ReplyToID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });
            List<ShortMessageSetConstraints> pendingConstraints = new List<ShortMessageSetConstraints>();

            var kdata = new ForeignKeyData<string>()
            {
                KeyValue = _ReplyToID
            };
            this.UpperRefKeys.Add(kdata);
            Dictionary<string, ShortMessageSetConstraints> availableByKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByKey = new Dictionary<string, ShortMessageSetConstraints>();
                foreach (var c in CurrAvailableCcs)
                    availableByKey.Add(c.CacheKey, c);
            }

            // Keys of the other five references, filtered by the stored combinations when present.
            var avApplicationIDKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() : Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avTypeIDKeys = CurrAvailableCcs == null ? ShortMessageTypeRefKeys.ToArray() : ShortMessageTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avGroupIDKeys = CurrAvailableCcs == null ? UserGroupRefKeys.ToArray() : UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avFromIDKeys = CurrAvailableCcs == null ? User_FromIDKeys.ToArray() : User_FromIDKeys.Where(d => CurrAvailableCcs.Where(x => x.FromIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avToIDKeys = CurrAvailableCcs == null ? User_ToIDKeys.ToArray() : User_ToIDKeys.Where(d => CurrAvailableCcs.Where(x => x.ToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var ftype_6 in avApplicationIDKeys)
            {
                foreach (var ftype_1 in avTypeIDKeys)
                {
                    foreach (var key_0 in avGroupIDKeys)
                    {
                        foreach (var ftype_2 in avFromIDKeys)
                        {
                            foreach (var key_2 in avToIDKeys)
                            {
                                var candidate = new ShortMessageSetConstraints()
                                {
                                    ApplicationIDWrap = ftype_6,
                                    FromIDWrap = ftype_2, TypeIDWrap = ftype_1, GroupIDWrap = key_0, ReplyToIDWrap = kdata, ToIDWrap = key_2
                                };
                                if (availableByKey == null)
                                {
                                    pendingConstraints.Add(candidate);
                                    if (pendingConstraints.Count >= OpContext.FKSetBlockSize)
                                    {
                                        HandleConstraintBlock("[[UpperRefKeyAvailable]]", pendingConstraints.ToArray());
                                        pendingConstraints.Clear();
                                    }
                                }
                                else
                                {
                                    ShortMessageSetConstraints c;
                                    if (availableByKey.TryGetValue(candidate.CacheKey, out c))
                                        HandleConstraints("[[UpperRefKeyAvailable]]", c);
                                }
                            }
                        }
                    }
                }
            }

            if (availableByKey == null)
            {
                if (pendingConstraints.Count > 0)
                {
                    HandleConstraintBlock("[[UpperRefKeyAvailable]]", pendingConstraints.ToArray());
                    pendingConstraints.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        #endregion

        #region ShortMessageTypeRefKeyAvailable
        /// <summary>
        /// Same scheme with a message type key held fixed; the int key has its own list type but
        /// forms candidates the same way.
        /// </summary>
        public void ShortMessageTypeRefKeyAvailable(int _TypeID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });
            List<ShortMessageSetConstraints> pendingConstraints = new List<ShortMessageSetConstraints>();

            var kdata = new ForeignKeyData<int>()
            {
                KeyValue = _TypeID
            };
            this.ShortMessageTypeRefKeys.Add(kdata);
            Dictionary<string, ShortMessageSetConstraints> availableByKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByKey = new Dictionary<string, ShortMessageSetConstraints>();
                foreach (var c in CurrAvailableCcs)
                    availableByKey.Add(c.CacheKey, c);
            }

            var avApplicationIDKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() : Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avReplyToIDKeys = CurrAvailableCcs == null ? UpperRefKeys.ToArray() : UpperRefKeys.Where(d => CurrAvailableCcs.Where(x => x.ReplyToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avGroupIDKeys = CurrAvailableCcs == null ? UserGroupRefKeys.ToArray() : UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avFromIDKeys = CurrAvailableCcs == null ? User_FromIDKeys.ToArray() : User_FromIDKeys.Where(d => CurrAvailableCcs.Where(x => x.FromIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avToIDKeys = CurrAvailableCcs == null ? User_ToIDKeys.ToArray() : User_ToIDKeys.Where(d => CurrAvailableCcs.Where(x => x.ToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var ftype_6 in avApplicationIDKeys)
            {
                foreach (var ftype_5 in avReplyToIDKeys)
                {
                    foreach (var key_0 in avGroupIDKeys)
                    {
                        foreach (var ftype_2 in avFromIDKeys)
                        {
                            foreach (var key_2 in avToIDKeys)
                            {
                                var candidate = new ShortMessageSetConstraints()
                                {
                                    ApplicationIDWrap = ftype_6,
                                    FromIDWrap = ftype_2, TypeIDWrap = kdata, GroupIDWrap = key_0, ReplyToIDWrap = ftype_5, ToIDWrap = key_2
                                };
                                if (availableByKey == null)
                                {
                                    pendingConstraints.Add(candidate);
                                    if (pendingConstraints.Count >= OpContext.FKSetBlockSize)
                                    {
                                        HandleConstraintBlock("[[ShortMessageTypeRefKeyAvailable]]", pendingConstraints.ToArray());
                                        pendingConstraints.Clear();
                                    }
                                }
                                else
                                {
                                    ShortMessageSetConstraints c;
                                    if (availableByKey.TryGetValue(candidate.CacheKey, out c))
                                        HandleConstraints("[[ShortMessageTypeRefKeyAvailable]]", c);
                                }
                            }
                        }
                    }
                }
            }

            if (availableByKey == null)
            {
                if (pendingConstraints.Count > 0)
                {
                    HandleConstraintBlock("[[ShortMessageTypeRefKeyAvailable]]", pendingConstraints.ToArray());
                    pendingConstraints.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        #endregion

        #region UserGroupRefKeyAvailable
        /// <summary>
        /// Same scheme with a group key held fixed. The null entry in UserGroupRefKeys does not
        /// take part here, because this call supplies the group.
        /// </summary>
        public void UserGroupRefKeyAvailable(string _GroupID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });
            List<ShortMessageSetConstraints> pendingConstraints = new List<ShortMessageSetConstraints>();

            var kdata = new ForeignKeyData<string>()
            {
                KeyValue = _GroupID
            };
            this.UserGroupRefKeys.Add(kdata);
            Dictionary<string, ShortMessageSetConstraints> availableByKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByKey = new Dictionary<string, ShortMessageSetConstraints>();
                foreach (var c in CurrAvailableCcs)
                    availableByKey.Add(c.CacheKey, c);
            }

            var avApplicationIDKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() : Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avReplyToIDKeys = CurrAvailableCcs == null ? UpperRefKeys.ToArray() : UpperRefKeys.Where(d => CurrAvailableCcs.Where(x => x.ReplyToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avTypeIDKeys = CurrAvailableCcs == null ? ShortMessageTypeRefKeys.ToArray() : ShortMessageTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avFromIDKeys = CurrAvailableCcs == null ? User_FromIDKeys.ToArray() : User_FromIDKeys.Where(d => CurrAvailableCcs.Where(x => x.FromIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avToIDKeys = CurrAvailableCcs == null ? User_ToIDKeys.ToArray() : User_ToIDKeys.Where(d => CurrAvailableCcs.Where(x => x.ToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var ftype_6 in avApplicationIDKeys)
            {
                foreach (var ftype_5 in avReplyToIDKeys)
                {
                    foreach (var ftype_1 in avTypeIDKeys)
                    {
                        foreach (var ftype_2 in avFromIDKeys)
                        {
                            foreach (var key_2 in avToIDKeys)
                            {
                                var candidate = new ShortMessageSetConstraints()
                                {
                                    ApplicationIDWrap = ftype_6,
                                    FromIDWrap = ftype_2, TypeIDWrap = ftype_1, GroupIDWrap = kdata, ReplyToIDWrap = ftype_5, ToIDWrap = key_2
                                };
                                if (availableByKey == null)
                                {
                                    pendingConstraints.Add(candidate);
                                    if (pendingConstraints.Count >= OpContext.FKSetBlockSize)
                                    {
                                        HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", pendingConstraints.ToArray());
                                        pendingConstraints.Clear();
                                    }
                                }
                                else
                                {
                                    ShortMessageSetConstraints c;
                                    if (availableByKey.TryGetValue(candidate.CacheKey, out c))
                                        HandleConstraints("[[UserGroupRefKeyAvailable]]", c);
                                }
                            }
                        }
                    }
                }
            }

            if (availableByKey == null)
            {
                if (pendingConstraints.Count > 0)
                {
                    HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", pendingConstraints.ToArray());
                    pendingConstraints.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        #endregion

        #region User_FromIDKeyAvailable
        /// <summary>
        /// Same scheme with a sender key held fixed. User_FromIDKeys starts with no null entry, so
        /// every combination has a concrete sender.
        /// </summary>
        public void User_FromIDKeyAvailable(string _FromID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });
            List<ShortMessageSetConstraints> pendingConstraints = new List<ShortMessageSetConstraints>();

            var kdata = new ForeignKeyData<string>()
            {
                KeyValue = _FromID
            };
            this.User_FromIDKeys.Add(kdata);
            Dictionary<string, ShortMessageSetConstraints> availableByKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByKey = new Dictionary<string, ShortMessageSetConstraints>();
                foreach (var c in CurrAvailableCcs)
                    availableByKey.Add(c.CacheKey, c);
            }

            var avApplicationIDKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() : Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avReplyToIDKeys = CurrAvailableCcs == null ? UpperRefKeys.ToArray() : UpperRefKeys.Where(d => CurrAvailableCcs.Where(x => x.ReplyToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avTypeIDKeys = CurrAvailableCcs == null ? ShortMessageTypeRefKeys.ToArray() : ShortMessageTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avGroupIDKeys = CurrAvailableCcs == null ? UserGroupRefKeys.ToArray() : UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avToIDKeys = CurrAvailableCcs == null ? User_ToIDKeys.ToArray() : User_ToIDKeys.Where(d => CurrAvailableCcs.Where(x => x.ToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var ftype_6 in avApplicationIDKeys)
            {
                foreach (var ftype_5 in avReplyToIDKeys)
                {
                    foreach (var ftype_1 in avTypeIDKeys)
                    {
                        foreach (var key_0 in avGroupIDKeys)
                        {
                            foreach (var key_2 in avToIDKeys)
                            {
                                var candidate = new ShortMessageSetConstraints()
                                {
                                    ApplicationIDWrap = ftype_6,
                                    FromIDWrap = kdata, TypeIDWrap = ftype_1, GroupIDWrap = key_0, ReplyToIDWrap = ftype_5, ToIDWrap = key_2
                                };
                                if (availableByKey == null)
                                {
                                    pendingConstraints.Add(candidate);
                                    if (pendingConstraints.Count >= OpContext.FKSetBlockSize)
                                    {
                                        HandleConstraintBlock("[[User_FromIDKeyAvailable]]", pendingConstraints.ToArray());
                                        pendingConstraints.Clear();
                                    }
                                }
                                else
                                {
                                    ShortMessageSetConstraints c;
                                    if (availableByKey.TryGetValue(candidate.CacheKey, out c))
                                        HandleConstraints("[[User_FromIDKeyAvailable]]", c);
                                }
                            }
                        }
                    }
                }
            }

            if (availableByKey == null)
            {
                if (pendingConstraints.Count > 0)
                {
                    HandleConstraintBlock("[[User_FromIDKeyAvailable]]", pendingConstraints.ToArray());
                    pendingConstraints.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        #endregion

        #region User_ToIDKeyAvailable
        /// <summary>
        /// Same scheme with a recipient key held fixed.
        /// </summary>
        public void User_ToIDKeyAvailable(string _ToID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Processing,
                TotalItems = this.TotalEntities
            });
            List<ShortMessageSetConstraints> pendingConstraints = new List<ShortMessageSetConstraints>();

            var kdata = new ForeignKeyData<string>()
            {
                KeyValue = _ToID
            };
            this.User_ToIDKeys.Add(kdata);
            Dictionary<string, ShortMessageSetConstraints> availableByKey = null;
            if (CurrAvailableCcs != null)
            {
                availableByKey = new Dictionary<string, ShortMessageSetConstraints>();
                foreach (var c in CurrAvailableCcs)
                    availableByKey.Add(c.CacheKey, c);
            }

            var avApplicationIDKeys = CurrAvailableCcs == null ? Application_RefKeys.ToArray() : Application_RefKeys.Where(d => CurrAvailableCcs.Where(x => x.ApplicationIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avReplyToIDKeys = CurrAvailableCcs == null ? UpperRefKeys.ToArray() : UpperRefKeys.Where(d => CurrAvailableCcs.Where(x => x.ReplyToIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avTypeIDKeys = CurrAvailableCcs == null ? ShortMessageTypeRefKeys.ToArray() : ShortMessageTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avGroupIDKeys = CurrAvailableCcs == null ? UserGroupRefKeys.ToArray() : UserGroupRefKeys.Where(d => CurrAvailableCcs.Where(x => x.GroupIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
            var avFromIDKeys = CurrAvailableCcs == null ? User_FromIDKeys.ToArray() : User_FromIDKeys.Where(d => CurrAvailableCcs.Where(x => x.FromIDWrap.KeyValue == d.KeyValue).Any()).ToArray();

            foreach (var ftype_6 in avApplicationIDKeys)
            {
                foreach (var ftype_5 in avReplyToIDKeys)
                {
                    foreach (var ftype_1 in avTypeIDKeys)
                    {
                        foreach (var key_0 in avGroupIDKeys)
                        {
                            foreach (var ftype_2 in avFromIDKeys)
                            {
                                var candidate = new ShortMessageSetConstraints()
                                {
                                    ApplicationIDWrap = ftype_6,
                                    FromIDWrap = ftype_2, TypeIDWrap = ftype_1, GroupIDWrap = key_0, ReplyToIDWrap = ftype_5, ToIDWrap = kdata
                                };
                                if (availableByKey == null)
                                {
                                    pendingConstraints.Add(candidate);
                                    if (pendingConstraints.Count >= OpContext.FKSetBlockSize)
                                    {
                                        HandleConstraintBlock("[[User_ToIDKeyAvailable]]", pendingConstraints.ToArray());
                                        pendingConstraints.Clear();
                                    }
                                }
                                else
                                {
                                    ShortMessageSetConstraints c;
                                    if (availableByKey.TryGetValue(candidate.CacheKey, out c))
                                        HandleConstraints("[[User_ToIDKeyAvailable]]", c);
                                }
                            }
                        }
                    }
                }
            }

            if (availableByKey == null)
            {
                if (pendingConstraints.Count > 0)
                {
                    HandleConstraintBlock("[[User_ToIDKeyAvailable]]", pendingConstraints.ToArray());
                    pendingConstraints.Clear();
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }
        #endregion
        /// <summary>
        /// Asks the service which candidates of a batch have messages and how many. Each returned
        /// entry points back into the batch by FkeysIndex, and its count is written into that
        /// candidate before HandleConstraints reads it.
        /// </summary>
        private void HandleConstraintBlock(string name, ShortMessageSetConstraints[] fkeyslist)
        {
            QueryExpresion qexpr = getBaseQueryExpr();
            // Assigns the visitor's filter list itself, not a copy, so the expression and the
            // visitor share one list.
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;
            var counts = repo.ConstraintsFindMatches(cntx, this._set, fkeyslist, qexpr);
            // If no combination in the batch matches, the state is put back to Idle and nothing
            // is processed.
            if (counts.Length == 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessage,
                    ProcState = EntitySetProcState.Idle,
                    TotalItems = this.TotalEntities
                });
                return;
            }

            foreach (var j in counts)
            {
                var constraints = fkeyslist[j.FkeysIndex];
                constraints.ItemCount = j.ItemCount;
                HandleConstraints(name, constraints);
            }
        }

        /// <summary>
        /// Reads the messages of one combination, processes each one, and announces each message's
        /// ID to the attachment, audience and reply runners. ItemCount must be set first: above
        /// DataEntityBlockSize the lazy paged reader is used, otherwise one query.
        /// </summary>
        private void HandleConstraints(string name, ShortMessageSetConstraints constraints)
        {
            this.LogConstraintQuery(name, constraints.ItemCount, constraints);
            IEnumerable<ShortMessage> enumset;
            // Example with the default block size of 50: a count of 120 is read page by page and a
            // count of 40 in one query.
            if (constraints.ItemCount > DataEntityBlockSize)
                enumset = this.PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {

                QueryExpresion qexpr;
                qexpr = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    qexpr.FilterTks = CurrFilter;
                enumset = repo.ConstraintQuery(cntx, this._set, constraints, qexpr);

                // In debug builds, checks that the single query returned exactly the counted
                // messages.
                System.Diagnostics.Debug.Assert(constraints.ItemCount == enumset.Count());
                // In the single-query branch the whole count is added at once, before any item is
                // processed; the paged branch adds per page as the loop below pulls items.
                this.LoadedEntities += constraints.ItemCount;
                double percent = (100.0 * this.LoadedEntities) / this.TotalEntities;
                // An event also fires when the value drops below the last report or when loading
                // reaches the total.
                if (percent < prev_loadpercent || percent - prev_loadpercent > percent_threshold || this.LoadedEntities == this.TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessage, IsLoadEvent = true, DonePercent = percent });
                    prev_loadpercent = percent;
                }
            }

            foreach (var item in enumset)
            {
                // Without an entity processor, items are not normalized or processed, but they are
                // still counted and their children are still announced.
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    // The processor receives two callbacks, one to fill the referenced entities
                    // and one to load delayed data, so each runs only if the processor invokes it.
                    OpContext.EntityProc.Process(item, 
                        (e) =>
                        {
                            BuildDependOns(e);
                        }, 
                        (e) =>
                        {
                            LoadDelayLoads(e);
                        });
                }
                // Example: with a total of 200 and a threshold of 5, the 12th message gives 6
                // percent; if the last report was 0, the step of 6 is more than 5 and an event
                // fires.
                this.ProcessedEntities++;
                double percent = (100.0 * this.ProcessedEntities) / this.TotalEntities;
                if (percent < prev_percent || percent - prev_percent > percent_threshold || this.LoadedEntities == this.TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessage, DonePercent = percent });
                    prev_percent = percent;
                }


                // For each child set, GetEntityCount runs first, and a positive count announces
                // this message's ID as a parent key to that runner.
                var ShortMessageAttachmentSet_ = repo.MaterializeShortMessageAttachments(cntx, item);
                if (ShortMessageAttachmentEnum.GetEntityCount(ShortMessageAttachmentSet_) > 0)
                    ShortMessageAttachmentEnum.ShortMessageRefKeyAvailable(item.ID);

                var ShortMessageAudienceSet_ = repo.MaterializeShortMessageAudiences(cntx, item);
                if (ShortMessageAudienceEnum.GetEntityCount(ShortMessageAudienceSet_) > 0)
                    ShortMessageAudienceEnum.ShortMessageRefKeyAvailable(item.ID);

                // ShortMessageEnum is this runner, so GetEntityCount replaces this runner's
                // CurrAvailableCcs with the combinations for the replies, and UpperRefKeyAvailable
                // then runs HandleConstraints for them before this loop continues. The replaced
                // combinations stay for later key announcements.
                var ShortMessageSet_ = repo.MaterializeShortMessages(cntx, item);
                if (ShortMessageEnum.GetEntityCount(ShortMessageSet_) > 0)
                    ShortMessageEnum.UpperRefKeyAvailable(item.ID);

            }
        }

        /// <summary>
        /// Writes one info line per handled combination: the caller tag, the count, and the six key
        /// wrappers as they render to strings.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, ShortMessageSetConstraints fkeys)
        {
            log.Info(name+", "+itemCount+" found under condition ("+ 
                 "ApplicationID = " + fkeys.ApplicationIDWrap + ", FromID = " + fkeys.FromIDWrap + ", TypeID = " + fkeys.TypeIDWrap + ", GroupID = " + fkeys.GroupIDWrap + ", ReplyToID = " + fkeys.ReplyToIDWrap + ", ToID = " + fkeys.ToIDWrap + ")");
        }

        /// <summary>
        /// Set by StartProcess so that it runs once per pass; InitDependencies clears it.
        /// </summary>
        private bool _StartVisited = false;

        /// <summary>
        /// Combinations the service reported for the last set passed to GetEntityCount. It is null
        /// until then, and the KeyAvailable methods choose between batched counting and direct
        /// lookup by whether it is null.
        /// </summary>
        private ShortMessageSetConstraints[] CurrAvailableCcs = null;
        /// <summary>
        /// Counts the messages in the given set and stores the combinations of the six keys that
        /// occur in it, gathered across all pages of the service's answer. They replace
        /// CurrAvailableCcs, and the returned value is AllCounts from the first page.
        /// </summary>
        public long GetEntityCount(ShortMessageSet set)
        {

            // The set's EntityCount is preset to this runner's current total before the query.
            set.EntityCount = TotalEntities;
            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;
            // The first page is requested with no page ID, and each answer names the next page
            // until NextPageId is null.
            var props = repo.QuerySetConstraints(cntx, set, qexpr, OpContext.RelationPageSize, null);
            string nextPageId = props.NextPageId;
            // A single page is stored as returned; otherwise all pages are appended in order and
            // stored as one array.
            if (nextPageId == null)
                CurrAvailableCcs = props.AvailableOnes;
            else
            {
                List<ShortMessageSetConstraints> candlist = new List<ShortMessageSetConstraints>(props.AvailableOnes);
                while (nextPageId != null)
                {
                    var newProps = repo.QuerySetConstraints(cntx, set, qexpr, OpContext.RelationPageSize, nextPageId);
                    nextPageId = newProps.NextPageId;
                    candlist.AddRange(newProps.AvailableOnes);
                }
                CurrAvailableCcs = candlist.ToArray();
            }
            return props.AllCounts;
        }
        /// <summary>
        /// Sets TotalEntities from the service count for the whole set under the visitor's filter.
        /// Because the setter works by delta, the visitor's total moves by the difference. It must
        /// run before processing, since every percentage divides by this total.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;
            this.TotalEntities = repo.QueryEntityCount(cntx, this._set, qexpr);
        }

        /// <summary>
        /// Runs once per pass and reads no messages itself, because messages are reached only
        /// through key announcements. It announces Processing, or closes an empty set at 100
        /// percent, then counts and starts the attachment and audience runners and returns the
        /// state to Idle.
        /// </summary>
        public void StartProcess()
        {
            if (this._StartVisited)
                return;
            this._StartVisited = true;
            if (this.TotalEntities > 0)
            {
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessage,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = this.TotalEntities
                });
            }
            else
            {
                // With no messages, no pages will be loaded, so both the processing view and the
                // load view are closed at 100 percent here.
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessage, IsLoadEvent = false, DonePercent = 100.0 });
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessage, IsLoadEvent = true, DonePercent = 100.0 });
            }
            ShortMessageAttachmentEnum.InitSetSummary();
            ShortMessageAttachmentEnum.StartProcess();
            ShortMessageAudienceEnum.InitSetSummary();
            ShortMessageAudienceEnum.StartProcess();
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.ShortMessage,
                ProcState = EntitySetProcState.Idle,
                TotalItems = this.TotalEntities
            });
        }

        /// <summary>
        /// The set is reported Done only when every counted entity was processed. Any shortfall
        /// or excess is reported Partial.
        /// </summary>
        public void SummarizeState()
        {
            // The comparison uses the running counters, so it must come before they are reset
            // below.
            if (this.ProcessedEntities == this.TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessage,
                    ProcState = EntitySetProcState.Done,
                    TotalItems = this.TotalEntities
                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
                {
                    SetType = EntitySetType.ShortMessage,
                    ProcState = EntitySetProcState.Partial,
                    TotalItems = this.TotalEntities
                });
            // Turning off context updates first keeps the resets below from subtracting this
            // runner's counts from the visitor's aggregates; TotalEntities is kept.
            this._updateContextState = false;
            this.LoadedEntities = 0;
            this.ProcessedEntities = 0;
            this.prev_percent = 0.0;
            this.prev_loadpercent = 0.0;
            // With the proxy dropped, InitDependencies must run again before any further service
            // call.
            this.repo = null;
            this._updateContextState = true;
        }
        #endregion
        /// <summary>
        /// Child runners are read from the visitor at each access, so they follow whatever the
        /// visitor currently holds.
        /// </summary>
        public ShortMessageAttachmentRunner ShortMessageAttachmentEnum { get { return OpContext.ShortMessageAttachmentEnum; } }
        public ShortMessageAudienceRunner ShortMessageAudienceEnum { get { return OpContext.ShortMessageAudienceEnum; } }

        /// <summary>
        /// Returns this instance, so reply announcements in HandleConstraints go back into this
        /// runner's own key lists and state.
        /// </summary>
        public ShortMessageRunner ShortMessageEnum { get { return this; } }

        /// <summary>
        /// One logger shared by all instances of the runner.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ShortMessageRunner));

    }

}
