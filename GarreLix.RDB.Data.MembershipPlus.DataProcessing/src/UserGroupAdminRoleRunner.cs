/*
 * Pulls UserGroupAdminRole entities from a remote data service and passes each one to the
 * visitor's entity processor. The work is driven by foreign-key values that arrive from the Role
 * and UserGroup sides. InitDependencies must run first to bind the visitor and the service proxy.
 * InitSetSummary sets the total, and GetEntityCount caches the group/role pairs that exist. Each
 * key-available call pairs the new key with every key already seen from the other side, and
 * matched pairs flow through HandleConstraintBlock into HandleConstraints. Local counters are
 * mirrored into the visitor's totals, and progress events fire when a step exceeds the visitor's
 * percentage quantum.
 */
#pragma warning disable 1591
#define DEBUG

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
	using System;
	using System.Linq;
	using System.Runtime.Serialization.Json;
	using System.Collections.Generic;
	using log4net;


	internal class UserGroupAdminRoleRunner : IDataSetRunner
	{
	  /// <summary>
	  /// Used only by LogConstraintQuery.
	  /// </summary>
	  private static readonly ILog log = LogManager.GetLogger(typeof(UserGroupAdminRoleRunner));
		
		/// <summary>
		/// Constraint pairs with more items than this are loaded page by page through
		/// PagedEntityEnum. This value is also the page size sent to the service.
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
    /// SummarizeState turns this off so it can zero the local counters without subtracting them
    /// from the visitor.
    /// </summary>
    private bool _updateContextState = true;

    private UserGroupAdminRoleSet _set = new UserGroupAdminRoleSet();

    public long TotalEntities
    {
      get { return _totalEntities; }
      private set
      {
				// Only the difference is added to the visitor. For example, going from 40 to 55
				// adds 15 to OpContext.TotalEntities.
				if(_updateContextState)
					OpContext.TotalEntities += (value - _totalEntities);
        _totalEntities = value;
      }
    }

    public long LoadedEntities
    {
      get { return _loadedEntities; }
      private set
      {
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

		public MembershipPlusVisitor OpContext { get; private set; }
 
    /// <summary>
    /// The filter is stored on the visitor, not on this runner. An empty or null list means no
    /// extra filter.
    /// </summary>
    public List<QToken> CurrFilter
    {
			get { return OpContext.UserGroupAdminRoleFilter; }
      set { OpContext.UserGroupAdminRoleFilter = value; }
    }
		
		public UserGroupAdminRoleServiceProxy repo { get; private set; }
		public CallContext cntx { get; private set; }

    private double prev_loadpercent = 0.0;
    private double prev_percent = 0.0;
		/// <summary>
		/// Smallest percentage rise that triggers a new progress event.
		/// </summary>
		private double percent_threshold {
			get { return OpContext.PercentageQuanta; }
		}

		/// <summary>
		/// Makes StartProcess report its state only once per InitDependencies.
		/// </summary>
		private bool _StartVisited = false;
		
		// Propagated key values
		private List<ForeignKeyData<int>> RoleRefKeys { get; set; }
		/// <summary>
		/// Every key announced by either key-available method is appended here, even if the same
		/// value was announced before. Each new key from the other side is paired with all of them.
		/// </summary>
		private List<ForeignKeyData<string>> UserGroupRefKeys { get; set; }
		
    /// <summary>
    /// Filled by GetEntityCount. While it is null, every pair is sent to the service to be matched.
    /// Once set, only pairs found in it are handled.
    /// </summary>
    private UserGroupAdminRoleSetConstraints[] CurrAvailableCcs = null;
	
		public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
    {
      // Mirroring is on here, so zeroing nonzero counters subtracts them from the visitor's
      // totals. TotalEntities is left unchanged.
      _updateContextState = true;

      cntx = ccntxt;
	  	OpContext = visitor;
			var binding = OpContext.GetServiceBinding();

			// The EndpointAddress specifies the address of the service and the identity to use when authenticating the service. The URL scheme of the address must match that of the binding.
			var address = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd('/')+"/Services/DataService/MembershipPlus/UserGroupAdminRoleSet2.svc");

			this.repo = new UserGroupAdminRoleServiceProxy(binding, address);

      LoadedEntities = 0;
      ProcessedEntities = 0;

      prev_percent = 0.0;
      prev_loadpercent = 0.0;
			
			_StartVisited = false;

      RoleRefKeys = new List<ForeignKeyData<int>>();
      UserGroupRefKeys = new List<ForeignKeyData<string>>();
			
      OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
			{ 
				SetType = EntitySetType.UserGroupAdminRole
				, ProcState = EntitySetProcState.Idle
				, TotalItems = TotalEntities
			});
    }
		
		/// <summary>
		/// Orders by GroupID then RoleID, both ascending, and starts with an empty filter list.
		/// Paging continues after the last item of the previous page, so it depends on this fixed
		/// order.
		/// </summary>
		private QueryExpresion getBaseQueryExpr()
    {
			var expr = new QueryExpresion();
			expr.OrderTks = new List<QToken>(); 
			expr.FilterTks = new List<QToken>();

			expr.OrderTks.Add(new QToken() { TkName = "GroupID" });
	  	expr.OrderTks.Add(new QToken() { TkName = "asc" });
			expr.OrderTks.Add(new QToken() { TkName = "RoleID" });
	  	expr.OrderTks.Add(new QToken() { TkName = "asc" });

			return expr;
		}

    private IEnumerable<UserGroupAdminRole> PagedEntityEnum(CallContext cntx, UserGroupAdminRoleSetConstraints constraints, long total)
    {
      QueryExpresion expr = getBaseQueryExpr();
	  	// The pair filter reads as GroupID == "g" && RoleID == r. GroupID is quoted as a string
	  	// and RoleID is left bare as a number. With a current filter, this becomes (pair) &&
	  	// (filter).
	  	if (CurrFilter == null || CurrFilter.Count == 0) {
     	  expr.FilterTks.Add(new QToken() { TkName = "GroupID"});
	  	  expr.FilterTks.Add(new QToken() { TkName = "==" });
			  expr.FilterTks.Add(new QToken() { TkName = "\""+constraints.GroupIDWrap.KeyValue+"\"" });
				expr.FilterTks.Add(new QToken() { TkName = "&&" });
        expr.FilterTks.Add(new QToken() { TkName = "RoleID" });
	  	  expr.FilterTks.Add(new QToken() { TkName = "==" });
			  expr.FilterTks.Add(new QToken() { TkName = ""+constraints.RoleIDWrap.KeyValue });
			} else {
     	  expr.FilterTks.Add(new QToken() { TkName = "(" });
     	  expr.FilterTks.Add(new QToken() { TkName = "GroupID"});
	  	  expr.FilterTks.Add(new QToken() { TkName = "==" });
			  expr.FilterTks.Add(new QToken() { TkName = "\""+constraints.GroupIDWrap.KeyValue+"\"" });
				expr.FilterTks.Add(new QToken() { TkName = "&&" });
        expr.FilterTks.Add(new QToken() { TkName = "RoleID" });
	  	  expr.FilterTks.Add(new QToken() { TkName = "==" });
			  expr.FilterTks.Add(new QToken() { TkName = ""+constraints.RoleIDWrap.KeyValue });
     	  expr.FilterTks.Add(new QToken() { TkName = ")" });
				expr.FilterTks.Add(new QToken() { TkName = "&&" });
				
	  	  expr.FilterTks.Add(new QToken() { TkName = "(" });
				expr.FilterTks.AddRange(CurrFilter);
	  	  expr.FilterTks.Add(new QToken() { TkName = ")" });
			}
			
			_set.PageSize_ = DataEntityBlockSize;
			// The service groups pages into blocks of ten.
			_set.PageBlockSize = 10;
			
			UserGroupAdminRolePage prev_page = null;
			// A null start item asks for the first block.
			UserGroupAdminRolePageBlock curr_block = repo.NextPageBlock(cntx, _set, expr, null);
			
			while (true)
			{
				for (int i = 0; i < curr_block.Pages.Length; i++)
				{
					var curr_page = curr_block.Pages[i];
					if (i == 0 && curr_page.LastItem == null)
						continue;

					// Each page is fetched from just after the last item of the previous page. The
					// first page fetched passes null.
					curr_page.Items = repo.GetPageItems(cntx, _set, expr, prev_page == null? null: prev_page.Items[prev_page.Items.Count - 1]).ToList(); 
						
					LoadedEntities += curr_page.Items.Count;

					// For example, 120 loaded out of 400 gives 30.0.
					double percent = 100.0 * LoadedEntities / TotalEntities;
					
					// With a quantum of 5, a rise from 30 to 34 stays silent, while a rise to 36
					// reports. Loading everything always reports.
					if(percent - prev_loadpercent > percent_threshold ||
						LoadedEntities == TotalEntities)
					{
						OpContext.OnEnumProgress(new EnumProgressEvent() { 
							SetType = EntitySetType.UserGroupAdminRole, IsLoadEvent = true, DonePercent = percent}); 
						prev_loadpercent = percent;
					}
						
					// Items are yielded lazily, so each page is processed before the next page is
					// fetched.
					foreach (var item in curr_page.Items)
						yield return item;

					prev_page = curr_page;
				} //for
				
				if(curr_block.IsLastBlock) break;
				
				curr_block = repo.NextPageBlock(cntx, _set, expr, prev_page.Items[prev_page.Items.Count - 1]);
				if(curr_block == null || curr_block.Pages.Length == 0)
					break;
					
				// DEBUG is defined at the top of this file, so Debug.Assert calls here are
				// compiled in.
				System.Diagnostics.Debug.Assert(curr_block.Pages.Length == curr_block.BlockCount);
			} //while
    }
		
		/// <summary>
		/// Passed as the callback to EntityProc.Process. Each related Role or UserGroup is loaded
		/// from the service, then its delay-loaded data and its own dependencies are built through
		/// the visitor's enumerator for that type. Finally it is marked as changed.
		/// </summary>
		internal void BuildDependOns(UserGroupAdminRole item)
    {
			
			item.RoleRef = repo.MaterializeRoleRef(cntx, item);
			
			if(item.RoleRef != null)
			{
				OpContext.RoleEnum.LoadDelayLoads(item.RoleRef);
				item.RoleRef.NormalizeValues();
				OpContext.RoleEnum.BuildDependOns(item.RoleRef);
				item.RoleRef.IsEntityChanged = true;
			}
				
			
			item.UserGroupRef = repo.MaterializeUserGroupRef(cntx, item);
			
			if(item.UserGroupRef != null)
			{
				OpContext.UserGroupEnum.LoadDelayLoads(item.UserGroupRef);
				item.UserGroupRef.NormalizeValues();
				OpContext.UserGroupEnum.BuildDependOns(item.UserGroupRef);
				item.UserGroupRef.IsEntityChanged = true;
			}
				
    }
		
		public void RoleRefKeyAvailable(int _RoleID)
		{
			// Reports Processing while the new key is handled and Idle at the end.
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
				{ 
					SetType = EntitySetType.UserGroupAdminRole
					, ProcState = EntitySetProcState.Processing
					, TotalItems = TotalEntities
				});
			
			var constraintslist = new List<UserGroupAdminRoleSetConstraints>();
			
			var currkey = new ForeignKeyData<int>() { KeyValue = _RoleID };
    	RoleRefKeys.Add(currkey);
			
			Dictionary<string, UserGroupAdminRoleSetConstraints> availableDict = null;
      if (CurrAvailableCcs != null)
      {
        // Dictionary.Add throws if two available constraints share a CacheKey.
        availableDict = new Dictionary<string, UserGroupAdminRoleSetConstraints>();
        foreach(var x in CurrAvailableCcs)
          availableDict.Add(x.CacheKey, x);
      }
			
			ForeignKeyData<string>[] foreignkeys;
			
			if (CurrAvailableCcs == null)
				foreignkeys = UserGroupRefKeys.ToArray();
			else			  
		    foreignkeys = UserGroupRefKeys.Where(d => CurrAvailableCcs.Any(x => x.GroupIDWrap.KeyValue == d.KeyValue)).ToArray();
			
			foreach(var fkey in foreignkeys)
			{
				var constraints = new UserGroupAdminRoleSetConstraints
        { 
          GroupIDWrap = fkey, 
          RoleIDWrap = currkey 
        };

        // Without a cache, pairs are batched in blocks of OpContext.FKSetBlockSize. For example, a
        // block size of 3 with 7 group keys sends blocks of 3, 3 and 1.
        if (availableDict == null)
        {
          constraintslist.Add(constraints);
          if (constraintslist.Count >= OpContext.FKSetBlockSize)
          {
            HandleConstraintBlock("[[RoleRefKeyAvailable]]", constraintslist.ToArray()); 
            constraintslist.Clear();
          }
        }
        else
        {
          UserGroupAdminRoleSetConstraints x = null;
          // The cached constraint is used rather than the freshly built one, so its stored
          // ItemCount drives HandleConstraints.
          if(availableDict.TryGetValue(constraints.CacheKey, out x))
            HandleConstraints("[[RoleRefKeyAvailable]]", x);
        }
			}
			
			// Sends the remaining partial block.
			if (availableDict == null)
			{
				if (constraintslist.Count > 0)
				{
					HandleConstraintBlock("[[RoleRefKeyAvailable]]", constraintslist.ToArray());
					constraintslist.Clear();
				}
			}
			
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
				{ 
					SetType = EntitySetType.UserGroupAdminRole
					, ProcState = EntitySetProcState.Idle
					, TotalItems = TotalEntities
				});
		}
		
		/// <summary>
		/// Mirrors RoleRefKeyAvailable with the roles reversed. The new GroupID is paired with
		/// every role key seen so far.
		/// </summary>
		public void UserGroupRefKeyAvailable(string _GroupID)
		{
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
				{ 
					SetType = EntitySetType.UserGroupAdminRole
					, ProcState = EntitySetProcState.Processing
					, TotalItems = TotalEntities
				});
			
			var constraintslist = new List<UserGroupAdminRoleSetConstraints>();
			
			var currkey = new ForeignKeyData<string>() { KeyValue = _GroupID };
    	UserGroupRefKeys.Add(currkey);
			
			Dictionary<string, UserGroupAdminRoleSetConstraints> availableDict = null;
      if (CurrAvailableCcs != null)
      {
        availableDict = new Dictionary<string, UserGroupAdminRoleSetConstraints>();
        foreach(var x in CurrAvailableCcs)
          availableDict.Add(x.CacheKey, x);
      }
			
			ForeignKeyData<int>[] foreignkeys;
			
			if (CurrAvailableCcs == null)
				foreignkeys = RoleRefKeys.ToArray();
			else			  
		    foreignkeys = RoleRefKeys.Where(d => CurrAvailableCcs.Any(x => x.RoleIDWrap.KeyValue == d.KeyValue)).ToArray();
			
			foreach(var fkey in foreignkeys)
			{
				var constraints = new UserGroupAdminRoleSetConstraints
        { 
          GroupIDWrap = currkey, 
          RoleIDWrap = fkey 
        };

        if (availableDict == null)
        {
          constraintslist.Add(constraints);
          if (constraintslist.Count >= OpContext.FKSetBlockSize)
          {
            HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", constraintslist.ToArray()); 
            constraintslist.Clear();
          }
        }
        else
        {
          UserGroupAdminRoleSetConstraints x = null;
          if(availableDict.TryGetValue(constraints.CacheKey, out x))
            HandleConstraints("[[UserGroupRefKeyAvailable]]", x);
        }
			}
			
			if (availableDict == null)
			{
				if (constraintslist.Count > 0)
				{
					HandleConstraintBlock("[[UserGroupRefKeyAvailable]]", constraintslist.ToArray());
					constraintslist.Clear();
				}
			}
			
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
				{ 
					SetType = EntitySetType.UserGroupAdminRole
					, ProcState = EntitySetProcState.Idle
					, TotalItems = TotalEntities
				});
		}
		
		/// <summary>
		/// The service returns only the constraint pairs that match, each with its index into
		/// fkeyslist and its item count. When none match, the Idle state is reported again and
		/// nothing is processed.
		/// </summary>
		private void HandleConstraintBlock(string name, UserGroupAdminRoleSetConstraints[] fkeyslist)
		{
			var expr = getBaseQueryExpr();
			// The current filter list itself replaces the empty filter, so no pair tokens are
			// added here.
			if(CurrFilter!=null && CurrFilter.Count > 0)
				expr.FilterTks = CurrFilter;
			
			var ptrs = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, expr);
			if(ptrs.Length == 0)
			{
				OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
				{ 
					SetType = EntitySetType.UserGroupAdminRole
					, ProcState = EntitySetProcState.Idle
					, TotalItems = TotalEntities
				});
				return;
			}
			
			
			foreach(var ptr in ptrs)
			{
				var constraints = fkeyslist[ptr.FkeysIndex];
				// The match's item count is copied onto the constraint so that HandleConstraints
				// can choose between the single query and paging.
				constraints.ItemCount = ptr.ItemCount;
				
				HandleConstraints(name,constraints);
			}
		}

    /// <summary>
    /// For example, an ItemCount of 120 with a block size of 50 pages through PagedEntityEnum,
    /// while 30 uses one ConstraintQuery. Only the single-query path adds to LoadedEntities here.
    /// The paged path counts each page as it is enumerated.
    /// </summary>
    private void HandleConstraints(string name, UserGroupAdminRoleSetConstraints constraints)
    {
			
			IEnumerable<UserGroupAdminRole> currset; 
			
			LogConstraintQuery(name, constraints.ItemCount, constraints);
			if(constraints.ItemCount>DataEntityBlockSize)
			{
				currset = PagedEntityEnum(cntx, constraints, constraints.ItemCount); 
			}	
			else
			{
				var expr = getBaseQueryExpr();
				if(CurrFilter!=null && CurrFilter.Count > 0)
					expr.FilterTks = CurrFilter;
					
        currset = repo.ConstraintQuery(cntx, _set, constraints, expr);

        // Count() enumerates the whole result to compare it with the expected count.
        System.Diagnostics.Debug.Assert(constraints.ItemCount == currset.Count());

        LoadedEntities += constraints.ItemCount;

        double percent = 100.0 * LoadedEntities / TotalEntities;

        // A percent below the last reported value also triggers an event, so it is reported as it
        // drops.
        if (percent < prev_loadpercent || percent - prev_loadpercent > percent_threshold ||
          LoadedEntities == TotalEntities)
        {
          OpContext.OnEnumProgress(new EnumProgressEvent()
          {
            SetType = EntitySetType.UserGroupAdminRole
            , IsLoadEvent = true
						, DonePercent = percent
          });
          prev_loadpercent = percent;
        }
			}
			
			
			foreach (var item in currset)
			{
				// With no entity processor, items are still counted as processed.
				if (OpContext.EntityProc != null)
				{
 			    item.NormalizeValues();
          OpContext.EntityProc.Process(item, (e) => { BuildDependOns(e); } );
        }

        ProcessedEntities += 1;

        double percent = 100.0 * ProcessedEntities / TotalEntities;

        // Once everything is loaded, the LoadedEntities test holds, so every remaining processed
        // item sends an event.
        if (percent < prev_percent || percent - prev_percent > percent_threshold ||
          LoadedEntities == TotalEntities)
        {
          OpContext.OnEnumProgress(new EnumProgressEvent()
          {
            SetType = EntitySetType.UserGroupAdminRole
            , IsLoadEvent = false
            , DonePercent = percent });
          prev_percent = percent;
        }
			}
    }

    private void LogConstraintQuery(string name, long itemCount, UserGroupAdminRoleSetConstraints fkeys)
    {
      log.Info(name + ", " + itemCount + " found under condition (" + "GroupID = "+fkeys.GroupIDWrap +", " + "RoleID = "+fkeys.RoleIDWrap +")");
    }

    /// <summary>
    /// Starts by writing the current total into set.EntityCount. It then follows NextPageId until
    /// it is null, collecting every AvailableOnes page into CurrAvailableCcs. The count returned is
    /// AllCounts from the first page only.
    /// </summary>
    public long GetEntityCount(UserGroupAdminRoleSet set)
    {
      set.EntityCount = TotalEntities;
			
			var expr = getBaseQueryExpr();
			if(CurrFilter!=null && CurrFilter.Count > 0)
				expr.FilterTks = CurrFilter;

      var constraints_coll = repo.QuerySetConstraints(cntx, set, expr, OpContext.RelationPageSize, null);

      var nextPageId = constraints_coll.NextPageId;

      if (nextPageId == null)
				CurrAvailableCcs = constraints_coll.AvailableOnes;
      else
      {
        var coll = new List<UserGroupAdminRoleSetConstraints>(constraints_coll.AvailableOnes);
				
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
			if(CurrFilter!=null && CurrFilter.Count > 0)
				expr.FilterTks = CurrFilter;

      // The setter adds the change in the total to OpContext.TotalEntities.
      TotalEntities = repo.QueryEntityCount(cntx, _set, expr);
    }

    public void StartProcess()
    {
			if(_StartVisited)
    	  return;
			
			_StartVisited = true;
			
      // With nothing to process, both load and processing progress are reported as 100 so
      // listeners see the set as complete.
      if (TotalEntities > 0)
      {
        OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
          {
            SetType = EntitySetType.UserGroupAdminRole
            , ProcState = EntitySetProcState.Processing
            , TotalItems = TotalEntities
          });
      }
      else
      {
        OpContext.OnEnumProgress(new EnumProgressEvent()
        {
          SetType = EntitySetType.UserGroupAdminRole
          , IsLoadEvent = false
          , DonePercent = 100
        });
        OpContext.OnEnumProgress(new EnumProgressEvent()
        {
          SetType = EntitySetType.UserGroupAdminRole
          , IsLoadEvent = true
          , DonePercent = 100
        });
      }

      OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
        {
          SetType = EntitySetType.UserGroupAdminRole
          , ProcState = EntitySetProcState.Idle
          , TotalItems = TotalEntities
        });
    }

    /// <summary>
    /// The set counts as Done only when the number processed equals the total. Any other result is
    /// reported as Partial.
    /// </summary>
    public void SummarizeState()
    {
      if (ProcessedEntities == TotalEntities)
      {
        OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
          {
            SetType = EntitySetType.UserGroupAdminRole
            , ProcState = EntitySetProcState.Done
            , TotalItems = TotalEntities
          });
      }
      else
      {
        OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
          {
            SetType = EntitySetType.UserGroupAdminRole
            , ProcState = EntitySetProcState.Partial
            , TotalItems = TotalEntities
          });
      }

			// Turning mirroring off keeps the visitor's totals intact while the local counters are
			// zeroed.
			_updateContextState = false;

      LoadedEntities = 0;
      ProcessedEntities = 0;

      prev_percent = 0.0;
      prev_loadpercent = 0.0;
			
      // The proxy is dropped, so InitDependencies must run again before any further queries.
      repo = null;

      _updateContextState = true;

		}
  }

}
