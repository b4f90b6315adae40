// Stand-in for Couchbase.Lite.Query (QueryBuilder, Expression, SelectResult, Ordering, results, live queries, indexes): evaluated over the stored documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Row = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<string, object>>;

namespace Couchbase.Lite.Query
{
    public interface IExpression
    {
        IExpression EqualTo(IExpression expression);
        IExpression NotEqualTo(IExpression expression);
        IExpression And(IExpression expression);
        IExpression Or(IExpression expression);
        IExpression IsNullOrMissing();
    }

    public static class Expression
    {
        public static IExpression Property(string property) => Expr.Property(property);
        public static IExpression String(string value) => Expr.Constant(value);
        public static IExpression Long(long value) => Expr.Constant(value);
        public static IExpression Boolean(bool value) => Expr.Constant(value);
    }

    public static class Meta
    {
        public static IExpression ID { get; } = new Expr("meta().id", "id", (id, body) => id);
    }

    public interface ISelectResult { }

    public interface ISelectResultAs : ISelectResult
    {
        ISelectResult As(string alias);
    }

    public static class SelectResult
    {
        public static ISelectResult All() => new SelectItem(null, null);
        public static ISelectResultAs Expression(IExpression expression) => new SelectItem((Expr)expression, null);
        public static ISelectResultAs Property(string property) => new SelectItem(Expr.Property(property), null);
    }

    public interface IDataSource { }

    public static class DataSource
    {
        public static IDataSource Database(Couchbase.Lite.Database database) => new DatabaseSource(database);
    }

    public interface IOrdering { }

    public interface ISortOrder : IOrdering
    {
        IOrdering Ascending();
        IOrdering Descending();
    }

    public static class Ordering
    {
        public static ISortOrder Property(string property) => new SortItem(Expr.Property(property), true);
    }

    public interface IQuery : IDisposable
    {
        IResultSet Execute();
        ListenerToken AddChangeListener(TaskScheduler scheduler, EventHandler<QueryChangedEventArgs> handler);
        ListenerToken AddChangeListener(EventHandler<QueryChangedEventArgs> handler);
        void RemoveChangeListener(ListenerToken token);
    }

    public interface ISelect : IQuery
    {
        IFrom From(IDataSource dataSource);
    }

    public interface IFrom : IQuery
    {
        IWhere Where(IExpression expression);
    }

    public interface IWhere : IQuery
    {
        IOrderBy OrderBy(params IOrdering[] orderings);
    }

    public interface IOrderBy : IQuery { }

    public static class QueryBuilder
    {
        public static ISelect Select(params ISelectResult[] results) => new QueryImpl(results.Cast<SelectItem>().ToArray());
    }

    public interface IResultSet : IEnumerable<Result>, IDisposable
    {
        List<Result> AllResults();
    }

    // One row: the selected values by name (alias, last property name, "id" for Meta.ID, the database name for All()).
    public sealed class Result : DictionaryObject
    {
        internal Result(Dictionary<string, object> values, Store store) : base(values, store, false)
        {
        }
    }

    public sealed class QueryChangedEventArgs : EventArgs
    {
        internal QueryChangedEventArgs(IQuery query, IResultSet results, Exception error) => (Query, Results, Error) = (query, results, error);
        public IQuery Query { get; }
        public IResultSet Results { get; }
        public Exception Error { get; }
    }

    public interface IIndex { }

    public interface IValueIndex : IIndex { }

    public interface IValueIndexItem { }

    public static class IndexBuilder
    {
        public static IValueIndex ValueIndex(params IValueIndexItem[] items) => new ValueIndexImpl("value(" + string.Join(",", (object[])items) + ")");
    }

    public static class ValueIndexItem
    {
        public static IValueIndexItem Expression(IExpression expression) => new ValueIndexImpl(expression.ToString());
    }

    // An index is only kept by name with its description; queries scan the documents.
    internal sealed class ValueIndexImpl : IValueIndex, IValueIndexItem
    {
        private readonly string _text;

        internal ValueIndexImpl(string text) => _text = text;
        public override string ToString() => _text;
    }

    internal sealed class DatabaseSource : IDataSource
    {
        internal DatabaseSource(Couchbase.Lite.Database database) => Database = database ?? throw new ArgumentNullException(nameof(database));
        internal Couchbase.Lite.Database Database { get; }
    }

    internal sealed class SelectItem : ISelectResultAs
    {
        internal SelectItem(Expr expression, string alias) => (Expr, Alias) = (expression, alias);
        internal Expr Expr { get; }
        internal string Alias { get; }
        public ISelectResult As(string alias) => new SelectItem(Expr, alias);
    }

    internal sealed class SortItem : ISortOrder
    {
        internal SortItem(Expr expression, bool ascending) => (Expr, IsAscending) = (expression, ascending);
        internal Expr Expr { get; }
        internal bool IsAscending { get; }
        public IOrdering Ascending() => new SortItem(Expr, true);
        public IOrdering Descending() => new SortItem(Expr, false);
    }

    // An expression evaluates to a plain value for one document; Missing stands for an absent property (N1QL
    // MISSING). Comparisons with MISSING or NULL are unknown (null); AND/OR follow three-valued logic.
    internal sealed class Expr : IExpression
    {
        internal static readonly object Missing = new object();
        private readonly Func<string, Dictionary<string, object>, object> _eval;
        private readonly string _text;

        internal Expr(string text, string columnName, Func<string, Dictionary<string, object>, object> eval)
        {
            (_text, ColumnName, _eval) = (text, columnName, eval);
        }

        internal string ColumnName { get; }
        internal object Eval(string id, Dictionary<string, object> body) => _eval(id, body);
        internal static Expr Constant(object value) => new Expr(Values.ToJson(value), null, (id, body) => value);

        internal static Expr Property(string path)
        {
            var parts = (path ?? throw new ArgumentNullException(nameof(path))).Split('.');
            return new Expr(path, parts[parts.Length - 1], (id, body) =>
            {
                object current = body;
                foreach (var part in parts)
                {
                    if (!(current is Dictionary<string, object> dict) || !dict.TryGetValue(part, out current))
                    {
                        return Missing;
                    }
                }
                return current;
            });
        }

        public IExpression EqualTo(IExpression expression) => Equality("=", (Expr)expression, true);
        public IExpression NotEqualTo(IExpression expression) => Equality("!=", (Expr)expression, false);

        public IExpression And(IExpression expression)
        {
            var other = (Expr)expression;
            return new Expr($"({this} AND {other})", null, (id, body) =>
            {
                object a = Eval(id, body), b = other.Eval(id, body);
                return IsFalse(a) || IsFalse(b) ? false : IsTrue(a) && IsTrue(b) ? true : (object)null;
            });
        }

        public IExpression Or(IExpression expression)
        {
            var other = (Expr)expression;
            return new Expr($"({this} OR {other})", null, (id, body) =>
            {
                object a = Eval(id, body), b = other.Eval(id, body);
                return IsTrue(a) || IsTrue(b) ? true : IsFalse(a) && IsFalse(b) ? false : (object)null;
            });
        }

        public IExpression IsNullOrMissing() => new Expr($"({this} IS NULL OR MISSING)", null, (id, body) =>
        {
            var value = Eval(id, body);
            return value == null || ReferenceEquals(value, Missing);
        });

        private Expr Equality(string op, Expr other, bool whenEqual) => new Expr($"({this} {op} {other})", null, (id, body) =>
        {
            object a = Eval(id, body), b = other.Eval(id, body);
            if (a == null || b == null || ReferenceEquals(a, Missing) || ReferenceEquals(b, Missing))
            {
                return null;
            }
            var numbers = (a is long || a is double) && (b is long || b is double);
            var equal = (numbers || a.GetType() == b.GetType()) && Compare(a, b) == 0;
            return equal == whenEqual;
        });

        internal static bool IsTrue(object value) => value is bool b && b;
        private static bool IsFalse(object value) => value is bool b && !b;

        // Sort order of N1QL: missing, null, booleans, numbers, strings, arrays, dictionaries.
        internal static int Compare(object a, object b)
        {
            int rankA = Rank(a), rankB = Rank(b);
            if (rankA != rankB)
            {
                return rankA.CompareTo(rankB);
            }
            // Arrays and dictionaries of the same rank are ordered here by their JSON text with
            // ordinal comparison, so [10] sorts before [9]. N1QL, which Couchbase Lite follows,
            // compares arrays element by element.
            return a switch
            {
                bool ba => ba.CompareTo((bool)b),
                long la when b is long lb => la.CompareTo(lb),
                long _ or double _ => Values.ToDouble(a).CompareTo(Values.ToDouble(b)),
                string sa => string.CompareOrdinal(sa, (string)b),
                List<object> _ or Dictionary<string, object> _ => string.CompareOrdinal(Values.ToJson(a), Values.ToJson(b)),
                _ => 0,
            };
        }

        private static int Rank(object value) => ReferenceEquals(value, Missing) ? 0 : value switch
        {
            null => 1,
            bool _ => 2,
            long _ or double _ => 3,
            string _ => 4,
            List<object> _ => 5,
            _ => 6,
        };

        public override string ToString() => _text;
    }

    internal sealed class ResultSet : IResultSet
    {
        private readonly List<Result> _results;

        internal ResultSet(List<Result> results) => _results = results;
        public List<Result> AllResults() => new List<Result>(_results);
        public IEnumerator<Result> GetEnumerator() => _results.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Disposing does nothing in this stub, and the rows stay readable afterwards. Couchbase
        /// Lite's result set releases its native query enumerator when disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal sealed class QueryImpl : ISelect, IFrom, IWhere, IOrderBy
    {
        private readonly SelectItem[] _select;
        private readonly List<LiveListener> _listeners = new List<LiveListener>();
        private Couchbase.Lite.Database _database;
        private Store _subscribed;
        private Expr _where;
        private SortItem[] _order = new SortItem[0];

        internal QueryImpl(SelectItem[] select) => _select = select;

        public IFrom From(IDataSource dataSource)
        {
            _database = ((DatabaseSource)dataSource).Database;
            return this;
        }

        public IWhere Where(IExpression expression)
        {
            _where = (Expr)expression;
            return this;
        }

        public IOrderBy OrderBy(params IOrdering[] orderings)
        {
            _order = orderings.Cast<SortItem>().ToArray();
            return this;
        }

        public IResultSet Execute() => new ResultSet(Run());

        private List<Result> Run()
        {
            var store = _database.Store;
            var rows = new List<Row>();
            lock (store.Lock)
            {
                store.Refresh();
                rows.AddRange(store.Docs.Where(kv => _where == null || Expr.IsTrue(_where.Eval(kv.Key, kv.Value.Body)))
                    .Select(kv => new Row(kv.Key, kv.Value.Body)));
            }
            if (_order.Length > 0)
            {
                rows = rows.OrderBy(r => r, Comparer<Row>.Create(CompareRows)).ToList();
            }
            var results = new List<Result>();
            foreach (var row in rows)
            {
                var values = new Dictionary<string, object>();
                for (var i = 0; i < _select.Length; i++)
                {
                    var item = _select[i];
                    var value = item.Expr == null ? row.Value : item.Expr.Eval(row.Key, row.Value);
                    if (!ReferenceEquals(value, Expr.Missing))
                    {
                        values[item.Alias ?? (item.Expr == null ? _database.Name : item.Expr.ColumnName ?? "$" + (i + 1))] = value;
                    }
                }
                results.Add(new Result(values, store));
            }
            return results;
        }

        private int CompareRows(Row x, Row y)
        {
            foreach (var order in _order)
            {
                var c = Expr.Compare(order.Expr.Eval(x.Key, x.Value), order.Expr.Eval(y.Key, y.Value));
                if (c != 0)
                {
                    return order.IsAscending ? c : -c;
                }
            }
            return 0;
        }

        public ListenerToken AddChangeListener(EventHandler<QueryChangedEventArgs> handler) => AddChangeListener(null, handler);

        // A live query: the handler gets the current results shortly after this call, then again whenever
        // a save, purge or pull changes them.
        public ListenerToken AddChangeListener(TaskScheduler scheduler, EventHandler<QueryChangedEventArgs> handler)
        {
            var listener = new LiveListener { Handler = handler, Scheduler = scheduler ?? TaskScheduler.Default };
            lock (_listeners)
            {
                _listeners.Add(listener);
                if (_subscribed == null)
                {
                    _subscribed = _database.Store;
                    _subscribed.Changed += OnDatabaseChanged;
                }
            }
            Schedule(listener);
            return new ListenerToken(() => Remove(listener));
        }

        public void RemoveChangeListener(ListenerToken token)
        {
            token?.Remove();
        }

        private void Remove(LiveListener listener)
        {
            lock (_listeners)
            {
                listener.Removed = true;
                _listeners.Remove(listener);
                if (_listeners.Count == 0 && _subscribed != null)
                {
                    _subscribed.Changed -= OnDatabaseChanged;
                    _subscribed = null;
                }
            }
        }

        private LiveListener[] Listeners()
        {
            lock (_listeners)
            {
                return _listeners.ToArray();
            }
        }

        private void OnDatabaseChanged()
        {
            foreach (var listener in Listeners())
            {
                Schedule(listener);
            }
        }

        private void Schedule(LiveListener listener)
        {
            if (Interlocked.Exchange(ref listener.Queued, 1) == 1)
            {
                return;
            }
            Work.Enter();
            Task.Delay(5).ContinueWith(_ => Fire(listener), CancellationToken.None, TaskContinuationOptions.None, listener.Scheduler);
        }

        private void Fire(LiveListener listener)
        {
            try
            {
                lock (listener)
                {
                    Volatile.Write(ref listener.Queued, 0);
                    if (listener.Removed)
                    {
                        return;
                    }
                    List<Result> results = null;
                    Exception error = null;
                    try
                    {
                        results = Run();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    var json = results == null ? null : Values.ToJson(results.Select(r => r._data));
                    if (listener.Fired && error == null && json == listener.LastJson)
                    {
                        return;
                    }
                    listener.Fired = true;
                    listener.LastJson = json;
                    listener.Handler(this, new QueryChangedEventArgs(this, new ResultSet(results ?? new List<Result>()), error));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: query change listener: " + e);
            }
            finally
            {
                Work.Exit();
            }
        }

        public void Dispose()
        {
            foreach (var listener in Listeners())
            {
                Remove(listener);
            }
        }

        private sealed class LiveListener
        {
            public EventHandler<QueryChangedEventArgs> Handler;
            public TaskScheduler Scheduler;
            public int Queued;
            public bool Removed;
            public bool Fired;
            public string LastJson;
        }
    }
}
