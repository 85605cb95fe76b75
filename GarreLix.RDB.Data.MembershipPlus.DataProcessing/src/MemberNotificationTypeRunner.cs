/*
 * Walks the MemberNotificationType entity set through a remote data service, reports load and
 * processing progress to a shared visitor context, and passes each entity to the context's
 * processor. InitDependencies must run first: it binds the context, builds the service proxy and
 * initialises the dependent MemberNotificationEnum runner. InitSetSummary then sets TotalEntities
 * from a filtered count, StartProcess reads and processes the entities, and SummarizeState reports
 * the outcome and clears the per-run counters. Entities are read either by one query or, above
 * DataEntityBlockSize, by a lazily enumerated sequence of pages, so fetching and processing
 * interleave. Counter changes are pushed to the context as deltas, and for each entity that has
 * member notifications its ID is passed to the dependent runner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;



using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;



namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{

    internal class MemberNotificationTypeRunner : IDataSetRunner
    {
        /// <summary>
        /// Items per page requested from the service. It is also the threshold above which
        /// StartProcess reads in pages: with the default 50, 120 matching entities are paged and 30
        /// are read in one query.
        /// </summary>
        private int _dataEntityBlockSize = 50;
        private long _totalEntities = 0;
        private long _loadedEntities = 0;
        private long _processedEntities = 0;

        /// <summary>
        /// When false, the counter setters change only the local fields. SummarizeState clears it
        /// while zeroing the counters, so the reset is not subtracted from the context totals.
        /// </summary>
        private bool _updateContextState = true;
        private MemberNotificationTypeSet _set = new MemberNotificationTypeSet();
        /// <summary>
        /// Last reported load and processing percentages. A new progress event is raised only once
        /// the change exceeds the context's PercentageQuanta.
        /// </summary>
        private double prev_loadpercent = 0;
        private double prev_percent = 0;
        /// <summary>
        /// Set by the first StartProcess after InitDependencies, so any further call returns at
        /// once.
        /// </summary>
        private bool _StartVisited = false;

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(MemberNotificationTypeRunner));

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
        public long TotalEntities 
        {
            get
            {
                return _totalEntities;
            }
            private set
            {
                // Adds the change rather than the new value to OpContext.TotalEntities, so moving
                // from 40 to 70 adds 30. Unlike the other counters it also forwards an unchanged
                // value, which adds zero.
                if(_updateContextState)
                  OpContext.TotalEntities += (value-_totalEntities);
                _totalEntities = value;
            }
        }
        public long LoadedEntities 
        {
            get
            {
                return _loadedEntities;
            }
            private set
            {
                // Equal values skip the update; otherwise the delta is forwarded. Going from 40 to
                // 90 adds 50 to the context's loaded count, and zeroing from 90 subtracts 90
                // unless _updateContextState is false.
                if (_loadedEntities != value)
                {
                    if(_updateContextState)
                       OpContext.LoadedEntities += (value - _loadedEntities);
                    _loadedEntities = value;
                }
            }
        }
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
                    if(_updateContextState)
                       OpContext.ProcessedEntities += (value - _processedEntities);
                    _processedEntities = value;
                }
            }
        }
        public MembershipPlusVisitor OpContext 
        {
            get;
            private set;
        }
        /// <summary>
        /// The filter tokens live on the shared context, not on this runner, so setting them
        /// changes what every later count and read of this set uses.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get
            {
                return OpContext.MemberNotificationTypeFilter;
            }
            set
            {
                OpContext.MemberNotificationTypeFilter = value;
            }
        }
        public MemberNotificationTypeServiceProxy repo
        {
            get;
            private set;
        }
        public CallContext cntx 
        {
            get;
            private set;
        }
        private double percent_threshold 
        {
            get
            {
                return OpContext.PercentageQuanta;
            }
        }
        
        public MemberNotificationRunner MemberNotificationEnum 
        {
            get 
            {
                return OpContext.MemberNotificationEnum;
            }
        }

        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress) 
        {
            _updateContextState = true;
            this.cntx = ccntxt;
            this.OpContext = visitor;
            
            var mnt_binding = OpContext.GetServiceBinding();
            // Trailing slashes are trimmed from the base address so that appending the service
            // path, which starts with '/', does not produce a double slash.
            var mnt_epoint = new System.ServiceModel.EndpointAddress(baseAddress.TrimEnd(new char[] { '/' }) + "/Services/DataService/MembershipPlus/MemberNotificationTypeSet2.svc");
            repo = new MemberNotificationTypeServiceProxy(mnt_binding, mnt_epoint);

            // With _updateContextState true, zeroing here subtracts any counts left from an
            // earlier run from the context totals. TotalEntities is not reset, so the Idle event
            // below reports the last counted total.
            LoadedEntities = 0;
            ProcessedEntities = 0;

            prev_percent = 0;
            prev_loadpercent = 0;

            _StartVisited = false;

            // The dependent runner is bound to the same call context, visitor and address, because
            // StartProcess drives it.
            MemberNotificationEnum.InitDependencies(ccntxt, visitor, baseAddress);

            this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                                                {
                                                    SetType = EntitySetType.MemberNotificationType,
                                                    ProcState = EntitySetProcState.Idle,
                                                    TotalItems = TotalEntities
                                                });
        }

        /// <summary>
        /// Each call returns fresh token lists ordered by ID ascending, so callers can append
        /// filter tokens without sharing a list. PagedEntityEnum relies on this order when it
        /// passes a page's last item as the start of the next read.
        /// </summary>
        private QueryExpresion getBaseQueryExpr() 
        {
            var baseQueryExpr = new QueryExpresion();
            baseQueryExpr.OrderTks = new List<QToken>();
            baseQueryExpr.FilterTks = new List<QToken>();
            baseQueryExpr.OrderTks.Add(new QToken { TkName = "ID" });
            baseQueryExpr.OrderTks.Add(new QToken { TkName = "asc" });
            return baseQueryExpr;
        }

        /// <summary>
        /// Iterator: nothing is fetched until enumeration begins. Each page is requested only after
        /// the previous page's items have been yielded, so StartProcess processes items between
        /// service calls.
        /// </summary>
        private IEnumerable<MemberNotificationType> PagedEntityEnum(CallContext cntx, long total) 
        {
            var baseQueryExpr = getBaseQueryExpr();
            if (CurrFilter == null || CurrFilter.Count == 0)
            {
                //do nothing
            }
            else
            {
                baseQueryExpr.FilterTks.AddRange(CurrFilter);
            }

            this._set.PageSize_ = DataEntityBlockSize;
            this._set.PageBlockSize = 10; //Pages per Service call at most
            
            MemberNotificationTypePage prevPage = null;
            // The first block is requested with a null start item. Each later block starts after
            // the last item of the last page read.
            var currBlock = repo.NextPageBlock(cntx, this._set, baseQueryExpr, null);
            while(currBlock != null) 
            {
                for(int i=0; i<currBlock.Pages.Length;++i) 
                {
                    var page = currBlock.Pages[i];
                    // A first page with no LastItem is skipped without fetching and is not kept as
                    // prevPage.
                    if (i == 0 && page.LastItem == null)
                        continue;
                    // Items are fetched after the previous page's last item, or from the start
                    // when no page has been read yet. With 50 items per page and 10 pages per
                    // block, one block call covers up to 500 items.
                    page.Items = repo.GetPageItems(cntx, this._set, baseQueryExpr, prevPage == null? null : prevPage.Items[(prevPage.Items.Count -1)]).ToList();
                    LoadedEntities += page.Items.Count;
                    // Example: with a threshold of 5 and a previous value of 10%, loading 32 of
                    // 200 gives 16%, a rise of 6 points, so an event is raised and 16 becomes the
                    // new baseline. Reaching the total always raises an event.
                    var loadpercent = (100.0 * LoadedEntities / TotalEntities);
                    if ((loadpercent - prev_loadpercent) > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent
                                                    {
                                                        SetType = EntitySetType.MemberNotificationType,
                                                        IsLoadEvent = true,
                                                        DonePercent = loadpercent
                                                    });
                        prev_loadpercent = loadpercent;
                    }
                    foreach (var item in page.Items)
                    {
                        yield return item;
                    }
                    prevPage = page;
                }
                // Stops at the block flagged as last, or when the next call returns no block or a
                // block with no pages.
                if (currBlock.IsLastBlock)
                    break;
               currBlock = repo.NextPageBlock(cntx, this._set, baseQueryExpr, prevPage.Items[(prevPage.Items.Count -1)]);
               if (currBlock == null || currBlock.Pages.Length == 0)
                   break;
               // Checked only in debug builds; release builds continue regardless.
               System.Diagnostics.Debug.Assert(currBlock.Pages.Length == currBlock.BlockCount);
            }
        }

        internal void BuildDependOns( MemberNotificationType item) 
        {
            //nothing to do
        }

        /// <summary>
        /// Counts matching entities with the current filter and sets TotalEntities, which forwards
        /// the difference to the context. It needs repo and cntx, so it must run after
        /// InitDependencies.
        /// </summary>
        public void InitSetSummary() 
        {
            QueryExpresion qExpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
               qExpr.FilterTks = CurrFilter;
            this.TotalEntities = this.repo.QueryEntityCount(this.cntx, this._set, qExpr);
        }

        public void StartProcess() 
        {
            // A second call after the same InitDependencies returns here without raising events or
            // reading anything.
            if (_StartVisited)
                return;

            _StartVisited = true;
            // With nothing counted, both load and processing are reported at 100% at once, so
            // listeners see the set as complete.
            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                {
                    SetType = EntitySetType.MemberNotificationType,
                    ProcState = EntitySetProcState.Processing,
                    TotalItems = TotalEntities
                });
            else 
            {
                OpContext.OnEnumProgress(new EnumProgressEvent 
                                        {
                                            SetType = EntitySetType.MemberNotificationType,
                                            IsLoadEvent = false,
                                            DonePercent = 100.0
                                        });
                OpContext.OnEnumProgress(new EnumProgressEvent 
                                        {
                                            SetType = EntitySetType.MemberNotificationType,
                                            IsLoadEvent = true,
                                            DonePercent = 100.0
                                        });
            }       

            // The dependent runner is summarised and started before this set's own entities are
            // read or processed.
            MemberNotificationEnum.InitSetSummary();
            MemberNotificationEnum.StartProcess();

            // Counted and read with the current filter, as TotalEntities is in InitSetSummary.
            QueryExpresion qExpr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0)
               qExpr.FilterTks.AddRange(CurrFilter);
            // The count is repeated here and can differ from TotalEntities if the data changed
            // since InitSetSummary. TotalEntities stays the base for the percentages.
            long total = repo.QueryEntityCount(cntx, this._set, qExpr);
            log.Info("[[StartProcess]] Root entities of type <<MemberNotificationType>>, " + total + " found ...");
            // With no matching entities the state returns to Idle and nothing is loaded.
            if (total == 0) 
            {
                this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                                                {
                                                    SetType = EntitySetType.MemberNotificationType,
                                                    ProcState = EntitySetProcState.Idle,
                                                    TotalItems = TotalEntities
                                                });
                return; 
            }

            IEnumerable<MemberNotificationType> source;
            if (total > DataEntityBlockSize)
                source = PagedEntityEnum(cntx, total);
            else 
            {
                source = repo.QueryDatabase(cntx, _set, qExpr);
                // In the single-query path the whole count is recorded as loaded before any item
                // is enumerated.
                LoadedEntities += total;
                var loadpercent = (100.0 * LoadedEntities / TotalEntities);
                // Unlike the paged path, a fall below the last reported percentage also raises an
                // event.
                if (loadpercent < prev_loadpercent || (loadpercent - prev_loadpercent) > percent_threshold || LoadedEntities == TotalEntities)
                {
                    OpContext.OnEnumProgress(new EnumProgressEvent
                                                {
                                                    SetType = EntitySetType.MemberNotificationType,
                                                    IsLoadEvent = true,
                                                    DonePercent = loadpercent
                                                });
                    prev_loadpercent = loadpercent;
                }
            }
            {
                foreach (var item in source)
                {
                    // Without a processor the item is still counted and its notifications are
                    // still checked, but it is neither normalised nor processed.
                    if (OpContext.EntityProc != null)
                    {
                        item.NormalizeValues();
                        // The callback passed to Process does nothing.
                        OpContext.EntityProc.Process(item, (e) => { });
                    }
                    ProcessedEntities++;
                    var percent = (100.0 * ProcessedEntities / TotalEntities);
                    // Once LoadedEntities equals TotalEntities this condition holds for every
                    // item, so each processed item then raises an event. In the single-query path,
                    // when total equals TotalEntities and loading started at zero, that holds from
                    // the first item.
                    if (percent < prev_percent || (percent - prev_percent) > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent
                                                    {
                                                        SetType = EntitySetType.MemberNotificationType,
                                                        DonePercent = percent
                                                    });
                        prev_percent = percent;
                    }

                    //...for associations, get set and loop with the set delegate 
                    var notifications = repo.MaterializeMemberNotifications(cntx, item);
                    // The item's ID is handed to the dependent runner only when it counts more
                    // than zero notifications for this item.
                    if (MemberNotificationEnum.GetEntityCount(notifications) > 0)
                        MemberNotificationEnum.MemberNotificationTypeRefKeyAvailable(item.ID);
                }

                // Idle marks the end of reading; SummarizeState later decides between Done and
                // Partial.
                this.OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                                                    {
                                                        SetType = EntitySetType.MemberNotificationType,
                                                        ProcState = EntitySetProcState.Idle,
                                                        TotalItems = TotalEntities
                                                    });
            }
        }

        public void SummarizeState() 
        {
            // Done is reported only when every counted entity was processed; any shortfall,
            // including the filtered count differing from the processed one, is reported as Partial.
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                                                {
                                                    SetType = EntitySetType.MemberNotificationType,
                                                    ProcState = EntitySetProcState.Done,
                                                    TotalItems = TotalEntities
                                                });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent
                                                {
                                                    SetType = EntitySetType.MemberNotificationType,
                                                    ProcState = EntitySetProcState.Partial,
                                                    TotalItems = TotalEntities
                                                });

            // Counters are zeroed with context updates switched off, so the context keeps the
            // totals this run added.
            this._updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;

            prev_percent = 0;
            prev_loadpercent = 0;
            // Dropping repo means InitDependencies must run again before another count or read.
            repo = null;
            this._updateContextState = true;
        }
    }
}
