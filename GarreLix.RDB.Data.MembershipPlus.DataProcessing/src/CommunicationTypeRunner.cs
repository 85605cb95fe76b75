/*
 * Enumerates CommunicationType entities from a remote data service through a proxy, hands each one
 * to the visitor's entity processor, and reports load and processing progress to the shared
 * MembershipPlusVisitor held in OpContext. The expected call order is InitDependencies, then
 * InitSetSummary, then StartProcess, then SummarizeState. Local counters are mirrored into the
 * visitor's aggregate totals as deltas. Sets larger than one block are read lazily by
 * PagedEntityEnum, which pages by ascending ID and uses the last item of each page as the seek
 * point for the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using GarreLix.RDB.Data.MembershipPlus;
using System.Diagnostics;   
namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    internal class CommunicationTypeRunner : IDataSetRunner  
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(CommunicationTypeRunner));

        /// <summary>
        /// When false, the counter setters change only the local values and leave the OpContext
        /// totals untouched; SummarizeState uses this to reset without subtracting from the
        /// aggregate.
        /// </summary>
        bool _updateContextState = true;

        //identify current entity set
        CommunicationTypeSet _set = new CommunicationTypeSet();

        #region Data Processing Params
        int _dataEntityBlockSize = 50;
        public int DataEntityBlockSize
        {
            get { return _dataEntityBlockSize; }
            set { _dataEntityBlockSize = value; }
        }
       
        long _totalEntities = 0; //summary cache
        public long TotalEntities
        {
            get { return _totalEntities; }
            // Unlike the two setters below, this applies the delta even when the value is
            // unchanged, which is then zero. For example, going from 0 to 120 adds 120 to
            // OpContext.TotalEntities, and a later set to 100 subtracts 20.
            private set { if (_updateContextState) OpContext.TotalEntities += (value - _totalEntities); _totalEntities = value; }
        }

        long _loadedEntities = 0;
        public long LoadedEntities //cached entity state
        {
            get { return _loadedEntities; }
            private set { if (_loadedEntities != value) {if (_updateContextState) OpContext.LoadedEntities += (value - _loadedEntities); _loadedEntities = value;} }
        }

        long _processedEntities = 0;
        public long ProcessedEntities //cached entity state
        {
            get { return _processedEntities; }
            private set { if (_processedEntities != value) { if (_updateContextState) OpContext.ProcessedEntities += (value - _processedEntities); _processedEntities = value; } }
        }

        /// <summary>
        /// These hold the percentages at which the last load and process events were raised, so
        /// that events are throttled to steps larger than PercentageQuanta.
        /// </summary>
        double prev_loadpercent = 0;
        double prev_percent = 0;

        /// <summary>
        /// Paging depends on this stable ascending ID order, because the last item of a page serves
        /// as the seek key. FilterTks starts empty and callers add the current filter.
        /// </summary>
        QueryExpresion getBaseQueryExpr()
        {
            QueryExpresion expr = new QueryExpresion();
            expr.OrderTks = new List<QToken>();
            expr.FilterTks = new List<QToken>();
            expr.OrderTks.Add(new QToken() { TkName = "ID" });
            expr.OrderTks.Add(new QToken() { TkName = "asc" });
            return expr;
        }
        /// <summary>
        /// This is an iterator, so nothing is fetched until enumeration begins. It requests blocks
        /// of up to 10 pages of DataEntityBlockSize items, fetches each page's items seeded by the
        /// last item of the previous page (null for the first), and yields them in order.
        /// </summary>
        IEnumerable<CommunicationType> PagedEntityEnum(CallContext cntx, long total)
        {
            QueryExpresion expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0) expr.FilterTks.AddRange(CurrFilter);

            _set.PageSize_ = DataEntityBlockSize;
            _set.PageBlockSize = 10;
            CommunicationTypePage lastPage = null;
            CommunicationTypePageBlock block = repo.NextPageBlock(cntx, _set, expr, null);
            while (true)
            {
                for (int i = 0; i < block.Pages.Length; i++)
                {
                    var page = block.Pages[i];
                    // A seek can return an empty leading page in a block; it is skipped so that
                    // lastPage always has at least one item for the next seek.
                    if (i == 0 && page.LastItem == null) continue; //skip if empty page from seek operation
                    page.Items = repo.GetPageItems(cntx, _set, expr, lastPage == null ? null : lastPage.Items[lastPage.Items.Count - 1]).ToList();
                    LoadedEntities += page.Items.Count;
                    // For example, 50 loaded of 200 gives 25.0. An event fires when this exceeds
                    // the last reported value by more than the quanta, or when loading reaches the
                    // total.
                    double percent = 100.0 * LoadedEntities / TotalEntities;
                    if (percent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }
                    foreach (var entity in page.Items)
                    {
                        yield return entity;
                    }
                    lastPage = page;
                }
                if (block.IsLastBlock) break;
                // The next block starts after the last item already yielded. A null or empty block
                // ends the enumeration even if IsLastBlock was never set.
                block = repo.NextPageBlock(cntx, _set, expr, lastPage.Items[lastPage.Items.Count - 1]);
                if (block == null || block.Pages.Length == 0) break;
                Debug.Assert(block.Pages.Length == block.BlockCount);
            }
        }
        #endregion

        private double percent_threshold
        {
            get { return OpContext.PercentageQuanta; }
        }
        #region Predefined Reference Sets
        //predefined sets
                                
        public CommunicationRunner CommunicationEnum
        {
            get { return OpContext.CommunicationEnum; }
        }
        
        #endregion

        public MembershipPlusVisitor OpContext { get; private set; }
        /// <summary>
        /// The filter lives on the visitor, so every holder of the same visitor reads and writes
        /// one shared list.
        /// </summary>
        public List<QToken> CurrFilter
        {
            get { return OpContext.CommunicationTypeFilter; }
            set { OpContext.CommunicationTypeFilter = value; }
        }
        bool _StartVisited = false;
        /// <summary>
        /// This must run before any other member, since it sets cntx, OpContext and repo. Trailing
        /// slashes are trimmed from baseAddress so exactly one separator precedes the fixed service
        /// path.
        /// </summary>
        public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
        {
            _updateContextState = true;
            cntx = ccntxt;           
            OpContext = visitor;

            var binding = OpContext.GetServiceBinding();
            var endpoint = new EndpointAddress(baseAddress.TrimEnd('/') + "/Services/DataService/MembershipPlus/CommunicationTypeSet2.svc");
            repo = new CommunicationTypeServiceProxy(binding, endpoint);

            // With _updateContextState true, these resets subtract the previous counts from the
            // visitor totals. TotalEntities is not reset, and the Idle event reports its existing
            // value.
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            _StartVisited = false;

            CommunicationEnum.InitDependencies(ccntxt, visitor, baseAddress);

            OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
        }
        /// <summary>
        /// Created in InitDependencies and set to null by SummarizeState, so InitDependencies must
        /// run again before the runner is reused.
        /// </summary>
        public CommunicationTypeServiceProxy repo { get; private set; }
        public void InitSetSummary()
        {          
            //summarize membershipPlus
            QueryExpresion expr = getBaseQueryExpr();
            // This assigns the shared filter list itself instead of appending to the empty list.
            if (CurrFilter != null && CurrFilter.Count > 0) expr.FilterTks = CurrFilter;
            TotalEntities = repo.QueryEntityCount(cntx, _set, expr);            
        }
        
        public CallContext cntx { get; private set; }

        public void StartProcess()
        {
            // Repeated calls do nothing until InitDependencies clears the flag.
            if (_StartVisited) return;
            _StartVisited = true;

            if (TotalEntities > 0)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, ProcState = EntitySetProcState.Processing, TotalItems = TotalEntities });
            else
            {
                // An empty set raises both a process event and a load event at 100%, so listeners
                // see completion without any items.
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, IsLoadEvent = false, DonePercent = 100.0 });
                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, IsLoadEvent = true, DonePercent = 100.0 }); //no events 
            }

            // The communication runner is summarized and started before this set is enumerated, so
            // the reference-key calls below go to a runner that has already started.
            CommunicationEnum.InitSetSummary();
            CommunicationEnum.StartProcess();
            //enum and store incrementally
            QueryExpresion expr = getBaseQueryExpr();
            if (CurrFilter != null && CurrFilter.Count > 0) expr.FilterTks.AddRange(CurrFilter);

            //load main enum
            long cntRoot = repo.QueryEntityCount(cntx, _set, expr);
            log.Info("[[StartProcess]] Root entities of type <<CommunicationType>>, " + cntRoot.ToString() + " found ...");
            // The count is queried again here with the same expression; a zero result reports Idle
            // and skips enumeration.
            if (cntRoot == 0) OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
            else
            {
                IEnumerable<CommunicationType> rootEnum;
                // With a block size of 50, a count of 30 is read in one QueryDatabase call and all
                // 30 are added to LoadedEntities at once. A count of 80 is paged, and loads are
                // counted per page.
                if (cntRoot > DataEntityBlockSize)
                    rootEnum = PagedEntityEnum(cntx, cntRoot);
                else
                {
                    rootEnum = repo.QueryDatabase(cntx, _set, expr);
                    LoadedEntities += cntRoot;
                    double percent = 100.0 * LoadedEntities / TotalEntities;
                    // A drop below the last reported value also raises an event, for example after
                    // the totals change between runs.
                    if (percent < prev_loadpercent || percent - prev_loadpercent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, IsLoadEvent = true, DonePercent = percent });
                        prev_loadpercent = percent;
                    }
                }
                
                foreach (CommunicationType item in rootEnum)
                {
                    //allow internal logic extend class
                    if (OpContext.EntityProc != null)
                    {
                        item.NormalizeValues();
                        // Values are normalized before the item is handed to the processor; the
                        // callback passed here does nothing.
                        OpContext.EntityProc.Process(item, e =>
                        {
                        });
                    }
                    ProcessedEntities++;
                    // For example, 10 processed of 200 gives 5.0.
                    double percent = 100.0 * ProcessedEntities / TotalEntities;
                    if (percent < prev_percent || percent - prev_percent > percent_threshold || LoadedEntities == TotalEntities)
                    {
                        OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, DonePercent = percent });
                        prev_percent = percent;
                    }
                    // If any Communication entities reference this type, its ID is passed to the
                    // communication runner.
                    var communications = repo.MaterializeCommunications(cntx, item);
                    if (CommunicationEnum.GetEntityCount(communications) > 0) CommunicationEnum.CommunicationTypeRefKeyAvailable(item.ID);
                }

                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, ProcState = EntitySetProcState.Idle, TotalItems = TotalEntities });
            }
        }
        /// <summary>
        /// Reports Done only when every counted entity was processed, and Partial otherwise. The
        /// reset then runs with context updates off, so the visitor's aggregate counts keep what
        /// this run contributed.
        /// </summary>
        public void SummarizeState()
        {
            if (ProcessedEntities == TotalEntities)
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, ProcState = EntitySetProcState.Done, TotalItems = TotalEntities });
            else
                OpContext.OnEnumStateChanged(new EnumProgressStateEvent() { SetType = GarreLix.RDB.Data.MembershipPlus.EntitySetType.CommunicationType, ProcState = EntitySetProcState.Partial, TotalItems = TotalEntities }); 

            //clean up membershipPlus            
            _updateContextState = false;
            LoadedEntities = 0;
            ProcessedEntities = 0;
            prev_percent = 0;
            prev_loadpercent = 0;
            repo = null;            
            _updateContextState = true;
        }

        internal void BuildDependOns(CommunicationType item)
        {
        }

    }
}
