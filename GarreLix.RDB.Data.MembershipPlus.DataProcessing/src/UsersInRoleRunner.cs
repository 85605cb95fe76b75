/*
 * Enumerates UsersInRole records for one entity set by reacting to foreign key announcements for
 * roles, users and admins, querying the matching records through a service proxy and feeding each
 * one to the visitor's entity processor. Each announced key is stored and paired with the keys
 * already stored for the other two columns; each key triple becomes a constraint. Constraints are
 * either batched to the service to learn which ones have records, or filtered against the set of
 * constraints collected by GetEntityCount. Load and processing counts are mirrored into the shared
 * visitor as deltas. The expected call order is InitDependencies, InitSetSummary, optionally
 * GetEntityCount, StartProcess, the key callbacks, then SummarizeState.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using log4net;
using log4net.Config;


using System.ServiceModel;
using System.Diagnostics;

#pragma warning disable 1591

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing {

	/// <summary>
	/// Runner for the UsersInRole set; its counters and key lists live per instance, while the
	/// filter and overall progress totals live on the shared visitor.
	/// </summary>
	internal class UsersInRoleRunner:IDataSetRunner{
		static ILog log = LogManager.GetLogger(typeof(UsersInRoleRunner));

		/// <summary>
		/// Records per page when paging, and the cut-off above which HandleConstraints pages a
		/// constraint's results instead of fetching them in one query.
		/// </summary>
		int _dataEntityBlockSize = 50;
		public int DataEntityBlockSize{
			get { return _dataEntityBlockSize; }
			set { _dataEntityBlockSize = value; }
		}

		long _totalEntities = 0;
		/// <summary>
		/// Every counter setter adds only the difference between new and old value to the visitor,
		/// so several runners can add into the same visitor totals without overwriting each other.
		/// </summary>
		public long TotalEntities{
			get { return _totalEntities; }
			private set { 
				if(_updateContextState)
					OpContext.TotalEntities += (value - _totalEntities);
                _totalEntities = value;
			}
		}

		long _loadedEntities = 0;
		/// <summary>
		/// Only the forwarding to the visitor depends on _updateContextState; the local field is
		/// assigned whenever the value changes.
		/// </summary>
		public long LoadedEntities{
			get { return _loadedEntities; }
			private set { 
				if(_loadedEntities!=value){ 
					if(_updateContextState)
						OpContext.LoadedEntities += (value - _loadedEntities);
						_loadedEntities = value;
				}
			}
		}

		long _processedEntities = 0;
		public long ProcessedEntities{
			get { return _processedEntities; }
			private set {
				if(_processedEntities!=value) {
					if(_updateContextState)
						OpContext.ProcessedEntities += (value - _processedEntities);
					_processedEntities = value;
				}
			}
		}

		private MembershipPlusVisitor _OpContext;
		public MembershipPlusVisitor OpContext{
			get{ return _OpContext; }
			private set{ _OpContext = value; }
		}
		
		/// <summary>
		/// Cleared only while SummarizeState zeroes the counters, so that reset does not subtract
		/// this runner's counts from the visitor.
		/// </summary>
		bool _updateContextState = true;
		/// <summary>
		/// The filter is stored on the visitor, so whatever sets it there applies to every query
		/// this runner builds.
		/// </summary>
		public List<QToken> CurrFilter{
			get{ return OpContext.UsersInRoleFilter; }
			set{ OpContext.UsersInRoleFilter = value; }
		}

		/// <summary>
		/// Reused across queries; PagedEntityEnum sets its page sizes before each paging run.
		/// </summary>
		private UsersInRoleSet _set = new UsersInRoleSet();
		private UsersInRoleServiceProxy _repo;
		public UsersInRoleServiceProxy repo{
			get{ return _repo; }
			private set{ _repo = value;	}
		}

		private CallContext _cntx;
		public CallContext cntx{
			get{ return _cntx; }
			private set{ _cntx = value; }
		}

		/// <summary>
		/// Minimum percentage gain before another progress event is raised.
		/// </summary>
		private double percent_threshold{
			get{ return OpContext.PercentageQuanta; }
		}

		/// <summary>
		/// Last load and processing percentages that were reported, compared against to throttle
		/// events.
		/// </summary>
		double prev_loadpercent = 0;
		double prev_percent = 0;

		/// <summary>
		/// Lets StartProcess run once per InitDependencies call.
		/// </summary>
		bool _StartVisited = false;

		/// <summary>
		/// Keys announced so far per foreign key column; every new key is combined with the keys
		/// stored in the other two lists.
		/// </summary>
		private List<ForeignKeyData<int>> RoleRefKeys{ get; set; }
		private List<ForeignKeyData<string>> User_UserIDKeys{ get; set; }
		private List<ForeignKeyData<string>> User_AdminIDKeys{ get; set; }
		/// <summary>
		/// Set by GetEntityCount; when non-null the key callbacks handle only combinations that
		/// appear here instead of asking the service.
		/// </summary>
		private UsersInRoleSetConstraints[] CurrAvailableCcs = null;

		/// <summary>
		/// Must run before any other member, because it creates the service proxy and the key lists
		/// that the other methods use; TotalEntities is not reset here.
		/// </summary>
		public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress) {
			_updateContextState = true;
			
			cntx = ccntxt;
			OpContext = visitor;

			System.ServiceModel.BasicHttpBinding binding = OpContext.GetServiceBinding();

			// Trailing slashes are trimmed so the service path is joined with exactly one slash.
			System.ServiceModel.EndpointAddress eAddress = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd(new[] { '/' }) + "/Services/DataService/MembershipPlus/UsersInRoleSet2.svc");
			repo = new UsersInRoleServiceProxy(binding,eAddress);
			
			LoadedEntities = 0;
			ProcessedEntities = 0;
			prev_percent = 0;
			prev_loadpercent = 0;

			_StartVisited = false;

			RoleRefKeys = new List<ForeignKeyData<int>>();
			User_UserIDKeys = new List<ForeignKeyData<string>>();
			User_AdminIDKeys = new List<ForeignKeyData<string>>();
			// A null admin key is stored from the start so that records with no AdminID are
			// matched as soon as a role key and a user key have arrived.
			User_AdminIDKeys.Add(new ForeignKeyData<string>{KeyValue = null});

			// Reports the set as idle with its current total, which is zero until InitSetSummary
			// runs.
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState = EntitySetProcState.Idle,
				TotalItems = TotalEntities
			});
		}

		/// <summary>
		/// Orders by RoleID then UserID, both ascending; the order matters because paging continues
		/// from the last item of the previous page.
		/// </summary>
		private QueryExpresion getBaseQueryExpr(){
			var expr = new QueryExpresion();
			expr.OrderTks = new List<QToken>();
            expr.OrderTks.Add(new QToken { TkName="RoleID" });
			expr.OrderTks.Add(new QToken { TkName="asc" });
            expr.OrderTks.Add(new QToken { TkName="UserID" });
			expr.OrderTks.Add(new QToken { TkName="asc" });

            expr.FilterTks = new List<QToken>();

			return expr;
		}

		/// <summary>
		/// Lazily yields all records for one constraint, page by page, so records are processed
		/// while later pages are still unloaded.
		/// </summary>
		private IEnumerable<UsersInRole> PagedEntityEnum(CallContext cntx, UsersInRoleSetConstraints constraints, long total){
			var expr = getBaseQueryExpr();

			// RoleID is numeric and written unquoted, while UserID and AdminID are strings and
			// quoted; a null AdminID becomes an "is null" test.
			if( CurrFilter == null || CurrFilter.Count == 0) {
				expr.FilterTks.Add(new QToken { TkName="RoleID" });
				expr.FilterTks.Add(new QToken { TkName="==" });
				expr.FilterTks.Add(new QToken { TkName=""+constraints.RoleIDWrap.KeyValue });

				expr.FilterTks.Add(new QToken { TkName="&&" });

				expr.FilterTks.Add(new QToken { TkName="UserID" });
				expr.FilterTks.Add(new QToken { TkName="==" });
				expr.FilterTks.Add(new QToken { TkName="\""+constraints.UserIDWrap.KeyValue+"\"" });

				expr.FilterTks.Add(new QToken { TkName="&&" });

				expr.FilterTks.Add(new QToken { TkName="AdminID" });
				if( constraints.AdminIDWrap.KeyValue == null)
					expr.FilterTks.Add(new QToken { TkName="is null" });
				else {
					expr.FilterTks.Add(new QToken { TkName="==" });
					expr.FilterTks.Add(new QToken { TkName="\""+constraints.AdminIDWrap.KeyValue+"\"" });
				}

			} else { 
				// With a shared filter, the key conditions and the filter are each wrapped in
				// parentheses and joined by &&, so operators inside the filter cannot bind to the
				// key conditions.
				expr.FilterTks.Add(new QToken { TkName="(" });

				expr.FilterTks.Add(new QToken { TkName="RoleID" });
				expr.FilterTks.Add(new QToken { TkName="==" });
				expr.FilterTks.Add(new QToken { TkName=""+constraints.RoleIDWrap.KeyValue });

				expr.FilterTks.Add(new QToken { TkName="&&" });

				expr.FilterTks.Add(new QToken { TkName="UserID" });
				expr.FilterTks.Add(new QToken { TkName="==" });
				expr.FilterTks.Add(new QToken { TkName="\""+constraints.UserIDWrap.KeyValue+"\"" });

				expr.FilterTks.Add(new QToken { TkName="&&" });

				expr.FilterTks.Add(new QToken { TkName="AdminID" });
				if( constraints.AdminIDWrap.KeyValue == null)
					expr.FilterTks.Add(new QToken { TkName="is null" });
				else {
					expr.FilterTks.Add(new QToken { TkName="==" });
					expr.FilterTks.Add(new QToken { TkName="\""+constraints.AdminIDWrap.KeyValue+"\"" });
				}

				expr.FilterTks.Add(new QToken { TkName=")" });

				expr.FilterTks.Add(new QToken { TkName="&&" });
        
				expr.FilterTks.Add(new QToken { TkName="(" });
				expr.FilterTks.AddRange(CurrFilter);
				expr.FilterTks.Add(new QToken { TkName=")" });
			}

			// Pages of DataEntityBlockSize records, fetched in blocks of ten pages.
			_set.PageSize_ = DataEntityBlockSize;
			_set.PageBlockSize = 10;
			UsersInRolePage lastPage = null;
			// The first block starts with a null cursor, that is, from the beginning of the
			// ordered result.
			UsersInRolePageBlock block = repo.NextPageBlock(cntx, _set, expr, null);
			while(true) {
				for(int iPage = 0; iPage < block.Pages.Length; iPage++){
					var p = block.Pages[iPage];
					// The first page of a block is skipped when it has no last item; lastPage then
					// stays unchanged, so the next page still uses the previous cursor.
					if( iPage == 0 && p.LastItem == null) continue;

					// Each page is fetched after the last item of the previous page; with no
					// previous page the cursor is null.
					p.Items = repo.GetPageItems(cntx, _set, expr, lastPage == null?null:lastPage.Items[lastPage.Items.Count-1]).ToList();
					LoadedEntities += p.Items.Count;
					// Example: with 200 total records, pages of 50 and a quanta of 10, the first
					// page gives 25 percent, which is more than 10 above 0, so an event is raised
					// and 25 becomes the new baseline.
					double percent = 100.0 * LoadedEntities / TotalEntities;
					if( (percent - prev_loadpercent) > percent_threshold || LoadedEntities == TotalEntities){ 
						OpContext.OnEnumProgress(new EnumProgressEvent{
							SetType=EntitySetType.UsersInRole, 
							IsLoadEvent=true, 
							DonePercent = percent
						});
						prev_loadpercent = percent;
					}



					// Control returns to the caller for each record, so HandleConstraints
					// processes these records before the next page is requested.
					foreach(var item in p.Items) 
                        yield return item;
                    
                    
					
					lastPage = p;
				}

				// A new block is requested from the last item seen; a null or empty block also
				// ends paging.
				if( block.IsLastBlock ) break;

				block = repo.NextPageBlock(cntx, _set, expr, lastPage.Items[lastPage.Items.Count-1]);
				if(block==null || block.Pages.Length < 1)
					break;

				Debug.Assert( block.Pages.Length == block.BlockCount );
			}
		}

		/// <summary>
		/// Passed as a callback to the entity processor; it loads the parent Role and the two User
		/// records of an item, lets their own runners build their parents, and marks each as
		/// changed.
		/// </summary>
		internal void BuildDependOns(UsersInRole item){
			item.RoleRef = repo.MaterializeRoleRef(cntx, item);
			if(item.RoleRef != null){
                OpContext.RoleEnum.LoadDelayLoads(item.RoleRef);
				item.RoleRef.NormalizeValues();
				OpContext.RoleEnum.BuildDependOns(item.RoleRef);
				item.RoleRef.IsEntityChanged = true;
			}
			item.User_UserID = repo.MaterializeUser_UserID(cntx, item);
			if(item.User_UserID != null){
				item.User_UserID.NormalizeValues();
				OpContext.UserEnum.BuildDependOns(item.User_UserID);
				item.User_UserID.IsEntityChanged = true;
			}
			// AdminID is nullable, so the admin user is fetched only when one is set.
			item.User_AdminID = item.AdminID == null ? null : repo.MaterializeUser_AdminID(cntx, item);
			if(item.User_AdminID != null){
				item.User_AdminID.NormalizeValues();
				OpContext.UserEnum.BuildDependOns(item.User_AdminID);
				item.User_AdminID.IsEntityChanged = true;
			}
		}

		/// <summary>
		/// Called when a role key becomes available; it pairs that role with every stored user key
		/// and admin key. Because the new key only meets keys that arrived earlier, each triple is
		/// formed once, when its last key arrives; a repeated value forms its triples again.
		/// </summary>
		public void RoleRefKeyAvailable(int _RoleID) {
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState = EntitySetProcState.Processing,
				TotalItems = TotalEntities
			});

			var constraintslist = new List<UsersInRoleSetConstraints>();
			var ForeignKey1 = new ForeignKeyData<int> { KeyValue=_RoleID};
			// Stored before pairing so that later user or admin keys can be paired with this role.
			RoleRefKeys.Add(ForeignKey1);

			

			// Built from the collected constraints for lookup by CacheKey; Dictionary.Add throws
			// if two of them share a key.
			Dictionary<string, UsersInRoleSetConstraints> dictCurrCcs = null;
			if(CurrAvailableCcs != null){
				dictCurrCcs = new Dictionary<string, UsersInRoleSetConstraints>();
				foreach(var type in CurrAvailableCcs)
					dictCurrCcs.Add(type.CacheKey, type);
			}


			ForeignKeyData<string> [] keys2, keys3;

			
			// When collected constraints exist, other keys are kept only if at least one
			// constraint uses their value, which shrinks the cross product before any lookup.
			if(CurrAvailableCcs == null) keys2 = User_UserIDKeys.ToArray();
			else keys2 = User_UserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			

			if(CurrAvailableCcs == null) keys3 = User_AdminIDKeys.ToArray();
			else keys3 = User_AdminIDKeys.Where(d => CurrAvailableCcs.Where(x => x.AdminIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			


			// Example: two stored user keys and an admin list holding null plus one admin give
			// four triples for this role.
			foreach( var fkey2 in keys2) {
				foreach( var fkey3 in keys3) {

					UsersInRoleSetConstraints ccs;

					UsersInRoleSetConstraints currCcs = new UsersInRoleSetConstraints { 
						RoleIDWrap = ForeignKey1, 
						UserIDWrap = fkey2, 
						AdminIDWrap = fkey3
					};

					// Without collected constraints, triples are sent in batches of
					// FKSetBlockSize; with them, only triples already known to have records are
					// handled, each one directly.
					if(dictCurrCcs == null){ 
						constraintslist.Add(currCcs);
						if( constraintslist.Count >= OpContext.FKSetBlockSize ){						
							HandleConstraintBlock("[[RoleRefKeyAvailable]]", constraintslist.ToArray());
							constraintslist.Clear();
						}
					}else{
						if(dictCurrCcs.TryGetValue(currCcs.CacheKey, out ccs))
							HandleConstraints("[[RoleRefKeyAvailable]]", ccs);
					}

				} // AdminID
			} // UserID

			// Sends the last partial batch, which is smaller than FKSetBlockSize.
			if(dictCurrCcs == null)
				if( constraintslist.Count > 0){
					HandleConstraintBlock("[[RoleRefKeyAvailable]]", constraintslist.ToArray());
					constraintslist.Clear();
				}

			// Reported after all triples for this key are handled, since HandleConstraints runs
			// synchronously.
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState=EntitySetProcState.Idle,
				TotalItems = TotalEntities
			});
		}

		/// <summary>
		/// Same pairing as RoleRefKeyAvailable, with the new user key fixed and combined with
		/// stored role and admin keys.
		/// </summary>
		public void User_UserIDKeyAvailable(string _UserID) {
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState = EntitySetProcState.Processing,
				TotalItems = TotalEntities
			});

			var constraintslist = new List<UsersInRoleSetConstraints>();
			var ForeignKey2 = new ForeignKeyData<string> { KeyValue=_UserID};
			User_UserIDKeys.Add(ForeignKey2);

			

			Dictionary<string, UsersInRoleSetConstraints> dictCurrCcs = null;
			if(CurrAvailableCcs != null){
				dictCurrCcs = new Dictionary<string, UsersInRoleSetConstraints>();
				foreach(var type in CurrAvailableCcs)
					dictCurrCcs.Add(type.CacheKey, type);
			}


			ForeignKeyData<int> [] keys1;
			ForeignKeyData<string> [] keys3;

			
			if(CurrAvailableCcs == null) keys1 = RoleRefKeys.ToArray();
			else keys1 = RoleRefKeys.Where(d => CurrAvailableCcs.Where(x => x.RoleIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			

			if(CurrAvailableCcs == null) keys3 = User_AdminIDKeys.ToArray();
			else keys3 = User_AdminIDKeys.Where(d => CurrAvailableCcs.Where(x => x.AdminIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			


			foreach( var fkey1 in keys1) {
				foreach( var fkey3 in keys3) {

					UsersInRoleSetConstraints ccs;

					UsersInRoleSetConstraints currCcs = new UsersInRoleSetConstraints { 
						RoleIDWrap = fkey1, 
						UserIDWrap = ForeignKey2, 
						AdminIDWrap = fkey3
					};

					if(dictCurrCcs == null){ 
						constraintslist.Add(currCcs);
						if( constraintslist.Count >= OpContext.FKSetBlockSize ){						
							HandleConstraintBlock("[[User_UserIDKeyAvailable]]", constraintslist.ToArray());
							constraintslist.Clear();
						}
					}else{
						if(dictCurrCcs.TryGetValue(currCcs.CacheKey, out ccs))
							HandleConstraints("[[User_UserIDKeyAvailable]]", ccs);
					}

				} // AdminID
			} // RoleID

			if(dictCurrCcs == null)
				if( constraintslist.Count > 0){
					HandleConstraintBlock("[[User_UserIDKeyAvailable]]", constraintslist.ToArray());
					constraintslist.Clear();
				}

			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState=EntitySetProcState.Idle,
				TotalItems = TotalEntities
			});
		}

		/// <summary>
		/// Same pairing again, with the new admin key fixed and combined with stored role and user
		/// keys.
		/// </summary>
		public void User_AdminIDKeyAvailable(string _AdminID) {
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState = EntitySetProcState.Processing,
				TotalItems = TotalEntities
			});

			var constraintslist = new List<UsersInRoleSetConstraints>();
			var ForeignKey3 = new ForeignKeyData<string> { KeyValue=_AdminID};
			User_AdminIDKeys.Add(ForeignKey3);

			

			Dictionary<string, UsersInRoleSetConstraints> dictCurrCcs = null;
			if(CurrAvailableCcs != null){
				dictCurrCcs = new Dictionary<string, UsersInRoleSetConstraints>();
				foreach(var type in CurrAvailableCcs)
					dictCurrCcs.Add(type.CacheKey, type);
			}


			ForeignKeyData<int> [] keys1;
			ForeignKeyData<string> [] keys2;

			
			if(CurrAvailableCcs == null) keys1 = RoleRefKeys.ToArray();
			else keys1 = RoleRefKeys.Where(d => CurrAvailableCcs.Where(x => x.RoleIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			

			if(CurrAvailableCcs == null) keys2 = User_UserIDKeys.ToArray();
			else keys2 = User_UserIDKeys.Where(d => CurrAvailableCcs.Where(x => x.UserIDWrap.KeyValue == d.KeyValue).Any()).ToArray();
			


			foreach( var fkey1 in keys1) {
				foreach( var fkey2 in keys2) {

					UsersInRoleSetConstraints ccs;

					UsersInRoleSetConstraints currCcs = new UsersInRoleSetConstraints { 
						RoleIDWrap = fkey1, 
						UserIDWrap = fkey2, 
						AdminIDWrap = ForeignKey3
					};

					if(dictCurrCcs == null){ 
						constraintslist.Add(currCcs);
						if( constraintslist.Count >= OpContext.FKSetBlockSize ){						
							HandleConstraintBlock("[[User_AdminIDKeyAvailable]]", constraintslist.ToArray());
							constraintslist.Clear();
						}
					}else{
						if(dictCurrCcs.TryGetValue(currCcs.CacheKey, out ccs))
							HandleConstraints("[[User_AdminIDKeyAvailable]]", ccs);
					}

				} // UserID
			} // RoleID

			if(dictCurrCcs == null)
				if( constraintslist.Count > 0){
					HandleConstraintBlock("[[User_AdminIDKeyAvailable]]", constraintslist.ToArray());
					constraintslist.Clear();
				}

			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState=EntitySetProcState.Idle,
				TotalItems = TotalEntities
			});
		}

		/// <summary>
		/// Asks the service which triples in a batch have records; each returned pointer gives an
		/// index into the batch and a count.
		/// </summary>
		private void HandleConstraintBlock(string name, UsersInRoleSetConstraints[] fkeyslist){
			var expr = getBaseQueryExpr();
			// The filter list is assigned as is instead of being copied; the key conditions travel
			// separately in the batch.
			if( CurrFilter != null && CurrFilter.Count > 0 )
				expr.FilterTks = CurrFilter;

			// An empty result means no triple in the batch has records, so the set is reported
			// idle and nothing is loaded.
			var ptrs = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, expr);
			if(ptrs.Length == 0){
				OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
                    SetType=EntitySetType.UsersInRole,
                    ProcState=EntitySetProcState.Idle,
                    TotalItems = TotalEntities
                });
				return;
			}

			// The count is written into the batch entry before handling, because HandleConstraints
			// uses ItemCount to choose between paging and a single query.
			foreach(ConstraintsPtr p in ptrs){
				var ccs = fkeyslist[p.FkeysIndex];
				ccs.ItemCount = p.ItemCount;
				HandleConstraints(name, ccs);
			}
		}

		/// <summary>
		/// Loads the records for one triple and runs each through the entity processor, updating
		/// load and processing progress.
		/// </summary>
		private void HandleConstraints(string name, UsersInRoleSetConstraints constraints){
			LogConstraintQuery(name, constraints.ItemCount, constraints);

			IEnumerable<UsersInRole> entenum;

			// Example: with the default block size of 50, a triple with 120 records is paged,
			// while one with 30 is fetched by a single ConstraintQuery.
			if(constraints.ItemCount > DataEntityBlockSize)
				entenum = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
			else{
			var expr = getBaseQueryExpr();
			if( CurrFilter != null && CurrFilter.Count > 0 )
				expr.FilterTks = CurrFilter;
			entenum = repo.ConstraintQuery(cntx, _set, constraints, expr);
			Debug.Assert(constraints.ItemCount == entenum.Count());

				// In the single-query path the whole count is added to LoadedEntities at once,
				// before any record is processed; the paged path adds it page by page.
				LoadedEntities += constraints.ItemCount;
				double percent = 100.0 * LoadedEntities / TotalEntities;
				// An event is also raised when the percentage is below the last reported one or
				// when every record is loaded.
				if( percent < prev_loadpercent
					|| ((percent - prev_loadpercent) > percent_threshold)
					|| LoadedEntities == TotalEntities
				){ 
					OpContext.OnEnumProgress(new EnumProgressEvent{
						SetType=EntitySetType.UsersInRole, 
						IsLoadEvent=true, 
						DonePercent = percent
					});
					prev_loadpercent = percent;
				}
			}

			// For paged triples this loop drives the lazy enumeration, so page requests and load
			// events happen inside it.
			foreach(var item in entenum) {
				// Without an EntityProc records are still counted as processed, so SummarizeState
				// can still report Done.
				if(OpContext.EntityProc!=null) {
					item.NormalizeValues();
					OpContext.EntityProc.Process(item, (e)=>{ BuildDependOns(e); });
				}

				ProcessedEntities += 1;
				// The condition tests LoadedEntities rather than ProcessedEntities, so once every
				// record is loaded, each processed record raises an event.
				double percent = 100.0 * ProcessedEntities / TotalEntities;
				if( percent < prev_percent
					|| (percent - prev_percent) > percent_threshold
					|| LoadedEntities == TotalEntities
				){ 
					OpContext.OnEnumProgress(new EnumProgressEvent{
						SetType=EntitySetType.UsersInRole, 
						DonePercent = percent
					});
					prev_percent = percent;
				}
			}

		} // HandleConstraints

		/// <summary>
		/// Writes the caller's tag, the count and the three key wrappers as they convert to
		/// strings.
		/// </summary>
		private void LogConstraintQuery(string name, long itemCount, UsersInRoleSetConstraints fkeys){
			log.Info(name+", "+itemCount+" found under condition (RoleID = "+ fkeys.RoleIDWrap
				+ ", UserID = "+fkeys.UserIDWrap
				+ ", AdminID = "+fkeys.AdminIDWrap
				+")");
		}

		/// <summary>
		/// Needs TotalEntities from InitSetSummary, since its value is copied into the set before
		/// the query.
		/// </summary>
		public long GetEntityCount(UsersInRoleSet set){
			set.EntityCount = TotalEntities;

			var expr = getBaseQueryExpr();
			if( CurrFilter != null && CurrFilter.Count > 0 )
				expr.FilterTks = CurrFilter;

			// Constraints come back in pages of RelationPageSize; NextPageId is followed until it
			// is null, and the available constraints of all pages are collected.
			var fkcc = repo.QuerySetConstraints(cntx, set, expr, OpContext.RelationPageSize, null);
			var page_id = fkcc.NextPageId;
			if( page_id == null)
				CurrAvailableCcs = fkcc.AvailableOnes;
			else {
				var tmp = new List<UsersInRoleSetConstraints>(fkcc.AvailableOnes);
				while(page_id != null){
					var rfkcc = repo.QuerySetConstraints(cntx, set, expr, OpContext.RelationPageSize, page_id);
					page_id = rfkcc.NextPageId;

					tmp.AddRange(rfkcc.AvailableOnes);
				}
				CurrAvailableCcs = tmp.ToArray();
			}

			// The overall count is taken from the first response only.
			return fkcc.AllCounts;
		}

		/// <summary>
		/// Counts the records matching the current filter; setting TotalEntities also adds this
		/// count to the visitor's total.
		/// </summary>
		public void InitSetSummary(){
			var expr = getBaseQueryExpr();
			if( CurrFilter != null && CurrFilter.Count > 0 )
				expr.FilterTks = CurrFilter;

			TotalEntities = repo.QueryEntityCount(cntx, _set, expr);
		}

		/// <summary>
		/// With no records there is nothing to load or process, so both the processing and the load
		/// progress are reported at 100 percent at once.
		/// </summary>
		public void StartProcess(){
			if(_StartVisited) return;
			_StartVisited = true;

			if(TotalEntities > 0)
				OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
					SetType=EntitySetType.UsersInRole,
					ProcState = EntitySetProcState.Processing,
					TotalItems = TotalEntities
				});
			else {
				OpContext.OnEnumProgress(new EnumProgressEvent{
					SetType=EntitySetType.UsersInRole, 
					IsLoadEvent=false, 
					DonePercent = 100
				});
				OpContext.OnEnumProgress(new EnumProgressEvent{
					SetType=EntitySetType.UsersInRole, 
					IsLoadEvent=true, 
					DonePercent = 100
				});
			}

			OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
				SetType=EntitySetType.UsersInRole,
				ProcState=EntitySetProcState.Idle,
				TotalItems = TotalEntities
			});
		}

		public void SummarizeState(){
			// Any gap between processed and total records is reported as Partial.
			if(ProcessedEntities == TotalEntities)
				OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
					SetType=EntitySetType.UsersInRole,
					ProcState = EntitySetProcState.Done,
					TotalItems = TotalEntities
				});
			else
				OpContext.OnEnumStateChanged(new EnumProgressStateEvent{
					SetType=EntitySetType.UsersInRole,
					ProcState = EntitySetProcState.Partial,
					TotalItems = TotalEntities
				});

			// Counters are zeroed with forwarding turned off, so the visitor keeps this runner's
			// totals; the proxy is dropped, so InitDependencies must run again before reuse.
			_updateContextState = false;
			LoadedEntities = 0;
			ProcessedEntities = 0;
			prev_percent = 0;
			prev_loadpercent = 0;
			repo = null;
			_updateContextState = true;
		}

	} // class UsersInRoleRunner
} // namespace
#pragma warning restore 1591
