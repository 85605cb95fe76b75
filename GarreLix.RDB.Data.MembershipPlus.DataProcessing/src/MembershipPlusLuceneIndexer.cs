/*
 * Turns the records of eleven entity sets into Lucene indexes on disk. It reads them through WCF
 * service proxies, one per set, and every proxy uses the context that Init signs in with.
 * StartProcess makes two passes over the sets that CreateSets builds: the first counts each set's
 * records and adds them to a run total, and the second streams each counted set through
 * IndexedSet<T>. IndexedSet<T> reads a small set in one query and a larger one page by page, and
 * turns each record into a Document. An IndexWriter takes each document and replaces any document
 * with the same key term. Load, handling and state events are raised all through, and the handling
 * events carry a time estimate taken from the run-wide counters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using log4net;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace GarreLix.RDB.Data.MembershipPlus.DataProcessing
{
    /// <summary>
    /// Builds one Lucene index per entity set whose records carry delay-loaded text, from an index
    /// source data service. Each record becomes one document: its key fields stored as they are,
    /// its delay-loaded text analysed and stored. Init signs in and must run before StartProcess.
    /// A set that fails is reported to ErrorHandler and left Partial; the other sets go on.
    /// </summary>
    public class MembershipPlusLuceneIndexer
    {
        /// <summary>
        /// Shared by every instance; StartProcess logs its start and end summaries and each set's
        /// failure here.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(MembershipPlusLuceneIndexer));

        /// <summary>
        /// The record's key values in one term, so that a rebuild replaces the record's document.
        /// </summary>
        private const string KeyTermField = "_key";

        /// <summary>
        /// Records a page, as the runners read them; a set with no more records than this is read
        /// in one query.
        /// </summary>
        private const int PageSize = 50;

        /// <summary>
        /// Pages a block, set on every set object next to PageSize; Paged reads a block's pages one
        /// after another before it asks for the next block.
        /// </summary>
        private const int PageBlockSize = 10;

        /// <summary>
        /// The sets to index. IndexedSets and HasIndicesToBuilt come from this array, but
        /// CreateSets lists the same eleven sets on its own, so adding a set means changing both.
        /// </summary>
        private static readonly EntitySetType[] SetTypes =
        {
            EntitySetType.Announcement,
            EntitySetType.Communication,
            EntitySetType.EventCalendar,
            EntitySetType.MemberNotification,
            EntitySetType.Role,
            EntitySetType.UserAppMember,
            EntitySetType.UserAssocInvitation,
            EntitySetType.UserAssociation,
            EntitySetType.UserDetail,
            EntitySetType.UserGroup,
            EntitySetType.UserProfile
        };

        /// <summary>
        /// The EntitySetType names of the indexed sets; each one is also the folder of its index
        /// under the output folder.
        /// </summary>
        public static IEnumerable<string> IndexedSets
        {
            get { return SetTypes.Select(t => t.ToString()); }
        }

        /// <summary>
        /// True whenever SetTypes has an entry, which with its eleven entries it always has.
        /// </summary>
        public static bool HasIndicesToBuilt
        {
            get { return IndexedSets.Any(); }
        }

        /// <summary>
        /// Receives the failure of a set. Failures are logged whether it is set or not.
        /// </summary>
        public Action<Exception> ErrorHandler { get; set; }

        /// <summary>
        /// Raised with IsLoadEvent true as records arrive from the service and false as documents
        /// are written; DonePercent is measured against the set's counted total.
        /// </summary>
        public event Action<EnumProgressEvent> EnumProgress;

        /// <summary>
        /// A counted set goes Idle after counting, Processing when its index opens and Done after
        /// its commit. A set that fails in either pass goes Partial, and a set that fails counting
        /// is never indexed.
        /// </summary>
        public event Action<EnumProgressStateEvent> EnumStateChanged;

        /// <summary>
        /// Set by Init and captured by every proxy lambda in CreateSets, so Init must run before
        /// StartProcess.
        /// </summary>
        private CallContext cntx;

        /// <summary>
        /// Kept without a trailing slash, since every service path is appended with a leading one.
        /// </summary>
        private string baseAddress;

        private DateTime runStart;

        /// <summary>
        /// Sum of the counted sets' totals; a set whose count fails adds nothing.
        /// </summary>
        private long runTotal;

        /// <summary>
        /// Documents written so far across all sets, not reset between sets; OnEnumProgress divides
        /// by it.
        /// </summary>
        private long runDone;

        /// <summary>
        /// Signs in to the index source, as the visitor does.
        /// </summary>
        public void Init(string serviceAddress, CallerCredentials credentials)
        {
            // A trailing slash is dropped so the appended paths never hold a double slash.
            baseAddress = serviceAddress.TrimEnd('/');
            MembershipPlusServiceProxy proxy = new MembershipPlusServiceProxy(MembershipPlusProcBase.NewServiceBinding(),
                new EndpointAddress(baseAddress + "/Services/DataService/MembershipPlus/MembershipPlusDatabase2.svc"));
            // Every later call on every proxy sends the context returned here.
            cntx = proxy.SignInService(new CallContext(), credentials);
        }

        /// <summary>
        /// Counts every indexed set first, so that the estimated time covers the whole run, then
        /// writes each set's documents into outputDir/&lt;set name&gt;. buildNew starts each index
        /// anew; otherwise each record's document replaces the one with the same key.
        /// </summary>
        public void StartProcess(string outputDir, Analyzer analyzer, bool buildNew)
        {
            log.Info("[[StartProcess]] Indexing the source at " + baseAddress + " into " + outputDir + " ...");
            // Resetting the clock and both counters lets a second StartProcess on the same
            // instance start its estimate afresh.
            runStart = DateTime.Now;
            runTotal = 0;
            runDone = 0;
            // ToList runs CreateSets once, so every proxy is built before any count. Both passes
            // then share the same set objects, and the Total set in the first pass is the one
            // Records and the percentages read in the second.
            List<IndexedSet> sets = CreateSets().ToList();
            List<IndexedSet> counted = new List<IndexedSet>();
            foreach (IndexedSet set in sets)
            {
                try
                {
                    set.Total = set.CountRecords();
                    runTotal += set.Total;
                    counted.Add(set);
                    // Idle marks the set as counted and waiting; TotalItems now carries its count.
                    OnEnumStateChanged(set, EntitySetProcState.Idle);
                }
                catch (Exception e)
                {
                    // The set is not added to counted, so no index folder is opened for it.
                    Fail(set, e);
                }
            }
            // Indexing starts only after every count, so runTotal already covers the whole run
            // when the first estimate is made.
            foreach (IndexedSet set in counted)
            {
                try
                {
                    // Each set gets its own folder under outputDir, named after its EntitySetType.
                    IndexSet(set, System.IO.Path.Combine(outputDir, set.SetType.ToString()), analyzer, buildNew);
                    // Done is raised only after IndexSet returns, that is, after Commit; an
                    // exception before then leaves the set Partial instead.
                    OnEnumStateChanged(set, EntitySetProcState.Done);
                }
                catch (Exception e)
                {
                    Fail(set, e);
                }
            }
            log.Info("[[StartProcess]] Done: " + runDone + " of " + runTotal + " records indexed.");
        }

        private void IndexSet(IndexedSet set, string indexDir, Analyzer analyzer, bool buildNew)
        {
            OnEnumStateChanged(set, EntitySetProcState.Processing);
            // An empty set still reports 100 percent for both loading and writing, so listeners
            // see it finish. The writer is still opened, so with buildNew an empty set replaces
            // its old index with an empty one.
            if (set.Total == 0)
            {
                OnEnumProgress(set, true, 100);
                OnEnumProgress(set, false, 100);
            }
            IndexWriterConfig config = new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer);
            // CREATE drops any index already in the folder. CREATE_OR_APPEND keeps it and relies
            // on UpdateDocument to replace documents by key, so documents whose records are no
            // longer read stay in the index.
            config.OpenMode = buildNew ? OpenMode.CREATE : OpenMode.CREATE_OR_APPEND;
            using (FSDirectory dir = FSDirectory.Open(indexDir))
            using (IndexWriter writer = new IndexWriter(dir, config))
            {
                // loaded counts the records fetched and done counts the documents written for this
                // set; reported holds the percentage sent with the last handling event.
                long loaded = 0;
                long done = 0;
                double reported = 0;
                // Handed to the record reader, which calls it once for each query or page with the
                // number of records that call brought.
                Action<int> onLoaded = n =>
                {
                    loaded += n;
                    OnEnumProgress(set, true, 100.0 * loaded / set.Total);
                };
                // Documents is lazy: a page is fetched only when the loop needs its first record,
                // so load events and handling events interleave.
                foreach (Document doc in set.Documents(onLoaded))
                {
                    // UpdateDocument deletes every document whose _key term matches and then adds
                    // this one, so indexing a record again never duplicates it.
                    writer.UpdateDocument(new Term(KeyTermField, doc.Get(KeyTermField)), doc);
                    done++;
                    runDone++;
                    // An event per percent done, and one at the end.
                    double percent = 100.0 * done / set.Total;
                    // Example: with Total 250 each document adds 0.4 percent, so events go out at
                    // 1.2, 2.4 and so on, about every third document, plus one at document 250.
                    if (percent - reported >= 1 || done == set.Total)
                    {
                        OnEnumProgress(set, false, percent);
                        reported = percent;
                    }
                }
                // Commit makes the set's documents visible to readers of the folder.
                writer.Commit();
            }
        }

        /// <summary>
        /// Used by both passes. It logs the failure under the set's name, marks the set Partial,
        /// hands the exception to ErrorHandler if one is set, and returns so the next set goes on.
        /// </summary>
        private void Fail(IndexedSet set, Exception e)
        {
            log.Error("[[StartProcess]] Indexing <<" + set.SetType + ">> failed", e);
            OnEnumStateChanged(set, EntitySetProcState.Partial);
            if (ErrorHandler != null)
                ErrorHandler(e);
        }

        /// <summary>
        /// Handling events carry the estimated remaining time of the whole run: the time spent so
        /// far, scaled by the records left over the records done.
        /// </summary>
        private void OnEnumProgress(IndexedSet set, bool isLoad, double percent)
        {
            EnumProgressEvent e = new EnumProgressEvent { SetType = set.SetType, IsLoadEvent = isLoad, DonePercent = percent };
            // Load events carry no estimate, and no estimate is made before the first document is
            // written, when the ratio would divide by zero. Example: 30 s elapsed with 200 of 1000
            // done gives 30 × 800 / 200 = 120 s. Max keeps the estimate at zero if more records
            // are written than were counted.
            if (!isLoad && runDone > 0)
            {
                double elapsed = (DateTime.Now - runStart).TotalSeconds;
                e.EstimatedTime = TimeSpan.FromSeconds(elapsed * Math.Max(0, runTotal - runDone) / runDone);
            }
            // The delegate is read once into a local so that the null check and the call see the
            // same subscriber list.
            Action<EnumProgressEvent> handler = EnumProgress;
            if (handler != null)
                handler(e);
        }

        private void OnEnumStateChanged(IndexedSet set, EntitySetProcState state)
        {
            Action<EnumProgressStateEvent> handler = EnumStateChanged;
            if (handler != null)
                handler(new EnumProgressStateEvent { SetType = set.SetType, ProcState = state, TotalItems = set.Total });
        }

        /// <summary>
        /// Each set's service sits under the same folder as the database service that Init signs in
        /// to, at the entity name followed by "Set2.svc".
        /// </summary>
        private EndpointAddress Address(string entity)
        {
            return new EndpointAddress(baseAddress + "/Services/DataService/MembershipPlus/" + entity + "Set2.svc");
        }

        /// <summary>
        /// One entry per indexed set, in the order of SetTypes: its proxy's reading operations, its
        /// key fields and its delay-loaded text with their loaders. The byte[] delay loads
        /// (UserAppMember.IconImg, UserDetail.Photo, UserProfile.BinaryValue) are not text.
        /// </summary>
        private IEnumerable<IndexedSet> CreateSets()
        {
            // One binding object serves all eleven proxies.
            BasicHttpBinding b = MembershipPlusProcBase.NewServiceBinding();

            var announcements = new AnnouncementServiceProxy(b, Address("Announcement"));
            var announcementSet = new AnnouncementSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            // Every entry follows one pattern. Count and Query take the query expression.
            // NextPageBlock and PageItems also take the last record read, and Block adapts the
            // service's block type. Texts maps each field name to its loader, which costs one
            // service call per record per field.
            yield return new IndexedSet<Announcement>(EntitySetType.Announcement, "ID")
            {
                Count = q => announcements.QueryEntityCount(cntx, announcementSet, q),
                Query = q => announcements.QueryDatabase(cntx, announcementSet, q),
                NextPageBlock = (q, last) => Block(announcements.NextPageBlock(cntx, announcementSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => announcements.GetPageItems(cntx, announcementSet, q, last),
                Texts = { { "Description", e => announcements.LoadEntityDescription(cntx, e.ID) } }
            };

            var communications = new CommunicationServiceProxy(b, Address("Communication"));
            var communicationSet = new CommunicationSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            yield return new IndexedSet<Communication>(EntitySetType.Communication, "ID")
            {
                Count = q => communications.QueryEntityCount(cntx, communicationSet, q),
                Query = q => communications.QueryDatabase(cntx, communicationSet, q),
                NextPageBlock = (q, last) => Block(communications.NextPageBlock(cntx, communicationSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => communications.GetPageItems(cntx, communicationSet, q, last),
                Texts = { { "Comment", e => communications.LoadEntityComment(cntx, e.ID) } }
            };

            var events = new EventCalendarServiceProxy(b, Address("EventCalendar"));
            var eventSet = new EventCalendarSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            yield return new IndexedSet<EventCalendar>(EntitySetType.EventCalendar, "ID")
            {
                Count = q => events.QueryEntityCount(cntx, eventSet, q),
                Query = q => events.QueryDatabase(cntx, eventSet, q),
                NextPageBlock = (q, last) => Block(events.NextPageBlock(cntx, eventSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => events.GetPageItems(cntx, eventSet, q, last),
                Texts = { { "Description", e => events.LoadEntityDescription(cntx, e.ID) } }
            };

            var notifications = new MemberNotificationServiceProxy(b, Address("MemberNotification"));
            var notificationSet = new MemberNotificationSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            yield return new IndexedSet<MemberNotification>(EntitySetType.MemberNotification, "ID")
            {
                Count = q => notifications.QueryEntityCount(cntx, notificationSet, q),
                Query = q => notifications.QueryDatabase(cntx, notificationSet, q),
                NextPageBlock = (q, last) => Block(notifications.NextPageBlock(cntx, notificationSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => notifications.GetPageItems(cntx, notificationSet, q, last),
                Texts =
                {
                    { "NoticeMsg", e => notifications.LoadEntityNoticeMsg(cntx, e.ID) },
                    { "NoticeData", e => notifications.LoadEntityNoticeData(cntx, e.ID) }
                }
            };

            var roles = new RoleServiceProxy(b, Address("Role"));
            var roleSet = new RoleSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            yield return new IndexedSet<Role>(EntitySetType.Role, "ID")
            {
                Count = q => roles.QueryEntityCount(cntx, roleSet, q),
                Query = q => roles.QueryDatabase(cntx, roleSet, q),
                NextPageBlock = (q, last) => Block(roles.NextPageBlock(cntx, roleSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => roles.GetPageItems(cntx, roleSet, q, last),
                Texts = { { "Description", e => roles.LoadEntityDescription(cntx, e.ID) } }
            };

            var members = new UserAppMemberServiceProxy(b, Address("UserAppMember"));
            var memberSet = new UserAppMemberSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            // Two keys: the query order, the stored fields and _key all hold ApplicationID then
            // UserID, and the text loader takes both values.
            yield return new IndexedSet<UserAppMember>(EntitySetType.UserAppMember, "ApplicationID", "UserID")
            {
                Count = q => members.QueryEntityCount(cntx, memberSet, q),
                Query = q => members.QueryDatabase(cntx, memberSet, q),
                NextPageBlock = (q, last) => Block(members.NextPageBlock(cntx, memberSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => members.GetPageItems(cntx, memberSet, q, last),
                Texts = { { "Comment", e => members.LoadEntityComment(cntx, e.ApplicationID, e.UserID) } }
            };

            var invitations = new UserAssocInvitationServiceProxy(b, Address("UserAssocInvitation"));
            var invitationSet = new UserAssocInvitationSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            yield return new IndexedSet<UserAssocInvitation>(EntitySetType.UserAssocInvitation, "FromUserID", "ToUserID")
            {
                Count = q => invitations.QueryEntityCount(cntx, invitationSet, q),
                Query = q => invitations.QueryDatabase(cntx, invitationSet, q),
                NextPageBlock = (q, last) => Block(invitations.NextPageBlock(cntx, invitationSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => invitations.GetPageItems(cntx, invitationSet, q, last),
                Texts = { { "InvitationMessage", e => invitations.LoadEntityInvitationMessage(cntx, e.FromUserID, e.ToUserID) } }
            };

            var associations = new UserAssociationServiceProxy(b, Address("UserAssociation"));
            var associationSet = new UserAssociationSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            // Three keys, so _key joins all three values with tabs, in the order given here.
            yield return new IndexedSet<UserAssociation>(EntitySetType.UserAssociation, "FromUserID", "ToUserID", "TypeID")
            {
                Count = q => associations.QueryEntityCount(cntx, associationSet, q),
                Query = q => associations.QueryDatabase(cntx, associationSet, q),
                NextPageBlock = (q, last) => Block(associations.NextPageBlock(cntx, associationSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => associations.GetPageItems(cntx, associationSet, q, last),
                Texts = { { "AssocMemo", e => associations.LoadEntityAssocMemo(cntx, e.FromUserID, e.ToUserID, e.TypeID) } }
            };

            var details = new UserDetailServiceProxy(b, Address("UserDetail"));
            var detailSet = new UserDetailSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            yield return new IndexedSet<UserDetail>(EntitySetType.UserDetail, "ID")
            {
                Count = q => details.QueryEntityCount(cntx, detailSet, q),
                Query = q => details.QueryDatabase(cntx, detailSet, q),
                NextPageBlock = (q, last) => Block(details.NextPageBlock(cntx, detailSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => details.GetPageItems(cntx, detailSet, q, last),
                Texts = { { "Description", e => details.LoadEntityDescription(cntx, e.ID) } }
            };

            // The user group service has no QueryDatabase, so its records are always paged.
            var groups = new UserGroupServiceProxy(b, Address("UserGroup"));
            var groupSet = new UserGroupSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            // Query is left unset, so Records goes to Paged even when Total is 50 or fewer.
            yield return new IndexedSet<UserGroup>(EntitySetType.UserGroup, "ID")
            {
                Count = q => groups.QueryEntityCount(cntx, groupSet, q),
                NextPageBlock = (q, last) => Block(groups.NextPageBlock(cntx, groupSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => groups.GetPageItems(cntx, groupSet, q, last),
                Texts = { { "GroupDescription", e => groups.LoadEntityGroupDescription(cntx, e.ID) } }
            };

            var profiles = new UserProfileServiceProxy(b, Address("UserProfile"));
            var profileSet = new UserProfileSet { PageSize_ = PageSize, PageBlockSize = PageBlockSize };
            yield return new IndexedSet<UserProfile>(EntitySetType.UserProfile, "ID")
            {
                Count = q => profiles.QueryEntityCount(cntx, profileSet, q),
                Query = q => profiles.QueryDatabase(cntx, profileSet, q),
                NextPageBlock = (q, last) => Block(profiles.NextPageBlock(cntx, profileSet, q, last), k => k.Pages, k => k.IsLastBlock, g => g.LastItem),
                PageItems = (q, last) => profiles.GetPageItems(cntx, profileSet, q, last),
                Texts = { { "StringValue", e => profiles.LoadEntityStringValue(cntx, e.ID) } }
            };
        }

        /// <summary>
        /// A page block as the runners read it: every page is read except a leading sentinel (a
        /// first page with no last item). Null when the service returned no block.
        /// </summary>
        private static PageBlockInfo Block<TBlock, TPage>(TBlock block, Func<TBlock, TPage[]> pages, Func<TBlock, bool> isLast, Func<TPage, object> lastItem)
            where TBlock : class
        {
            // A null block ends Paged's loop.
            if (block == null)
                return null;
            TPage[] p = pages(block);
            // Example: a block of 10 pages whose first page has no last item gives FirstPage 1 and
            // PageCount 10, so Paged reads 9 pages. Paged uses only this count; it never reads the
            // page objects.
            int sentinel = p.Length > 0 && lastItem(p[0]) == null ? 1 : 0;
            // IsLast tells Paged not to ask for another block after this one.
            return new PageBlockInfo { FirstPage = sentinel, PageCount = p.Length, IsLast = isLast(block) };
        }

        /// <summary>
        /// Only the shape Paged needs, kept apart from each service's own block and page types.
        /// </summary>
        private class PageBlockInfo
        {
            public int FirstPage;

            public int PageCount;

            public bool IsLast;
        }

        /// <summary>
        /// The non-generic face of IndexedSet&lt;T&gt;, so StartProcess can hold sets of different
        /// record types in one list.
        /// </summary>
        private abstract class IndexedSet
        {
            public EntitySetType SetType;

            /// <summary>
            /// Set by StartProcess from CountRecords before Documents is read. Records uses it to
            /// choose between one query and paging, and IndexSet divides by it for percentages.
            /// </summary>
            public long Total;

            public abstract long CountRecords();

            /// <summary>
            /// One document per record, read lazily; loaded is told how many records each read
            /// brought.
            /// </summary>
            public abstract IEnumerable<Document> Documents(Action<int> loaded);
        }

        private class IndexedSet<T> : IndexedSet where T : class
        {
            private readonly PropertyInfo[] keys;

            /// <summary>
            /// keyNames fixes the key order for the query order, the stored fields and _key; each
            /// name is looked up once on T by reflection.
            /// </summary>
            public IndexedSet(EntitySetType setType, params string[] keyNames)
            {
                SetType = setType;
                keys = keyNames.Select(n => typeof(T).GetProperty(n)).ToArray();
            }

            /// <summary>
            /// Gets the same ordered, unfiltered expression that reading uses, so the count and the
            /// read cover the same records.
            /// </summary>
            public Func<QueryExpresion, long> Count;

            /// <summary>
            /// Null where the service has no QueryDatabase.
            /// </summary>
            public Func<QueryExpresion, IEnumerable<T>> Query;

            /// <summary>
            /// The second argument is null for the first block and the last record read for each
            /// later block; the result is null when the service returned no block.
            /// </summary>
            public Func<QueryExpresion, T, PageBlockInfo> NextPageBlock;

            /// <summary>
            /// Returns the records that follow the given last record, or the first page when the
            /// last record is null.
            /// </summary>
            public Func<QueryExpresion, T, IEnumerable<T>> PageItems;

            public Dictionary<string, Func<T, string>> Texts = new Dictionary<string, Func<T, string>>();

            public override long CountRecords()
            {
                return Count(OrderByKeys());
            }

            public override IEnumerable<Document> Documents(Action<int> loaded)
            {
                // Select is lazy as well, so each record becomes a document only when the writer
                // loop reaches it.
                return Records(loaded).Select(ToDocument);
            }

            /// <summary>
            /// Records in key order, so that a page can start after the last record of the one
            /// before.
            /// </summary>
            private QueryExpresion OrderByKeys()
            {
                // FilterTks stays empty, so every record of the set is counted and read.
                QueryExpresion qe = new QueryExpresion { OrderTks = new List<QToken>(), FilterTks = new List<QToken>() };
                foreach (PropertyInfo k in keys)
                {
                    // Tokens go in pairs of name then "asc": two keys give four tokens, such as
                    // FromUserID, asc, ToUserID, asc.
                    qe.OrderTks.Add(new QToken { TkName = k.Name });
                    qe.OrderTks.Add(new QToken { TkName = "asc" });
                }
                return qe;
            }

            private IEnumerable<T> Records(Action<int> loaded)
            {
                // Total must already hold the count, since it is read here. Example: a set of 40
                // with a Query is read in one call, while a set of 51, or UserGroup at any size,
                // is paged.
                if (Query != null && Total <= PageSize)
                {
                    List<T> all = Query(OrderByKeys()).ToList();
                    // The whole set is reported in a single load event.
                    loaded(all.Count);
                    return all;
                }
                return Paged(loaded);
            }

            private IEnumerable<T> Paged(Action<int> loaded)
            {
                // The same expression object goes with every block and page call.
                QueryExpresion qe = OrderByKeys();
                T last = null;
                // A null last record asks for the first block.
                PageBlockInfo block = NextPageBlock(qe, null);
                // A block with no pages, or with only the sentinel page, ends reading.
                while (block != null && block.PageCount > block.FirstPage)
                {
                    // i only counts pages; which page comes back depends on last, not on i.
                    for (int i = block.FirstPage; i < block.PageCount; i++)
                    {
                        List<T> items = PageItems(qe, last).ToList();
                        // Reported before the records are yielded, so load progress runs ahead of
                        // handling progress.
                        loaded(items.Count);
                        foreach (T item in items)
                            yield return item;
                        // An empty page ends the whole read at once, even with pages or blocks
                        // left, because there is no last record to continue from.
                        if (items.Count == 0)
                            yield break;
                        // The page's last record is where the next page and the next block request
                        // start, which is why records are ordered by their keys.
                        last = items[items.Count - 1];
                    }
                    if (block.IsLast)
                        break;
                    // Asks for the block that follows the last record read.
                    block = NextPageBlock(qe, last);
                }
            }

            private Document ToDocument(T record)
            {
                Document doc = new Document();
                // The invariant culture keeps numbers and dates in one text form whatever the
                // machine's culture, so a rebuild produces the same key terms.
                string[] keyValues = keys.Select(k => Convert.ToString(k.GetValue(record), CultureInfo.InvariantCulture)).ToArray();
                for (int i = 0; i < keys.Length; i++)
                    doc.Add(new StringField(keys[i].Name, keyValues[i], Field.Store.YES));
                // Example: key values "a", "b" and "3" give the term "a\tb\t3". It is not stored,
                // since each key is already stored as its own field.
                doc.Add(new StringField(KeyTermField, string.Join("\t", keyValues), Field.Store.NO));
                foreach (KeyValuePair<string, Func<T, string>> text in Texts)
                {
                    string value = text.Value(record);
                    // A null text adds no field; TextField runs the writer's analyzer over the
                    // value and stores the original text.
                    if (value != null)
                        doc.Add(new TextField(text.Key, value, Field.Store.YES));
                }
                return doc;
            }
        }
    }
}
