/*
 * Fetches MemberCallback records from a remote data service for one application/user key pair at a
 * time, passes each to the visitor's entity processor and reports load and processing progress
 * through the visitor's events. InitDependencies must run first to bind the visitor, call context
 * and service proxy, and InitSetSummary then counts the whole set so the percentages have a
 * denominator. Each UserAppMemberRefKeyAvailable call counts the matching callbacks, fetches them
 * in one query or page by page, and processes them. While _updateContextState is true, every
 * counter change is also added to the visitor's shared totals. SummarizeState reports Done or
 * Partial and then clears the local counters without touching those totals.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Diagnostics;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
internal class MemberCallbackRunner : IDataSetRunner
{
	/// <summary>
	/// Used both as the page size for paged fetches and as the cut-off above which a key pair's
	/// callbacks are fetched in pages instead of one query.
	/// </summary>
	private int _dataEntityBlockSize = 50;
	public int DataEntityBlockSize
	{
		get
		{
			return this._dataEntityBlockSize;
		}
		set
		{
			this._dataEntityBlockSize = value;
		}
	}
	private long _totalEntities = 0;
	public long TotalEntities
	{
		get
		{
			return this._totalEntities;
		}
		private set
		{
			// Only the difference is added, so the visitor's total sums over all runners: going
			// from 0 to 120 adds 120, and a later change to 80 subtracts 40.
			if (this._updateContextState)
				this.OpContext.TotalEntities += value - this._totalEntities;
			this._totalEntities = value;
		}
	}
	private long _loadedEntities = 0;
	public long LoadedEntities
	{
		get
		{
			return this._loadedEntities;
		}
		private set
		{
			// The visitor only receives the difference, so resetting to 0 while the flag is true
			// takes this runner's share back out of the visitor's count.
			if (this._loadedEntities != value)
			{
				if (this._updateContextState)
					this.OpContext.LoadedEntities += value - this._loadedEntities;
				this._loadedEntities = value;
			}
		}
	}
	private long _processedEntities = 0;
	public long ProcessedEntities
	{
		get
		{
			return this._processedEntities;
		}
		private set
		{
			if (this._processedEntities != value)
			{
				if (this._updateContextState)
					this.OpContext.ProcessedEntities += value - this._processedEntities;
				this._processedEntities = value;
			}
		}
	}
	/// <summary>
	/// Cleared only inside SummarizeState, so its counter resets leave the visitor's totals alone.
	/// </summary>
	private bool _updateContextState = true;
	MembershipPlusVisitor _OpContext;
	public MembershipPlusVisitor OpContext
	{
		get
		{
			return this._OpContext;
		}
		private set
		{
			this._OpContext = value;
		}
	}
	private MemberCallbackSet _set = new MemberCallbackSet();
	/// <summary>
	/// The filter lives on the visitor, so every reader and writer of
	/// OpContext.MemberCallbackFilter sees the same list.
	/// </summary>
	public List<QToken> CurrFilter
	{
		get
		{
			return this.OpContext.MemberCallbackFilter;
		}
		set
		{
			this.OpContext.MemberCallbackFilter = value;
		}
	}
	MemberCallbackServiceProxy _repo;
	public MemberCallbackServiceProxy repo
	{
		get
		{
			return this._repo;
		}
		private set
		{
			this._repo = value;
		}
	}
	CallContext _cntx;
	public CallContext cntx
	{
		get
		{
			return this._cntx;
		}
		private set
		{
			this._cntx = value;
		}
	}
	private double prev_loadpercent = 0;
	private double prev_percent = 0;
	/// <summary>
	/// Minimum percentage step between two progress events.
	/// </summary>
	private double percent_threshold
	{
		get
		{
			return this.OpContext.PercentageQuanta;
		}
	}
	public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
	{
		this._updateContextState = true;
		this.cntx = ccntxt;
		this.OpContext = visitor;
		BasicHttpBinding binding = OpContext.GetServiceBinding();
		EndpointAddress endpoint = new EndpointAddress(baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/MemberCallbackSet2.svc");
		this.repo = new MemberCallbackServiceProxy(binding, endpoint);
		// TotalEntities is kept from the last InitSetSummary. Only the load and processing
		// counters and the percentage marks start over.
		this.LoadedEntities = 0;
		this.ProcessedEntities = 0;
		this.prev_percent = 0;
		this.prev_loadpercent = 0;
		// Lets StartProcess run once again after a new initialisation.
		this._StartVisited = false;
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
	}
	private bool _StartVisited = false;
	/// <summary>
	/// Orders by ChannelID, HubID, ApplicationID and UserID, each followed by its "asc" token. The
	/// filter list starts empty for callers to fill.
	/// </summary>
	private QueryExpresion getBaseQueryExpr()
	{
		QueryExpresion retExpr = new QueryExpresion();
		retExpr.OrderTks = new List<QToken>();
		retExpr.FilterTks = new List<QToken>();
		retExpr.OrderTks.Add(new QToken { TkName = "ChannelID" });
		retExpr.OrderTks.Add(new QToken { TkName = "asc" });
		retExpr.OrderTks.Add(new QToken { TkName = "HubID" });
		retExpr.OrderTks.Add(new QToken { TkName = "asc" });
		retExpr.OrderTks.Add(new QToken { TkName = "ApplicationID" });
		retExpr.OrderTks.Add(new QToken { TkName = "asc" });
		retExpr.OrderTks.Add(new QToken { TkName = "UserID" });
		retExpr.OrderTks.Add(new QToken { TkName = "asc" });
		return retExpr;
	}
	MemberCallbackSetConstraints[] CurrAvailableCcs = null;
	/// <summary>
	/// Lazy iterator. With no CurrFilter the filter is just ApplicationID == "a" &amp;&amp; UserID
	/// == "u". Otherwise it becomes ( ApplicationID == "a" &amp;&amp; UserID == "u" ) &amp;&amp; (
	/// CurrFilter tokens ).
	/// </summary>
	private IEnumerable<MemberCallback> PagedEntityEnum(CallContext cntx, MemberCallbackSetConstraints constraints, long total)
	{
		QueryExpresion expr = getBaseQueryExpr();
		if (CurrFilter == null || CurrFilter.Count == 0)
		{
			expr.FilterTks.Add(new QToken { TkName = "ApplicationID" });
			expr.FilterTks.Add(new QToken { TkName = "==" });
			expr.FilterTks.Add(new QToken { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
			expr.FilterTks.Add(new QToken { TkName = "&&" });
			expr.FilterTks.Add(new QToken { TkName = "UserID" });
			expr.FilterTks.Add(new QToken { TkName = "==" });
			expr.FilterTks.Add(new QToken { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
		}
		else
		{
			expr.FilterTks.Add(new QToken { TkName = "(" });
			expr.FilterTks.Add(new QToken { TkName = "ApplicationID" });
			expr.FilterTks.Add(new QToken { TkName = "==" });
			expr.FilterTks.Add(new QToken { TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\"" });
			expr.FilterTks.Add(new QToken { TkName = "&&" });
			expr.FilterTks.Add(new QToken { TkName = "UserID" });
			expr.FilterTks.Add(new QToken { TkName = "==" });
			expr.FilterTks.Add(new QToken { TkName = "\"" + constraints.UserIDWrap.KeyValue + "\"" });
			expr.FilterTks.Add(new QToken { TkName = ")" });
			expr.FilterTks.Add(new QToken { TkName = "&&" });
			expr.FilterTks.Add(new QToken { TkName = "(" });
			expr.FilterTks.AddRange(CurrFilter);
			expr.FilterTks.Add(new QToken { TkName = ")" });
		}
		this._set.PageSize_ = this.DataEntityBlockSize;
		// Each block describes up to 10 pages, so with the default size of 50 one block covers up
		// to 500 items.
		this._set.PageBlockSize = 10;
		MemberCallbackPage lastPage = null;
		MemberCallbackPageBlock currBlock = repo.NextPageBlock(cntx, this._set, expr, null);
		while (true)
		{
			for (int i = 0; i < currBlock.Pages.Length; ++i)
			{
				MemberCallbackPage currPage = currBlock.Pages[i];
				// A first page with no LastItem is skipped without fetching its items.
				if (i == 0 && currPage.LastItem == null)
					continue;
				// Each page is fetched starting after the last item of the previous page. The very
				// first page passes null.
				currPage.Items = repo.GetPageItems(cntx, this._set, expr, lastPage == null ? null : lastPage.Items[lastPage.Items.Count - 1]).ToList();
				LoadedEntities += currPage.Items.Count;
				double p = (100.0 * LoadedEntities / TotalEntities);
				// A load event fires once progress has moved more than the quantum since the last
				// event, or when everything is loaded. With a quantum of 5 and a last mark of 10,
				// p = 15.2 fires and p = 14.9 does not.
				if ((p - prev_loadpercent) > percent_threshold || LoadedEntities == TotalEntities)
				{
					OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.MemberCallback, IsLoadEvent = true, DonePercent = p });
					prev_loadpercent = p;
				}
				// Process every item!
				foreach (MemberCallback item in currPage.Items)
				{
					// The caller's processing runs between page fetches, so loading stays at most
					// one page ahead of processing.
					yield return item;
				}
				// Go to next page
				lastPage = currPage;
			}
			// Paging stops at the last block, or when the service returns no block or an empty
			// one.
			if (currBlock.IsLastBlock)
				break;
			// The next block is requested after the last item of the last page handled.
			currBlock = repo.NextPageBlock(cntx, this._set, expr, lastPage.Items[lastPage.Items.Count - 1]);
			if (currBlock == null || currBlock.Pages.Length == 0)
				break;
			Debug.Assert(currBlock.Pages.Length == currBlock.BlockCount);
		}
	}
	/// <summary>
	/// Called back by EntityProc.Process for each item. It loads the referenced UserAppMember,
	/// fills its delay-loaded parts, normalizes it, recurses into that set's dependents and marks
	/// it changed.
	/// </summary>
	internal void BuildDependOns(MemberCallback item)
	{
		// Resolve FK: MemberCallbackUserIDFK to UserAppMemberRef
		item.UserAppMemberRef = repo.MaterializeUserAppMemberRef(cntx, item);
		if (item.UserAppMemberRef != null) {
			OpContext.UserAppMemberEnum.LoadDelayLoads(item.UserAppMemberRef);
			item.UserAppMemberRef.NormalizeValues();
			// This guy may be changed, so lets walk the tree of callbacks
			OpContext.UserAppMemberEnum.BuildDependOns(item.UserAppMemberRef);
			item.UserAppMemberRef.IsEntityChanged = true;
		}
	}
	/// <summary>
	/// Pairs the two string key parts that identify one UserAppMember.
	/// </summary>
	internal class UserAppMemberRefKeyHolder
	{
		ForeignKeyData<String> _ApplicationIDKey;
		internal ForeignKeyData<String> ApplicationIDKey
		{
			get
			{
				return this._ApplicationIDKey;
			}
			set
			{
				this._ApplicationIDKey = value;
			}
		}
		ForeignKeyData<String> _UserIDKey;
		internal ForeignKeyData<String> UserIDKey
		{
			get
			{
				return this._UserIDKey;
			}
			set
			{
				this._UserIDKey = value;
			}
		}
	}
	List<UserAppMemberRefKeyHolder> _UserAppMemberRefKeys;
	private List<UserAppMemberRefKeyHolder> UserAppMemberRefKeys
	{
		get
		{
			return this._UserAppMemberRefKeys;
		}
		set
		{
			this._UserAppMemberRefKeys = value;
		}
	}
	/// <summary>
	/// Processing entry point for one UserAppMember key pair. It raises Processing first and always
	/// ends in Idle, also when nothing matches.
	/// </summary>
	public void UserAppMemberRefKeyAvailable(String _ApplicationID, String _UserID)
	{
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
		UserAppMemberRefKeyHolder fkh = new UserAppMemberRefKeyHolder
		{
			ApplicationIDKey = new ForeignKeyData<String> { KeyValue = _ApplicationID }  ,
			UserIDKey = new ForeignKeyData<String> { KeyValue = _UserID }  
		};
		MemberCallbackSetConstraints ccs = new MemberCallbackSetConstraints { ApplicationIDWrap = fkh.ApplicationIDKey, UserIDWrap = fkh.UserIDKey };
		QueryExpresion baseQueryExp = getBaseQueryExpr();
		if (this.CurrFilter != null && this.CurrFilter.Count > 0)
			baseQueryExp.FilterTks = this.CurrFilter;
		long itemscount = repo.ConstraintQueryEntityCount(cntx, this._set, ccs, baseQueryExp);
		if (itemscount == 0)
		{
			// With nothing found, the state goes straight back to Idle.
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
			
		}
		else
		{
			LogConstraintQuery("[[UserAppMemberRefKeyAvailable]]",itemscount, ccs);
			IEnumerable<MemberCallback> set;
			// With a block size of 50, 73 matches are paged and 30 are fetched in one
			// ConstraintQuery.
			if (itemscount > this.DataEntityBlockSize)
				set = PagedEntityEnum(cntx, ccs, itemscount);
			else
			{
				set = this.repo.ConstraintQuery(cntx, this._set, ccs, baseQueryExp);
				System.Diagnostics.Debug.Assert(itemscount == set.Count()); 
				LoadedEntities += itemscount;
				double p = (100.0 * LoadedEntities / TotalEntities);
				// A percentage below the last mark means the counters were reset since that event,
				// so a fresh event is raised.
				if ((p < prev_loadpercent) || ((p - prev_loadpercent) > percent_threshold) || LoadedEntities == TotalEntities)
				{
					OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.MemberCallback, IsLoadEvent = true, DonePercent = p });
					prev_loadpercent = p;
				}
			}
			foreach (MemberCallback item in set)
			{
				// Without an EntityProc, items are still counted as processed, so progress and the
				// Done check still advance.
				if (OpContext.EntityProc != null)
				{
					item.NormalizeValues();
					OpContext.EntityProc.Process(item, (e) => BuildDependOns(e));
				}
				ProcessedEntities++;
				double p = (100.0 * ProcessedEntities / TotalEntities);
				if ((p < prev_percent) || ((p - prev_percent) > percent_threshold) || LoadedEntities == TotalEntities)
				{
					OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.MemberCallback, DonePercent = p });
					prev_percent = p;
				}
			}
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
		}
	}
	private void LogConstraintQuery(String name, long itemCount, MemberCallbackSetConstraints fkeys)
	{
		// Writes the query name, the match count and both key values to the log.
		log.Info(String.Concat("" + name + ", ", itemCount, " found under condition (ApplicationID = ", fkeys.ApplicationIDWrap, ", UserID = ", fkeys.UserIDWrap, ")"));
	}
	/// <summary>
	/// Copies the current total into the given set and returns 1.
	/// </summary>
	public long GetEntityCount(MemberCallbackSet set)
	{
		set.EntityCount = TotalEntities;
		return 1;
	}
	/// <summary>
	/// Must run after InitDependencies and before any processing. It counts the whole set under
	/// CurrFilter and sets TotalEntities, which also adds to the visitor's total.
	/// </summary>
	public void InitSetSummary()
	{
		QueryExpresion baseQueryExp = getBaseQueryExpr();
		if (this.CurrFilter != null && this.CurrFilter.Count > 0)
			baseQueryExp.FilterTks = this.CurrFilter;
		TotalEntities = repo.QueryEntityCount(cntx, this._set, baseQueryExp);
	}
	/// <summary>
	/// Runs once per InitDependencies. With an empty set it reports both processing and load as
	/// 100% so listeners still finish, then returns to Idle.
	/// </summary>
	public void StartProcess()
	{
		if (_StartVisited)
			return;
		_StartVisited = true;
		if (TotalEntities > 0)
		{
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
		}
		else
		{
			OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.MemberCallback, IsLoadEvent = false, DonePercent = 100 });
			OpContext.OnEnumProgress(new EnumProgressEvent { SetType = EntitySetType.MemberCallback, IsLoadEvent = true, DonePercent = 100 });
		} 
		OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
	}
	public void SummarizeState()
	{
		// The run counts as Done only if every counted entity was processed. Anything less is
		// reported as Partial.
		if (ProcessedEntities == TotalEntities)
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
		else
			OpContext.OnEnumStateChanged(new EnumProgressStateEvent { SetType = EntitySetType.MemberCallback, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities });
		// Turning the flag off keeps the counter resets below from subtracting this runner's work
		// from the visitor's totals.
		this._updateContextState = false;
		LoadedEntities = 0;
		ProcessedEntities = 0;
		this.prev_percent = 0;
		this.prev_loadpercent = 0;
		// The proxy is dropped, so InitDependencies must run again before this runner can fetch
		// anything.
		this.repo = null;
		this._updateContextState = true;
	}
	/// <summary>
	/// One logger shared by all instances of this runner.
	/// </summary>
	private static ILog log = LogManager.GetLogger(typeof(MemberCallbackRunner));
}
}
