/*
 * Runs one processing pass over short message attachment entities read from a remote data service,
 * and reports load and processing progress through a shared visitor. InitDependencies binds the
 * call context and visitor and builds the service proxy. InitSetSummary counts the matching
 * entities. ShortMessageRefKeyAvailable is then called with a parent message key; it fetches that
 * key's attachments, normalizes them and hands each one to the visitor's entity processor. The
 * total, loaded and processed counters push every change into the visitor's matching counters.
 * SummarizeState reports Done or Partial and zeroes the local counters without taking anything
 * back from the visitor's counters.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;


namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
  internal class ShortMessageAttachmentRunner: IDataSetRunner
  {
    private static ILog log = LogManager.GetLogger(typeof(ShortMessageAttachmentRunner));
    /// <summary>
    /// Used as the page size for paged fetches. It is also the cut-off in
    /// ShortMessageRefKeyAvailable: a key with more matching items than this is read lazily page by
    /// page, and one with fewer is read in a single query.
    /// </summary>
    private int _dataEntityBlockSize = 50;
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }

        private long _totalEntities = 0;
        public long TotalEntities {
          get { return _totalEntities; }
          // Adds only the difference to the visitor's total, e.g. moving from 0 to 120 adds 120.
          // Unlike the two counters below, it runs even when the value is unchanged, which adds
          // zero.
          private set {
                        if (_updateContextState)
                           OpContext.TotalEntities += value - _totalEntities;
                        _totalEntities = value;
                      }
        }

        private long _loadedEntities = 0;
        public long LoadedEntities 
        {
          get { return _loadedEntities; }
          private set {
                        // Only an actual change is passed on, as the delta between the new and old
                        // value.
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
          private set {
                        if (_processedEntities != value)
                        {
                          if (_updateContextState)
                             OpContext.ProcessedEntities += (value - _processedEntities);
                          _processedEntities = value;
                        }
                      }
        }

        private MembershipPlusVisitor _opContext;
        public MembershipPlusVisitor OpContext {
					get { return _opContext; }
					private set { _opContext = value; }
				}

        /// <summary>
        /// Cleared only while SummarizeState zeroes the local counters, so the reset does not
        /// subtract this runner's counts from the visitor's counters.
        /// </summary>
        private bool _updateContextState = true;
        private ShortMessageAttachmentSet _set = new ShortMessageAttachmentSet();
        /// <summary>
        /// Percentages at which the last load and processing progress events fired. New events are
        /// sent only once progress has moved more than PercentageQuanta past these values.
        /// </summary>
        private double prev_loadpercent = 0.0;
        private double prev_percent = 0.0;
        /// <summary>
        /// Makes StartProcess do its work only once between calls to InitDependencies.
        /// </summary>
        private bool _StartVisited = false;

        private ShortMessageAttachmentSetConstraints[] CurrAvailableCcs = null;

        /// <summary>
        /// The filter tokens live on the visitor rather than in this runner, so every reader of the
        /// visitor sees the same filter.
        /// </summary>
        public List<QToken> CurrFilter {
            get { return OpContext.ShortMessageAttachmentFilter; }
            set { OpContext.ShortMessageAttachmentFilter = value; }
        }

        private double percent_threshold {
            get { return OpContext.PercentageQuanta; }
        }

        public ShortMessageAttachmentRunner()
          : base()
        {
        }

        private ShortMessageAttachmentServiceProxy _repo;
        public ShortMessageAttachmentServiceProxy repo
        {
          get {return _repo;}
          private set { _repo = value; }
        }

        private CallContext _cntx;
        public CallContext cntx
				{
					get {return _cntx;}
          private set { _cntx = value; }
        }

        /// <summary>
        /// Must be called before any other member that uses repo, cntx or OpContext. TotalEntities
        /// is not reset here, and its current value is what the Idle event reports.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
          _updateContextState = true;

          cntx = ccntxt;
          OpContext = visitor;

          BasicHttpBinding binding = OpContext.GetServiceBinding();
          // Trailing slashes are trimmed first, so a base address ending in '/' still yields a
          // single separator before the service path.
          EndpointAddress address = new EndpointAddress(baseAddress.TrimEnd(new char[]{'/'}) + "/Services/DataService/MembershipPlus/ShortMessageAttachmentSet2.svc");

          repo = new ShortMessageAttachmentServiceProxy(binding, address);

          LoadedEntities = 0;
          ProcessedEntities = 0;
          prev_percent = 0.0;
          prev_loadpercent = 0.0;
          _StartVisited = false;

          OpContext.OnEnumStateChanged(
            new EnumProgressStateEvent() 
            { 
              SetType = EntitySetType.ShortMessageAttachment, 
              ProcState = EntitySetProcState.Idle, 
              TotalItems = this.TotalEntities 
            });
        }

        /// <summary>
        /// Orders by ID ascending and starts with an empty filter list. The paging below resumes
        /// after the last item of the previous page, which depends on this fixed order.
        /// </summary>
        private QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion queryExpr = new QueryExpresion();
            queryExpr.OrderTks = new List<QToken>();
            queryExpr.FilterTks = new List<QToken>();
            queryExpr.OrderTks.Add(new QToken() { TkName = "ID" });
            queryExpr.OrderTks.Add(new QToken() { TkName = "asc" });
            
            return queryExpr;
        }
        /// <summary>
        /// A lazy iterator: no remote call is made until the caller starts enumerating. The filter
        /// becomes MessageID == "key", or ( MessageID == "key" ) &amp;&amp; ( current filter tokens
        /// ) when a filter is set. Each block holds up to 10 pages of DataEntityBlockSize items.
        /// </summary>
        private IEnumerable<ShortMessageAttachment> PagedEntityEnum(CallContext cntx, ShortMessageAttachmentSetConstraints constraints, long total)
        {
          QueryExpresion queryExpr = getBaseQueryExpr();
          if (CurrFilter == null || CurrFilter.Count == 0)
          {
              queryExpr.FilterTks.Add(new QToken() { TkName = "MessageID" });
              queryExpr.FilterTks.Add(new QToken() { TkName = "==" });
              queryExpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.MessageIDWrap.KeyValue + "\"" });
          }
          else
          {
              queryExpr.FilterTks.Add(new QToken() { TkName = "(" });
              queryExpr.FilterTks.Add(new QToken() { TkName = "MessageID" });
              queryExpr.FilterTks.Add(new QToken() { TkName = "==" });
              queryExpr.FilterTks.Add(new QToken() { TkName = "\"" + constraints.MessageIDWrap.KeyValue + "\"" });
              queryExpr.FilterTks.Add(new QToken() { TkName = ")" });
              queryExpr.FilterTks.Add(new QToken() { TkName = "&&" });
              queryExpr.FilterTks.Add(new QToken() { TkName = "(" });
              queryExpr.FilterTks.AddRange(CurrFilter);
              queryExpr.FilterTks.Add(new QToken() { TkName = ")" });
          }

          _set.PageSize_ = DataEntityBlockSize;
          _set.PageBlockSize = 10;
          ShortMessageAttachmentPage lastPage = null;
          ShortMessageAttachmentPageBlock block = repo.NextPageBlock(cntx, _set, queryExpr, null);

          while(block != null) 
          { 
            for (int i=0; i<block.Pages.Length; i++)
            {
              ShortMessageAttachmentPage page = block.Pages[i];

              // If the first page of a block has no LastItem, that page is skipped and the loop
              // moves on to the next page.
              if (i == 0 && page.LastItem == null)
                  continue;

              // The last item of the previous page is passed as the point to continue from; for
              // the very first page it is null.
              page.Items = repo.GetPageItems(cntx, _set, queryExpr, (lastPage == null ? null : lastPage.Items[lastPage.Items.Count - 1])).ToList();
              LoadedEntities += page.Items.Count;
              // For example, 30 loaded out of 200 gives 15.0. The event also fires when everything
              // is loaded, so the final 100 percent is always reported.
              double percentDone = (100.0 * LoadedEntities / TotalEntities);
              if ((percentDone - prev_loadpercent) > percent_threshold || (LoadedEntities == TotalEntities))
              {
                OpContext.OnEnumProgress(
                  new EnumProgressEvent() 
                  { 
                    SetType = EntitySetType.ShortMessageAttachment, 
                    IsLoadEvent = true, 
                    DonePercent = percentDone
                  });
                prev_loadpercent = percentDone;
              }

              foreach (ShortMessageAttachment item in page.Items)
              {
                yield return item;
              }

              lastPage = page;
            }

            // The loop ends when a block is flagged as the last one, when the next block is null,
            // or when it has no pages. Otherwise the next block starts after the last item seen.
            if (block.IsLastBlock)
               break;

            block = repo.NextPageBlock(cntx, _set, queryExpr, lastPage.Items[lastPage.Items.Count - 1]);
            if (block == null || block.Pages.Length == 0)
              break;

            Debug.Assert(block.Pages.Length == block.BlockCount);
          }
        }
        /// <summary>
        /// Fetches the parent short message and loads its delayed data. It normalizes the message,
        /// builds its own dependencies through the visitor's short message runner, and marks it as
        /// changed.
        /// </summary>
        internal void BuildDependOns(ShortMessageAttachment item)
        {
        item.ShortMessageRef = repo.MaterializeShortMessageRef(cntx, item);
      	if (item.ShortMessageRef != null)
				{
          OpContext.ShortMessageEnum.LoadDelayLoads(item.ShortMessageRef);
          item.ShortMessageRef.NormalizeValues();
          OpContext.ShortMessageEnum.BuildDependOns(item.ShortMessageRef);
          item.ShortMessageRef.IsEntityChanged = true;
				}
        }
        internal void LoadDelayLoads(ShortMessageAttachment item)
        {
					// The flag ensures MsgData is fetched at most once per item.
					if (!item.IsMsgDataLoaded)
					{
						item.MsgData = repo.LoadEntityMsgData(cntx, item.ID);
						item.IsMsgDataLoaded = true;
					}
		}
		#region Accessors

		/// <summary>
		/// Announces Processing and counts the items under the key together with the current
		/// filter. If there are none, it returns straight away after going back to Idle.
		/// </summary>
		public void ShortMessageRefKeyAvailable(string _MessageID)
          {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.ShortMessageAttachment, ProcState = EntitySetProcState.Processing, TotalItems = this.TotalEntities });
            List<ShortMessageAttachmentSetConstraints> availableCcList = new List<ShortMessageAttachmentSetConstraints>();

			ForeignKeyData<string> fkeyMessageIDWrap = new ForeignKeyData<string>{ KeyValue = _MessageID };
            ShortMessageAttachmentSetConstraints constraints = new ShortMessageAttachmentSetConstraints { MessageIDWrap = fkeyMessageIDWrap };

            QueryExpresion queryExpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                queryExpr.FilterTks = CurrFilter;

            long itemCount = repo.ConstraintQueryEntityCount(cntx, this._set, constraints, queryExpr);
            if (itemCount == 0)
            {
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.ShortMessageAttachment, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
                return;
            }

            LogConstraintQuery("[[ShortMessageRefKeyAvailable]]", itemCount, constraints);

            IEnumerable<ShortMessageAttachment> addSet;
            // Above the block size, items are loaded lazily, so loading progress and processing
            // progress interleave while they are enumerated. Otherwise one query fetches them all
            // and the loaded count is updated before any item is processed.
            if (itemCount > DataEntityBlockSize)
            	addSet = this.PagedEntityEnum(cntx, constraints, itemCount);
            else
			{
	              addSet = repo.ConstraintQuery(cntx, this._set, constraints, queryExpr);
                  Debug.Assert(itemCount == addSet.Count());
                  LoadedEntities += itemCount;
                  double percentDone = (100.0 * LoadedEntities / TotalEntities);
                  // Unlike the paged path, this also fires when the percentage has dropped below
                  // the last reported value, for example after the counters were reset.
                  if (percentDone < prev_loadpercent || (percentDone - prev_loadpercent) > percent_threshold || (LoadedEntities == TotalEntities))
                  {
                    OpContext.OnEnumProgress(
                      new EnumProgressEvent() 
                      { 
                        SetType = EntitySetType.ShortMessageAttachment, 
                        IsLoadEvent = true, 
                        DonePercent = percentDone 
                      });
                    prev_loadpercent = percentDone;
                  }
			}

            foreach (ShortMessageAttachment item in addSet)
            {
                // Without an entity processor an item is neither normalized nor processed, but it
                // still counts as processed. The two callbacks build the item's dependencies and
                // load its delayed data.
                if (OpContext.EntityProc != null)
                {
				  item.NormalizeValues();
                  OpContext.EntityProc.Process(item,
	                e => { 
		  			          BuildDependOns(e);
			               	}, e => { 
			                  LoadDelayLoads(e);
		                    }
	                );
                }
                ProcessedEntities++;
                double percentDone = (100.0 * ProcessedEntities / TotalEntities);
                // The final trigger compares LoadedEntities, not ProcessedEntities, with the
                // total.
                if (percentDone < prev_percent || (percentDone - prev_percent) > percent_threshold || (LoadedEntities == TotalEntities))
                {
                  OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.ShortMessageAttachment, DonePercent = percentDone });
                  prev_percent = percentDone;
                }
            }
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.ShortMessageAttachment, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
        }

          private void LogConstraintQuery(string name, long itemCount, ShortMessageAttachmentSetConstraints fkeys)
          {
        	log.Info(name + ", " + itemCount + " found under condition (MessageID = " + fkeys.MessageIDWrap + ")");
          }

          /// <summary>
          /// Copies the runner's total into the given set and returns 1.
          /// </summary>
          public long GetEntityCount(ShortMessageAttachmentSet set)
          {
            set.EntityCount = TotalEntities;
            return 1;
          }
        #endregion

        /// <summary>
        /// Counts only with the current filter, with no MessageID constraint. Setting TotalEntities
        /// passes the count on to the visitor.
        /// </summary>
        public void InitSetSummary()
        {
            QueryExpresion queryExpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
                queryExpr.FilterTks = CurrFilter;

            TotalEntities = repo.QueryEntityCount(cntx, _set, queryExpr);
        }

        public void StartProcess()
        {
            if (_StartVisited)
                return;

            _StartVisited = true;

            // With no entities at all, both processing and loading are reported as 100 percent
            // done, so listeners still see the set complete. Both branches then end with Idle.
            if (this.TotalEntities > 0)
                  OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.ShortMessageAttachment, ProcState = EntitySetProcState.Processing, TotalItems = this.TotalEntities });
            else
                  {
                    OpContext.OnEnumProgress(
                      new EnumProgressEvent() 
                      { 
                        SetType = EntitySetType.ShortMessageAttachment, 
                        IsLoadEvent = false, 
                        DonePercent = 100.0 
                      });
                    OpContext.OnEnumProgress(
                      new EnumProgressEvent() 
                      { 
                        SetType = EntitySetType.ShortMessageAttachment, 
                        IsLoadEvent = true, 
                        DonePercent = 100.0
                      });
                  }

          OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.ShortMessageAttachment, ProcState = EntitySetProcState.Idle, TotalItems = this.TotalEntities });
        }

        /// <summary>
        /// Reports Done only when the processed count equals the total; otherwise it reports
        /// Partial. Setting repo to null means InitDependencies must be called again before the
        /// runner is reused.
        /// </summary>
        public void SummarizeState()
        {
          if (ProcessedEntities == TotalEntities)
              OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.ShortMessageAttachment, ProcState = EntitySetProcState.Done, TotalItems = this.TotalEntities });
          else
              OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = EntitySetType.ShortMessageAttachment, ProcState = EntitySetProcState.Partial, TotalItems = this.TotalEntities });

          _updateContextState = false;
          LoadedEntities = 0;
          ProcessedEntities = 0;
          prev_percent = 0.0;
          prev_loadpercent = 0.0;
          repo = null;
          _updateContextState = true;
        }

  }
}
