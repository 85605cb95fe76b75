#define SEARCHINDEXING

#define OCBULKSAVE_V3
#define OCBULKFETCH_V3

#define DEBUG

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;
using log4net;
using LogManager = log4net.LogManager;
using Lucene.Net;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{



using RDB = GarreLix.RDB.Data.MembershipPlus;
using ENT = GarreLix.RDB.Data.MembershipPlus;


internal class UserGroupTypeRunner : IDataSetRunner
{
    private int _dataEntityBlockSize = 50;
    public int DataEntityBlockSize {
		get { return _dataEntityBlockSize; }
		set { _dataEntityBlockSize = value; }
	}

    private static ILog log = LogManager.GetLogger(typeof(UserGroupTypeRunner)) ;
    private long _totalEntities = 0;
    public  long TotalEntities { 
		get { return _totalEntities; }
		private set { if (_updateContextState) OpContext.TotalEntities += (value - _totalEntities) ; _totalEntities = value ; } 
	}

    private long _loadedEntities = 0;
    public  long LoadedEntities {
		get { return _loadedEntities; }
		private set { 
			if (_loadedEntities != value) {
				if (_updateContextState) OpContext.LoadedEntities += value - _loadedEntities; 
				_loadedEntities = value ; 
			} 
		}
	}

    private long _processedEntities = 0;
    public  long ProcessedEntities {
		get { return _processedEntities; }
		private set { 
			if (_processedEntities != value) {
				if (_updateContextState) OpContext.ProcessedEntities += (value - _processedEntities) ; 
				_processedEntities = value ; 
			} 
		} 
	}
    
    private MembershipPlusVisitor _opContext;
    public  MembershipPlusVisitor OpContext {
        get { return _opContext;  }
        private set { _opContext = value; }
    }
    
    public  List<QToken> CurrFilter {
		get { return OpContext.UserGroupTypeFilter ; }
		set { OpContext.UserGroupTypeFilter = value ; }
	}
    private bool _updateContextState = true ;

    
    private UserGroupTypeServiceProxy _repo;
    public  UserGroupTypeServiceProxy repo {
        get { return _repo;  }
        private set { _repo = value; }
    }
    
    private CallContext _cntx;
    public CallContext cntx {
        get { return _cntx;  }
        private set { _cntx = value; }
    }
    
	private double percent_threshold { get { return OpContext.PercentageQuanta; } }
    private UserGroupTypeSet _set = new UserGroupTypeSet();
    private double prev_loadpercent = 0;
    private double prev_percent = 0;
    
    public UserGroupRunner UserGroupEnum { get { return OpContext.UserGroupEnum; } }
    
    public void InitDependencies(CallContext ccntxt, MembershipPlusVisitor visitor, string baseAddress)
	{
        _updateContextState = true ;
    	cntx = ccntxt;
    	OpContext = visitor ;
		BasicHttpBinding binding = OpContext.GetServiceBinding();

		EndpointAddress address = new EndpointAddress(
		  baseAddress.TrimEnd('/') + @"/" + "Services/DataService/MembershipPlus/UserGroupTypeSet2.svc");

		repo =  new UserGroupTypeServiceProxy(binding, address);
    		
    	LoadedEntities = ProcessedEntities = 0 ;
    	prev_percent = 0 ; prev_loadpercent = 0 ;

        _StartVisited = false;
		UserGroupEnum.InitDependencies(ccntxt, visitor, baseAddress);

		OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){ 
					SetType = EntitySetType.UserGroupType,
					ProcState = EntitySetProcState.Idle,
					TotalItems = TotalEntities});
    }
    

    private QueryExpresion getBaseQueryExpr()
    {
		QueryExpresion qex = new QueryExpresion () ;
		qex.OrderTks = new List<QToken>() {
			new QToken(){ TkName = "ID" } , new QToken(){ TkName = "asc" } } ;
		qex.FilterTks = new List<QToken>() ;

		return qex;
	}
    
    private IEnumerable<UserGroupType> PagedEntityEnum(CallContext cntx, long total)
    {
    	QueryExpresion baseqex = getBaseQueryExpr();
    	
		if ((CurrFilter != null) && (CurrFilter.Count > 0)) baseqex.FilterTks.AddRange(CurrFilter) ;
		
    	_set.PageSize_ = DataEntityBlockSize ;
    	_set.PageBlockSize = 10;
    	UserGroupTypePage prev_page=null;

    	UserGroupTypePageBlock pgBlk = repo.NextPageBlock(cntx, _set, baseqex, default(UserGroupType));
    	while (pgBlk != null)
    	{
        	for (int k = 0; k < pgBlk.Pages.Length; k ++)
        	{
			     UserGroupTypePage page = pgBlk.Pages[k];

			     if ((k == 0) && (page.LastItem == null))
			         continue;

                 page.Items = repo.GetPageItems(cntx, _set, baseqex, prev_page == null ? default(UserGroupType) : prev_page.Items[prev_page.Items.Count - 1]).ToList();

                 LoadedEntities += page.Items.Count;
                 double percent = (100.0 * LoadedEntities) / TotalEntities;
                 if ((percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
                 {
                    OpContext.OnEnumProgress(new EnumProgressEvent() 
					{ SetType = EntitySetType.UserGroupType,
					 IsLoadEvent = true,
					DonePercent = percent } ) ;

                    prev_loadpercent = percent;
                 }
 
                 foreach (var item in page.Items)
                 {
                      yield return item;
                 }
     		

                 prev_page = page ;
    		}

            if (pgBlk.IsLastBlock)
                break;

            pgBlk = repo.NextPageBlock(cntx, _set, baseqex, prev_page.Items[prev_page.Items.Count - 1]);
            if ((pgBlk == null) || (pgBlk.Pages.Length == 0)) 
                break;
            Debug.Assert(pgBlk.Pages.Length == pgBlk.BlockCount);
    	}

    	yield break ;
    }
#if OCBULKSAVE_V3

    internal void BuildDependOns(UserGroupType item)
    {
    }
#endif

    public void InitSetSummary()
    {
		QueryExpresion qex = getBaseQueryExpr() ;
		if ((CurrFilter != null) && (CurrFilter.Count > 0)) qex.FilterTks = CurrFilter;
		
		TotalEntities = repo.QueryEntityCount(cntx, _set, qex) ;
    }
    
    private bool _StartVisited = false;
    public void StartProcess()
    {
        if (_StartVisited) return;
        _StartVisited = true;

        if (TotalEntities > 0)
        {
    		OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){ 
					SetType = EntitySetType.UserGroupType,
					ProcState = EntitySetProcState.Processing,
					TotalItems = TotalEntities});
        } else {
    		OpContext.OnEnumProgress(new EnumProgressEvent() 
			{ SetType = EntitySetType.UserGroupType,
			  IsLoadEvent = false,
			DonePercent = 100 } ) ;
    		OpContext.OnEnumProgress(new EnumProgressEvent() 
			{ SetType = EntitySetType.UserGroupType,
			  IsLoadEvent = true,
			DonePercent = 100 } ) ;
        }
                
        UserGroupEnum.InitSetSummary();
        UserGroupEnum.StartProcess();

    	QueryExpresion rootqex = getBaseQueryExpr();
    	if ((CurrFilter != null) && (CurrFilter.Count > 0)) rootqex.FilterTks.AddRange(CurrFilter) ;
    	long total = repo.QueryEntityCount(cntx, _set, rootqex) ;
    	log.Info("[[StartProcess]] Root entities of type <<UserGroupType>>, " + total + " found ...") ;
    	
    	IEnumerable<UserGroupType> entities ;
    	if (total == 0) {
    		OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){ 
					SetType = EntitySetType.UserGroupType,
					ProcState = EntitySetProcState.Idle,
					TotalItems = TotalEntities});
    		return ;
    	}

    	if (total <= DataEntityBlockSize)
    	{
        	entities =  repo.QueryDatabase(cntx, _set, rootqex) ;
            LoadedEntities += total;
            double percent = (100.0 * LoadedEntities) / TotalEntities;
            if ((percent < prev_loadpercent) || (percent - prev_loadpercent > percent_threshold) || (LoadedEntities == TotalEntities))
            {
                OpContext.OnEnumProgress(new EnumProgressEvent() 
                { SetType = EntitySetType.UserGroupType,
                  IsLoadEvent = true,
                  DonePercent = percent } ) ;
                prev_loadpercent = percent;
             }
    	} else { entities = PagedEntityEnum(cntx, total) ; }

    	 
    	foreach (UserGroupType _tmpItem in entities)
    	{
    		// rel is UserGroupType; 1 :: 0,1 ;  rp is UserGroup ;   
            if (OpContext.EntityProc != null)
            {
                _tmpItem.NormalizeValues();
                OpContext.EntityProc.Process(_tmpItem, delegate(UserGroupType e) { });
            }
            ProcessedEntities += 1;

            double percent = (100.0 * ProcessedEntities) / TotalEntities;
            if ((percent < prev_percent) || (percent - prev_percent > percent_threshold) || (LoadedEntities == TotalEntities))
            {

                OpContext.OnEnumProgress(new EnumProgressEvent() { SetType = EntitySetType.UserGroupType,
                    DonePercent = percent
                });
                prev_percent = percent;
            }

    		var coll1 = repo.MaterializeUserGroups(cntx, _tmpItem) ;
            if (UserGroupEnum.GetEntityCount(coll1) > 0) UserGroupEnum.UserGroupTypeRefKeyAvailable(_tmpItem.ID);		    
    	}    	

		OpContext.OnEnumStateChanged(new EnumProgressStateEvent(){ 
					SetType = EntitySetType.UserGroupType,
					ProcState = EntitySetProcState.Idle,
					TotalItems = TotalEntities});
    }

    public void SummarizeState()
    {
        if (ProcessedEntities == TotalEntities)
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserGroupType,
                ProcState = EntitySetProcState.Done,
                TotalItems = TotalEntities
            });
        else
            OpContext.OnEnumStateChanged(new EnumProgressStateEvent()
            {
                SetType = EntitySetType.UserGroupType,
                ProcState = EntitySetProcState.Partial,
                TotalItems = TotalEntities
            });
        _updateContextState = false;
        LoadedEntities = 0;
        ProcessedEntities = 0;
        prev_percent = 0; prev_loadpercent = 0;
        repo = null;
        _updateContextState = true;        
    }

};
}
