/*
 * Loads UsersRoleHistory records from a remote data service and passes each one to the visitor's
 * entity processor, while reporting load and processing progress. After InitDependencies,
 * InitSetSummary sets the total count and GetEntityCount may cache the available key combinations.
 * Then the three key-available callbacks each combine a newly reported key with the keys already
 * seen of the other two kinds, and send those constraints to HandleConstraintBlock or
 * HandleConstraints. For each constraint, records are fetched in one query or in pages through
 * PagedEntityEnum. Counters are mirrored into the shared visitor as deltas, and SummarizeState
 * reports Done or Partial and resets the run.
 */
#pragma warning disable 1591

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing {
	using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using log4net;

using GarreLix.RDB.Data.MembershipPlus;

internal  class UsersRoleHistoryRunner:IDataSetRunner
{
	static ILog log = LogManager.GetLogger(typeof(UsersRoleHistoryRunner));
	#region Data entity block size definition
	/// <summary>
	/// Used both as the page size for paged queries and as the item count above which
	/// HandleConstraints switches from one query to paging. The setter does no range check.
	/// </summary>
	private int _dataEntityBlockSize = 50;
	/*<summary>
	Maximum count of entities queried in one shot
	<para>
	Set this value high if the memory limit of the device is big enough,but it should not be bigger than the limit set by the server.
	</para>
	<para>
	The entity block is queried in one network round trip which is the bottleneck of performance.
	</para>
	<para>
	If it's too high,the query can be slow,so DataEnity block size is also used to compute total number of query round trips required for data set.
	</para>
	</summary>
	*/
	public int DataEntityBlockSize 
	{ 
		get { return _dataEntityBlockSize; }
		set {  _dataEntityBlockSize = value; }
	}
	
	
	#endregion
	// session state variables
	private long _totalEntities = 0;
	/// <summary>
	/// The setter always adds the difference between the new and old value to
	/// OpContext.TotalEntities. For example, going from 0 to 120 adds 120, so the visitor's total
	/// sums the totals of all runners.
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
	private long _loadedEntities = 0;	

	
	/// <summary>
	/// Changes are forwarded to OpContext as a delta, only when the value actually changes. For
	/// example, going from 40 to 90 adds 50 to OpContext.LoadedEntities.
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
	private long _processedEntities = 0;	
	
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
	/// When false, the counter setters change only the local fields. SummarizeState uses this to
	/// zero the counters without taking this run's counts back out of OpContext.
	/// </summary>
	private bool _updateContextState = true;
	// session execution context
	public MembershipPlusVisitor OpContext{get; private set;}
	// session filter to query entities which are matching by
	public List<QToken> CurrFilter
	{
		// The filter is stored on OpContext, not on this runner, so it reads and writes the
		// visitor's UsersRoleHistoryFilter and needs OpContext to be set first.
		get { return OpContext.UsersRoleHistoryFilter;}
		set {OpContext.UsersRoleHistoryFilter = value;}
	}

	//database provider object, which is a WCF service proxy eg: AdventureWorksService.AdventureWorksDatabaseClient.
	public UsersRoleHistoryServiceProxy repo{get; private set;}
	// environment context, it should always hold user login credentials
	public CallContext cntx{get; private set;}
	// runner state variables	
	UsersRoleHistorySet _set = new UsersRoleHistorySet();

	// progression state variables
	private double prev_loadpercent = 0.0;
	private double prev_percent = 0.0;
	/// <summary>
	/// A progress event is raised only when the percentage has grown by more than this amount since
	/// the last reported value.
	/// </summary>
	private double percent_threshold //  percent amount
	{
		get { return OpContext.PercentageQuanta; }
	}
	// initialization operation
	
	public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
	{
		// OpContext is assigned before the counters are reset, because the counter setters write
		// to OpContext while context updates are on.
		_updateContextState = true;
		cntx = ccntxt;
		OpContext = visitor;
		BasicHttpBinding binding = OpContext.GetServiceBinding();
		// Trailing slashes are trimmed before the service path is appended, so a base address
		// ending in '/' still gives a single slash before "/Services".
		EndpointAddress endpoint = new EndpointAddress(baseAddress.TrimEnd(new char[]{'/'}) + "/Services/DataService/MembershipPlus/UsersRoleHistorySet2.svc");
		repo = new UsersRoleHistoryServiceProxy(binding,endpoint);
		// query state initialization
		LoadedEntities = 0;
		// These resets run with context updates on, so any counts left from an earlier run are
		// subtracted from OpContext's totals.
		ProcessedEntities = 0;
		prev_percent = 0.0;
		prev_loadpercent = 0.0;
		// Clearing this flag lets StartProcess run again for the new session.
		_StartVisited = false;
		// Deignated key collections
		RoleRefKeys = new List<ForeignKeyData<int>>();
		User_UserIDKeys = new List<ForeignKeyData<string>>();
		User_OperatorIDKeys = new List<ForeignKeyData<string>>();
		// TotalItems here is whatever TotalEntities holds at this point. It is 0 until
		// InitSetSummary has run.
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		                             {
		                             	SetType = EntitySetType.UsersRoleHistory,
		                             	ProcState = EntitySetProcState.Idle,
		                             	TotalItems = TotalEntities
		                             });
        		
		
	}
	// default filter/order clauses
	private QueryExpresion getBaseQueryExpr()
	{
		// Orders by ID ascending. PagedEntityEnum continues each request from the last item of the
		// previous page, which relies on this fixed order. Callers either append filter tokens or
		// replace FilterTks entirely.
		QueryExpresion query = new QueryExpresion();
		query.OrderTks = new List<QToken>();
		query.FilterTks = new List<QToken>();		
		query.OrderTks.Add(new QToken(){TkName="ID"});
		query.OrderTks.Add(new QToken(){TkName="asc"});
		return query;
	}
	#region Paged entity access
	
	/// <summary>
	/// An iterator, so no service call happens until the caller enumerates it. Loading, progress
	/// events and page requests happen in step with the caller's foreach in HandleConstraints. The
	/// total parameter is not read in the body.
	/// </summary>
	private IEnumerable<UsersRoleHistory> PagedEntityEnum(CallContext cntx,
	                                    UsersRoleHistorySetConstraints constraints,
	                                    long total)
	{
		UsersRoleHistoryPage prev_page = null;
		UsersRoleHistoryPageBlock pageBlock = null;
		// read each entity set page block by block
		QueryExpresion query = getBaseQueryExpr();
		// Without a session filter, the query is just the three key equalities joined by &&. For
		// example, the tokens are OperatorID == "a" && RoleID == 3 && UserID == "b".
		if (CurrFilter == null || CurrFilter.Count == 0)
		{
			query.FilterTks.Add(new QToken(){TkName="OperatorID"});
			query.FilterTks.Add(new QToken(){TkName="=="});
			query.FilterTks.Add(new QToken(){TkName="\"" + constraints.OperatorIDWrap.KeyValue + "\""});
			query.FilterTks.Add(new QToken(){TkName="&&"});
			query.FilterTks.Add(new QToken(){TkName="RoleID"});
			query.FilterTks.Add(new QToken(){TkName="=="});
			// RoleID is an int key, so its value is emitted without quotes, unlike the two string
			// keys.
			query.FilterTks.Add(new QToken(){TkName="" + constraints.RoleIDWrap.KeyValue + ""});
			query.FilterTks.Add(new QToken(){TkName="&&"});
			query.FilterTks.Add(new QToken(){TkName="UserID"});
			query.FilterTks.Add(new QToken(){TkName="=="});
			query.FilterTks.Add(new QToken(){TkName="\"" + constraints.UserIDWrap.KeyValue + "\""});
		}
		else
		{
			// With a session filter, the key equalities and the filter are each wrapped in
			// parentheses so that any || inside the filter cannot bind across the &&.
			query.FilterTks.Add(new QToken(){TkName="("});
			query.FilterTks.Add(new QToken(){TkName="OperatorID"});
			query.FilterTks.Add(new QToken(){TkName="=="});
			query.FilterTks.Add(new QToken(){TkName="\"" + constraints.OperatorIDWrap.KeyValue + "\""});
			query.FilterTks.Add(new QToken(){TkName="&&"});
			query.FilterTks.Add(new QToken(){TkName="RoleID"});
			query.FilterTks.Add(new QToken(){TkName="=="});
			query.FilterTks.Add(new QToken(){TkName="" + constraints.RoleIDWrap.KeyValue + ""});
			query.FilterTks.Add(new QToken(){TkName="&&"});
			query.FilterTks.Add(new QToken(){TkName="UserID"});
			query.FilterTks.Add(new QToken(){TkName="=="});
			query.FilterTks.Add(new QToken(){TkName="\"" + constraints.UserIDWrap.KeyValue + "\""});
			query.FilterTks.Add(new QToken(){TkName=")"});
			query.FilterTks.Add(new QToken(){TkName="&&"});
			query.FilterTks.Add(new QToken(){TkName="("});
			query.FilterTks.AddRange(CurrFilter);
			query.FilterTks.Add(new QToken(){TkName=")"});
		}
		// Query must obey the rules imposed by server query processing limits (count & size)
		_set.PageSize_ = DataEntityBlockSize;
		// A block holds 10 pages. With the default block size of 50, one NextPageBlock call covers
		// up to 500 items.
		_set.PageBlockSize = 10;
		prev_page = null;
		// A null last item asks for the first block.
		pageBlock = repo.NextPageBlock(cntx,_set,query,null);
		while (pageBlock != null)
		{
			for (int i = 0;i < pageBlock.Pages.Length;i++)
			{
				var page = pageBlock.Pages[i];
				// A first page with no LastItem has nothing to fetch, so it is skipped and
				// prev_page stays unchanged.
				if (i == 0 && page.LastItem == null)
					continue;
				
				// The last item of the previous page is the anchor for the next page. A null
				// anchor fetches from the start.
				page.Items = (repo.GetPageItems(cntx,_set,query,prev_page == null?null:prev_page.Items[prev_page.Items.Count - 1])).ToList();
				LoadedEntities += page.Items.Count;
				// With TotalEntities 200 and a threshold of 5, loading 12 items gives 6%, which is
				// reported. Loading 20 gives 10%, only 4 points more, so it is not reported until
				// the rise exceeds 5 or loading completes.
				var loadpercent = 100.0 * LoadedEntities / TotalEntities;
				if (loadpercent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
				{
					OpContext.OnEnumProgress(new EnumProgressEvent()
					                         {
					                         	SetType = EntitySetType.UsersRoleHistory,
					                         	IsLoadEvent = true,
					                         	DonePercent = loadpercent
					                         });
					prev_loadpercent = loadpercent;
				}
				foreach (var item in page.Items)
				{
					yield return item;
				}
				// prev_page is set only after the page's items have been yielded, so the next
				// request continues from this page's last item.
				prev_page = page;
			}
			// The server marks the final block, so no further block request is made after it.
			if (pageBlock.IsLastBlock)
				break;
			// This needs prev_page to be non-null with at least one item. Otherwise indexing at
			// Count - 1 throws.
			pageBlock = repo.NextPageBlock(cntx,_set,query,prev_page.Items[prev_page.Items.Count - 1]);
			if (pageBlock == null || pageBlock.Pages.Length == 0)
				break;
			// Each block returned should contain exactly as many pages as its BlockCount says.
			Debug.Assert(pageBlock.Pages.Length == pageBlock.BlockCount);
		}
	}
	#endregion
	#region Post-query processing methods
	/// <summary>
	/// Passed as the callback to EntityProc.Process. For each of the three related entities it
	/// fetches the entity through the proxy, normalizes it, recursively builds its own dependencies
	/// through the matching runner on OpContext, and marks it changed. A null result is left as
	/// null and skipped.
	/// </summary>
	internal void BuildDependOns(global::GarreLix.RDB.Data.MembershipPlus.UsersRoleHistory item)
	{		
		item.RoleRef = repo.MaterializeRoleRef(cntx,item);
		if (item.RoleRef != null)
		{
								// Only the role reference also loads its delay-loaded properties
								// before normalizing.
								OpContext.RoleEnum.LoadDelayLoads(item.RoleRef);
							item.RoleRef.NormalizeValues();
			OpContext.RoleEnum.BuildDependOns(item.RoleRef);
			item.RoleRef.IsEntityChanged = true;
		}
		
		
		item.User_UserID = repo.MaterializeUser_UserID(cntx,item);
		if (item.User_UserID != null)
		{
							item.User_UserID.NormalizeValues();
			OpContext.UserEnum.BuildDependOns(item.User_UserID);
			item.User_UserID.IsEntityChanged = true;
		}
		
		
		item.User_OperatorID = repo.MaterializeUser_OperatorID(cntx,item);
		if (item.User_OperatorID != null)
		{
							item.User_OperatorID.NormalizeValues();
			OpContext.UserEnum.BuildDependOns(item.User_OperatorID);
			item.User_OperatorID.IsEntityChanged = true;
		}
	}
	#endregion
	#region List of NewNonDuplicate key set
	/// <summary>
	/// Every role key reported in this run. The other two key callbacks combine their new key with
	/// these.
	/// </summary>
	List<ForeignKeyData<int>> RoleRefKeys;
	/// <summary>
	/// Called when a role key becomes available. It pairs the new key with every user key and
	/// operator key already seen, so each combination is produced once: when the last of its three
	/// keys arrives. A combination whose other keys have not arrived yet is skipped here and
	/// produced by a later call.
	/// </summary>
	public void RoleRefKeyAvailable(int _RoleID)
	{
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Processing,
		             	TotalItems = TotalEntities
		             });
		var Constraints = new List<UsersRoleHistorySetConstraints>();
		var d = new ForeignKeyData<int>(){KeyValue = _RoleID};
		// The key is stored first so later callbacks of the other two kinds can pair with it.
		// Reporting the same value twice adds it twice and repeats its combinations.
		RoleRefKeys.Add(d);
		Dictionary<string, UsersRoleHistorySetConstraints> ccs = null;
		// When GetEntityCount has cached the available combinations, they are indexed by CacheKey.
		// Dictionary.Add throws if two cached constraints share a CacheKey.
		if (CurrAvailableCcs != null)
		{
			ccs = new Dictionary<string, UsersRoleHistorySetConstraints>();
			foreach (var cc in CurrAvailableCcs)
				ccs.Add(cc.CacheKey,cc);
		}
		
		UsersRoleHistorySetConstraints cc2;
		// With a cache, only keys that appear in at least one cached combination are paired, which
		// shrinks the cross product.
		var userIdKeys = CurrAvailableCcs == null ? 
						User_UserIDKeys.ToArray() : 
						User_UserIDKeys. Where(fk => CurrAvailableCcs. Where(x => x.UserIDWrap.KeyValue == fk.KeyValue). Any()). ToArray();
		var operatorIdKeys = CurrAvailableCcs == null ? 
						User_OperatorIDKeys.ToArray() : 
						User_OperatorIDKeys. Where(fk => CurrAvailableCcs. Where(x => x.OperatorIDWrap.KeyValue == fk.KeyValue). Any()). ToArray();
		// For example, with 3 user keys and 2 operator keys already seen, a new role key gives 3 ×
		// 2 = 6 constraints.
		foreach (var _UserID in userIdKeys)
		{
			foreach (var _OperatorID in operatorIdKeys)
			{
				var _constraints = new UsersRoleHistorySetConstraints(){OperatorIDWrap=_OperatorID,RoleIDWrap=d,UserIDWrap=_UserID};
				if (ccs == null)
				{
					Constraints.Add(_constraints);
					// Without a cache, constraints are sent in blocks of FKSetBlockSize. For
					// example, with 25 constraints and a size of 10, two full blocks go out here
					// and the remaining 5 are sent after the loops.
					if (Constraints.Count >= OpContext.FKSetBlockSize)
					{
						HandleConstraintBlock("[[RoleRefKeyAvailable]]", Constraints.ToArray());
						Constraints.Clear();
					}
				}
				else
				{
					// With a cache, only combinations the server listed are queried, and they go
					// straight to HandleConstraints using the ItemCount already held by the cached
					// constraint.
					if (ccs.TryGetValue(_constraints.CacheKey,out cc2))
						HandleConstraints("[[RoleRefKeyAvailable]]", cc2);
				}
			}
		}
		if (ccs == null)
		{
			// Sends the final partial block left after the loops.
			if (Constraints.Count > 0)
			{
				HandleConstraintBlock("[[RoleRefKeyAvailable]]",Constraints.ToArray());
				Constraints.Clear();
			}
		}
		// The Processing state raised on entry is always closed with Idle on return.
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Idle,
		             	TotalItems = TotalEntities
		             });
	}
	
	List<ForeignKeyData<string>> User_UserIDKeys;
	/// <summary>
	/// Same scheme as RoleRefKeyAvailable, for a user key. The new key is paired with every role
	/// key and operator key seen so far.
	/// </summary>
	public void User_UserIDKeyAvailable(string _UserID)
	{
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Processing,
		             	TotalItems = TotalEntities
		             });
		var Constraints = new List<UsersRoleHistorySetConstraints>();
		var d = new ForeignKeyData<string>(){KeyValue = _UserID};
		User_UserIDKeys.Add(d);
		Dictionary<string, UsersRoleHistorySetConstraints> ccs = null;
		if (CurrAvailableCcs != null)
		{
			ccs = new Dictionary<string, UsersRoleHistorySetConstraints>();
			foreach (var cc in CurrAvailableCcs)
				ccs.Add(cc.CacheKey,cc);
		}
		
		UsersRoleHistorySetConstraints cc2;
		var roleRefKeys = CurrAvailableCcs == null ? 
						RoleRefKeys.ToArray() : 
						RoleRefKeys. Where(fk => CurrAvailableCcs. Where(x => x.RoleIDWrap.KeyValue == fk.KeyValue). Any()). ToArray();
		var operatorIdKeys = CurrAvailableCcs == null ? 
						User_OperatorIDKeys.ToArray() : 
						User_OperatorIDKeys. Where(fk => CurrAvailableCcs. Where(x => x.OperatorIDWrap.KeyValue == fk.KeyValue). Any()). ToArray();
		foreach (var _RoleID in roleRefKeys)
		{
			foreach (var _OperatorID in operatorIdKeys)
			{
				var _constraints = new UsersRoleHistorySetConstraints(){OperatorIDWrap=_OperatorID,RoleIDWrap=_RoleID,UserIDWrap=d};
				if (ccs == null)
				{
					Constraints.Add(_constraints);
					if (Constraints.Count >= OpContext.FKSetBlockSize)
					{
						HandleConstraintBlock("[[User_UserIDKeyAvailable]]", Constraints.ToArray());
						Constraints.Clear();
					}
				}
				else
				{
					if (ccs.TryGetValue(_constraints.CacheKey,out cc2))
						HandleConstraints("[[User_UserIDKeyAvailable]]", cc2);
				}
			}
		}
		if (ccs == null)
		{
			if (Constraints.Count > 0)
			{
				HandleConstraintBlock("[[User_UserIDKeyAvailable]]",Constraints.ToArray());
				Constraints.Clear();
			}
		}
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Idle,
		             	TotalItems = TotalEntities
		             });
	}
	
	List<ForeignKeyData<string>> User_OperatorIDKeys;
	/// <summary>
	/// Same scheme as RoleRefKeyAvailable, for an operator key. The new key is paired with every
	/// role key and user key seen so far.
	/// </summary>
	public void User_OperatorIDKeyAvailable(string _OperatorID)
	{
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Processing,
		             	TotalItems = TotalEntities
		             });
		var Constraints = new List<UsersRoleHistorySetConstraints>();
		var d = new ForeignKeyData<string>(){KeyValue = _OperatorID};
		User_OperatorIDKeys.Add(d);
		Dictionary<string, UsersRoleHistorySetConstraints> ccs = null;
		if (CurrAvailableCcs != null)
		{
			ccs = new Dictionary<string, UsersRoleHistorySetConstraints>();
			foreach (var cc in CurrAvailableCcs)
				ccs.Add(cc.CacheKey,cc);
		}
		
		UsersRoleHistorySetConstraints cc2;
		var roleRefKeys = CurrAvailableCcs == null ? 
						RoleRefKeys.ToArray() : 
						RoleRefKeys. Where(fk => CurrAvailableCcs. Where(x => x.RoleIDWrap.KeyValue == fk.KeyValue). Any()). ToArray();
		var userIdKeys = CurrAvailableCcs == null ? 
						User_UserIDKeys.ToArray() : 
						User_UserIDKeys. Where(fk => CurrAvailableCcs. Where(x => x.UserIDWrap.KeyValue == fk.KeyValue). Any()). ToArray();
		foreach (var _RoleID in roleRefKeys)
		{
			foreach (var _UserID in userIdKeys)
			{
				var _constraints = new UsersRoleHistorySetConstraints(){OperatorIDWrap=d,RoleIDWrap=_RoleID,UserIDWrap=_UserID};
				if (ccs == null)
				{
					Constraints.Add(_constraints);
					if (Constraints.Count >= OpContext.FKSetBlockSize)
					{
						HandleConstraintBlock("[[User_OperatorIDKeyAvailable]]", Constraints.ToArray());
						Constraints.Clear();
					}
				}
				else
				{
					if (ccs.TryGetValue(_constraints.CacheKey,out cc2))
						HandleConstraints("[[User_OperatorIDKeyAvailable]]", cc2);
				}
			}
		}
		if (ccs == null)
		{
			if (Constraints.Count > 0)
			{
				HandleConstraintBlock("[[User_OperatorIDKeyAvailable]]",Constraints.ToArray());
				Constraints.Clear();
			}
		}
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Idle,
		             	TotalItems = TotalEntities
		             });
	}
	
	#endregion
	/// <summary>
	/// Asks the service which constraints in the block match any records. Each returned pointer
	/// gives an index into fkeyslist and a match count, and only those constraints are loaded.
	/// </summary>
	private void HandleConstraintBlock(string name, UsersRoleHistorySetConstraints[] fkeyslist)
	{	
		// stay below max url length limit from IIS
		var query = getBaseQueryExpr();
		// A session filter replaces the filter tokens entirely and keeps the ID ordering. The key
		// constraints are sent as a separate argument.
		if (CurrFilter != null && CurrFilter.Count > 0)
			query.FilterTks = CurrFilter;		
		var ptrs = repo.ConstraintsFindMatches(cntx,_set,fkeyslist,query);
		// When nothing matches, an Idle state event is raised and nothing is loaded.
		if (ptrs.Length == 0)
		{
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Idle,
		             	TotalItems = TotalEntities
		             });
			return;
		}
		foreach (var ptr in ptrs)
		{
			var fkeys = fkeyslist[ptr.FkeysIndex];
			// The count must be set before HandleConstraints, which uses it to choose between a
			// single query and paging.
			fkeys.ItemCount = ptr.ItemCount;			
			HandleConstraints(name,fkeys);
		}
	}
	private void LogConstraintQuery(string name, long itemCount, UsersRoleHistorySetConstraints fkeys)
	{
		log.Info(name + ", " + itemCount + " found under condition (" + "OperatorID = " + fkeys.OperatorIDWrap + ", " + "RoleID = " + fkeys.RoleIDWrap + ", " + "UserID = " + fkeys.UserIDWrap + ")");
	}
	/// <summary>
	/// Loads the records for one key combination, then hands each record to the entity processor
	/// and advances the processed count and progress.
	/// </summary>
	private void HandleConstraints(string name, UsersRoleHistorySetConstraints constraints)
	{
		IEnumerable<UsersRoleHistory> set;
		LogConstraintQuery(name, constraints.ItemCount,constraints);
		// For example, with a block size of 50, a count of 120 is paged and a count of 50 is
		// fetched in one query.
		if (constraints.ItemCount > DataEntityBlockSize)
		{	
			// split the query into page entities and do the query for each page			
			set = PagedEntityEnum(cntx,constraints,constraints.ItemCount);	
		}
		else
		{
			// stay below max url length limit from IIS
			var query = getBaseQueryExpr();
			if (CurrFilter != null && CurrFilter.Count > 0)
				query.FilterTks = CurrFilter;
			// LoadedEntities is advanced by the expected ItemCount, not by the number of records
			// actually returned.
			set = repo.ConstraintQuery(cntx,_set,constraints,query);
			Debug.Assert(constraints.ItemCount == set.Count());
			LoadedEntities += constraints.ItemCount;
			var loadpercent = 100.0 * LoadedEntities / TotalEntities;
			// Besides a rise above the threshold or full loading, a value below the last reported
			// one also forces an event.
			if (loadpercent < prev_loadpercent || loadpercent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
			{
				OpContext.OnEnumProgress(new EnumProgressEvent()
			                             {
			                             	SetType = EntitySetType.UsersRoleHistory,
			                             	IsLoadEvent = true,
			                             	DonePercent = loadpercent
			                             });
				prev_loadpercent = loadpercent;
			}
		}		
		// For the paged branch, this loop is what drives PagedEntityEnum's requests, page by page.
		foreach(var item in set)
		{
			// Without an entity processor, records are not normalized or processed, but they are
			// still counted as processed.
			if (OpContext.EntityProc != null)
			{
				item.NormalizeValues();
				OpContext.EntityProc.Process(item,(x) => BuildDependOns(x));
			}
			ProcessedEntities += 1;
			var percent = 100.0 * ProcessedEntities / TotalEntities;
			// Once LoadedEntities equals TotalEntities, this condition holds for every remaining
			// record, so each one raises a progress event.
			if (percent < prev_percent || (percent - prev_percent > percent_threshold || LoadedEntities == TotalEntities))
			{
				OpContext.OnEnumProgress(new EnumProgressEvent()
		                                 {
		                                 	SetType = EntitySetType.UsersRoleHistory,
		                                 	DonePercent = percent
		                                 });
				prev_percent = percent;
			}
		}
	}
	/// <summary>
	/// Makes StartProcess run only once per session. InitDependencies clears it.
	/// </summary>
	private bool _StartVisited = false;	
	/// <summary>
	/// Null until GetEntityCount runs. Once set, the key callbacks switch from block queries to
	/// lookups in this list.
	/// </summary>
	private UsersRoleHistorySetConstraints[] CurrAvailableCcs = null;	

	/// <summary>
	/// Collects the key combinations that have records, following NextPageId until it is null and
	/// appending every page's AvailableOnes. The return value comes from the first page's
	/// AllCounts.
	/// </summary>
	public long GetEntityCount(UsersRoleHistorySet set)
	{
		// Copies the current TotalEntities into the set before querying, so InitSetSummary must
		// run first for this to be meaningful.
		set.EntityCount = TotalEntities;
		QueryExpresion setFilter = getBaseQueryExpr();
		if (CurrFilter != null && CurrFilter.Count > 0)
			setFilter.FilterTks = CurrFilter;
		var coll = repo.QuerySetConstraints(cntx,set,setFilter,OpContext.RelationPageSize,null);
		var nextPgId = coll.NextPageId;
		// With a single page, the first page's array is used as is. Otherwise all pages are merged
		// into one array.
		if (nextPgId == null)
			CurrAvailableCcs = coll.AvailableOnes;
		else
		{
			var ccs = new List<UsersRoleHistorySetConstraints>(coll.AvailableOnes);
			while (nextPgId != null)
			{
				var subColl = repo.QuerySetConstraints(cntx,set,setFilter,OpContext.RelationPageSize,nextPgId);
				nextPgId = subColl.NextPageId;
				ccs.AddRange(subColl.AvailableOnes);
			}
			CurrAvailableCcs = ccs.ToArray();
		}
		return coll.AllCounts;
	}
	public void InitSetSummary()
	{
		QueryExpresion query = getBaseQueryExpr();
		if (CurrFilter != null && CurrFilter.Count > 0)
			query.FilterTks = CurrFilter;
		// Going through the setter adds the new total's difference to OpContext.TotalEntities.
		TotalEntities = repo.QueryEntityCount(cntx,_set,query);		
	}
	public void StartProcess()
	{
		// Repeated calls after the first do nothing until InitDependencies resets the flag.
		if (_StartVisited)
			return;
		_StartVisited = true;
		// With no records, both the processing and load progress are reported as 100% at once,
		// since no key callback will load anything.
		if (TotalEntities <= 0)
		{
			OpContext.OnEnumProgress(new EnumProgressEvent()
									 {
									 	SetType = EntitySetType.UsersRoleHistory,
									 	IsLoadEvent = false,
									 	DonePercent = 100.0
									 });
			OpContext.OnEnumProgress(new EnumProgressEvent()
									 {
									 	SetType = EntitySetType.UsersRoleHistory,
									 	IsLoadEvent = true,
									 	DonePercent = 100.0
									 });
		}
		else
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
			             {
			             	SetType = EntitySetType.UsersRoleHistory,
			             	ProcState = EntitySetProcState.Processing,
			             	TotalItems = TotalEntities
			             });
		// Every path ends with an Idle state event.
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
		             {
		             	SetType = EntitySetType.UsersRoleHistory,
		             	ProcState = EntitySetProcState.Idle,
		             	TotalItems = TotalEntities
		             });
	}
	
    /// <summary>
    /// A run is Done only when ProcessedEntities equals TotalEntities. The run then gets its
    /// counters reset without touching OpContext's totals. TotalEntities is not reset.
    /// </summary>
    public void SummarizeState()
	{
		// A run counts as Done only when every counted record was processed. Anything else is
		// reported as Partial.
		if (ProcessedEntities == TotalEntities)
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
			             {
			             	SetType = EntitySetType.UsersRoleHistory,
			             	ProcState = EntitySetProcState.Done,
			             	TotalItems = TotalEntities
			             });
		else
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
			             {
			             	SetType = EntitySetType.UsersRoleHistory,
			             	ProcState = EntitySetProcState.Partial,
			             	TotalItems = TotalEntities
			             });
		// Turning off context updates makes the resets below change only the local counters, so
		// the visitor keeps this run's loaded and processed counts.
		_updateContextState = false;
		LoadedEntities = 0;
		ProcessedEntities = 0;
		prev_percent = 0.0;
		prev_loadpercent = 0.0;
		// The proxy is dropped, so InitDependencies must run again before any further query.
		repo = null;
		_updateContextState = true;
	}
}}
#pragma warning restore 1591
