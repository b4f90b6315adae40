// Stand-in for Couchbase.Lite (Document, MutableDocument, DictionaryObject, ArrayObject and their mutable forms, Fragment, Blob).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Couchbase.Lite
{
    public interface IDictionaryObject
    {
        Fragment this[string key] { get; }
        int Count { get; }
        bool Contains(string key);
        ArrayObject GetArray(string key);
        Blob GetBlob(string key);
        bool GetBoolean(string key);
        DateTimeOffset GetDate(string key);
        DictionaryObject GetDictionary(string key);
        double GetDouble(string key);
        float GetFloat(string key);
        int GetInt(string key);
        long GetLong(string key);
        string GetString(string key);
        object GetValue(string key);
    }

    public interface IArray : IEnumerable<object>
    {
        Fragment this[int index] { get; }
        int Count { get; }
        DictionaryObject GetDictionary(int index);
        long GetLong(int index);
        string GetString(int index);
        object GetValue(int index);
    }

    [JsonConverter(typeof(PlainJsonConverter))]
    public class DictionaryObject : IDictionaryObject
    {
        internal Dictionary<string, object> _data;
        internal Store _store;
        internal readonly bool _mutable;

        internal DictionaryObject(Dictionary<string, object> data, Store store, bool mutable)
        {
            _data = data ?? new Dictionary<string, object>();
            _store = store;
            _mutable = mutable;
        }

        internal object Get(string key)
        {
            if (key == null || !_data.TryGetValue(key, out var value))
            {
                return null;
            }
            var wrapped = Values.Wrap(value, _store, _mutable);
            if (_mutable && !ReferenceEquals(wrapped, value))
            {
                _data[key] = wrapped;
            }
            return wrapped;
        }

        internal void Set(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            _data[key] = Values.Normalize(value);
        }

        public Fragment this[string key] => new Fragment(Get(key));
        public int Count => _data.Count;
        public bool Contains(string key) => key != null && _data.ContainsKey(key);
        public ArrayObject GetArray(string key) => Get(key) as ArrayObject;
        public Blob GetBlob(string key) => Get(key) as Blob;
        public bool GetBoolean(string key) => Values.ToBool(Get(key));
        public DateTimeOffset GetDate(string key) => Values.ToDate(Get(key));
        public DictionaryObject GetDictionary(string key) => Get(key) as DictionaryObject;
        public double GetDouble(string key) => Values.ToDouble(Get(key));
        public float GetFloat(string key) => (float)Values.ToDouble(Get(key));
        public int GetInt(string key) => (int)Values.ToLong(Get(key));
        public long GetLong(string key) => Values.ToLong(Get(key));
        public string GetString(string key) => Get(key) as string;
        public object GetValue(string key) => Get(key);

        public MutableDictionaryObject ToMutable()
        {
            return new MutableDictionaryObject((Dictionary<string, object>)Values.ToPlain(_data, null), _store);
        }

        public override string ToString() => Values.ToJson(Values.ToPlain(this, new List<Blob>()));
    }

    public sealed class MutableDictionaryObject : DictionaryObject
    {
        public MutableDictionaryObject() : base(null, null, true)
        {
        }

        internal MutableDictionaryObject(Dictionary<string, object> data, Store store) : base(data, store, true)
        {
        }

        public new MutableArrayObject GetArray(string key) => Get(key) as MutableArrayObject;
        public new MutableDictionaryObject GetDictionary(string key) => Get(key) as MutableDictionaryObject;
        public MutableDictionaryObject SetString(string key, string value) => Put(key, value);
        public MutableDictionaryObject SetBoolean(string key, bool value) => Put(key, value);
        public MutableDictionaryObject SetInt(string key, int value) => Put(key, value);
        public MutableDictionaryObject SetLong(string key, long value) => Put(key, value);
        public MutableDictionaryObject SetFloat(string key, float value) => Put(key, value);
        public MutableDictionaryObject SetDouble(string key, double value) => Put(key, value);
        public MutableDictionaryObject SetDate(string key, DateTimeOffset value) => Put(key, value);
        public MutableDictionaryObject SetArray(string key, ArrayObject value) => Put(key, value);
        public MutableDictionaryObject SetDictionary(string key, DictionaryObject value) => Put(key, value);
        public MutableDictionaryObject SetBlob(string key, Blob value) => Put(key, value);
        public MutableDictionaryObject SetValue(string key, object value) => Put(key, value);

        public MutableDictionaryObject Remove(string key)
        {
            _data.Remove(key);
            return this;
        }

        private MutableDictionaryObject Put(string key, object value)
        {
            Set(key, value);
            return this;
        }
    }

    public class Document : DictionaryObject, IDisposable
    {
        internal Document(string id, Dictionary<string, object> body, Store store, bool mutable) : base(body, store, mutable)
        {
            Id = id;
        }

        public string Id { get; }

        public new MutableDocument ToMutable()
        {
            return new MutableDocument(Id, (Dictionary<string, object>)Values.ToPlain(_data, null), _store);
        }

        public void Dispose()
        {
        }
    }

    public sealed class MutableDocument : Document
    {
        public MutableDocument(string id) : base(id ?? Guid.NewGuid().ToString("N"), null, null, true)
        {
        }

        internal MutableDocument(string id, Dictionary<string, object> body, Store store) : base(id, body, store, true)
        {
        }

        public new MutableArrayObject GetArray(string key) => Get(key) as MutableArrayObject;
        public new MutableDictionaryObject GetDictionary(string key) => Get(key) as MutableDictionaryObject;
        public MutableDocument SetString(string key, string value) => Put(key, value);
        public MutableDocument SetBoolean(string key, bool value) => Put(key, value);
        public MutableDocument SetInt(string key, int value) => Put(key, value);
        public MutableDocument SetLong(string key, long value) => Put(key, value);
        public MutableDocument SetDouble(string key, double value) => Put(key, value);
        public MutableDocument SetDate(string key, DateTimeOffset value) => Put(key, value);
        public MutableDocument SetArray(string key, ArrayObject value) => Put(key, value);
        public MutableDocument SetBlob(string key, Blob value) => Put(key, value);
        public MutableDocument SetValue(string key, object value) => Put(key, value);

        public MutableDocument Remove(string key)
        {
            _data.Remove(key);
            return this;
        }

        private MutableDocument Put(string key, object value)
        {
            Set(key, value);
            return this;
        }
    }

    [JsonConverter(typeof(PlainJsonConverter))]
    public class ArrayObject : IArray
    {
        internal List<object> _list;
        internal Store _store;
        internal readonly bool _mutable;

        internal ArrayObject(List<object> list, Store store, bool mutable)
        {
            _list = list ?? new List<object>();
            _store = store;
            _mutable = mutable;
        }

        internal object Get(int index)
        {
            if (index < 0 || index >= _list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"Index {index} is outside the array of {_list.Count} items.");
            }
            var value = _list[index];
            var wrapped = Values.Wrap(value, _store, _mutable);
            if (_mutable && !ReferenceEquals(wrapped, value))
            {
                _list[index] = wrapped;
            }
            return wrapped;
        }

        public Fragment this[int index] => new Fragment(index >= 0 && index < _list.Count ? Get(index) : null);
        public int Count => _list.Count;
        public DictionaryObject GetDictionary(int index) => Get(index) as DictionaryObject;
        public long GetLong(int index) => Values.ToLong(Get(index));
        public string GetString(int index) => Get(index) as string;
        public object GetValue(int index) => Get(index);

        public MutableArrayObject ToMutable()
        {
            return new MutableArrayObject((List<object>)Values.ToPlain(_list, null), _store);
        }

        public IEnumerator<object> GetEnumerator()
        {
            for (var i = 0; i < _list.Count; i++)
            {
                yield return Get(i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => Values.ToJson(Values.ToPlain(this, new List<Blob>()));
    }

    public sealed class MutableArrayObject : ArrayObject
    {
        public MutableArrayObject() : base(null, null, true)
        {
        }

        internal MutableArrayObject(List<object> list, Store store) : base(list, store, true)
        {
        }

        public new MutableDictionaryObject GetDictionary(int index) => Get(index) as MutableDictionaryObject;
        public MutableArrayObject AddDictionary(DictionaryObject value) => AddValue(value);
        public MutableArrayObject AddString(string value) => AddValue(value);

        public MutableArrayObject AddValue(object value)
        {
            _list.Add(Values.Normalize(value));
            return this;
        }

        public MutableArrayObject InsertString(int index, string value)
        {
            _list.Insert(index, value);
            return this;
        }

        public MutableArrayObject SetDictionary(int index, DictionaryObject value) => SetValue(index, value);

        public MutableArrayObject SetValue(int index, object value)
        {
            if (index < 0 || index >= _list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            _list[index] = Values.Normalize(value);
            return this;
        }

        public MutableArrayObject RemoveAt(int index)
        {
            _list.RemoveAt(index);
            return this;
        }
    }

    // The subscript result: doc["key"], array[i]["key"] ...; missing keys give an empty fragment.
    public sealed class Fragment
    {
        private readonly object _value;

        internal Fragment(object value) => _value = value;

        public object Value => _value;
        public string String => _value as string;
        public bool Boolean => Values.ToBool(_value);
        public long Long => Values.ToLong(_value);
        public int Int => (int)Values.ToLong(_value);
        public double Double => Values.ToDouble(_value);
        public float Float => (float)Values.ToDouble(_value);
        public DateTimeOffset Date => Values.ToDate(_value);
        public ArrayObject Array => _value as ArrayObject;
        public DictionaryObject Dictionary => _value as DictionaryObject;
        public Blob Blob => _value as Blob;
        public Fragment this[string key] => Dictionary != null ? Dictionary[key] : new Fragment(null);
        public Fragment this[int index] => Array != null ? Array[index] : new Fragment(null);
        public override string ToString() => _value?.ToString();
    }

    [JsonConverter(typeof(PlainJsonConverter))]
    public sealed class Blob
    {
        private readonly byte[] _content;
        private readonly string _file;
        private readonly string _contentType;

        public Blob(string contentType, byte[] content)
        {
            _contentType = contentType;
            _content = content ?? throw new ArgumentNullException(nameof(content));
            Digest = "sha1-" + Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(content));
            Length = content.Length;
        }

        internal Blob(Dictionary<string, object> meta, Store store)
        {
            meta.TryGetValue("content_type", out var type);
            meta.TryGetValue("digest", out var digest);
            meta.TryGetValue("length", out var length);
            _contentType = type as string;
            Digest = digest as string;
            Length = Values.ToLong(length);
            _file = store?.BlobPath(Digest);
        }

        /// <summary>
        /// Couchbase.Lite's Blob makes Digest and Length public and also has a public ContentType.
        /// This stub keeps Digest and Length internal and has no ContentType, so app code cannot
        /// read any of the three.
        /// </summary>
        internal string Digest { get; }
        internal long Length { get; }

        public byte[] Content
        {
            get
            {
                if (_content != null)
                {
                    return (byte[])_content.Clone();
                }
                return _file != null && File.Exists(_file) ? File.ReadAllBytes(_file) : null;
            }
        }

        public Stream ContentStream
        {
            get
            {
                var bytes = Content;
                return bytes == null ? null : new MemoryStream(bytes, false);
            }
        }

        internal static bool IsMeta(Dictionary<string, object> dict) => dict.TryGetValue("@type", out var type) && "blob".Equals(type);

        internal static string HexOf(string digest)
        {
            var b64 = digest != null && digest.StartsWith("sha1-", StringComparison.Ordinal) ? digest.Substring(5) : digest;
            try
            {
                return Convert.ToHexString(Convert.FromBase64String(b64 ?? "")).ToLowerInvariant();
            }
            catch (FormatException)
            {
                return Values.Sha1Hex(digest ?? "");
            }
        }

        internal Dictionary<string, object> Meta()
        {
            return new Dictionary<string, object>
            {
                { "@type", "blob" },
                { "content_type", _contentType },
                { "digest", Digest },
                { "length", Length },
            };
        }

        public override string ToString() => $"Blob[{_contentType}; {Length} bytes]";
    }
}
