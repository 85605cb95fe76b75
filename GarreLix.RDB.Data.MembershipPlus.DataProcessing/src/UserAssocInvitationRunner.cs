/*
 * Enumerates user-association invitation records from a remote data service and hands each one to
 * the processor held by the shared visitor context, selecting records by pairs of FromUserID and
 * ToUserID keys. InitDependencies must run first, because it builds the service proxy and resets
 * the counters. InitSetSummary and GetEntityCount then fetch the total and the key pairs known to
 * have data. Each key reported through the two KeyAvailable methods is paired with every key
 * already seen on the other side, and each pair is queried either in one call or page by page. The
 * counters push their changes into the visitor so it can total progress across runners, and
 * SummarizeState reports Done or Partial and then resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;
using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    internal class UserAssocInvitationRunner : IDataSetRunner
    {
		#region members 

        /// <summary>
        /// Logger written to only by LogConstraintQuery.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(UserAssocInvitationRunner));

        /// <summary>
        /// A constraint pair whose ItemCount exceeds this value is read through PagedEntityEnum;
        /// smaller pairs are read with one ConstraintQuery call.
        /// </summary>
        private int _dataEntityBlockSize = 50;

        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        private long _totalEntities = 0;
        public long TotalEntities
        {
            get { return _totalEntities;  }
            private set 
            {
                // Only the difference is added to the visitor, so its total stays the sum over all
                // runners; for example, moving from 0 to 120 adds 120.
                if (_updateContextState) OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value;
            }
        }

        private long _loadedEntities = 0;
        public long LoadedEntities
        {
            get { return _loadedEntities; }
            private set 
            {
				// An unchanged value is skipped, so no zero delta reaches the visitor.
				if (this._loadedEntities != value)
				{
					// For example, going from 100 to 150 adds 50 to the visitor's LoadedEntities.
					if (_updateContextState) OpContext.LoadedEntities += (value - _loadedEntities);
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
					if (_updateContextState) OpContext.ProcessedEntities += (value - _processedEntities);
					this._processedEntities = value;
				}
            }
        }

        /// <summary>
        /// While this is false, the counter setters change only the local fields. SummarizeState
        /// clears it during its reset so that setting the counters back to zero is not subtracted
        /// from the visitor's totals.
        /// </summary>
        private bool _updateContextState = true;
        private MembershipPlusVisitor _visitor;
        public MembershipPlusVisitor OpContext
        {
            get { return _visitor; }
            private set { _visitor = value;  }
        }

        /// <summary>
        /// The filter lives on the visitor, so it is shared rather than copied per runner, and it
        /// is combined with or replaces the key conditions in each query built here.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get { return OpContext.UserAssocInvitationFilter; }
            set { OpContext.UserAssocInvitationFilter = value;}
        }

        private UserAssocInvitationServiceProxy _repo;
        public UserAssocInvitationServiceProxy repo
        {
            get { return _repo; }
            private set { _repo = value; }
        }

        /// <summary>
        /// Carries the paging settings that are passed to every repository call.
        /// </summary>
        private UserAssocInvitationSet _set = new UserAssocInvitationSet();
        /// <summary>
        /// Minimum gain, in percent, before another progress event is raised.
        /// </summary>
        private double percent_threshold { get { return OpContext.PercentageQuanta; } }
        /// <summary>
        /// Last reported load and processing percentages, used to throttle progress events.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;

        private CallContext _call_cntxt;
        public CallContext cntx
        {
            get { return _call_cntxt; }
            private set { _call_cntxt = value; }
        }

        /// <summary>
        /// Makes StartProcess act once per InitDependencies call.
        /// </summary>
        private bool _StartVisited = false;
        #endregion

		#region Constraints Set

        /// <summary>
        /// FromUserID keys received so far; every ToUserID key that arrives later is paired with
        /// each of them.
        /// </summary>
        private List<ForeignKeyData<string>> _User_FromUserIDKeys;
        private List<ForeignKeyData<string>> User_FromUserIDKeys
        {
            get { return _User_FromUserIDKeys; }
            set { _User_FromUserIDKeys = value; }
        }

        private List<ForeignKeyData<string>> _User_ToUserIDKeys;
        private List<ForeignKeyData<string>> User_ToUserIDKeys
        {
            get { return _User_ToUserIDKeys; }
            set { _User_ToUserIDKeys = value; }
        }
        #endregion

        /// <summary>
        /// TotalEntities is not reset here, so the Idle event carries whatever total was set
        /// before. Trailing slashes are trimmed from the base address, so exactly one slash
        /// precedes the service path.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true; cntx = ccntxt; OpContext = visitor;
            BasicHttpBinding binding = OpContext.GetServiceBinding();
            EndpointAddress epoint = new EndpointAddress(baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/UserAssocInvitationSet2.svc");
            repo = new UserAssocInvitationServiceProxy(binding, epoint);

            LoadedEntities = 0; ProcessedEntities = 0;
			prev_percent = 0; prev_loadpercent = 0;
			_StartVisited = false;

            User_FromUserIDKeys = new List<ForeignKeyData<string>>();
            User_ToUserIDKeys = new List<ForeignKeyData<string>>();
            
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, 
				ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities
			});
		}

        /// <summary>
        /// Orders by FromUserID and then ToUserID, both ascending, as alternating name and
        /// direction tokens. Paging resumes after the last item read, so it relies on this fixed
        /// order.
        /// </summary>
        private QueryExpresion getBaseQueryExpr() 
        {
           QueryExpresion qexpr = new QueryExpresion();
           qexpr.OrderTks = new List<QToken>();
           qexpr.FilterTks = new List<QToken>();
           qexpr.OrderTks.Add(new QToken() { TkName = "FromUserID" });
           qexpr.OrderTks.Add(new QToken() { TkName = "asc" });
           qexpr.OrderTks.Add(new QToken() { TkName = "ToUserID" });
           qexpr.OrderTks.Add(new QToken() { TkName = "asc" });
           return qexpr;
        }

        /// <summary>
        /// Lazy iterator: the repository is called only as the caller enumerates, and
        /// LoadedEntities grows page by page.
        /// </summary>
        private IEnumerable<UserAssocInvitation> PagedEntityEnum(CallContext cntx, UserAssocInvitationSetConstraints constraints, long total)
        { 
            QueryExpresion qexpr = getBaseQueryExpr();
            // With no filter, the tokens read FromUserID == "a" && ToUserID == "b". With a filter,
            // that condition and the filter are each wrapped in parentheses and joined by &&, so
            // an || inside the filter cannot bind across the key match.
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                    qexpr.FilterTks.Add(new QToken() { TkName = "FromUserID" });
					qexpr.FilterTks.Add(new QToken() { TkName = "==" });
					qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.FromUserIDWrap.KeyValue + "\"" });
					qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
					qexpr.FilterTks.Add(new QToken() { TkName = "ToUserID" });
					qexpr.FilterTks.Add(new QToken() { TkName = "==" });
					qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ToUserIDWrap.KeyValue + "\"" });
				}
			else
			{
				qexpr.FilterTks.Add(new QToken() { TkName = "(" });
                    qexpr.FilterTks.Add(new QToken() { TkName = "FromUserID" });
					qexpr.FilterTks.Add(new QToken() { TkName = "==" });
					qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.FromUserIDWrap.KeyValue + "\"" });
					qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
					qexpr.FilterTks.Add(new QToken() { TkName = "ToUserID" });
					qexpr.FilterTks.Add(new QToken() { TkName = "==" });
				    qexpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.ToUserIDWrap.KeyValue + "\"" });
				qexpr.FilterTks.Add(new QToken() { TkName = ")" });
				
				qexpr.FilterTks.Add(new QToken() { TkName = "&&" });
				qexpr.FilterTks.Add(new QToken() { TkName = "(" });
					qexpr.FilterTks.AddRange(CurrFilter);
				qexpr.FilterTks.Add(new QToken() { TkName = ")" });
			}

			// Pages hold DataEntityBlockSize items and a block holds 10 pages; the first block
			// request passes null as its starting item.
			_set.PageSize_ = this.DataEntityBlockSize;
			_set.PageBlockSize = 10;
            UserAssocInvitationPage prevPage = null;
            UserAssocInvitationPageBlock bblock = repo.NextPageBlock(cntx, _set, qexpr, null);
            while (bblock != null)
            {
                for(int idx = 0; idx < bblock.Pages.Length; idx++)
                {
                    UserAssocInvitationPage page = bblock.Pages[idx];
                    // If the first page of a block has no LastItem, that page is skipped.
                    if (idx == 0 && page.LastItem == null)
                    { 
                        continue; 
                    }
                    // The first page is read from the start (null), and each later page is read
                    // after the last item of the previous page.
                    page.Items = repo.GetPageItems(cntx, _set, qexpr, prevPage == null ? null : prevPage.Items[prevPage.Items.Count - 1]).ToList();
                    LoadedEntities += page.Items.Count;

                    // For example, 50 items loaded out of a total of 200 gives 25.0.
                    double percent = (100.0 * LoadedEntities) / TotalEntities;
                    // A load event is raised when progress has gained more than the threshold
                    // since the last report, or when everything is loaded.
                    if (percent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.UserAssocInvitation, 
							IsLoadEvent = true, DonePercent = percent });
						prev_loadpercent = percent;
                    }
                    foreach (UserAssocInvitation item in page.Items)
                    {
                        yield return item;
                    }
                    prevPage = page;
                }
                // The next block continues after the last item of the previous page. An empty or
                // missing block ends the enumeration as well.
                if (bblock.IsLastBlock) break;
                bblock = repo.NextPageBlock(cntx, _set, qexpr, prevPage.Items[prevPage.Items.Count - 1]);
                if (bblock == null || bblock.Pages.Length == 0) 
                    break;

                // Debug.Assert only runs in debug builds.
                Debug.Assert(bblock.Pages.Length == bblock.BlockCount);
            }
        }

        /// <summary>
        /// Fetches both referenced users and normalizes each one. It passes each user to the user
        /// runner's BuildDependOns so that user's own dependencies are built, then marks the user
        /// as changed. A null result means there is no referenced user, and that side is skipped.
        /// </summary>
        internal void BuildDependOns(UserAssocInvitation item)
        {
            item.User_FromUserID = repo.MaterializeUser_FromUserID(cntx, item);
            if (item.User_FromUserID != null)
            {
                item.User_FromUserID.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.User_FromUserID);
                item.User_FromUserID.IsEntityChanged = true;
            }
            item.User_ToUserID = repo.MaterializeUser_ToUserID(cntx, item);
            if (item.User_ToUserID != null)
            {
                item.User_ToUserID.NormalizeValues();
                OpContext.UserEnum.BuildDependOns(item.User_ToUserID);
                item.User_ToUserID.IsEntityChanged = true;
            }
        }

        /// <summary>
        /// The message is loaded by the FromUserID and ToUserID pair, and the flag keeps a second
        /// call from fetching it again.
        /// </summary>
        internal void LoadDelayLoads(UserAssocInvitation item)
        {
            if (!item.IsInvitationMessageLoaded)
            {
                item.InvitationMessage = repo.LoadEntityInvitationMessage(cntx, item.FromUserID, item.ToUserID);
                item.IsInvitationMessageLoaded = true;
            }
        }

        /// <summary>
        /// Constraint pairs known to have data, filled in by GetEntityCount. While it is null,
        /// every new key pair is sent to the server in blocks to find out which pairs match.
        /// </summary>
        UserAssocInvitationSetConstraints[] CurrAvailableCcs = null;

        /// <summary>
        /// For example, with FromUserID keys {a} and ToUserID keys {x, y}, the arrival of b adds b
        /// to the list and forms the pairs (b, x) and (b, y).
        /// </summary>
        public void User_FromUserIDKeyAvailable(string _FromUserID)
        {
            // Each key arrival is wrapped in a Processing event and an Idle event.
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });

            List<UserAssocInvitationSetConstraints> fkeyslist = new List<UserAssocInvitationSetConstraints>();
            ForeignKeyData<string> wrap = new ForeignKeyData<string>() { KeyValue = _FromUserID };
            this.User_FromUserIDKeys.Add(wrap);

            // Indexed by CacheKey for lookup; Dictionary.Add throws if two available pairs share a
            // CacheKey.
            Dictionary<string, UserAssocInvitationSetConstraints> availables = null;
            if (CurrAvailableCcs != null)
            {
                availables = new Dictionary<string, UserAssocInvitationSetConstraints>();
                foreach (var ccs in CurrAvailableCcs)
                    availables.Add(ccs.CacheKey, ccs);   
            }
            // When the available pairs are known, only ToUserID keys that appear in at least one
            // of them are paired, which avoids querying pairs that cannot match.
            var list2 = CurrAvailableCcs == null ? this.User_ToUserIDKeys.ToArray() : this.User_ToUserIDKeys
                                .Where(d => CurrAvailableCcs.Where(x => x.ToUserIDWrap.KeyValue == d.KeyValue ).Any())
                                .ToArray();
            foreach (ForeignKeyData<string> key2 in list2)
            {
                UserAssocInvitationSetConstraints ccs = new UserAssocInvitationSetConstraints()
                {
                    FromUserIDWrap = wrap,
                    ToUserIDWrap = key2
                };

				// Without the available list, pairs are batched up to FKSetBlockSize and sent as a
				// block. With it, only pairs whose CacheKey matches are handled, using the stored
				// constraint, which carries the server's ItemCount.
				if (availables == null)
				{
					fkeyslist.Add(ccs);
					if (fkeyslist.Count >= OpContext.FKSetBlockSize)
					{
						HandleConstraintBlock("[[User_FromUserIDKeyAvailable]]", fkeyslist.ToArray());
						fkeyslist.Clear();
					}
				}
				else
				{
					UserAssocInvitationSetConstraints ccs2;
					if (availables.TryGetValue(ccs.CacheKey, out ccs2))
						HandleConstraints("[[User_FromUserIDKeyAvailable]]", ccs2);
				}
            }

			// Sends the last partial batch, if any.
			if (availables == null)
			{
				if (fkeyslist.Count > 0)
				{
					HandleConstraintBlock("[[User_FromUserIDKeyAvailable]]", fkeyslist.ToArray());
					fkeyslist.Clear();
				}
			}

			OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
		}

        /// <summary>
        /// Mirror of User_FromUserIDKeyAvailable: the new ToUserID key is paired with each
        /// FromUserID key received so far.
        /// </summary>
        public void User_ToUserIDKeyAvailable(string _ToUserID)
        {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });

            List<UserAssocInvitationSetConstraints> fkeyslist = new List<UserAssocInvitationSetConstraints>();
            ForeignKeyData<string> wrap = new ForeignKeyData<string>() { KeyValue = _ToUserID };
            this.User_ToUserIDKeys.Add(wrap);

            Dictionary<string, UserAssocInvitationSetConstraints> availables = null;
            if (CurrAvailableCcs != null)
            {
                availables = new Dictionary<string, UserAssocInvitationSetConstraints>();
                foreach (var ccs in CurrAvailableCcs)
                    availables.Add(ccs.CacheKey, ccs);
            }
            // Only FromUserID keys that appear in some available pair are kept when that list is
            // known.
            var list1 = CurrAvailableCcs == null ? this.User_FromUserIDKeys.ToArray() : this.User_FromUserIDKeys
                                .Where(d => CurrAvailableCcs.Where(x => x.FromUserIDWrap.KeyValue == d.KeyValue ).Any())
                                .ToArray();
            foreach (ForeignKeyData<string> key1 in list1)
            {
                UserAssocInvitationSetConstraints ccs = new UserAssocInvitationSetConstraints()
                {
                    FromUserIDWrap = key1,
                    ToUserIDWrap = wrap
                };

				if (availables == null)
				{
					fkeyslist.Add(ccs);
					if (fkeyslist.Count >= OpContext.FKSetBlockSize)
					{
						HandleConstraintBlock("[[User_ToUserIDKeyAvailable]]", fkeyslist.ToArray());
						fkeyslist.Clear();
					}
				}
				else
				{
					UserAssocInvitationSetConstraints ccs2;
					if (availables.TryGetValue(ccs.CacheKey, out ccs2))
						HandleConstraints("[[User_ToUserIDKeyAvailable]]", ccs2);
				}
            }

			if (availables == null)
			{
				if (fkeyslist.Count > 0)
				{
					HandleConstraintBlock("[[User_ToUserIDKeyAvailable]]", fkeyslist.ToArray());
					fkeyslist.Clear();
				}
			}

			OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
		}

  
        /// <summary>
        /// The server returns one pointer per matching pair, giving that pair's index in fkeyslist
        /// and its item count. The count is copied onto the pair before it is handled. Here a
        /// filter replaces the filter tokens rather than being combined with key conditions.
        /// </summary>
        private void HandleConstraintBlock(string name, UserAssocInvitationSetConstraints[] fkeyslist)
        {
            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;

            ConstraintsPtr[] pointers = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, qexpr);
            // No pair in the block matched, so only an Idle state is reported.
            if(pointers.Length == 0)
            {
			    OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
				return;
            }
            foreach (ConstraintsPtr ptr in pointers)
            {
                UserAssocInvitationSetConstraints ccs = fkeyslist[ptr.FkeysIndex];
                ccs.ItemCount = ptr.ItemCount;
                HandleConstraints(name, ccs);
            }
        }

        /// <summary>
        /// For example, with a block size of 50, a pair with ItemCount 120 is read through the
        /// paged enumerator, while a pair with 30 is read in a single ConstraintQuery call and
        /// counted as loaded at once.
        /// </summary>
        private void HandleConstraints(string name, UserAssocInvitationSetConstraints constraints)
        {
            IEnumerable<UserAssocInvitation> entities;
            LogConstraintQuery(name, constraints.ItemCount, constraints);
            if (constraints.ItemCount > DataEntityBlockSize)
                entities = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
            else
            {
                QueryExpresion qexpr = getBaseQueryExpr();
                if (CurrFilter != null && CurrFilter.Count > 0)
                    qexpr.FilterTks = CurrFilter;

                entities = repo.ConstraintQuery(cntx,_set, constraints, qexpr );
                Debug.Assert(constraints.ItemCount == entities.Count());
                this.LoadedEntities += constraints.ItemCount;
                double percent = (100.0 * this.LoadedEntities) / TotalEntities;
                // A load event also fires when the percentage falls below the last report, which
                // can happen after the counters are reset.
                if (percent < prev_loadpercent || (percent - prev_loadpercent) > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.UserAssocInvitation, IsLoadEvent = true, DonePercent = percent });
                    prev_loadpercent = percent;
                }
            }

            // The processor receives these delegates so it can ask for an item's referenced users
            // and its delay-loaded message when it needs them.
            Action<UserAssocInvitation> BuildDepsAction = e => {
                BuildDependOns(e);
            };
            Action<UserAssocInvitation> DelayLoadsAction = e => {
                LoadDelayLoads(e);
            };
            foreach (UserAssocInvitation item in entities)
            {
                if (OpContext.EntityProc != null)
                {
                    item.NormalizeValues();
                    OpContext.EntityProc.Process(item, BuildDepsAction, DelayLoadsAction);
                }
                // Items are counted as processed even when no EntityProc is set. This lets
                // SummarizeState reach Done.
                this.ProcessedEntities += 1;
                // The processing percentage is throttled in the same way as loading but is tracked
                // separately through prev_percent.
                double percent = (100.0 * this.ProcessedEntities) / TotalEntities;
                if (percent < prev_percent || (percent - prev_percent) > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.UserAssocInvitation, DonePercent = percent });
                    prev_percent = percent;
                }
            }
        }

        /// <summary>
        /// The item count is the fourth format argument ({3}). The key wrappers are written using
        /// their own ToString.
        /// </summary>
        private void LogConstraintQuery(string name, long itemCount, UserAssocInvitationSetConstraints fkeys)
        {
            log.Info(String.Format("{0}, {3} found under condition (FromUserID = {1}, ToUserID = {2})", name,
				fkeys.FromUserIDWrap, fkeys.ToUserIDWrap, itemCount ));
        }

        #region IDataSetRunner Members
		
        /// <summary>
        /// Writes the current TotalEntities into set.EntityCount. It then follows NextPageId
        /// through QuerySetConstraints, RelationPageSize at a time, and gathers every AvailableOnes
        /// page into CurrAvailableCcs. The value returned is AllCounts from the first response.
        /// </summary>
        public long GetEntityCount(UserAssocInvitationSet set)
        {
            set.EntityCount = TotalEntities;
            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;
            UserAssocInvitationSetConstraintsColl ret = repo.QuerySetConstraints(cntx, set, qexpr, OpContext.RelationPageSize, null);
            string page_id = ret.NextPageId;
            if (page_id == null)
                CurrAvailableCcs = ret.AvailableOnes;
            else
            {
                List<UserAssocInvitationSetConstraints> list0 = new List<UserAssocInvitationSetConstraints>(ret.AvailableOnes);
                while (page_id != null)
                {
                    UserAssocInvitationSetConstraintsColl ret2 = repo.QuerySetConstraints(cntx, set, qexpr, OpContext.RelationPageSize, page_id);
                    page_id = ret2.NextPageId;
                    list0.AddRange(ret2.AvailableOnes);
                }
                CurrAvailableCcs = list0.ToArray();
            }
            return ret.AllCounts;
        }

        /// <summary>
        /// Sets TotalEntities through its setter, so the count is also added to the visitor's
        /// total.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion qexpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                qexpr.FilterTks = CurrFilter;
            this.TotalEntities = repo.QueryEntityCount(cntx, _set, qexpr);
        }

        /// <summary>
        /// With no entities, no item will ever arrive, so both processing and loading are reported
        /// as 100 percent at once. Either way the method ends by reporting Idle.
        /// </summary>
        public void StartProcess()
        {
			if (_StartVisited)
				return;
			_StartVisited = true;
			
			if (this.TotalEntities > 0)
			{
				OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
			}
			else
			{
				OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.UserAssocInvitation, IsLoadEvent = false, DonePercent = 100.0 });
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.UserAssocInvitation, IsLoadEvent = true, DonePercent = 100.0 });
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }

        /// <summary>
        /// Reports Done when every counted item was processed, otherwise Partial.
        /// </summary>
        public void SummarizeState()
        {
			if (ProcessedEntities == this.TotalEntities)
				OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
			else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.UserAssocInvitation, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities });
			// Context updates are turned off so the reset below leaves the visitor's totals as
			// they are. The proxy is dropped, so InitDependencies must run again before any
			// further queries.
			this._updateContextState = false;
            LoadedEntities = 0; ProcessedEntities = 0;
            prev_percent = 0; prev_loadpercent = 0;
            repo = null;
            this._updateContextState = true;
        }
        #endregion
    }
}
