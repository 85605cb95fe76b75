/*
 * Bindable view models for a data sync and indexing screen, plus SyncContext, which wires them to
 * the processing engines. Every model derives from ViewModelBase, whose setters raise
 * PropertyChanged only on a real change and whose IEditableObject end of edit runs a commit
 * callback. SyncContext watches its Sinks list and arms each new sink so that finishing its edit
 * moves it into CommitedSinks. SetupSyncProc then builds one updater per committed, enabled sink
 * and subscribes that sink's progress handlers to the source walker. Progress events are
 * marshalled through the application dispatcher before they touch the per-set progress rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel; 
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using firstFloor = FirstFloor.ModernUI.Windows.Controls;


namespace Galrilix.DataService.ViewModels
{
    #region ViewModelBase
    /// <summary>
    /// Base for every view model here: change notification plus a commit hook driven by the
    /// IEditableObject edit cycle.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, IEditableObject 
    {
        #region IEditableObject 

        /// <summary>
        /// Nothing is captured at edit start, so cancelling cannot restore earlier values.
        /// </summary>
        void IEditableObject.BeginEdit()
        { }

        void IEditableObject.CancelEdit()
        {
            // Dropping the callback means a cancelled edit never commits this item, even if
            // EndEdit runs later.
            OnCommitData = null;
        }

        void IEditableObject.EndEdit()
        {
            // Runs the pending commit, if any; the callback decides whether it stays armed, and
            // the one SyncContext installs clears itself after one run.
            if (OnCommitData != null) OnCommitData(this);
        }

        /// <summary>
        /// Set by the owner when the item should be committed on its next finished edit; null means
        /// EndEdit does nothing.
        /// </summary>
        public Action<ViewModelBase> OnCommitData = null;

        #endregion IEditableObject

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(String propertyName) {
            // Copying the event to a local first keeps a handler removed on another thread from
            // making the null check stale.
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Process-wide flag read by SyncContext.Sinks_CollectionChanged: while true, sinks added
        /// to the list are not armed for commit.
        /// </summary>
        public static bool Initializing = false;
    }
    #endregion

    #region DataServiceLink
    /// <summary>
    /// Connection details for one data service: display name, base address and caller credentials.
    /// </summary>
    public class DataServiceLink : ViewModelBase  
    {
        #region Fields & Properties
        private string _serviceName = "";
        public string ServiceName {
            get { return _serviceName; }
            set {
                if (_serviceName != value) {
                    _serviceName = value;
                    FirePropertyChanged("ServiceName");
                }
            }
        }
                
        private string _serviceAddress = "";
        public string ServiceAddress
        {
            get { return _serviceAddress; }
            set
            {
                string address = value.ToLower().StartsWith("http://") || value.ToLower().StartsWith("https://") ? value : "http://" + value;
                if (_serviceAddress != address)
                {
                    _serviceAddress = address;
                    FirePropertyChanged("ServiceAddress");
                }
            }
        }

        private GarreLix.RDB.Data.MembershipPlus.CallerCredentials _agentCredentials = null; 
        public GarreLix.RDB.Data.MembershipPlus.CallerCredentials AgentCredentials {
            get { return _agentCredentials; }
            set {
                if (_agentCredentials != value) {
                    _agentCredentials = value;
                    FirePropertyChanged("AgentCredentials");
                }
            }
        }
        #endregion Fields & Properties
    }
    #endregion DataServiceLink

    #region DataIndexingTab
    /// <summary>
    /// Source side of an indexing run: service link, index output folder and one progress row per
    /// entity set.
    /// </summary>
    public class DataIndexingTab : DataServiceLink
    {
        /// <summary>
        /// Hold the exact delegate instances subscribed in SetupIndexingProc, so ShutdownIndexProc
        /// can unsubscribe those same ones.
        /// </summary>
        public Action<EnumProgressStateEvent> DelProcStateChanged;
        public Action<EnumProgressEvent> DelProcProgressing;
        
        /// <summary>
        /// Resolved from the running WPF application on each access, so an application must exist
        /// when progress events arrive.
        /// </summary>
        internal Dispatcher mainDispatcher { get { return Application.Current.Dispatcher; } }

        private string _indexOutputDir = null;
        public string IndexOutpuDir {
            get { return _indexOutputDir; }
            set { 
                if ( _indexOutputDir != value) {
                    _indexOutputDir = value;
                    FirePropertyChanged("IndexOutpuDir");
                }
            }
        }

        private bool _buildNewIndices = true;
        public bool BuildNewIndices
        {
            get { return _buildNewIndices; }
            set
            {
                if (_buildNewIndices != value)
                {
                    _buildNewIndices = value;
                    FirePropertyChanged("BuildNewIndices");
                }
            }
        }

        /// <summary>
        /// Created lazily on first read; with no setter, bindings always see the same collection.
        /// </summary>
        private ObservableCollection<EntitySetProgress> _setProgresses = null;
        public ObservableCollection<EntitySetProgress> SetProgresses {
            get {
                if (_setProgresses == null) _setProgresses = new ObservableCollection<EntitySetProgress>();
                return _setProgresses;
            }
        }

        public void OnProcStateChanged(EnumProgressStateEvent s)
        {
            // Invoke blocks the caller until the UI thread has applied the update, so progress
            // rows are only changed on the dispatcher thread.
            mainDispatcher.Invoke((Action<EnumProgressStateEvent>)((state) =>
            {
                // Rows are matched by set type; events for a set with no row are ignored, and two
                // rows with the same type would make SingleOrDefault throw.
                var p = SetProgresses.Where(d => d.SetType == state.SetType).SingleOrDefault();
                if (p != null)
                {
                    p.TotalEntities = state.TotalItems;
                    p.ProcState = state.ProcState;
                }
            }), s);
        }

        public void OnProcProgressing(EnumProgressEvent e)
        {
            mainDispatcher.Invoke((Action<EnumProgressEvent>)((evt) =>
            {
                var p = SetProgresses.Where(d => d.SetType == evt.SetType).SingleOrDefault();
                if (p != null)
                {
                    // The percent becomes a fraction, e.g. DonePercent 45 gives 0.45; load events
                    // feed LoadedRatio and all other events feed HandledRatio.
                    if (evt.IsLoadEvent) p.LoadedRatio = evt.DonePercent / 100.0;
                    else p.HandledRatio = evt.DonePercent / 100.0;
                }
            }), e);
        }
    }
    #endregion DataIndexingTab

    #region DataServiceTab
    /// <summary>
    /// One sink service with the same dispatcher-marshalled progress handling as DataIndexingTab,
    /// plus an IsEnabled switch that SetupSyncProc and ShutdownSyncProc filter on.
    /// </summary>
    public class DataServiceTab : DataServiceLink
    {
        public Action<EnumProgressStateEvent> DelProcStateChanged;
        public Action<EnumProgressEvent> DelProcProgressing;  
        
        internal Dispatcher mainDispatcher { get { return Application.Current.Dispatcher; } }

        private bool _isEnabled = true;       
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { 
                if (_isEnabled != value) { 
                    _isEnabled = value;
                    FirePropertyChanged("IsEnabled");
                }
            }
        }

        private ObservableCollection<EntitySetProgress> _setProgresses = null;
        public ObservableCollection<EntitySetProgress> SetProgresses
        {
            get
            {
                if (_setProgresses == null) _setProgresses = new ObservableCollection<EntitySetProgress>();
                return _setProgresses;
            }
        }

        /// <summary>
        /// Mirrors DataIndexingTab.OnProcStateChanged: copies the total and state onto the row
        /// matching the event's set type, on the UI thread.
        /// </summary>
        public void OnProcStateChanged(EnumProgressStateEvent s)
        {
            mainDispatcher.Invoke((Action<EnumProgressStateEvent>)((state) =>
            {
                var p = SetProgresses.Where(d => d.SetType == state.SetType).SingleOrDefault();
                if (p != null)
                {
                    p.TotalEntities = state.TotalItems;
                    p.ProcState = state.ProcState;
                }
            }), s);
        }

        public void OnProcProgressing(EnumProgressEvent e)
        {
            mainDispatcher.Invoke((Action<EnumProgressEvent>)((evt) =>
            {
                var p = SetProgresses.Where(d => d.SetType == evt.SetType).SingleOrDefault();
                if (p != null)
                {
                    if (evt.IsLoadEvent) p.LoadedRatio = evt.DonePercent / 100.0;
                    else p.HandledRatio = evt.DonePercent / 100.0;
                }
            }), e);
        }
    }
    #endregion DataServiceTab
   
    #region EntitySetInfo
    /// <summary>
    /// Entity-set row whose SetType and SetName are kept in step with each other.
    /// </summary>
    public class EntitySetInfo : ViewModelBase
    {
        private EntitySetType _setType = EntitySetType.Unknown;
        public EntitySetType SetType
        {
            get { return _setType; }
            set
            {
                if (_setType != value)
                {
                    _setType = value;
                    FirePropertyChanged("SetType"); 
                    // SetName parses the text back to the value now held in _setType, so the
                    // equality check stops the mutual updates after one round.
                    SetName = value.ToString();
                }
            }
        }

        private string _name = "";
        public string SetName
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    FirePropertyChanged("SetName");
                    EntitySetType st;
                    // A name that parses (case-sensitively) updates SetType, which sets SetName to
                    // its own ToString() text and stops; any other text changes only the name and
                    // leaves SetType as it was.
                    if (Enum.TryParse<EntitySetType>(value, out st)) SetType = st; 
                }
            }
        }

        private long _totalEntities = 0;
        public long TotalEntities
        {
            get { return _totalEntities; }
            set
            {
                if (_totalEntities != value)
                {
                    _totalEntities = value;
                    FirePropertyChanged("TotalEntities");
                }
            }
        }

        private EntitySetProcState _procState = EntitySetProcState.Unknown;
        public EntitySetProcState ProcState
        {
            get { return _procState; }
            set
            {
                if (_procState != value)
                {
                    _procState = value;
                    FirePropertyChanged("ProcState");
                }
            }
        }
    }
    #endregion EntitySetInfo
   
    #region EntitySetProgress
    /// <summary>
    /// Adds fractions for the load and handle phases of one set, written by the tabs'
    /// OnProcProgressing.
    /// </summary>
    public class EntitySetProgress : EntitySetInfo
    {
        private double _loadedRatio = 0.0;
        public double LoadedRatio
        {
            get { return _loadedRatio; }
            set
            {
                if (_loadedRatio != value)
                {
                    _loadedRatio = value;
                    FirePropertyChanged("LoadedRatio");
                }
            }
        }

        private double _handledRatio = 0.0;
        public double HandledRatio
        {
            get { return _handledRatio; }
            set
            {
                if (_handledRatio != value)
                {
                    _handledRatio = value;
                    FirePropertyChanged("HandledRatio");
                }
            }
        }
    }
    #endregion EntitySetProgress
    
    #region SyncContext
    /// <summary>
    /// Holds the screen's whole state and its three processors; Current is a static instance for
    /// shared use.
    /// </summary>
    public class SyncContext : ViewModelBase
    {
        #region Sync processors
        /// <summary>
        /// The walker is initialised with the sink group and the Source link; the indexer is
        /// initialised separately with the IndexSource link.
        /// </summary>
        public MembershipPlusVisitor SourceWalker = new MembershipPlusVisitor();
        public MembershipPlusLuceneIndexer SourceIndexer = new MembershipPlusLuceneIndexer();
        public MembershipPlusGroupProcessor SinkProcGroup = new MembershipPlusGroupProcessor();       
        #endregion Sync processors

        /// <summary>
        /// Current singltons.
        /// </summary>
        public static SyncContext Current = new SyncContext();
        
        /// <summary>
        /// Replacing Source or IndexSource raises no PropertyChanged, so bindings keep the old
        /// object until rebound.
        /// </summary>
        private DataServiceLink _source = new DataServiceLink();
        public DataServiceLink Source {
            get { return _source; }
            set { _source = value; }
        }

        private DataIndexingTab _indexSource = new DataIndexingTab();
        public DataIndexingTab IndexSource
        {
            get { return _indexSource; }
            set { _indexSource = value; }
        }

        private ObservableCollection<DataServiceTab> _sinks = null;
        public ObservableCollection<DataServiceTab> Sinks
        {
            get
            {
                // The change handler is attached only when this getter creates the list; a
                // collection given through the setter is not watched.
                if (_sinks == null)
                {
                    _sinks = new ObservableCollection<DataServiceTab>();
                    _sinks.CollectionChanged += Sinks_CollectionChanged;
                }
                return _sinks;
            }
            set { _sinks = value; }
        }

        /// <summary>
        /// Sinks whose edit has been finished; the sync setup and shutdown read only this list, not
        /// Sinks.
        /// </summary>
        private ObservableCollection< DataServiceTab > _commitedSinks = null; 
        public ObservableCollection<DataServiceTab> CommitedSinks {
            get { 
                if ( _commitedSinks == null ){
                    _commitedSinks = new ObservableCollection<DataServiceTab>();                
                }
                return _commitedSinks; 
            }
            set { _commitedSinks = value; }
        }

        void Sinks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // One-shot commit: initialise the sink's progress info, record it as committed, then
            // disarm it so a second EndEdit cannot add it twice.
            Action<ViewModelBase> commitAction = (s) =>
            {
                var vm = s as DataServiceTab;
                AppContext.InitProgressInfo(vm);
                CommitedSinks.Add(vm);
                vm.OnCommitData = null;
            };

            if (e.NewItems != null)
            {
                // While initializing, new sinks are left unarmed; this return also skips the
                // removal step below for the same event.
                if (ViewModelBase.Initializing) return;
                
                foreach ( var o in e.NewItems )
                {
                    var vm = o as DataServiceTab;
                    // Arming: the sink joins CommitedSinks only when its edit ends with EndEdit
                    // rather than CancelEdit.
                    vm.OnCommitData = commitAction; 
                }
            }

            if (e.OldItems != null)
            {
                // Removing a sink from Sinks also drops it from the committed list; removing one
                // that was never committed changes nothing.
                foreach (var o in e.OldItems)
                    CommitedSinks.Remove(o as DataServiceTab);
            }
        }

        /// <summary>
        /// Remaining-time estimate shown during a run, updated from handle-phase progress events.
        /// </summary>
        private TimeSpan _approximateTime = TimeSpan.Zero;
        public TimeSpan ApproximateTime {
            get { return _approximateTime; }
            set { 
                if ( _approximateTime != value ){
                    _approximateTime = value;
                    FirePropertyChanged("ApproximateTime");
                }
            }
        }

        private DataServiceTab _selectedSink = null; 
        public DataServiceTab SelectedSink {
            get { return _selectedSink; }
            set { 
                if ( _selectedSink != value  ){
                    _selectedSink = value;
                    FirePropertyChanged("SelectedSink");
                }
            }
        }

        public void SetupSyncProc()
        {
            // Only committed and enabled sinks are wired. A sink added but never committed through
            // an edit takes no part in the run. The group starts empty, so each sink is written once.
            SinkProcGroup.ClearProcessors();
            foreach (var d in CommitedSinks.Where(d => d.IsEnabled))
            {
                // Each updater takes the sink's name, then its address and credentials, and joins
                // the group passed to the walker's Init below.
                var updator = new MembershipPlusUpdator(d.ServiceName);
                updator.Init(d.ServiceAddress, d.AgentCredentials);
                SinkProcGroup.AddProcessor(updator);

                // The delegate is stored before subscribing so ShutdownSyncProc can remove this
                // same instance.
                d.DelProcStateChanged = d.OnProcStateChanged;
                SourceWalker.EnumStateChanged += d.DelProcStateChanged;

                d.DelProcProgressing = d.OnProcProgressing;
                SourceWalker.EnumProgress += d.DelProcProgressing;

                // Feeds ApproximateTime from the walker's progress events.
                SourceWalker.EnumProgress += SourceWalker_EnumProgress;
            }

            // post init after setup all delegate event
            SourceWalker.Init(SinkProcGroup, Source.ServiceAddress, Source.AgentCredentials);
        }

        public void SetupIndexingProc()
        {
            // Same store-then-subscribe pattern as the sync setup, so ShutdownIndexProc can detach
            // the same delegates.
            IndexSource.DelProcProgressing = IndexSource.OnProcProgressing;
            IndexSource.DelProcStateChanged = IndexSource.OnProcStateChanged;

            SourceIndexer.EnumProgress += IndexSource.DelProcProgressing;
            SourceIndexer.EnumStateChanged += IndexSource.DelProcStateChanged;

            SourceIndexer.EnumProgress += SourceWalker_EnumProgress;
            // Indexer errors are reported through handleError's message box.
            SourceIndexer.ErrorHandler = handleError;

            // Init runs last, after every handler is attached.
            SourceIndexer.Init(IndexSource.ServiceAddress, IndexSource.AgentCredentials);
        }

        void SourceWalker_EnumProgress(EnumProgressEvent evt)
        {
            // Any set's handle events, which carry the walk's estimate, drive the remaining-time
            // display. Load events and events without an estimate leave it as it is.
            if ( !evt.IsLoadEvent && evt.EstimatedTime.HasValue )
            {
                ApproximateTime = evt.EstimatedTime.Value; 
            }
        }

        public void ShutdownSyncProc()
        {
            // Uses the same filter as SetupSyncProc, so the sinks detached are those committed and
            // enabled at the time of the call.
            foreach (var d in CommitedSinks.Where(d => d.IsEnabled))
            {
                SourceWalker.EnumProgress -= d.DelProcProgressing;
                SourceWalker.EnumStateChanged -= d.DelProcStateChanged;
            }
        }

        public void ShutdownIndexProc()
        {
            SourceIndexer.EnumProgress -= IndexSource.DelProcProgressing;
            SourceIndexer.EnumStateChanged -= IndexSource.DelProcStateChanged;
        }

        /// <summary>
        /// Builds a plain-text chain of the error and its inner errors, then shows it in a message
        /// box.
        /// </summary>
        void handleError(Exception e)
        {
            String exceptionInfo = "";
            // A WCF fault carries the service-side exception in Detail, so its InnerException
            // chain is walked instead of the client-side exception, listing type, message and
            // stack trace per level.
            if (e is System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>)
            {
                for (var c = (e as System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>).Detail;
                    c != null; c = c.InnerException)
                {
                    exceptionInfo += c.Type + "\r\n";
                    exceptionInfo += c.Message + "\r\n";
                    exceptionInfo += c.StackTrace + "\r\n";
                }
            }
            else
            {
                // For other exceptions, each level from outermost inward adds its type name,
                // message, stack trace and source.
                while (e != null)
                {
                    exceptionInfo += e.GetType().Name + "\r\n";
                    exceptionInfo += e.Message + "\r\n";
                    exceptionInfo += e.StackTrace + "\r\n";
                    exceptionInfo += e.Source + "\r\n";
                    e = e.InnerException;
                }
            }

            MessageBox.Show(exceptionInfo);
        }
    }
    #endregion SyncContext
}
