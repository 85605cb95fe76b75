/*
 * Runs the program's Lucene indexer against the in-memory data service, filled through the service
 * proxies, then opens the written index folders with Lucene to check what was stored. The
 * constructor starts a host on a free loopback address, and xUnit builds a new instance for every
 * test, so each test gets its own host and output folder, which Dispose stops and deletes.
 * RunIndexer collects the indexer's state events, progress events and errors into lists so that
 * the assertions can inspect them after the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using GarreLix.RDB.Data.MembershipPlus.DataProcessing;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using MembershipPlusDataService;
using Xunit;

namespace MembershipPlusDataSync.Tests
{
    /// <summary>
    /// The Lucene indexer against the data service stand-in, in-process on a free loopback port.
    /// </summary>
    public class IndexerTests : IDisposable
    {
        readonly DataServiceHost service = new DataServiceHost();
        readonly string baseAddress;
        /// <summary>
        /// A Guid in the name keeps the output folder apart for every test instance.
        /// </summary>
        readonly string outDir = Path.Combine(Path.GetTempPath(), "indices-" + Guid.NewGuid().ToString("N"));
        readonly List<EnumProgressStateEvent> states = new List<EnumProgressStateEvent>();
        readonly List<EnumProgressEvent> progress = new List<EnumProgressEvent>();
        readonly List<Exception> errors = new List<Exception>();

        public IndexerTests()
        {
            baseAddress = SyncFixture.FreeBase();
            service.Start(baseAddress);
        }

        public void Dispose()
        {
            service.Close();
            // Directory.Delete throws on a missing folder, so it is deleted only if a test got far
            // enough to create it.
            if (System.IO.Directory.Exists(outDir))
                System.IO.Directory.Delete(outDir, true);
        }

        void AddAnnouncement(string id, string description)
        {
            // Calling this again with an ID that is already stored is how the rebuild test changes
            // a record's text.
            new AnnouncementServiceProxy(SyncFixture.Binding(), SyncFixture.At(baseAddress, "Announcement"))
                .AddOrUpdateEntities(new CallContext(), new AnnouncementSet(), new[] { new Announcement { ID = id, Description = description } });
        }

        void RunIndexer(bool buildNew)
        {
            var indexer = new MembershipPlusLuceneIndexer();
            indexer.EnumStateChanged += states.Add;
            indexer.EnumProgress += progress.Add;
            indexer.ErrorHandler = errors.Add;
            indexer.Init(baseAddress, new CallerCredentials());
            // StandardAnalyzer lowercases the words it indexes, so the searches below look for
            // "zebras", not "Zebras".
            indexer.StartProcess(outDir, new StandardAnalyzer(LuceneVersion.LUCENE_48), buildNew);
        }

        /// <summary>
        /// The key values of the documents whose field holds the word, and the index's document count.
        /// </summary>
        Tuple<string[], int> Search(string set, string field, string word, string key)
        {
            using (var dir = FSDirectory.Open(Path.Combine(outDir, set)))
            using (var reader = DirectoryReader.Open(dir))
            {
                var searcher = new IndexSearcher(reader);
                // A TermQuery does not analyse its word, so the word has to match the stored token
                // exactly, and at most 10 hits come back.
                TopDocs hits = searcher.Search(new TermQuery(new Term(field, word)), 10);
                // NumDocs counts only documents that have not been deleted, so a document that was
                // replaced counts once.
                return Tuple.Create(hits.ScoreDocs.Select(h => searcher.Doc(h.Doc).Get(key)).ToArray(), reader.NumDocs);
            }
        }

        EntitySetProcState LastState(EntitySetType set)
        {
            // Last throws if the set never reported a state, which fails the test.
            return states.Last(s => s.SetType == set).ProcState;
        }

        [Fact]
        public void IndexesDelayLoadedTextOfQueriedAndPagedSetsWithTheKeyStored()
        {
            AddAnnouncement("a1", "Zebras cross the river");
            AddAnnouncement("a2", "Lions sleep");
            // The user group service has no QueryDatabase: its records are always paged.
            var groups = Enumerable.Range(1, 60).Select(i => new UserGroup { ID = "g" + i.ToString("000"), GroupDescription = "group number" + i }).ToArray();
            new UserGroupServiceProxy(SyncFixture.Binding(), SyncFixture.At(baseAddress, "UserGroup"))
                .AddOrUpdateEntities(new CallContext(), new UserGroupSet(), groups);

            RunIndexer(true);

            Assert.Empty(errors);
            Assert.Equal(new[] { "a1" }, Search("Announcement", "Description", "zebras", "ID").Item1);
            var found = Search("UserGroup", "GroupDescription", "number57", "ID");
            Assert.Equal(new[] { "g057" }, found.Item1);
            // All 60 records are in the index, so paging reached the end of the set.
            Assert.Equal(60, found.Item2);
            Assert.Equal(EntitySetProcState.Done, LastState(EntitySetType.Announcement));
            Assert.Equal(EntitySetProcState.Done, LastState(EntitySetType.UserGroup));
            Assert.Contains(progress, p => p.SetType == EntitySetType.UserGroup && !p.IsLoadEvent && p.DonePercent == 100 && p.EstimatedTime.HasValue);
        }

        [Fact]
        public void RebuildingWithoutBuildNewReplacesTheRecordsDocument()
        {
            AddAnnouncement("a1", "Zebras cross the river");
            RunIndexer(true);

            // The same ID with new text: because buildNew is false, the existing index is kept and
            // the record's document is replaced.
            AddAnnouncement("a1", "Hippos cross the river");
            RunIndexer(false);

            Assert.Empty(errors);
            var found = Search("Announcement", "Description", "hippos", "ID");
            Assert.Equal(new[] { "a1" }, found.Item1);
            Assert.Equal(1, found.Item2);
            // The old word no longer matches, so the earlier document did not survive next to the
            // new one.
            Assert.Empty(Search("Announcement", "Description", "zebras", "ID").Item1);
        }

        [Fact]
        public void AFailingSetGoesToErrorHandlerAndEndsPartialWhileOthersGoOn()
        {
            AddAnnouncement("a1", "Zebras cross the river");
            // A file where the Role index folder should be.
            System.IO.Directory.CreateDirectory(outDir);
            // Because a file sits at that path, the Role index cannot be created as a folder
            // there.
            File.WriteAllText(Path.Combine(outDir, "Role"), "not a folder");

            RunIndexer(true);

            Assert.Single(errors);
            Assert.Equal(EntitySetProcState.Partial, LastState(EntitySetType.Role));
            // Announcement and UserProfile still end Done, and Announcement's index can still be
            // searched, so the failure stayed with Role.
            Assert.Equal(EntitySetProcState.Done, LastState(EntitySetType.Announcement));
            Assert.Equal(EntitySetProcState.Done, LastState(EntitySetType.UserProfile));
            Assert.Equal(new[] { "a1" }, Search("Announcement", "Description", "zebras", "ID").Item1);
        }
    }
}
