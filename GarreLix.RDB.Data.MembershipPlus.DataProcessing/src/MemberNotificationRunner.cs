/*
 * Enumerates MemberNotification records from a remote data service and hands each one to the
 * visitor's entity processor. The work is driven by keys arriving for three parents: application,
 * type and user. Each new key is crossed with the keys of the other two kinds already seen, and
 * the resulting constraint groups are matched and loaded. Loaded and processed counts are pushed
 * into the shared visitor, which also gets progress and state events. InitDependencies must run
 * first, then InitSetSummary or GetEntityCount, StartProcess, the key-available calls, and
 * SummarizeState last, which drops the proxy. Items that have task schedules pass their ID on to
 * the schedule runner.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Diagnostics = System.Diagnostics;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
  internal class MemberNotificationRunner: IDataSetRunner
  {
    /// <summary>
    /// Page size for paged loads, and also the cut-off in HandleConstraints: a group with more
    /// items than this is paged, and a smaller one is fetched by a single query.
    /// </summary>
    private int _dataEntityBlockSize = 50;
    public int DataEntityBlockSize
    {
      get { return _dataEntityBlockSize; }
      set { _dataEntityBlockSize = value; }
    }

    private long _totalEntities = 0L;
    public long TotalEntities
    {
      get { return _totalEntities; }
      // Adds only the change to the visitor's shared total, so several runners can add into one
      // sum; going from 40 to 55 adds 15 to OpContext.TotalEntities.
      private set 
      {
        if(_updateContextState)
          OpContext.TotalEntities += value - _totalEntities;
        _totalEntities = value;
      }
    }

    private long _loadedEntities = 0L;
    public long LoadedEntities
    {
      get { return _loadedEntities; }
      // Setting the same value is ignored; otherwise the change is added to the visitor's loaded
      // count while _updateContextState is true.
      private set 
      {
        if(_loadedEntities != value)
        {
          if(_updateContextState)
            OpContext.LoadedEntities += value - _loadedEntities;
          _loadedEntities = value;
        }
      }
    }

    private long _processedEntities = 0L;
    public long ProcessedEntities
    {
      get { return _processedEntities; }
      // Same scheme as LoadedEntities: only real changes are passed on, as a difference, to the
      // visitor's processed count.
      private set 
      {
        if(_processedEntities != value)
        {
          if(_updateContextState)
            OpContext.ProcessedEntities += value - _processedEntities;
          _processedEntities = value;
        }
      }
    }

    /// <summary>
    /// When false, counter changes stay local; SummarizeState clears it while it zeroes the
    /// counters so the visitor's totals are not reduced.
    /// </summary>
    private bool _updateContextState = true;

    public MembershipPlusVisitor OpContext { get; private set; }

    /// <summary>
    /// The filter is stored on the visitor rather than here, so it is the same list that any other
    /// reader of OpContext.MemberNotificationFilter sees.
    /// </summary>
    public List<QToken> CurrFilter
    {
      get { return OpContext.MemberNotificationFilter; }
      set { OpContext.MemberNotificationFilter = value; }
    }

    public MemberNotificationServiceProxy repo { get; private set; }
    public CallContext cntx { get; private set; }
    /// <summary>
    /// Reused as the set descriptor in every service call; PagedEntityEnum changes its paging
    /// fields before it pages.
    /// </summary>
    private MemberNotificationSet _set = new MemberNotificationSet();

    /// <summary>
    /// Percentages last reported for loading and for processing; a new progress event is sent only
    /// after moving past these by more than the threshold.
    /// </summary>
    private double prev_loadpercent = 0.0;
    private double prev_percent = 0.0;
    /// <summary>
    /// Minimum gain in percent between two progress events, read from the visitor each time.
    /// </summary>
    private double percent_threshold { get { return OpContext.PercentageQuanta; } }

    /// <summary>
    /// Makes StartProcess run at most once between InitDependencies calls.
    /// </summary>
    private bool _StartVisited = false;

    /// <summary>
    /// Keys received so far for each parent kind; each key-available call adds its key here and
    /// crosses it with the other two lists.
    /// </summary>
    private List<ForeignKeyData<string>> Application_RefKeys { get; set; }

    private List<ForeignKeyData<int>> MemberNotificationTypeRefKeys { get; set; }

    private List<ForeignKeyData<string>> UserRefKeys { get; set; }

    /// <summary>
    /// Child runner for schedules, owned by the visitor; it is started from StartProcess and fed
    /// item IDs from HandleConstraints.
    /// </summary>
    public NotificationTaskScheduleRunner NotificationTaskScheduleEnum
    {
      get { return OpContext.NotificationTaskScheduleEnum; }
    }

    /// <summary>
    /// Trailing slashes are trimmed from the base address before the service path is added, so a
    /// base address with or without a final slash gives the same endpoint. TotalEntities is not
    /// reset here, only the loaded and processed counts, the percentages, the start guard and the
    /// key lists.
    /// </summary>
    public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
    {
      _updateContextState = true;
      this.cntx = ccntxt;
      this.OpContext = visitor;
      BasicHttpBinding binding = OpContext.GetServiceBinding();
      EndpointAddress endpoint = new EndpointAddress(baseAddress.TrimEnd(new char[]{ '/' }) + "/Services/DataService/MembershipPlus/MemberNotificationSet2.svc");
      repo = new MemberNotificationServiceProxy(binding, endpoint);
      // These resets run with updates turned on, so the visitor's counts drop by whatever this
      // runner had added to them.
      LoadedEntities = 0L;
      ProcessedEntities = 0L;
      prev_percent = 0.0;
      prev_loadpercent = 0.0;
      _StartVisited = false;
      this.Application_RefKeys = new List<ForeignKeyData<string>>();
      this.MemberNotificationTypeRefKeys = new List<ForeignKeyData<int>>();
      this.UserRefKeys = new List<ForeignKeyData<string>>();
      // The schedule runner gets the same call context, visitor and base address.
      NotificationTaskScheduleEnum.InitDependencies(ccntxt, visitor, baseAddress);
      this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Idle,
        TotalItems = TotalEntities
      });
    }

    /// <summary>
    /// Each call returns new token lists sorted by ID ascending, so callers may add to FilterTks or
    /// replace it without affecting other queries.
    /// </summary>
    private QueryExpresion getBaseQueryExpr()
    {
      QueryExpresion qexpr = new QueryExpresion();
      qexpr.OrderTks = new List<QToken>();
      qexpr.FilterTks = new List<QToken>();
      qexpr.OrderTks.Add(new QToken(){TkName = "ID"});
      qexpr.OrderTks.Add(new QToken(){TkName = "asc"});
      return qexpr;
    }

    /// <summary>
    /// Lazy iterator: nothing is fetched until the caller enumerates it, and LoadedEntities grows
    /// page by page as the items are consumed. The filter matches all three keys joined with
    /// &amp;&amp;; string keys are quoted and TypeID is not. With a current filter it becomes (
    /// ApplicationID == "a" &amp;&amp; TypeID == 3 &amp;&amp; UserID == "u" ) &amp;&amp; ( filter
    /// tokens ).
    /// </summary>
    private IEnumerable<MemberNotification> PagedEntityEnum(CallContext cntx, MemberNotificationSetConstraints constraints, long total)
    {
        QueryExpresion qexpr = getBaseQueryExpr();
        
          if(CurrFilter == null || CurrFilter.Count == 0)
          {
              qexpr.FilterTks.Add(new QToken{ TkName = "ApplicationID" });
              qexpr.FilterTks.Add(new QToken{ TkName = "==" });
              qexpr.FilterTks.Add(new QToken{ TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\""});
              qexpr.FilterTks.Add(new QToken{ TkName = "&&" });
              qexpr.FilterTks.Add(new QToken{ TkName = "TypeID" });
              qexpr.FilterTks.Add(new QToken{ TkName = "==" });
              qexpr.FilterTks.Add(new QToken{ TkName = "" + constraints.TypeIDWrap.KeyValue + ""});
              qexpr.FilterTks.Add(new QToken{ TkName = "&&" });
              qexpr.FilterTks.Add(new QToken{ TkName = "UserID" });
              qexpr.FilterTks.Add(new QToken{ TkName = "==" });
              qexpr.FilterTks.Add(new QToken{ TkName = "\"" + constraints.UserIDWrap.KeyValue + "\""});
          }
          else
          {
            qexpr.FilterTks.Add(new QToken{ TkName = "(" });
              qexpr.FilterTks.Add(new QToken{ TkName = "ApplicationID" });
              qexpr.FilterTks.Add(new QToken{ TkName = "==" });
              qexpr.FilterTks.Add(new QToken{ TkName = "\"" + constraints.ApplicationIDWrap.KeyValue + "\""});
              qexpr.FilterTks.Add(new QToken{ TkName = "&&" });
              qexpr.FilterTks.Add(new QToken{ TkName = "TypeID" });
              qexpr.FilterTks.Add(new QToken{ TkName = "==" });
              qexpr.FilterTks.Add(new QToken{ TkName = "" + constraints.TypeIDWrap.KeyValue + ""});
              qexpr.FilterTks.Add(new QToken{ TkName = "&&" });
              qexpr.FilterTks.Add(new QToken{ TkName = "UserID" });
              qexpr.FilterTks.Add(new QToken{ TkName = "==" });
              qexpr.FilterTks.Add(new QToken{ TkName = "\"" + constraints.UserIDWrap.KeyValue + "\""});
            qexpr.FilterTks.Add(new QToken{ TkName = ")" });
            qexpr.FilterTks.Add(new QToken{ TkName = "&&" });
            qexpr.FilterTks.Add(new QToken{ TkName = "(" });
            qexpr.FilterTks.AddRange(CurrFilter);
            qexpr.FilterTks.Add(new QToken{ TkName = ")" });
          }

        // Pages of DataEntityBlockSize items, requested in blocks of 10 pages.
        _set.PageSize_ = DataEntityBlockSize;
        _set.PageBlockSize = 10;
        MemberNotificationPage lastPage = null;

        // A null start item asks for the first block.
        MemberNotificationPageBlock pageBlock = repo.NextPageBlock(cntx, _set, qexpr, null);
          while(true)
          {
            for(int n = 0; n < pageBlock.Pages.Length; n++)
            {
              MemberNotificationPage page = pageBlock.Pages[n];
              // A first page in a block that has no LastItem is skipped and its items are not
              // fetched.
              if(n == 0 && page.LastItem == null)
                continue;

              // Items are requested after the last item of the previous page, or from the start
              // when there is none, so each page continues where the last one ended.
              page.Items = repo.GetPageItems(cntx, _set, qexpr, lastPage == null ? null : lastPage.Items[lastPage.Items.Count - 1]).ToList();
              LoadedEntities += page.Items.Count;
              // Example with threshold 5: prev_loadpercent 10, and 32 of 200 loaded, gives 16%, a
              // gain of 6, so an event is sent and 16 is stored. The event is also sent once the
              // load count reaches the total.
              double doneper = (100.0 * LoadedEntities) / TotalEntities;
              if(doneper - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
              {
                OpContext.OnEnumProgress(new EnumProgressEvent(){
                  SetType = EntitySetType.MemberNotification,
                  IsLoadEvent = true,
                  DonePercent = doneper
                });
                prev_loadpercent = doneper;
              }
              
              foreach(MemberNotification item in page.Items)
              {
                yield return item;
              }
              lastPage = page;
            }
            // Paging stops after a block marked last, or when the next block is null or empty; the
            // next block starts after the final item of the last page read.
            if(pageBlock.IsLastBlock)
                yield break;
            pageBlock = repo.NextPageBlock(cntx, _set, qexpr, lastPage.Items[lastPage.Items.Count-1]);

            if(pageBlock == null || pageBlock.Pages.Length == 0)
                yield break;
            Diagnostics.Debug.Assert(pageBlock.Pages.Length == pageBlock.BlockCount);
          }
    }
    /// <summary>
    /// Loads each of the three parent entities, normalizes it, lets the visitor's matching runner
    /// build that parent's own parents in turn, and marks it changed. A parent that comes back null
    /// is left null and skipped.
    /// </summary>
    internal void BuildDependOns(MemberNotification item)
    {
item.Application_Ref = repo.MaterializeApplication_Ref(cntx, item);
if (item.Application_Ref != null)
{
  item.Application_Ref.NormalizeValues();
  OpContext.Application_Enum.BuildDependOns(item.Application_Ref);
  item.Application_Ref.IsEntityChanged = true;
}
item.MemberNotificationTypeRef = repo.MaterializeMemberNotificationTypeRef(cntx, item);
if (item.MemberNotificationTypeRef != null)
{
  item.MemberNotificationTypeRef.NormalizeValues();
  OpContext.MemberNotificationTypeEnum.BuildDependOns(item.MemberNotificationTypeRef);
  item.MemberNotificationTypeRef.IsEntityChanged = true;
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
    /// Fetches the two delay-loaded fields by item ID only when their loaded flag is false, then
    /// sets the flag so repeat calls make no further requests.
    /// </summary>
    internal void LoadDelayLoads(MemberNotification item)
    {
if(!item.IsNoticeMsgLoaded)
{
  item.NoticeMsg = repo.LoadEntityNoticeMsg(cntx, item.ID);
  item.IsNoticeMsgLoaded = true;
}
if(!item.IsNoticeDataLoaded)
{
  item.NoticeData = repo.LoadEntityNoticeData(cntx, item.ID);
  item.IsNoticeDataLoaded = true;
}
    }

    
    /// <summary>
    /// Nothing is processed until keys of all three kinds exist, because the cross product is empty
    /// until then. Without CurrAvailableCcs every combination is queued and sent in blocks of
    /// FKSetBlockSize, with the rest flushed at the end. For example, 2 type keys × 3 user keys
    /// make 6 combinations; with a block size of 4 that is one block of 4, then 2. With
    /// CurrAvailableCcs, only combinations whose CacheKey is known are handled, one at a time.
    /// </summary>
    public void Application_RefKeyAvailable(string _ApplicationID)
    {
      this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Processing,
        TotalItems = TotalEntities
      });
      List<MemberNotificationSetConstraints> fkeystrlist = new List<MemberNotificationSetConstraints>();
      ForeignKeyData<string> app_reffk = new ForeignKeyData<string>{ KeyValue = _ApplicationID };
      this.Application_RefKeys.Add(app_reffk);
      Dictionary<string, MemberNotificationSetConstraints> valididcoll = null;
      if(CurrAvailableCcs != null)
      {
        valididcoll = new Dictionary<string, MemberNotificationSetConstraints>();
        // Dictionary.Add throws if two available constraint groups share a CacheKey.
        foreach(MemberNotificationSetConstraints cc in CurrAvailableCcs)
          valididcoll.Add(cc.CacheKey, cc);
      }
      // In lookup mode, keys are first narrowed to those that appear in some available constraint
      // group, which shrinks the cross product.
      ForeignKeyData<int>[] MemberNotificationTypeRef_fks = CurrAvailableCcs == null ? this.MemberNotificationTypeRefKeys.ToArray() : MemberNotificationTypeRefKeys.Where(d => CurrAvailableCcs.Any(x => x.TypeIDWrap.KeyValue == d.KeyValue)).ToArray();
      ForeignKeyData<string>[] UserRef_fks = CurrAvailableCcs == null ? this.UserRefKeys.ToArray() : UserRefKeys.Where(d => CurrAvailableCcs.Any(x => x.UserIDWrap.KeyValue == d.KeyValue)).ToArray();
      foreach(ForeignKeyData<int> MemberNotificationTypeRef_fk in MemberNotificationTypeRef_fks)
        foreach(ForeignKeyData<string> UserRef_fk in UserRef_fks)
      {
        MemberNotificationSetConstraints fkeys = new MemberNotificationSetConstraints{
            ApplicationIDWrap = app_reffk,
            TypeIDWrap = MemberNotificationTypeRef_fk,
            UserIDWrap = UserRef_fk
          };
        if(valididcoll == null)
        {
          fkeystrlist.Add(fkeys);
          if(fkeystrlist.Count >= this.OpContext.FKSetBlockSize)
          {
            this.HandleConstraintBlock("[[Application_RefKeyAvailable]]", fkeystrlist.ToArray());
            fkeystrlist.Clear();
          }
        }
        else
        {
          MemberNotificationSetConstraints fk; 
          // The stored group is passed on rather than fkeys because it carries the ItemCount from
          // GetEntityCount.
          if(valididcoll.TryGetValue(fkeys.CacheKey, out fk))
            HandleConstraints("[[Application_RefKeyAvailable]]", fk);
        }
      }
      // Only batch mode can leave unsent combinations behind, so only it needs this final flush.
      if(valididcoll == null)
      {
        if(fkeystrlist.Count > 0)
        {
          this.HandleConstraintBlock("[[Application_RefKeyAvailable]]", fkeystrlist.ToArray());
          fkeystrlist.Clear();
        }
      }
      this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Idle,
        TotalItems = TotalEntities
      });
    }
    
    /// <summary>
    /// Same scheme as Application_RefKeyAvailable, with the new type key held fixed and crossed
    /// with the known application and user keys.
    /// </summary>
    public void MemberNotificationTypeRefKeyAvailable(int _TypeID)
    {
      this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Processing,
        TotalItems = TotalEntities
      });
      List<MemberNotificationSetConstraints> fkeystrlist = new List<MemberNotificationSetConstraints>();
      ForeignKeyData<int> typref_reffk = new ForeignKeyData<int>{ KeyValue = _TypeID };
      this.MemberNotificationTypeRefKeys.Add(typref_reffk);
      Dictionary<string, MemberNotificationSetConstraints> valididcoll = null;
      if(CurrAvailableCcs != null)
      {
        valididcoll = new Dictionary<string, MemberNotificationSetConstraints>();
        foreach(MemberNotificationSetConstraints cc in CurrAvailableCcs)
          valididcoll.Add(cc.CacheKey, cc);
      }
      ForeignKeyData<string>[] Application_Ref_fks = CurrAvailableCcs == null ? this.Application_RefKeys.ToArray() : Application_RefKeys.Where(d => CurrAvailableCcs.Any(x => x.ApplicationIDWrap.KeyValue == d.KeyValue)).ToArray();
      ForeignKeyData<string>[] UserRef_fks = CurrAvailableCcs == null ? this.UserRefKeys.ToArray() : UserRefKeys.Where(d => CurrAvailableCcs.Any(x => x.UserIDWrap.KeyValue == d.KeyValue)).ToArray();
      foreach(ForeignKeyData<string> Application_Ref_fk in Application_Ref_fks)
        foreach(ForeignKeyData<string> UserRef_fk in UserRef_fks)
      {
        MemberNotificationSetConstraints fkeys = new MemberNotificationSetConstraints{
            ApplicationIDWrap = Application_Ref_fk,
            TypeIDWrap = typref_reffk,
            UserIDWrap = UserRef_fk
          };
        if(valididcoll == null)
        {
          fkeystrlist.Add(fkeys);
          if(fkeystrlist.Count >= this.OpContext.FKSetBlockSize)
          {
            this.HandleConstraintBlock("[[MemberNotificationTypeRefKeyAvailable]]", fkeystrlist.ToArray());
            fkeystrlist.Clear();
          }
        }
        else
        {
          MemberNotificationSetConstraints fk; 
          if(valididcoll.TryGetValue(fkeys.CacheKey, out fk))
            HandleConstraints("[[MemberNotificationTypeRefKeyAvailable]]", fk);
        }
      }
      if(valididcoll == null)
      {
        if(fkeystrlist.Count > 0)
        {
          this.HandleConstraintBlock("[[MemberNotificationTypeRefKeyAvailable]]", fkeystrlist.ToArray());
          fkeystrlist.Clear();
        }
      }
      this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Idle,
        TotalItems = TotalEntities
      });
    }
    
    /// <summary>
    /// Same scheme as Application_RefKeyAvailable, with the new user key held fixed and crossed
    /// with the known application and type keys.
    /// </summary>
    public void UserRefKeyAvailable(string _UserID)
    {
      this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Processing,
        TotalItems = TotalEntities
      });
      List<MemberNotificationSetConstraints> fkeystrlist = new List<MemberNotificationSetConstraints>();
      ForeignKeyData<string> user_reffk = new ForeignKeyData<string>{ KeyValue = _UserID };
      this.UserRefKeys.Add(user_reffk);
      Dictionary<string, MemberNotificationSetConstraints> valididcoll = null;
      if(CurrAvailableCcs != null)
      {
        valididcoll = new Dictionary<string, MemberNotificationSetConstraints>();
        foreach(MemberNotificationSetConstraints cc in CurrAvailableCcs)
          valididcoll.Add(cc.CacheKey, cc);
      }
      ForeignKeyData<string>[] Application_Ref_fks = CurrAvailableCcs == null ? this.Application_RefKeys.ToArray() : Application_RefKeys.Where(d => CurrAvailableCcs.Any(x => x.ApplicationIDWrap.KeyValue == d.KeyValue)).ToArray();
      ForeignKeyData<int>[] MemberNotificationTypeRef_fks = CurrAvailableCcs == null ? this.MemberNotificationTypeRefKeys.ToArray() : MemberNotificationTypeRefKeys.Where(d => CurrAvailableCcs.Any(x => x.TypeIDWrap.KeyValue == d.KeyValue)).ToArray();
      foreach(ForeignKeyData<string> Application_Ref_fk in Application_Ref_fks)
        foreach(ForeignKeyData<int> MemberNotificationTypeRef_fk in MemberNotificationTypeRef_fks)
      {
        MemberNotificationSetConstraints fkeys = new MemberNotificationSetConstraints{
            ApplicationIDWrap = Application_Ref_fk,
            TypeIDWrap = MemberNotificationTypeRef_fk,
            UserIDWrap = user_reffk
          };
        if(valididcoll == null)
        {
          fkeystrlist.Add(fkeys);
          if(fkeystrlist.Count >= this.OpContext.FKSetBlockSize)
          {
            this.HandleConstraintBlock("[[UserRefKeyAvailable]]", fkeystrlist.ToArray());
            fkeystrlist.Clear();
          }
        }
        else
        {
          MemberNotificationSetConstraints fk; 
          if(valididcoll.TryGetValue(fkeys.CacheKey, out fk))
            HandleConstraints("[[UserRefKeyAvailable]]", fk);
        }
      }
      if(valididcoll == null)
      {
        if(fkeystrlist.Count > 0)
        {
          this.HandleConstraintBlock("[[UserRefKeyAvailable]]", fkeystrlist.ToArray());
          fkeystrlist.Clear();
        }
      }
      this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Idle,
        TotalItems = TotalEntities
      });
    }
    

    /// <summary>
    /// The service gets the key groups themselves, so the query carries only the current filter and
    /// no key tokens. Each match points back into fkeyslist by FkeysIndex, and its ItemCount is
    /// copied onto that group before handling. With no matches, an Idle event is sent and nothing
    /// is processed.
    /// </summary>
    private void HandleConstraintBlock(string name, MemberNotificationSetConstraints[] fkeyslist)
    {
      QueryExpresion qexpr = getBaseQueryExpr();
        if(CurrFilter != null && CurrFilter.Count > 0)
            qexpr.FilterTks = CurrFilter;
      ConstraintsPtr[] matches = repo.ConstraintsFindMatches(cntx, _set, fkeyslist, qexpr);
      if(matches.Length == 0)
      {
        OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
          SetType = EntitySetType.MemberNotification,
          ProcState = EntitySetProcState.Idle,
          TotalItems = TotalEntities
        });
        return;
      }
      foreach(ConstraintsPtr ptr in matches)
      {
        MemberNotificationSetConstraints fkeys = fkeyslist[ptr.FkeysIndex];
        fkeys.ItemCount = ptr.ItemCount;
        HandleConstraints(name, fkeys);
      }
    }

    /// <summary>
    /// Picks the load path from the group's ItemCount: with a block size of 50, a group of 120 is
    /// paged and a group of 30 comes from one ConstraintQuery. On the single-query path the whole
    /// count is added to LoadedEntities before iterating. Each item is then normalized and handed
    /// to EntityProc, with BuildDependOns and LoadDelayLoads as callbacks, and counted as
    /// processed.
    /// </summary>
    private void HandleConstraints(string name, MemberNotificationSetConstraints constraints)
    {
            
      IEnumerable<MemberNotification> MemberNotification_enums = null;
            LogConstraintQuery(name, constraints.ItemCount, constraints);
        if(constraints.ItemCount > DataEntityBlockSize)
            MemberNotification_enums = PagedEntityEnum(cntx, constraints, constraints.ItemCount);
        else
        {
            QueryExpresion qexpr = getBaseQueryExpr();
                if(CurrFilter != null && CurrFilter.Count > 0)
                  qexpr.FilterTks = CurrFilter;
            MemberNotification_enums =  repo.ConstraintQuery(cntx, _set, constraints, qexpr);
            // Count() enumerates the result; Debug.Assert runs only in debug builds.
            Diagnostics.Debug.Assert(constraints.ItemCount == MemberNotification_enums.Count());
            LoadedEntities += constraints.ItemCount;
            double doneper = (100.0 * LoadedEntities) / TotalEntities;
            // A drop below the last reported value also sends an event, which covers counts that
            // went down after a reset.
            if(doneper < prev_loadpercent || doneper - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
            {
              OpContext.OnEnumProgress(new EnumProgressEvent(){
                SetType = EntitySetType.MemberNotification,
                IsLoadEvent = true,
                DonePercent = doneper
              });
              prev_loadpercent = doneper;
            }
        }
       foreach(MemberNotification item in MemberNotification_enums)
      {
        
      // Without an entity processor, items are still counted as processed and still checked for
      // schedules.
      if(OpContext.EntityProc != null)
      {
        item.NormalizeValues();
        OpContext.EntityProc.Process(item, (e) =>
        {
          BuildDependOns(e);
        }, (e) =>
        {
          LoadDelayLoads(e);
        });
      }
                ProcessedEntities += 1;
                double doneper = (100.0 * ProcessedEntities) / TotalEntities;
                // Sent on a drop, on a gain above the threshold, or while the loaded count equals
                // the total.
                if(doneper < prev_percent || doneper - prev_percent > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent(){
                        SetType = EntitySetType.MemberNotification,
                        DonePercent = doneper
                    });
                    prev_percent = doneper;
                }
        // Schedules are looked up for every item; only items with at least one schedule make the
        // schedule runner start work for that item ID.
        NotificationTaskScheduleSet schedules = repo.MaterializeNotificationTaskSchedules(cntx, item);
        if(NotificationTaskScheduleEnum.GetEntityCount(schedules) > 0)
          NotificationTaskScheduleEnum.MemberNotificationRefKeyAvailable(item.ID);
      }
    }

    private void LogConstraintQuery(string name, long itemCount, MemberNotificationSetConstraints fkeys)
    {
            // The three key wrappers are joined into the text through their ToString.
            log.Info(name + ", " + itemCount + " found under condition (ApplicationID = " + fkeys.ApplicationIDWrap + ", TypeID = " + fkeys.TypeIDWrap + ", UserID = " + fkeys.UserIDWrap + ")");
    }

    /// <summary>
    /// Stores the current total in set.EntityCount, then reads the constraint groups page by page
    /// with RelationPageSize, following NextPageId until it is null. All groups go into
    /// CurrAvailableCcs, which puts the key-available methods into lookup mode. The value returned
    /// is AllCounts from the first page.
    /// </summary>
    public long GetEntityCount(MemberNotificationSet set)
    {
      set.EntityCount = this.TotalEntities;
      QueryExpresion qexpr = getBaseQueryExpr();
        if(CurrFilter != null && CurrFilter.Count > 0)
            qexpr.FilterTks = CurrFilter;
      MemberNotificationSetConstraintsColl collcntr = repo.QuerySetConstraints(cntx, set, qexpr, this.OpContext.RelationPageSize, null);
      string nextPageId = collcntr.NextPageId;
      if(nextPageId == null)
        this.CurrAvailableCcs = collcntr.AvailableOnes;
      else
      {
        List<MemberNotificationSetConstraints> extlst = new List<MemberNotificationSetConstraints>(collcntr.AvailableOnes);
        while(nextPageId != null)
        {
          MemberNotificationSetConstraintsColl collcntr2 = repo.QuerySetConstraints(cntx, set, qexpr, this.OpContext.RelationPageSize, nextPageId);
          nextPageId = collcntr2.NextPageId;
          extlst.AddRange(collcntr2.AvailableOnes);
        }
        this.CurrAvailableCcs = extlst.ToArray();
      }
      return collcntr.AllCounts;
    }
    
    public void InitSetSummary()
    {
      QueryExpresion qexpr = getBaseQueryExpr();
        if(CurrFilter != null && CurrFilter.Count > 0)
            qexpr.FilterTks = CurrFilter;
      // Set through the property, so the visitor's total changes by the difference from the
      // previous value.
      this.TotalEntities = repo.QueryEntityCount(cntx, _set, qexpr);
    }

    /// <summary>
    /// Items are not processed here; it only announces the set and starts the schedule runner. An
    /// empty set reports 100% for both processing and loading, so listeners see it as finished.
    /// </summary>
    public void StartProcess()
    {
      if(this._StartVisited)
        return;

      this._StartVisited = true;
      if(TotalEntities > 0)
        OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
          SetType = EntitySetType.MemberNotification,
          ProcState = EntitySetProcState.Processing,
          TotalItems = TotalEntities});
      else
      {
        OpContext.OnEnumProgress(new EnumProgressEvent(){
          SetType = EntitySetType.MemberNotification,
          IsLoadEvent = false,
          DonePercent = 100.0
        });
        OpContext.OnEnumProgress(new EnumProgressEvent(){
          SetType = EntitySetType.MemberNotification,
          IsLoadEvent = true,
          DonePercent = 100.0
        });
      }

      NotificationTaskScheduleEnum.InitSetSummary();
      NotificationTaskScheduleEnum.StartProcess();
      OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
        SetType = EntitySetType.MemberNotification,
        ProcState = EntitySetProcState.Idle,
        TotalItems = TotalEntities
      });

    }

    /// <summary>
    /// Done only when every counted item was processed, and Partial otherwise. The counters are
    /// then reset with shared updates turned off, and the proxy is dropped, so InitDependencies
    /// must run again before the next use.
    /// </summary>
    public void SummarizeState()
    {
      if(this.ProcessedEntities == this.TotalEntities)
        OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
          SetType = EntitySetType.MemberNotification,
          ProcState = EntitySetProcState.Done,
          TotalItems = TotalEntities});
      else
        OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){
          SetType = EntitySetType.MemberNotification,
          ProcState = EntitySetProcState.Partial,
          TotalItems = TotalEntities});
      this._updateContextState = false;
      // TotalEntities is kept, so a later InitSetSummary passes only the difference to the
      // visitor.
      this.LoadedEntities = 0L;
      this.ProcessedEntities = 0L;
      prev_percent = 0.0;
      prev_loadpercent = 0.0;
      repo = null;
      _updateContextState = true;
    }

    /// <summary>
    /// Null until GetEntityCount fills it; while null, the key-available methods use batch matching
    /// instead of lookup.
    /// </summary>
    private MemberNotificationSetConstraints[] CurrAvailableCcs = null;
    
    /// <summary>
    /// One logger is shared by all instances and used for the constraint query log lines.
    /// </summary>
    private static ILog log = LogManager.GetLogger(typeof(MemberNotificationRunner));
  }
}
