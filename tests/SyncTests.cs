/*
 * End-to-end tests of the sync program against three in-process data services on loopback ports.
 * SyncFixture starts the hosts, seeds the source through the WCF proxies, wires a SyncContext with
 * both sinks and event collectors, and runs one walk in its constructor. xUnit builds that fixture
 * once for all SyncTests, so the tests mostly read what the walk left in the logs, event lists and
 * stores. The second-walk test changes the source and walks again on the same fixture, which
 * appends to the shared lists. Records reads each host's store directly, not through the services,
 * so results can be compared. UnreachableServiceTests checks how a proxy behaves when nothing
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using Galrilix.DataService.ViewModels;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using MembershipPlusDataService;
using Xunit;

namespace MembershipPlusDataSync.Tests
{
    /// <summary>
    /// A source and two sink stand-ins on free loopback ports. The source holds a small graph that
    /// reaches every kind of runner; the first sink already holds a role at the id of a source role,
    /// so its role ids differ from the source's. The first walk runs here, joined by the program's
    /// own SyncContext as DataSyncPage joins it, with a logger in the group.
    /// </summary>
    public class SyncFixture : IDisposable
    {
        /// <summary>
        /// Both Records and the progress test iterate this list; the progress test parses each type
        /// name into EntitySetType, so every name must match a member of that enum.
        /// </summary>
        public static readonly Type[] GraphTypes =
        {
            typeof(Application_), typeof(User), typeof(UserDetail), typeof(Role), typeof(UsersInRole),
            typeof(UserGroupType), typeof(UserGroup), typeof(UserGroupMember), typeof(Announcement),
            typeof(ShortMessageType), typeof(ShortMessage), typeof(ShortMessageAttachment),
            typeof(CommunicationType), typeof(Communication)
        };

        /// <summary>
        /// Each host is started at its own base address in the constructor and closed in Dispose.
        /// </summary>
        public readonly DataServiceHost Source = new DataServiceHost(), SinkA = new DataServiceHost(), SinkB = new DataServiceHost();
        /// <summary>
        /// Field initializers run before the constructor body, so all three ports are reserved
        /// before any host starts.
        /// </summary>
        public readonly string SourceBase = FreeBase(), SinkABase = FreeBase(), SinkBBase = FreeBase();
        /// <summary>
        /// Collects log4net events in memory. The constructor attaches it to the logger's
        /// repository.
        /// </summary>
        public readonly MemoryAppender Log = new MemoryAppender();
        /// <summary>
        /// Filled from the walker's events during every walk on this fixture, including the one run
        /// by the second-walk test.
        /// </summary>
        public readonly List<EnumProgressEvent> Progress = new List<EnumProgressEvent>();
        public readonly List<EnumProgressStateEvent> States = new List<EnumProgressStateEvent>();
        /// <summary>
        /// Holds only the events of the constructor's walk, taken before Log is cleared.
        /// </summary>
        public readonly LoggingEvent[] FirstWalkLog;
        public readonly SyncContext Context = new SyncContext();
        /// <summary>
        /// Gets one entry each time the context reports an ApproximateTime change.
        /// </summary>
        public readonly List<TimeSpan> Estimates = new List<TimeSpan>();

        public SyncFixture()
        {
            // The hosts must be listening before seeding, because seeding goes over HTTP.
            Source.Start(SourceBase);
            SinkA.Start(SinkABase);
            SinkB.Start(SinkBBase);
            // Attaches Log to the repository of the assembly that holds MembershipPlusProcLogger,
            // so that logger's output lands in Log.
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(MembershipPlusProcLogger).Assembly), Log);

            // A single signed-in context serves all source seeding. The sink role further down
            // gets its own context from SinkA.
            CallContext cntx = SignIn(SourceBase);
            new Application_ServiceProxy(Binding(), At(SourceBase, "Application_")).AddOrUpdateEntities(cntx, new Application_Set(), new[] { new Application_ { ID = "app1", Name = "App One" } });
            new UserServiceProxy(Binding(), At(SourceBase, "User")).AddOrUpdateEntities(cntx, new UserSet(), new[] { new User { ID = "u1", Username = "alice" }, new User { ID = "u2", Username = "bob" } });
            new UserDetailServiceProxy(Binding(), At(SourceBase, "UserDetail")).AddOrUpdateEntities(cntx, new UserDetailSet(), new[] { new UserDetail { ID = "ud1", ApplicationID = "app1", UserID = "u1", Description = "likes syncing" } });
            // Role 9 has ParentID 7, so each sink must point its copy of "editors" at its own id
            // for "admins".
            new RoleServiceProxy(Binding(), At(SourceBase, "Role")).AddOrUpdateEntities(cntx, new RoleSet(), new[] { new Role { ID = 7, RoleName = "admins", ApplicationID = "app1", Description = "all rights" }, new Role { ID = 9, RoleName = "editors", ApplicationID = "app1", ParentID = 7, Description = "edit rights" } });
            // These rows refer to role ids 7 and 9; the second also has an AdminID.
            new UsersInRoleServiceProxy(Binding(), At(SourceBase, "UsersInRole")).AddOrUpdateEntities(cntx, new UsersInRoleSet(), new[] { new UsersInRole { RoleID = 7, UserID = "u1" }, new UsersInRole { RoleID = 9, UserID = "u2", AdminID = "u1" } });
            new UserGroupTypeServiceProxy(Binding(), At(SourceBase, "UserGroupType")).AddOrUpdateEntities(cntx, new UserGroupTypeSet(), new[] { new UserGroupType { ID = 1 } });
            // g2's ParentID refers to g1, a reference inside the same set.
            new UserGroupServiceProxy(Binding(), At(SourceBase, "UserGroup")).AddOrUpdateEntities(cntx, new UserGroupSet(), new[] { new UserGroup { ID = "g1", ApplicationID = "app1", GroupTypeID = 1, GroupDescription = "top group" }, new UserGroup { ID = "g2", ApplicationID = "app1", GroupTypeID = 1, ParentID = "g1", GroupDescription = "sub group" } });
            new UserGroupMemberServiceProxy(Binding(), At(SourceBase, "UserGroupMember")).AddOrUpdateEntities(cntx, new UserGroupMemberSet(), new[] { new UserGroupMember { UserGroupID = "g2", UserID = "u2" } });
            new AnnouncementServiceProxy(Binding(), At(SourceBase, "Announcement")).AddOrUpdateEntities(cntx, new AnnouncementSet(), new[] { new Announcement { ID = "an1", ApplicationID = "app1", GroupID = "g1", CreatedUserID = "u1", Description = "welcome" } });
            new ShortMessageTypeServiceProxy(Binding(), At(SourceBase, "ShortMessageType")).AddOrUpdateEntities(cntx, new ShortMessageTypeSet(), new[] { new ShortMessageType { ID = 1 } });
            // m2 replies to m1, and both carry binary MsgData.
            new ShortMessageServiceProxy(Binding(), At(SourceBase, "ShortMessage")).AddOrUpdateEntities(cntx, new ShortMessageSet(), new[] { new ShortMessage { ID = "m1", ApplicationID = "app1", TypeID = 1, FromID = "u1", ToID = "u2", MsgData = new byte[] { 104, 105 } }, new ShortMessage { ID = "m2", ApplicationID = "app1", TypeID = 1, FromID = "u2", ToID = "u1", ReplyToID = "m1", MsgData = new byte[] { 111, 107 } } });
            new ShortMessageAttachmentServiceProxy(Binding(), At(SourceBase, "ShortMessageAttachment")).AddOrUpdateEntities(cntx, new ShortMessageAttachmentSet(), new[] { new ShortMessageAttachment { ID = "att1", MessageID = "m1", MsgData = new byte[] { 0, 1, 2, 255 } } });
            new CommunicationTypeServiceProxy(Binding(), At(SourceBase, "CommunicationType")).AddOrUpdateEntities(cntx, new CommunicationTypeSet(), new[] { new CommunicationType { ID = 1 } });
            new CommunicationServiceProxy(Binding(), At(SourceBase, "Communication")).AddOrUpdateEntities(cntx, new CommunicationSet(), new[] { new Communication { ID = "c1", ApplicationID = "app1", TypeID = 1, UserID = "u1", Comment = "call me" } });
            // This role takes ID 7 in SinkA, so the synced "admins" is expected to get a different
            // id there. The first SyncTests test checks this.
            new RoleServiceProxy(Binding(), At(SinkABase, "Role")).AddOrUpdateEntities(SignIn(SinkABase), new RoleSet(), new[] { new Role { ID = 7, RoleName = "guests", ApplicationID = "other" } });

            // The walker reads from the source; each sink uses its base address as both its name
            // and its address.
            Context.Source.ServiceAddress = SourceBase;
            foreach (string sink in new[] { SinkABase, SinkBBase })
                Context.CommitedSinks.Add(new DataServiceTab { ServiceName = sink, ServiceAddress = sink });
            // These handlers are attached once and stay attached for every later Walk.
            Context.SourceWalker.EnumProgress += e => Progress.Add(e);
            Context.SourceWalker.EnumStateChanged += e => States.Add(e);
            // Only ApproximateTime changes are recorded; other property notifications are ignored.
            Context.PropertyChanged += (s, e) => { if (e.PropertyName == "ApproximateTime") Estimates.Add(Context.ApproximateTime); };
            Walk();
            // Snapshot first, then clear, so later walks start with an empty log while the first
            // walk's events stay available.
            FirstWalkLog = Log.GetEvents();
            Log.Clear();
        }

        /// <summary>
        /// Runs a sync as DataSyncPage does: SetupSyncProc joins an updator per sink, ShutdownSyncProc
        /// takes off the sinks' WPF-bound handlers (they can't run here), a logger joins the group,
        /// and the source is walked.
        /// </summary>
        public void Walk()
        {
            Context.SetupSyncProc();
            Context.ShutdownSyncProc();
            Context.SinkProcGroup.AddProcessor(new MembershipPlusProcLogger("log"));
            Context.SourceWalker.StartProcess();
        }

        /// <summary>
        /// Every stored record of the graph's sets, delay-loaded values included.
        /// </summary>
        public static IEnumerable<object> Records(DataServiceHost service)
        {
            // GetMethod by name needs DataStore to have exactly one method named Get; it is closed
            // over each graph type below.
            MethodInfo get = typeof(DataStore).GetMethod("Get");
            // Get takes no arguments, hence the null. Its typed result is read as
            // IEnumerable<object> so that all sets can be concatenated.
            return GraphTypes.SelectMany(t => (IEnumerable<object>)get.MakeGenericMethod(t).Invoke(service.Store, null));
        }

        public static CallContext SignIn(string baseAddress)
        {
            // Signs in with a fresh CallContext; the returned context is passed to later proxy
            // calls.
            return new MembershipPlusServiceProxy(Binding(), new EndpointAddress(baseAddress + "Services/DataService/MembershipPlus/MembershipPlusDatabase2.svc")).SignInService(new CallContext(), null);
        }

        public static EndpointAddress At(string baseAddress, string entity)
        {
            return new EndpointAddress(baseAddress + "Services/DataService/MembershipPlus/" + entity + "Set2.svc");
        }

        public static BasicHttpBinding Binding()
        {
            // Lifts the default received-message limit of 65536 bytes so larger replies, binary
            // values included, fit.
            return new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
        }

        /// <summary>
        /// Static, so ports handed out anywhere in this test run are remembered.
        /// </summary>
        static readonly HashSet<int> takenPorts = new HashSet<int>();

        /// <summary>
        /// A free loopback port that no other test of this run was given.
        /// </summary>
        public static string FreeBase()
        {
            // Locked because test classes may call this at the same time.
            lock (takenPorts)
            {
                int port;
                do
                {
                    // Port 0 lets the operating system choose a free port; the port is read and
                    // the listener released.
                    TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                    l.Start();
                    port = ((IPEndPoint)l.LocalEndpoint).Port;
                    l.Stop();
                } while (!takenPorts.Add(port));
                return "http://127.0.0.1:" + port + "/";
            }
        }

        public void Dispose()
        {
            // Runs once, after the last test of the class.
            Source.Close();
            SinkA.Close();
            SinkB.Close();
        }
    }

    /// <summary>
    /// xUnit builds one SyncFixture before the first test here and disposes it after the last.
    /// </summary>
    public class SyncTests : IClassFixture<SyncFixture>
    {
        readonly SyncFixture f;

        public SyncTests(SyncFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void EachSinkHoldsEveryRecordWithItsDelayLoadedValuesAndItsOwnRoleIds()
        {
            foreach (DataServiceHost sink in new[] { f.SinkA, f.SinkB })
            {
                // Roles and users-in-role rows carry the sink's role ids; everything else is equal.
                Assert.Equal(Texts(SyncFixture.Records(f.Source).Where(r => !(r is Role || r is UsersInRole))),
                             Texts(SyncFixture.Records(sink).Where(r => !(r is Role || r is UsersInRole))));
                // Sink roles by id, used to turn the sink's ParentID and RoleID values back into
                // role names.
                Dictionary<int, Role> sinkRoles = sink.Store.Get<Role>().ToDictionary(r => r.ID);
                foreach (Role role in f.Source.Store.Get<Role>())
                {
                    // Source roles are matched in the sink by RoleName and ApplicationID, since
                    // the ids may differ. Single fails if the sink holds a duplicate.
                    Role copy = sink.Store.Get<Role>().Single(r => r.RoleName == role.RoleName && r.ApplicationID == role.ApplicationID);
                    Assert.Equal(role.Description, copy.Description);
                    // Parents are compared by name. Source "editors" has ParentID 7, which is
                    // "admins", so the sink copy's ParentID, looked up in sinkRoles, must also
                    // give "admins".
                    Assert.Equal(role.ParentID == null ? null : f.Source.Store.Get<Role>().Single(r => r.ID == role.ParentID).RoleName,
                                 copy.ParentID == null ? null : sinkRoles[copy.ParentID.Value].RoleName);
                }
                // Each row becomes "role/user/admin", and the lists are sorted. For example
                // "editors/u2/u1" and "admins/u1/", where a null AdminID adds nothing.
                Assert.Equal(f.Source.Store.Get<UsersInRole>().Select(u => f.Source.Store.Get<Role>().Single(r => r.ID == u.RoleID).RoleName + "/" + u.UserID + "/" + u.AdminID).OrderBy(s => s),
                             sink.Store.Get<UsersInRole>().Select(u => sinkRoles[u.RoleID].RoleName + "/" + u.UserID + "/" + u.AdminID).OrderBy(s => s));
                // Binary values show only as their length in ToString.
                Assert.Equal(f.Source.Store.Get<ShortMessageAttachment>().Single().MsgData, sink.Store.Get<ShortMessageAttachment>().Single().MsgData);
                // Ordering by ID pairs each source message with its sink copy.
                Assert.Equal(f.Source.Store.Get<ShortMessage>().OrderBy(m => m.ID).Select(m => m.MsgData), sink.Store.Get<ShortMessage>().OrderBy(m => m.ID).Select(m => m.MsgData));
            }
            // Checked only on SinkA, the one sink seeded with a role at ID 7.
            Assert.NotEqual(f.SinkA.Store.Get<Role>().Single(r => r.RoleName == "admins").ID, f.Source.Store.Get<Role>().Single(r => r.RoleName == "admins").ID);
        }

        [Fact]
        public void TheLoggerWritesEachRecordHandedToItAsItsHeaderAndItsLines()
        {
            // Uses the first walk's snapshot, so the second-walk test does not change what is
            // checked here.
            string[] messages = f.FirstWalkLog.Select(e => e.RenderedMessage).ToArray();
            foreach (object record in SyncFixture.Records(f.Source))
            {
                // The record as the walk hands it over: its delay-loaded values not yet loaded.
                object handed = record.GetType().GetMethod("ShallowCopy").Invoke(record, new object[] { false, false });
                // Any property with a matching Is<Name>Loaded property counts as delay-loaded and
                // is nulled, so the copy matches what the logger received.
                foreach (PropertyInfo p in handed.GetType().GetProperties().Where(p => handed.GetType().GetProperty("Is" + p.Name + "Loaded") != null))
                    p.SetValue(handed, null);
                // The expected text is the header, then each ToString line indented eight spaces
                // and ending in CRLF. For example "a\nb" gives "        a\r\n        b\r\n".
                string expected = "Entity of type <<" + record.GetType().Name + ">> received:\r\n"
                                + string.Concat(handed.ToString().Split('\n').Select(line => "        " + line + "\r\n"));
                // Must equal one whole rendered message exactly.
                Assert.Contains(expected, messages);
            }
        }

        [Fact]
        public void ASecondWalkAddsNothingButTheDescriptionChangedInTheSource()
        {
            CallContext cntx = SyncFixture.SignIn(f.SourceBase);
            AnnouncementServiceProxy announcements = new AnnouncementServiceProxy(SyncFixture.Binding(), SyncFixture.At(f.SourceBase, "Announcement"));
            Announcement an1 = announcements.LoadEntityByNature(cntx, "an1")[0];
            an1.Description = "welcome back";
            an1.IsDescriptionLoaded = true;
            announcements.AddOrUpdateEntities(cntx, new AnnouncementSet(), new[] { an1 });
            // Store counts before the walk, compared after it.
            int[] counts = { SyncFixture.Records(f.SinkA).Count(), SyncFixture.Records(f.SinkB).Count() };
            // Cleared so the counts below see only this walk's log.
            f.Log.Clear();

            f.Walk();

            Assert.Equal(counts, new[] { SyncFixture.Records(f.SinkA).Count(), SyncFixture.Records(f.SinkB).Count() });
            // Two means one Announcement update per sink; the next line requires these to be the
            // only add/update lines.
            Assert.Equal(2, f.Log.GetEvents().Count(e => e.RenderedMessage.Contains("Adding/updating entity of type <<Announcement>>")));
            Assert.Equal(2, f.Log.GetEvents().Count(e => e.RenderedMessage.Contains("Adding/updating")));
            Assert.Equal("welcome back", f.SinkA.Store.Get<Announcement>().Single().Description);
            Assert.Equal("welcome back", f.SinkB.Store.Get<Announcement>().Single().Description);
        }

        [Fact]
        public void ProgressReachesHundredAndEachSetWithRecordsEndsDone()
        {
            // For example, typeof(User) parses to EntitySetType.User; Enum.Parse throws if no
            // member has that name.
            foreach (EntitySetType set in SyncFixture.GraphTypes.Select(t => (EntitySetType)Enum.Parse(typeof(EntitySetType), t.Name)))
            {
                // Both the handle events and the load events must reach 100 percent for every set.
                Assert.Equal(100.0, f.Progress.Where(e => e.SetType == set && !e.IsLoadEvent).Max(e => e.DonePercent));
                Assert.Equal(100.0, f.Progress.Where(e => e.SetType == set && e.IsLoadEvent).Max(e => e.DonePercent));
                // The first end state reported for each set, Done or Partial, must be Done.
                Assert.Equal(EntitySetProcState.Done, f.States.First(e => e.SetType == set && (e.ProcState == EntitySetProcState.Done || e.ProcState == EntitySetProcState.Partial)).ProcState);
                // Every handle event must carry an estimated time.
                Assert.All(f.Progress.Where(e => e.SetType == set && !e.IsLoadEvent), e => Assert.True(e.EstimatedTime.HasValue));
            }
        }

        [Fact]
        public void TheWalkSetsTheEstimatedTimeFromItsHandleEvents()
        {
            Assert.NotEmpty(f.Estimates);
            // The context's final estimate must equal the one in the last handle event that
            // carries an estimate.
            Assert.Equal(f.Progress.Last(e => !e.IsLoadEvent && e.EstimatedTime.HasValue).EstimatedTime, f.Context.ApproximateTime);
        }

        [Fact]
        public void AFilteredRootSetIsReadWithItsFilterAndEndsDone()
        {
            // A walker of its own, with only a logger as processor and not the fixture's context,
            // so nothing is written to the sinks.
            MembershipPlusVisitor walker = new MembershipPlusVisitor();
            List<EnumProgressEvent> progress = new List<EnumProgressEvent>();
            List<EnumProgressStateEvent> states = new List<EnumProgressStateEvent>();
            walker.EnumProgress += e => progress.Add(e);
            walker.EnumStateChanged += e => states.Add(e);
            walker.Init(new MembershipPlusProcLogger("log"), f.SourceBase, null);
            // The filter Username == "alice" as three tokens; the literal keeps its quotes.
            walker.UserFilter = new List<QToken> { new QToken { TkName = "Username" }, new QToken { TkName = "==" }, new QToken { TkName = "\"alice\"" } };

            walker.StartProcess();

            Assert.Equal(100.0, progress.Where(e => e.SetType == EntitySetType.User && !e.IsLoadEvent).Max(e => e.DonePercent));
            // The last state reported for the User set must be Done.
            Assert.Equal(EntitySetProcState.Done, states.Last(e => e.SetType == EntitySetType.User).ProcState);
        }

        static IEnumerable<string> Texts(IEnumerable<object> records)
        {
            // Each record is prefixed with its type name and the list is sorted ordinally, so
            // store order does not matter.
            return records.Select(r => r.GetType().Name + ": " + r).OrderBy(s => s, StringComparer.Ordinal);
        }
    }

    public class UnreachableServiceTests
    {
        [Fact]
        public void AProxyWhoseServiceIsUnreachableThrowsOrHandsTheErrorOn()
        {
            // Port 1 on loopback, where nothing is expected to listen.
            UserServiceProxy proxy = new UserServiceProxy(SyncFixture.Binding(), SyncFixture.At("http://127.0.0.1:1/", "User"));
            Exception thrown = Assert.ThrowsAny<Exception>(() => proxy.LoadEntityByNature(new CallContext(), "alice"));
            // Without a handler the proxy throws with the message "server exception" and keeps the
            // cause as the inner exception.
            Assert.Equal("server exception", thrown.Message);
            Assert.NotNull(thrown.InnerException);

            Exception handed = null;
            proxy = new UserServiceProxy(SyncFixture.Binding(), SyncFixture.At("http://127.0.0.1:1/", "User"));
            // With DelHandleError set, the test expects the call to return null and the delegate
            // to receive a CommunicationException.
            proxy.DelHandleError = e => handed = e;
            Assert.Null(proxy.LoadEntityByNature(new CallContext(), "alice"));
            Assert.IsAssignableFrom<CommunicationException>(handed);
        }
    }
}
