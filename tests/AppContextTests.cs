/*
 * Checks that the program's settings survive a save and a load through a file under a temporary
 * APPDATA folder, and when a sink moves from Sinks into CommitedSinks. xUnit runs the constructor
 * before every test and Dispose after it, so each test starts with an empty folder and a fresh
 * SyncContext. SyncContext.Current and ViewModelBase.Initializing are static, so the tests set
 * them explicitly rather than relying on the state another test left behind.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galrilix.DataService.ViewModels;
using GarreLix.RDB.Data.MembershipPlus;
using Xunit;
using AppContext = Galrilix.DataService.AppContext;

namespace MembershipPlusDataSync.Tests
{
    /// <summary>
    /// The program's settings file and sink list, through the program's own classes (run with MONO_IOMAP=all).
    /// </summary>
    public class AppContextTests : IDisposable
    {
        readonly string appData = Path.Combine(Path.GetTempPath(), "appctx-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// AppDataPath and SyncContext.Current are reset here, before each test, because both are
        /// static and would otherwise carry over from the previous test.
        /// </summary>
        public AppContextTests()
        {
            Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("APPDATA", appData);
            AppContext.AppDataPath = null;
            SyncContext.Current = new SyncContext();
        }

        public void Dispose()
        {
            Directory.Delete(appData, true);
        }

        static DataServiceTab Sink(string name, bool enabled)
        {
            return new DataServiceTab { ServiceName = name, ServiceAddress = "http://127.0.0.1:1/" + name, IsEnabled = enabled };
        }

        [Fact]
        public void SaveThenLoadBringsBackSourceIndexSourceAndSinks()
        {
            var ctx = SyncContext.Current;
            ctx.Source.ServiceName = "src";
            ctx.Source.ServiceAddress = "http://127.0.0.1:1/src";
            ctx.IndexSource.ServiceName = "idx";
            ctx.IndexSource.ServiceAddress = "http://127.0.0.1:1/idx";
            ctx.IndexSource.IndexOutpuDir = "/tmp/indices/";
            ctx.CommitedSinks.Add(Sink("a", true));
            ctx.CommitedSinks.Add(Sink("b", false));
            AppContext.SaveConfig();

            // A fresh context is put in place before loading, so the assertions below can only
            // pass on values read back from the file, not on the objects set above.
            SyncContext.Current = new SyncContext();
            AppContext.LoadConfig();

            ctx = SyncContext.Current;
            Assert.Equal("src", ctx.Source.ServiceName);
            Assert.Equal("http://127.0.0.1:1/src", ctx.Source.ServiceAddress);
            Assert.Equal("idx", ctx.IndexSource.ServiceName);
            Assert.Equal("http://127.0.0.1:1/idx", ctx.IndexSource.ServiceAddress);
            Assert.Equal("/tmp/indices/", ctx.IndexSource.IndexOutpuDir);
            Assert.Equal(new[] { "a:True", "b:False" }, ctx.CommitedSinks.Select(d => d.ServiceName + ":" + d.IsEnabled));
            // After a load, the editable list and the committed list hold the same sinks in the
            // same order.
            Assert.Equal(ctx.CommitedSinks, ctx.Sinks);
            Assert.False(ViewModelBase.Initializing);
        }

        [Fact]
        public void AddedSinkIsCommittedWhenItsEditEndsAndRemovedWithIt()
        {
            var ctx = SyncContext.Current;
            var sink = Sink("a", true);
            ctx.Sinks.Add(sink);
            // Adding a sink to Sinks does not commit it yet.
            Assert.Empty(ctx.CommitedSinks);

            ((IEditableObject)sink).EndEdit();
            ((IEditableObject)sink).EndEdit();
            // EndEdit is called twice above, and Single proves the second call did not add a
            // duplicate entry.
            Assert.Same(sink, Assert.Single(ctx.CommitedSinks));
            // Committing a sink gives it one progress entry for every name of EntitySetType except
            // one.
            Assert.Equal(Enum.GetNames(typeof(EntitySetType)).Length - 1, sink.SetProgresses.Count);

            ctx.Sinks.Remove(sink);
            Assert.Empty(ctx.CommitedSinks);
        }

        [Fact]
        public void SinkAddedWhileInitializingIsNotCommittedByItsEdit()
        {
            var ctx = SyncContext.Current;
            var sink = Sink("a", true);
            ViewModelBase.Initializing = true;
            // The finally block turns Initializing off again even if the Add throws, so that later
            // tests do not run with the static flag still set.
            try { ctx.Sinks.Add(sink); }
            finally { ViewModelBase.Initializing = false; }

            ((IEditableObject)sink).EndEdit();
            Assert.Empty(ctx.CommitedSinks);
        }
    }
}
