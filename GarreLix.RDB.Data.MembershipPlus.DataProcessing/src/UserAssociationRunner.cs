/*
 * Walks the UserAssociation records of a remote data service, grouped by combinations of
 * FromUserID, ToUserID and TypeID foreign-key values, and hands every record to the visitor's
 * entity processor. InitDependencies must run first, since it sets OpContext and the service proxy
 * that every other method uses; InitSetSummary then sets the total, GetEntityCount can list the
 * combinations the service holds, and StartProcess announces the start. Each of the three
 * KeyAvailable methods crosses a newly reported key value with the values already collected for
 * the other two keys and loads the matching records. Load and process counters are pushed into the
 * shared MembershipPlusVisitor as differences, and progress events fire when a percentage moves
 * past the visitor's quantum. SummarizeState reports Done or Partial and resets the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using log4net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing 
{
	internal class UserAssociationRunner : IDataSetRunner
	{
		/// <summary>
		/// Both the item count above which a combination's records are fetched page by page instead
		/// of in one call, and the page size sent to the service for that paging.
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
			get { return _totalEntities; }
			// Adds only the difference to the visitor's total, so setting this total to 40 and
			// then to 55 raises the shared total by 40 and then by 15, not by 95.
			private set 
			{
				if (_updateContextState)
					this.OpContext.TotalEntities += (value - _totalEntities); 
				_totalEntities = value;
			}
		}

		private long _loadedEntities = 0;
		public long LoadedEntities
		{
			get { return _loadedEntities; }
			private set 
			{
				// Pushing the delta rather than the value lets several runners add into one
				// visitor counter; an unchanged value skips the update entirely.
				if (_loadedEntities != value)
				{
					if (_updateContextState)
						this.OpContext.LoadedEntities += (value - _loadedEntities); 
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
						this.OpContext.ProcessedEntities += (value - _processedEntities);
					_processedEntities = value;
				}	
			}
		}

		/// <summary>
		/// While false, the counter setters change only the local fields; SummarizeState lowers it
		/// around its reset so zeroing the local counts does not subtract them from the visitor's
		/// totals.
		/// </summary>
		private bool _updateContextState = true;

		/// <summary>
		/// One set object carries the page sizes to the service; every service call in this runner
		/// passes this same instance.
		/// </summary>
		private UserAssociationSet _set = new UserAssociationSet();

        public MembershipPlusVisitor OpContext { get; private set; }
		/// <summary>
		/// The filter is stored on the visitor, so it outlasts InitDependencies and SummarizeState;
		/// a null or empty list means no filter.
		/// </summary>
		public List<QToken> CurrFilter 
		{ 
			get	{return this.OpContext.UserAssociationFilter;}
			set {this.OpContext.UserAssociationFilter = value;}
		}
		/// <summary>
		/// Last load and process percentages that raised a progress event; a new event needs a jump
		/// larger than percent_threshold from these.
		/// </summary>
		private double prev_loadpercent = 0;
		private double prev_percent = 0;
		public UserAssociationServiceProxy repo { get; private set; }
		public CallContext cntx { get; private set; }

		private double percent_threshold
        {
            get
            {
				return this.OpContext.PercentageQuanta;
            }
        }
		private static ILog log = LogManager.GetLogger(typeof(UserAssociationRunner));
		/// <summary>
		/// Makes StartProcess act once per InitDependencies, which clears it.
		/// </summary>
		private bool _StartVisited = false;
		public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
		{
			_updateContextState = true;
			cntx = ccntxt;
			this.OpContext = visitor;
			var binding = this.OpContext.GetServiceBinding();
			// Trailing slashes are trimmed before the service path is appended, so a base address
			// with or without a final '/' gives the same endpoint.
			var epa = new EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/UserAssociationSet2.svc");
			repo = new UserAssociationServiceProxy(binding, epa);
			// TotalEntities is not reset here; it keeps the value from the last InitSetSummary.
			LoadedEntities = 0;
			ProcessedEntities = 0;
			prev_percent = 0;
			prev_loadpercent = 0;
			_StartVisited = false;
			// Fresh key lists make every run start with no collected values, so combinations from
			// a previous run are not crossed again.
			UserAssociationTypeRefKeys = new List<ForeignKeyData<int>>();
			User_FromUserIDKeys = new List<ForeignKeyData<string>>();
			User_ToUserIDKeys = new List<ForeignKeyData<string>>();
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
		}

		/// <summary>
		/// Null until GetEntityCount fills it; once set, the KeyAvailable methods keep only
		/// combinations found in it instead of sending blocks to the service to find matches.
		/// </summary>
		UserAssociationSetConstraints[] CurrAvailableCcs = null;
		private QueryExpresion getBaseQueryExpr()
		{
			var res = new QueryExpresion();
			res.OrderTks = new List<QToken>();
			res.FilterTks = new List<QToken>();
			// Sorting on all three key columns in ascending order gives records a fixed order,
			// which the paging in PagedEntityEnum relies on when it resumes after the last item of
			// a page.
			res.OrderTks.Add(new QToken { TkName = "FromUserID"});res.OrderTks.Add(new QToken { TkName = "asc"});
			res.OrderTks.Add(new QToken { TkName = "ToUserID"});res.OrderTks.Add(new QToken { TkName = "asc"});
			res.OrderTks.Add(new QToken { TkName = "TypeID"});res.OrderTks.Add(new QToken { TkName = "asc"});
			return res;
		}

        /// <summary>
        /// An iterator: no service call happens until the caller starts enumerating, and each
        /// further page is fetched only when the caller reaches it, so the load and process
        /// counters advance together.
        /// </summary>
        private IEnumerable<UserAssociation> PagedEntityEnum(CallContext cntx, UserAssociationSetConstraints constraints, long total)
        {
			QueryExpresion query = getBaseQueryExpr();
			// Without a filter the combination alone becomes FromUserID == "a" && ToUserID == "b"
			// && TypeID == 3; with one, both parts are parenthesised and joined with &&, so the
			// filter's own operators cannot bind to the key terms.
			if (this.CurrFilter == null || this.CurrFilter.Count == 0)
			{
				query.FilterTks.Add(new QToken { TkName = "FromUserID" });
				query.FilterTks.Add(new QToken { TkName = "==" });
				query.FilterTks.Add(new QToken { TkName = "\"" + constraints.FromUserIDWrap.KeyValue + "\"" });
				query.FilterTks.Add(new QToken { TkName = "&&" });
				query.FilterTks.Add(new QToken { TkName = "ToUserID" });
				query.FilterTks.Add(new QToken { TkName = "==" });
				query.FilterTks.Add(new QToken { TkName = "\"" + constraints.ToUserIDWrap.KeyValue + "\"" });
				query.FilterTks.Add(new QToken { TkName = "&&" });
				query.FilterTks.Add(new QToken { TkName = "TypeID" });
				query.FilterTks.Add(new QToken { TkName = "==" });
				query.FilterTks.Add(new QToken { TkName = constraints.TypeIDWrap.KeyValue + "" });
			}
			else
			{
				query.FilterTks.Add(new QToken { TkName = "(" });
				query.FilterTks.Add(new QToken { TkName = "FromUserID" });
				query.FilterTks.Add(new QToken { TkName = "==" });
				query.FilterTks.Add(new QToken { TkName = "\"" + constraints.FromUserIDWrap.KeyValue + "\"" });
				query.FilterTks.Add(new QToken { TkName = "&&" });
				query.FilterTks.Add(new QToken { TkName = "ToUserID" });
				query.FilterTks.Add(new QToken { TkName = "==" });
				query.FilterTks.Add(new QToken { TkName = "\"" + constraints.ToUserIDWrap.KeyValue + "\"" });
				query.FilterTks.Add(new QToken { TkName = "&&" });
				query.FilterTks.Add(new QToken { TkName = "TypeID" });
				query.FilterTks.Add(new QToken { TkName = "==" });
				query.FilterTks.Add(new QToken { TkName = constraints.TypeIDWrap.KeyValue + "" });
				query.FilterTks.Add(new QToken { TkName = ")" });
				query.FilterTks.Add(new QToken { TkName = "&&" });
				query.FilterTks.Add(new QToken { TkName = "(" });
				query.FilterTks.AddRange(this.CurrFilter);
				query.FilterTks.Add(new QToken { TkName = ")" });
			}
			this._set.PageSize_ = this.DataEntityBlockSize;
			// Ten pages per block: a block of page descriptors is fetched in one call, then each
			// page's items are fetched separately.
			this._set.PageBlockSize = 10;
			UserAssociationPage prevPage = null;
			var block = this.repo.NextPageBlock(cntx, this._set, query, null);
            while (block != null)
            {
                for (int i = 0; i < block.Pages.Length; i++)
                {
					UserAssociationPage page = block.Pages[i];
					if (i == 0 && page.LastItem == null)
						continue;

					// The last item of the previous page is sent as the position to continue from;
					// null is sent for the first page.
					page.Items = this.repo.GetPageItems(cntx, this._set, query, prevPage == null ? null : prevPage.Items[prevPage.Items.Count - 1]).ToList();
					this.LoadedEntities += page.Items.Count;

					var donepercent = 100.0 * this.LoadedEntities / this.TotalEntities;
					// Example: with 200 total, a quantum of 5 and the last event at 10%, loading
					// up to 30 items (15%) reports nothing, since a jump of exactly 5 is not above
					// the quantum; 32 items (16%) reports, and reaching the total always reports.
					if (donepercent - this.prev_loadpercent > this.percent_threshold || this.LoadedEntities == this.TotalEntities)
					{
                        this.OpContext.OnEnumProgress(new EnumProgressEvent
                        {
							SetType = EntitySetType.UserAssociation,
                            IsLoadEvent = true,
                            DonePercent = donepercent
                        });
						this.prev_loadpercent = donepercent;
					}

					foreach (var item in page.Items)
					{
						yield return item;
					}
					
					prevPage = page;
				}
                // Enumeration ends after the last block or when the next request yields no pages;
                // otherwise the next block is requested after the last item of the last page read.
                if (block.IsLastBlock)
					break;
				block = this.repo.NextPageBlock(cntx, this._set, query, prevPage.Items[prevPage.Items.Count - 1]);

                if (block == null || block.Pages.Length == 0)
					break;

				System.Diagnostics.Debug.Assert(block.Pages.Length == block.BlockCount);
            }
        }
		/// <summary>
		/// Passed to the entity processor as a callback: fetches the type record and both user
		/// records this association points to, lets the visitor's runners for those sets resolve
		/// their own references, and marks each fetched record changed; a null from the service
		/// leaves that reference null.
		/// </summary>
		internal void BuildDependOns(UserAssociation item) 
		{
			item.UserAssociationTypeRef = this.repo.MaterializeUserAssociationTypeRef(this.cntx, item);
			if (item.UserAssociationTypeRef != null)
			{
				item.UserAssociationTypeRef.NormalizeValues();
				this.OpContext.UserAssociationTypeEnum.BuildDependOns(item.UserAssociationTypeRef);
				item.UserAssociationTypeRef.IsEntityChanged = true;
			}
			item.User_FromUserID = this.repo.MaterializeUser_FromUserID(this.cntx, item);
			if (item.User_FromUserID != null)
			{
				item.User_FromUserID.NormalizeValues();
				this.OpContext.UserEnum.BuildDependOns(item.User_FromUserID);
				item.User_FromUserID.IsEntityChanged = true;
			}
			item.User_ToUserID = this.repo.MaterializeUser_ToUserID(this.cntx, item);
			if (item.User_ToUserID != null)
			{
				item.User_ToUserID.NormalizeValues();
				this.OpContext.UserEnum.BuildDependOns(item.User_ToUserID);
				item.User_ToUserID.IsEntityChanged = true;
			}
		}
		/// <summary>
		/// Also a processor callback. AssocMemo is assigned while IsAssocMemoLoaded is still false,
		/// so its setter does not mark the record changed; the flag is set afterwards so the memo
		/// is fetched only once.
		/// </summary>
		internal void LoadDelayLoads(UserAssociation item) 
		{

			if (!item.IsAssocMemoLoaded)
			{
				item.AssocMemo = this.repo.LoadEntityAssocMemo(this.cntx, item.FromUserID, item.ToUserID, item.TypeID);
				item.IsAssocMemoLoaded = true;
			}
		}

		private List<ForeignKeyData<int>> UserAssociationTypeRefKeys { get; set; }
		/// <summary>
		/// Called as each TypeID value becomes known. The new value is paired with every FromUserID
		/// and ToUserID value collected so far, so a combination is built when the last of its
		/// three values arrives, and a key with no values yet yields none. Example: From values a
		/// and b with To value c and new TypeID 3 give (a,c,3) and (b,c,3).
		/// </summary>
		public void UserAssociationTypeRefKeyAvailable(int _TypeID)
		{
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Processing, TotalItems = this.TotalEntities });
			var constraintsList = new List<UserAssociationSetConstraints>();
			var UserAssociationTypeRefKey = new ForeignKeyData<int> { KeyValue = _TypeID };
			UserAssociationTypeRefKeys.Add(UserAssociationTypeRefKey);

			Dictionary<string, UserAssociationSetConstraints> dict = null;
			UserAssociationSetConstraints fkeys;


            if (CurrAvailableCcs != null)
            {
				dict = new Dictionary<string, UserAssociationSetConstraints>();
				foreach (var ccs in CurrAvailableCcs)
					dict.Add(ccs.CacheKey, ccs);
            }



			// When a combination list exists, values of the other keys that occur in no listed
			// combination are dropped first, which shrinks the cross product.
			var User_FromUserID_Keys = CurrAvailableCcs == null ? User_FromUserIDKeys.ToArray() : User_FromUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.FromUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			var User_ToUserID_Keys = CurrAvailableCcs == null ? User_ToUserIDKeys.ToArray() : User_ToUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.ToUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			foreach (var User_FromUserID in User_FromUserID_Keys)
				foreach (var User_ToUserID in User_ToUserID_Keys)
			{
				fkeys = new UserAssociationSetConstraints { FromUserIDWrap = User_FromUserID, ToUserIDWrap = User_ToUserID, TypeIDWrap = UserAssociationTypeRefKey };

				// Without a list, combinations go to the service in blocks of FKSetBlockSize to
				// find matches; the remainder below a full block is sent after the loops.
				if (dict == null) {
					constraintsList.Add(fkeys);
					if (constraintsList.Count >= this.OpContext.FKSetBlockSize)
					{
						this.HandleConstraintBlock("[[UserAssociationTypeRefKeyAvailable]]", constraintsList.ToArray());
						constraintsList.Clear();
					}
				}
				else { 
					// The lookup replaces fkeys with the listed constraint, which carries the
					// ItemCount from the service; combinations not in the list are skipped.
					if(dict.TryGetValue(fkeys.CacheKey, out fkeys))
						this.HandleConstraints("[[UserAssociationTypeRefKeyAvailable]]", fkeys); 
				}
            }
			if (dict == null)
			{ 
				if (constraintsList.Count > 0)
				{
					this.HandleConstraintBlock("[[UserAssociationTypeRefKeyAvailable]]", constraintsList.ToArray());
					constraintsList.Clear();
				}
			}
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
		}
		private List<ForeignKeyData<string>> User_FromUserIDKeys { get; set; }
		/// <summary>
		/// Same scheme as UserAssociationTypeRefKeyAvailable, with the new FromUserID value fixed
		/// and the collected TypeID and ToUserID values crossed.
		/// </summary>
		public void User_FromUserIDKeyAvailable(string _FromUserID)
		{
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Processing, TotalItems = this.TotalEntities });
			var constraintsList = new List<UserAssociationSetConstraints>();
			var User_FromUserIDKey = new ForeignKeyData<string> { KeyValue = _FromUserID };
			User_FromUserIDKeys.Add(User_FromUserIDKey);

			Dictionary<string, UserAssociationSetConstraints> dict = null;
			UserAssociationSetConstraints fkeys;


            if (CurrAvailableCcs != null)
            {
				dict = new Dictionary<string, UserAssociationSetConstraints>();
				foreach (var ccs in CurrAvailableCcs)
					dict.Add(ccs.CacheKey, ccs);
            }



			var UserAssociationTypeRef_Keys = CurrAvailableCcs == null ? UserAssociationTypeRefKeys.ToArray() : UserAssociationTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			var User_ToUserID_Keys = CurrAvailableCcs == null ? User_ToUserIDKeys.ToArray() : User_ToUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.ToUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			foreach (var UserAssociationTypeRef in UserAssociationTypeRef_Keys)
				foreach (var User_ToUserID in User_ToUserID_Keys)
			{
				fkeys = new UserAssociationSetConstraints { FromUserIDWrap = User_FromUserIDKey, ToUserIDWrap = User_ToUserID, TypeIDWrap = UserAssociationTypeRef };

				if (dict == null) {
					constraintsList.Add(fkeys);
					if (constraintsList.Count >= this.OpContext.FKSetBlockSize)
					{
						this.HandleConstraintBlock("[[User_FromUserIDKeyAvailable]]", constraintsList.ToArray());
						constraintsList.Clear();
					}
				}
				else { 
					if(dict.TryGetValue(fkeys.CacheKey, out fkeys))
						this.HandleConstraints("[[User_FromUserIDKeyAvailable]]", fkeys); 
				}
            }
			if (dict == null)
			{ 
				if (constraintsList.Count > 0)
				{
					this.HandleConstraintBlock("[[User_FromUserIDKeyAvailable]]", constraintsList.ToArray());
					constraintsList.Clear();
				}
			}
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
		}
		private List<ForeignKeyData<string>> User_ToUserIDKeys { get; set; }
		/// <summary>
		/// Same scheme again, with the new ToUserID value fixed and the collected TypeID and
		/// FromUserID values crossed.
		/// </summary>
		public void User_ToUserIDKeyAvailable(string _ToUserID)
		{
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Processing, TotalItems = this.TotalEntities });
			var constraintsList = new List<UserAssociationSetConstraints>();
			var User_ToUserIDKey = new ForeignKeyData<string> { KeyValue = _ToUserID };
			User_ToUserIDKeys.Add(User_ToUserIDKey);

			Dictionary<string, UserAssociationSetConstraints> dict = null;
			UserAssociationSetConstraints fkeys;


            if (CurrAvailableCcs != null)
            {
				dict = new Dictionary<string, UserAssociationSetConstraints>();
				foreach (var ccs in CurrAvailableCcs)
					dict.Add(ccs.CacheKey, ccs);
            }



			var UserAssociationTypeRef_Keys = CurrAvailableCcs == null ? UserAssociationTypeRefKeys.ToArray() : UserAssociationTypeRefKeys.Where(d => CurrAvailableCcs.Where(x => x.TypeIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			var User_FromUserID_Keys = CurrAvailableCcs == null ? User_FromUserIDKeys.ToArray() : User_FromUserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.FromUserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			foreach (var UserAssociationTypeRef in UserAssociationTypeRef_Keys)
				foreach (var User_FromUserID in User_FromUserID_Keys)
			{
				fkeys = new UserAssociationSetConstraints { FromUserIDWrap = User_FromUserID, ToUserIDWrap = User_ToUserIDKey, TypeIDWrap = UserAssociationTypeRef };

				if (dict == null) {
					constraintsList.Add(fkeys);
					if (constraintsList.Count >= this.OpContext.FKSetBlockSize)
					{
						this.HandleConstraintBlock("[[User_ToUserIDKeyAvailable]]", constraintsList.ToArray());
						constraintsList.Clear();
					}
				}
				else { 
					if(dict.TryGetValue(fkeys.CacheKey, out fkeys))
						this.HandleConstraints("[[User_ToUserIDKeyAvailable]]", fkeys); 
				}
            }
			if (dict == null)
			{ 
				if (constraintsList.Count > 0)
				{
					this.HandleConstraintBlock("[[User_ToUserIDKeyAvailable]]", constraintsList.ToArray());
					constraintsList.Clear();
				}
			}
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
		}

        private void HandleConstraintBlock(string name, UserAssociationSetConstraints[] fkeyslist)
        {
            var query = this.getBaseQueryExpr();
            // A set filter replaces the base query's empty filter tokens; the combinations travel
            // to the service as a separate argument.
            if(this.CurrFilter != null && this.CurrFilter.Count > 0)
                query.FilterTks = this.CurrFilter;

            // Each returned pointer names a combination by its index in fkeyslist and carries its
            // record count, which is written onto that constraint before it is handled; an empty
            // result only reports Idle.
            var ptrs = this.repo.ConstraintsFindMatches(this.cntx, this._set, fkeyslist, query);
			if(ptrs.Length == 0)
            {
                this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
				return;
            }
			foreach (var p in ptrs)
			{
				var fk = fkeyslist[p.FkeysIndex];
				fk.ItemCount = p.ItemCount;
				this.HandleConstraints(name, fk);
			}
		}
        /// <summary>
        /// Chooses the fetch by size: more than DataEntityBlockSize records are paged lazily, and
        /// smaller groups come in one call and count as loaded at once. Each record is then
        /// normalized and given to the visitor's entity processor, when one is set, with
        /// BuildDependOns and LoadDelayLoads as callbacks, and it counts as processed whether or
        /// not a processor is set.
        /// </summary>
        private void HandleConstraints(string name, UserAssociationSetConstraints constraints)
        {
            IEnumerable<UserAssociation> items;
			this.LogConstraintQuery(name, constraints.ItemCount, constraints);

            // With the default of 50, a combination of 50 records is fetched in one call and one
            // of 51 is paged.
            if (constraints.ItemCount > this.DataEntityBlockSize)
            {

                items = this.PagedEntityEnum(this.cntx, constraints, constraints.ItemCount);

            }
            else
            {
                var query = this.getBaseQueryExpr();
                if(this.CurrFilter != null && this.CurrFilter.Count > 0)
					query.FilterTks = this.CurrFilter;
				items = this.repo.ConstraintQuery(this.cntx, this._set, constraints, query);
				System.Diagnostics.Debug.Assert(constraints.ItemCount == items.Count());

				this.LoadedEntities += constraints.ItemCount;

				var donepercent = 100.0 * this.LoadedEntities / this.TotalEntities;
				// A percentage below the last reported one, as after TotalEntities grows through
				// another InitSetSummary, also reports, so progress does not stay hidden behind
				// the old mark.
				if (donepercent < this.prev_loadpercent || donepercent - this.prev_loadpercent > this.percent_threshold || this.LoadedEntities == this.TotalEntities)
				{
					this.OpContext.OnEnumProgress(new EnumProgressEvent
					{
						SetType = EntitySetType.UserAssociation,
						IsLoadEvent = true,
						DonePercent = donepercent
					});
					this.prev_loadpercent = donepercent;
				}
            }
            foreach (var x in items)
            {
				if(this.OpContext.EntityProc != null)
				{
					x.NormalizeValues();
					this.OpContext.EntityProc.Process(x, (e) => { this.BuildDependOns(e); },(e) => { this.LoadDelayLoads(e); });
				}
                this.ProcessedEntities += 1;

				var donepercent = 100.0 * this.ProcessedEntities / this.TotalEntities;
				if (donepercent < this.prev_percent || donepercent - this.prev_percent > this.percent_threshold || this.LoadedEntities == this.TotalEntities)
				{
					this.OpContext.OnEnumProgress(new EnumProgressEvent
					{
						SetType = EntitySetType.UserAssociation,
						DonePercent = donepercent
					});
					this.prev_percent = donepercent;
				}
            }
        }

        private void LogConstraintQuery(string name, long itemCount, UserAssociationSetConstraints fkeys)
        {
            log.Info("" + name + ", " + itemCount + " found under condition (FromUserID = " + fkeys.FromUserIDWrap + ", ToUserID = " + fkeys.ToUserIDWrap + ", TypeID = " + fkeys.TypeIDWrap + ")");
        }

		/// <summary>
		/// Sends the total from the last InitSetSummary, or 0 before one, as set.EntityCount, then
		/// collects every combination the service lists for the filtered set, following NextPageId
		/// until it is null, into CurrAvailableCcs. The returned count is AllCounts from the first
		/// page.
		/// </summary>
		public long GetEntityCount(UserAssociationSet set)
        {
			set.EntityCount = this.TotalEntities;
			var query = this.getBaseQueryExpr();
                if(this.CurrFilter != null && this.CurrFilter.Count > 0)
				query.FilterTks = this.CurrFilter;

			UserAssociationSetConstraintsColl coll =  this.repo.QuerySetConstraints(this.cntx, set, query, this.OpContext.RelationPageSize, null);
			var token = coll.NextPageId;
			if (token == null)
				this.CurrAvailableCcs = coll.AvailableOnes;
			else
			{
				var availables = new List<UserAssociationSetConstraints>(coll.AvailableOnes);
				while(token != null)
				{
					var coll2 = this.repo.QuerySetConstraints(this.cntx, set, query, this.OpContext.RelationPageSize, token);
					token = coll2.NextPageId;
					availables.AddRange(coll2.AvailableOnes);
				}
				this.CurrAvailableCcs = availables.ToArray();
			}
            return coll.AllCounts;
        }

        /// <summary>
        /// Sets TotalEntities from the service's count under the current filter; the setter passes
        /// only the change on to the visitor.
        /// </summary>
        public void InitSetSummary()
        {

            var query = this.getBaseQueryExpr();
                if(this.CurrFilter != null && this.CurrFilter.Count > 0)
                query.FilterTks = this.CurrFilter;
            this.TotalEntities = this.repo.QueryEntityCount(this.cntx, this._set, query);
        }

        public void StartProcess()
        {
			if (this._StartVisited)
				return;

			this._StartVisited = true;

			// With no records, both processing and load progress are reported as 100% at once,
			// since no item will arrive to report it; the state returns to Idle in either case.
			if (this.TotalEntities > 0)
				this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Processing, TotalItems = this.TotalEntities });
			else
			{
                this.OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.UserAssociation,
                    IsLoadEvent = false,
                    DonePercent = 100
                });
                this.OpContext.OnEnumProgress(new EnumProgressEvent
                {
                    SetType = EntitySetType.UserAssociation,
                    IsLoadEvent = true,
                    DonePercent = 100
                });
			}
			this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
        }

        public void SummarizeState()
        {
            // Done only when every counted record was processed, otherwise Partial.
            if (this.ProcessedEntities == this.TotalEntities)
                this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Done, TotalItems = this.TotalEntities });
            else
                this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.UserAssociation, ProcState = EntitySetProcState.Partial, TotalItems = this.TotalEntities });

			// The reset keeps the visitor's totals: the flag is lowered so zeroing the counters
			// does not subtract from them, and dropping repo means InitDependencies must run again
			// before further use.
			_updateContextState = false;
			prev_percent = 0;
			prev_loadpercent = 0;
			LoadedEntities = 0;
			ProcessedEntities = 0;
			this.repo = null;
			_updateContextState = true;
        }
	}
}
