// Stand-in for Couchbase.Lite (value handling): converts between the API objects and plain JSON-like data (long, double, bool, string, Dictionary, List).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite
{
    internal static class Values
    {
        // Plain stored value -> API object (nested dictionaries/arrays wrapped, blob metadata turned into a Blob).
        internal static object Wrap(object value, Store store, bool mutable) => value switch
        {
            Dictionary<string, object> d when Blob.IsMeta(d) => new Blob(d, store),
            Dictionary<string, object> d => mutable ? new MutableDictionaryObject(d, store) : new DictionaryObject(d, store, false),
            List<object> l => mutable ? new MutableArrayObject(l, store) : new ArrayObject(l, store, false),
            _ => value,
        };

        // Value given to a setter -> what a mutable container keeps (like CBL: ints become long, dates ISO strings).
        internal static object Normalize(object value) => value switch
        {
            null or string or bool or Blob or MutableDictionaryObject or MutableArrayObject => value,
            DictionaryObject d => d.ToMutable(),
            ArrayObject a => a.ToMutable(),
            DateTimeOffset dto => dto.ToString("o", CultureInfo.InvariantCulture),
            DateTime dt => new DateTimeOffset(dt).ToString("o", CultureInfo.InvariantCulture),
            JValue jv => Normalize(jv.Value),
            float f => (double)f,
            double or decimal => Convert.ToDouble(value, CultureInfo.InvariantCulture),
            sbyte or byte or short or ushort or int or uint or long or ulong => Convert.ToInt64(value, CultureInfo.InvariantCulture),
            JObject jo => Fill(jo.Properties().Select(p => new KeyValuePair<string, object>(p.Name, p.Value))),
            IDictionary map => Fill(map.Cast<DictionaryEntry>().Select(e => new KeyValuePair<string, object>(Convert.ToString(e.Key, CultureInfo.InvariantCulture), e.Value))),
            IEnumerable items => items.Cast<object>().Aggregate(new MutableArrayObject(), (array, item) => array.AddValue(item)),
            _ => throw new ArgumentException($"Invalid value type for a Couchbase Lite document: {value.GetType().FullName}"),
        };

        private static MutableDictionaryObject Fill(IEnumerable<KeyValuePair<string, object>> pairs)
        {
            var dict = new MutableDictionaryObject();
            foreach (var pair in pairs)
            {
                dict.Set(pair.Key, pair.Value);
            }
            return dict;
        }

        // API object or stored value -> deep plain copy. With blobs == null Blob objects are kept (copying);
        // otherwise they become their metadata dictionary and are collected (saving/serializing).
        internal static object ToPlain(object value, List<Blob> blobs) => value switch
        {
            Blob blob when blobs != null => Collect(blob, blobs),
            DictionaryObject d => ToPlain(d._data, blobs),
            ArrayObject a => ToPlain(a._list, blobs),
            Dictionary<string, object> dict => dict.ToDictionary(kv => kv.Key, kv => ToPlain(kv.Value, blobs)),
            List<object> list => list.Select(v => ToPlain(v, blobs)).ToList(),
            _ => value,
        };

        private static Dictionary<string, object> Collect(Blob blob, List<Blob> blobs)
        {
            blobs.Add(blob);
            return blob.Meta();
        }

        internal static object FromToken(JToken token) => token.Type switch
        {
            JTokenType.Object => ((JObject)token).Properties().ToDictionary(p => p.Name, p => FromToken(p.Value)),
            JTokenType.Array => token.Select(FromToken).ToList(),
            JTokenType.Integer => ((JValue)token).Value is long l ? (object)l : Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture),
            JTokenType.Float => Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture),
            JTokenType.Boolean => (bool)token,
            JTokenType.Null or JTokenType.Undefined => null,
            _ => token.ToString(),
        };

        internal static JToken ParseJson(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                return JToken.Load(reader);
            }
        }

        internal static string ToJson(object plain)
        {
            return JsonConvert.SerializeObject(plain);
        }

        internal static string Sha1Hex(string text) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        // Writes a file so that readers never see half of it and the data is on disk when this returns.
        internal static void WriteAtomic(string path, byte[] data)
        {
            var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            using (var fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write))
            {
                fs.Write(data, 0, data.Length);
                fs.Flush(true);
            }
            File.Move(tmp, path, true);
        }

        internal static long ToLong(object value) => value is long l ? l : value is double d ? (long)d : value is bool b && b ? 1 : 0;
        internal static double ToDouble(object value) => value is long l ? l : value is double d ? d : value is bool b && b ? 1 : 0;

        internal static bool ToBool(object value) => value switch
        {
            null => false,
            bool b => b,
            long l => l != 0,
            double d => d != 0,
            string s => s.Length > 0 && s != "0" && !s.Equals("false", StringComparison.OrdinalIgnoreCase),
            _ => true,
        };

        internal static DateTimeOffset ToDate(object value)
        {
            if (value is string s && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date))
            {
                return date;
            }
            return default(DateTimeOffset);
        }
    }

    // Counts background work (query-listener callbacks, replication passes) so a host can wait for it.
    internal static class Work
    {
        private static int _pending;

        internal static int Pending => Volatile.Read(ref _pending);

        internal static void Enter()
        {
            Interlocked.Increment(ref _pending);
        }

        internal static void Exit()
        {
            Interlocked.Decrement(ref _pending);
        }
    }

    // Serializes documents, dictionaries, arrays and blobs as plain JSON (JsonConvert.SerializeObject(mutableDoc)).
    internal sealed class PlainJsonConverter : JsonConverter
    {
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, Values.ToPlain(value, new List<Blob>()));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
