// Stand-in for the remote membership data service, which can't be had: the entities in memory
// and the operations the project's code calls on them, by reflection over the model in GarreLix.RDB.Data.MembershipPlus.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GarreLix.RDB.Data.MembershipPlus;

namespace MembershipPlusDataService
{
    public class DataStore
    {
        public static readonly Assembly ModelAssembly = typeof(CallContext).Assembly;
        private static readonly string ModelNs = typeof(CallContext).Namespace;

        /// <summary>
        /// The foreign key each Materialize&lt;X&gt;Ref operation follows, as "Entity.Ref" or, for all
        /// entities, "Ref" (comma-separated when the parent has a composite key). Materialize&lt;X&gt;_&lt;Fk&gt;
        /// operations name their key themselves.
        /// </summary>
        private static readonly Dictionary<string, string> RefKeys = new Dictionary<string, string>
        {
            { "Application_Ref", "ApplicationID" },
            { "UserRef", "UserID" },
            { "Announcement.UserRef", "CreatedUserID" },
            { "NotificationTaskSchedule.UserRef", "AssignerID" },
            { "UserGroupRef", "GroupID" },
            { "UserGroupMember.UserGroupRef", "UserGroupID" },
            { "UpperRef", "ParentID" },
            { "ShortMessage.UpperRef", "ReplyToID" },
            { "RoleRef", "RoleID" },
            { "EventCalendarRef", "EventID" },
            { "MemberNotificationRef", "NotificationID" },
            { "ShortMessageAttachment.ShortMessageRef", "MessageID" },
            { "ShortMessageAudience.ShortMessageRef", "MsgID" },
            { "UserAppMemberRef", "ApplicationID,UserID" },
            { "CommunicationTypeRef", "TypeID" },
            { "MemberNotificationTypeRef", "TypeID" },
            { "ShortMessageTypeRef", "TypeID" },
            { "UserAssociationTypeRef", "TypeID" },
            { "EventCalendarShareCircle.UserAssociationTypeRef", "AssocTypeID" },
            { "UserProfileTypeRef", "TypeID" },
            { "EventTypeRef", "EventTypeID" },
            { "UserGroupTypeRef", "GroupTypeID" },
        };

        private readonly Dictionary<Type, List<object>> sets = new Dictionary<Type, List<object>>();

        /// <summary>
        /// The stored records of one entity set, delay-loaded values included.
        /// </summary>
        public IEnumerable<T> Get<T>()
        {
            lock (this)
                return Records(typeof(T)).Cast<T>().ToList();
        }

        internal object Invoke(Type contract, MethodInfo op, object[] a)
        {
            if (op.Name == "SignInService")
                return new CallContext();
            Type x = ModelAssembly.GetType(ModelNs + "." + contract.Name.Substring(1, contract.Name.Length - "IService2".Length));
            Type ret = op.ReturnType;
            switch (op.Name)
            {
                case "AddOrUpdateEntities":
                    return AddOrUpdate(x, ret, (Array)a[2]);
                case "QueryEntityCount":
                    return (long)Query(x, (QueryExpresion)a[2]).Count();
                case "QueryDatabase":
                    return ToWire(x, Query(x, (QueryExpresion)a[2]));
                case "NextPageBlock":
                    return PageBlock(x, ret, a[1], (QueryExpresion)a[2], a[3]);
                case "GetPageItems":
                    return ToWire(x, After(x, (QueryExpresion)a[2], a[3]).Take(PageSize(a[1])));
                case "ConstraintQueryEntityCount":
                    return (long)Query(x, (QueryExpresion)a[3]).Count(r => Matches(x, a[2], r));
                case "ConstraintQuery":
                    return ToWire(x, Query(x, (QueryExpresion)a[3]).Where(r => Matches(x, a[2], r)));
                case "ConstraintsFindMatches":
                    return FindMatches(x, (Array)a[2], (QueryExpresion)a[3]);
                case "QuerySetConstraints":
                    return SetConstraints(x, ret, (QueryExpresion)a[2], (int)a[3], (string)a[4]);
                case "LoadEntityByNature":
                    return ToWire(x, ByParameters(x, op, a));
            }
            if (op.Name.StartsWith("LoadEntity") && x.GetProperty(op.Name.Substring("LoadEntity".Length)) != null)
            {
                // LoadEntity<Field>(cntx, <key>): a delay-loaded field of one record.
                object record = ByParameters(x, op, a).FirstOrDefault();
                return record == null ? null : x.GetProperty(op.Name.Substring("LoadEntity".Length)).GetValue(record);
            }
            if (op.Name.StartsWith("Materialize") && ret.Namespace == ModelNs && Contract(ret) != null)
                return Parent(x, op.Name.Substring("Materialize".Length), ret, a[1]);
            if (op.Name.StartsWith("Materialize"))
                return Children(x, op.Name.Substring("Materialize".Length), ret, a[1]);
            throw new NotSupportedException("The stand-in does not carry out " + contract.Name + "." + op.Name);
        }

        private List<object> Records(Type x)
        {
            List<object> list;
            if (!sets.TryGetValue(x, out list))
                sets[x] = list = new List<object>();
            return list;
        }

        private static Type Contract(Type x)
        {
            return ModelAssembly.GetType(ModelNs + ".I" + x.Name + "Service2");
        }

        /// <summary>
        /// The key properties are the parameters of the contract's LoadEntityByKey (`_ID` -> ID),
        /// or of LoadEntityByNature where the contract has no LoadEntityByKey.
        /// </summary>
        private static PropertyInfo[] Keys(Type x)
        {
            Type contract = Contract(x);
            MethodInfo byKey = contract.GetMethod("LoadEntityByKey") ?? contract.GetMethod("LoadEntityByNature");
            return byKey.GetParameters().Skip(1).Select(p => x.GetProperty(p.Name.TrimStart('_'))).ToArray();
        }

        /// <summary>
        /// Fields with an Is&lt;Field&gt;Loaded flag.
        /// </summary>
        private static PropertyInfo[] DelayFields(Type x)
        {
            return x.GetProperties().Where(p => x.GetProperty("Is" + p.Name + "Loaded") != null).ToArray();
        }

        private static string Text(object v)
        {
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static bool SameValues(PropertyInfo[] props, object r, object[] values)
        {
            return props.Select((p, i) => Equals(p.GetValue(r), values[i])).All(b => b);
        }

        /// <summary>
        /// A record as a real service hands it out: a copy without its delay-loaded values.
        /// </summary>
        private static object ToWire(Type x, object r)
        {
            object copy = x.GetMethod("ShallowCopy").Invoke(r, new object[] { false, false });
            foreach (PropertyInfo f in DelayFields(x))
            {
                f.SetValue(copy, null);
                x.GetProperty("Is" + f.Name + "Loaded").SetValue(copy, false);
            }
            return copy;
        }

        private static IList ToWire(Type x, IEnumerable<object> records)
        {
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(x));
            foreach (object r in records)
                list.Add(ToWire(x, r));
            return list;
        }

        /// <summary>
        /// An insert keeps the key it carries, except that a single numeric key that is 0 or held by
        /// another record gets the next free number; an update (IsPersisted, key present) replaces
        /// the stored record, keeping the stored delay-loaded values that were not sent.
        /// </summary>
        private object AddOrUpdate(Type x, Type resultType, Array entities)
        {
            List<object> records = Records(x);
            PropertyInfo[] keys = Keys(x);
            PropertyInfo persisted = x.GetProperty("IsPersisted");
            Type updateResult = resultType.GetGenericArguments()[0];
            IList changed = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(updateResult));
            foreach (object e in entities)
            {
                object[] keyValues = keys.Select(k => k.GetValue(e)).ToArray();
                object stored = records.FirstOrDefault(r => SameValues(keys, r, keyValues));
                if (stored != null && (bool)persisted.GetValue(e))
                {
                    foreach (PropertyInfo f in DelayFields(x))
                    {
                        PropertyInfo loaded = x.GetProperty("Is" + f.Name + "Loaded");
                        if (!(bool)loaded.GetValue(e))
                        {
                            f.SetValue(e, f.GetValue(stored));
                            loaded.SetValue(e, true);
                        }
                    }
                    records[records.IndexOf(stored)] = e;
                }
                else
                {
                    Type keyType = keys[0].PropertyType;
                    if (keys.Length == 1 && (keyType == typeof(int) || keyType == typeof(long)) && (stored != null || Convert.ToInt64(keyValues[0]) == 0))
                    {
                        long next = records.Select(r => Convert.ToInt64(keys[0].GetValue(r))).DefaultIfEmpty(0).Max() + 1;
                        keys[0].SetValue(e, Convert.ChangeType(next, keyType));
                    }
                    else if (stored != null)
                        records.Remove(stored);
                    records.Add(e);
                }
                persisted.SetValue(e, true);
                object item = Activator.CreateInstance(updateResult);
                updateResult.GetProperty("UpdatedItem").SetValue(item, e);
                changed.Add(item);
            }
            object result = Activator.CreateInstance(resultType);
            resultType.GetProperty("ChangedEntities").SetValue(result, changed);
            return result;
        }

        /// <summary>
        /// The records passing QueryExpresion.FilterTks, ordered by its OrderTks (by key when none).
        /// </summary>
        private IEnumerable<object> Query(Type x, QueryExpresion q)
        {
            IEnumerable<object> found = Records(x);
            if (q != null && q.FilterTks != null && q.FilterTks.Count > 0)
                found = found.Where(r => new Filter(r, q.FilterTks).Result);
            return found.OrderBy(r => r, new OrderComparer(x, q)).ToList();
        }

        /// <summary>
        /// The records of the query that come after prevlast in its order (all when prevlast is null).
        /// </summary>
        private IEnumerable<object> After(Type x, QueryExpresion q, object prevlast)
        {
            OrderComparer order = new OrderComparer(x, q);
            return Query(x, q).Where(r => prevlast == null || order.Compare(r, prevlast) > 0);
        }

        private static int PageSize(object set)
        {
            int size = (int)set.GetType().GetProperty("PageSize_").GetValue(set);
            return size > 0 ? size : int.MaxValue;
        }

        /// <summary>
        /// Up to set.PageBlockSize pages of set.PageSize_ items after prevlast; each page's LastItem
        /// is its last item, and IsLastBlock tells that nothing follows the block.
        /// </summary>
        private object PageBlock(Type x, Type blockType, object set, QueryExpresion q, object prevlast)
        {
            int pageSize = PageSize(set);
            int blockSize = Math.Max(1, (int)set.GetType().GetProperty("PageBlockSize").GetValue(set));
            List<object> rest = After(x, q, prevlast).ToList();
            Type pageType = blockType.GetProperty("Pages").PropertyType.GetElementType();
            List<object> pages = new List<object>();
            for (int start = 0; start < rest.Count && pages.Count < blockSize; start += pageSize)
            {
                IList items = ToWire(x, rest.Skip(start).Take(pageSize));
                object page = Activator.CreateInstance(pageType);
                pageType.GetProperty("Items").SetValue(page, items);
                pageType.GetProperty("LastItem").SetValue(page, items[items.Count - 1]);
                pages.Add(page);
            }
            Array pageArray = Array.CreateInstance(pageType, pages.Count);
            for (int i = 0; i < pages.Count; i++)
                pageArray.SetValue(pages[i], i);
            object block = Activator.CreateInstance(blockType);
            blockType.GetProperty("Pages").SetValue(block, pageArray);
            blockType.GetProperty("BlockCount").SetValue(block, pages.Count);
            blockType.GetProperty("IsLastBlock").SetValue(block, rest.Count <= (long)pageSize * blockSize);
            return block;
        }

        /// <summary>
        /// The &lt;Fk&gt;Wrap members of an XSetConstraints, with the foreign-key property each wraps.
        /// </summary>
        private static IEnumerable<Tuple<PropertyInfo, PropertyInfo>> Wraps(Type x, Type constraintsType)
        {
            return constraintsType.GetProperties().Where(p => p.Name.EndsWith("Wrap"))
                .Select(w => Tuple.Create(w, x.GetProperty(w.Name.Substring(0, w.Name.Length - "Wrap".Length))));
        }

        /// <summary>
        /// A record matches constraints when each set wrap's KeyValue equals its foreign key (null
        /// matching null).
        /// </summary>
        private static bool Matches(Type x, object constraints, object r)
        {
            foreach (var w in Wraps(x, constraints.GetType()))
            {
                object wrap = w.Item1.GetValue(constraints);
                if (wrap != null && !Equals(wrap.GetType().GetProperty("KeyValue").GetValue(wrap), w.Item2.GetValue(r)))
                    return false;
            }
            return true;
        }

        private ConstraintsPtr[] FindMatches(Type x, Array cnstSets, QueryExpresion q)
        {
            List<object> found = Query(x, q).ToList();
            List<ConstraintsPtr> ptrs = new List<ConstraintsPtr>();
            for (int i = 0; i < cnstSets.Length; i++)
            {
                long count = found.Count(r => Matches(x, cnstSets.GetValue(i), r));
                if (count > 0)
                    ptrs.Add(new ConstraintsPtr { FkeysIndex = i, ItemCount = count });
            }
            return ptrs.ToArray();
        }

        /// <summary>
        /// The records grouped by their foreign-key values, each group an XSetConstraints with its
        /// ItemCount; max groups a page, NextPageId the index of the next page's first group.
        /// </summary>
        private object SetConstraints(Type x, Type collType, QueryExpresion q, int max, string nextId)
        {
            Type cType = collType.GetProperty("AvailableOnes").PropertyType.GetElementType();
            PropertyInfo cacheKey = cType.GetProperty("CacheKey");
            List<object> found = Query(x, q).ToList();
            List<object> groups = new List<object>();
            foreach (var g in found.Select(r => ConstraintsOf(x, cType, r)).GroupBy(c => (string)cacheKey.GetValue(c)))
            {
                object c = g.First();
                cType.GetProperty("ItemCount").SetValue(c, (long)g.Count());
                groups.Add(c);
            }
            int start = nextId == null ? 0 : int.Parse(nextId);
            int take = max > 0 ? max : groups.Count;
            Array page = Array.CreateInstance(cType, Math.Max(0, Math.Min(take, groups.Count - start)));
            for (int i = 0; i < page.Length; i++)
                page.SetValue(groups[start + i], i);
            object coll = Activator.CreateInstance(collType);
            collType.GetProperty("AvailableOnes").SetValue(coll, page);
            collType.GetProperty("NextPageId").SetValue(coll, start + take < groups.Count ? (start + take).ToString() : null);
            collType.GetProperty("AllCounts").SetValue(coll, (long)found.Count);
            return coll;
        }

        private static object ConstraintsOf(Type x, Type cType, object r)
        {
            object c = Activator.CreateInstance(cType);
            foreach (var w in Wraps(x, cType))
            {
                object wrap = Activator.CreateInstance(w.Item1.PropertyType);
                wrap.GetType().GetProperty("KeyValue").SetValue(wrap, w.Item2.GetValue(r));
                w.Item1.SetValue(c, wrap);
            }
            return c;
        }

        /// <summary>
        /// The records whose properties equal the operation's parameters (`_Name` -> Name).
        /// </summary>
        private IEnumerable<object> ByParameters(Type x, MethodInfo op, object[] a)
        {
            PropertyInfo[] props = op.GetParameters().Skip(1).Select(p => x.GetProperty(p.Name.TrimStart('_'))).ToArray();
            return Records(x).Where(r => SameValues(props, r, a.Skip(1).ToArray())).ToList();
        }

        /// <summary>
        /// The foreign-key properties that Materialize&lt;relation&gt; on x follows.
        /// </summary>
        private static string[] RefKeyNames(Type x, string relation)
        {
            string fks;
            if (!RefKeys.TryGetValue(x.Name + "." + relation, out fks) && !RefKeys.TryGetValue(relation, out fks))
                fks = relation.Substring(relation.IndexOf('_') + 1);
            return fks.Split(',');
        }

        /// <summary>
        /// Materialize&lt;X&gt;Ref / Materialize&lt;X&gt;_&lt;Fk&gt;: the parent whose key equals the entity's foreign key.
        /// </summary>
        private object Parent(Type x, string relation, Type parentType, object entity)
        {
            object[] fkValues = RefKeyNames(x, relation).Select(fk => x.GetProperty(fk).GetValue(entity)).ToArray();
            object parent = Records(parentType).FirstOrDefault(r => SameValues(Keys(parentType), r, fkValues));
            return parent == null ? null : ToWire(parentType, parent);
        }

        /// <summary>
        /// Materialize&lt;Xs&gt; / Materialize&lt;X&gt;_&lt;Fk&gt;s: a new child set counting the children whose
        /// foreign key (the one of the child's relation back to x) equals this entity's key.
        /// </summary>
        private object Children(Type x, string relation, Type setType, object entity)
        {
            Type child = ModelAssembly.GetType(ModelNs + "." + setType.Name.Substring(0, setType.Name.Length - "Set".Length));
            string back = relation.Contains('_') ? relation.Substring(0, relation.Length - 1)
                : Contract(child).GetMethods().Where(m => m.ReturnType == x && m.Name.StartsWith("Materialize"))
                    .Select(m => m.Name.Substring("Materialize".Length)).FirstOrDefault();
            object set = Activator.CreateInstance(setType);
            if (back != null)
            {
                PropertyInfo[] fks = RefKeyNames(child, back).Select(fk => child.GetProperty(fk)).ToArray();
                object[] key = Keys(x).Select(k => k.GetValue(entity)).ToArray();
                setType.GetProperty("EntityCount").SetValue(set, (long)Records(child).Count(r => SameValues(fks, r, key)));
            }
            return set;
        }

        /// <summary>
        /// Evaluates the filter tokens the runners build: a property name, `==` with a quoted or
        /// numeric literal, `is null`, `&amp;&amp;`, `(`, `)`.
        /// </summary>
        private class Filter
        {
            private readonly object record;
            private readonly List<QToken> tokens;
            private int pos;

            public Filter(object record, List<QToken> tokens)
            {
                this.record = record;
                this.tokens = tokens;
                Result = And();
            }

            public bool Result { get; }

            private string Next()
            {
                return tokens[pos++].TkName;
            }

            private bool And()
            {
                bool value = Term();
                while (pos < tokens.Count && tokens[pos].TkName == "&&")
                {
                    pos++;
                    value &= Term();
                }
                return value;
            }

            private bool Term()
            {
                string name = Next();
                if (name == "(")
                {
                    bool inner = And();
                    Next(); // ")"
                    return inner;
                }
                object value = record.GetType().GetProperty(name).GetValue(record);
                if (Next() == "is null")
                    return value == null;
                string literal = Next();
                if (literal.Length >= 2 && literal.StartsWith("\"") && literal.EndsWith("\""))
                    literal = literal.Substring(1, literal.Length - 2);
                return value != null && Text(value) == literal;
            }
        }

        /// <summary>
        /// Orders by the OrderTks properties ("asc"/"desc" after a name), by the key when none;
        /// null first, strings ordinally.
        /// </summary>
        private class OrderComparer : IComparer<object>
        {
            private readonly List<Tuple<PropertyInfo, int>> by = new List<Tuple<PropertyInfo, int>>();

            public OrderComparer(Type x, QueryExpresion q)
            {
                foreach (QToken t in q == null || q.OrderTks == null ? new List<QToken>() : q.OrderTks)
                {
                    if (t.TkName == "desc")
                        by[by.Count - 1] = Tuple.Create(by[by.Count - 1].Item1, -1);
                    else if (t.TkName != "asc")
                        by.Add(Tuple.Create(x.GetProperty(t.TkName), 1));
                }
                if (by.Count == 0)
                    by.AddRange(Keys(x).Select(k => Tuple.Create(k, 1)));
            }

            public int Compare(object a, object b)
            {
                foreach (var o in by)
                {
                    object va = o.Item1.GetValue(a), vb = o.Item1.GetValue(b);
                    int c = va == null || vb == null ? (va == null ? 0 : 1) - (vb == null ? 0 : 1)
                        : va is string ? string.CompareOrdinal((string)va, (string)vb)
                        : Comparer<object>.Default.Compare(va, vb);
                    if (c != 0)
                        return o.Item2 * c;
                }
                return 0;
            }
        }
    }
}
