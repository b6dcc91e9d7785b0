/*
 * Wraps an ExpandoObject so it can be used as a string-keyed dictionary, with each dictionary and
 * collection member passed through to the wrapped object by an interface cast. Equality and
 * hashing do not compare contents. They use an identity string fixed in the constructor: the
 * ListingId value if that key exists, else the OrderLineItemId value, else the wrapped object's
 * hash code as text. Because the identity is captured once, later edits to those keys leave the
 * stored id and the hash code unchanged.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;

namespace SharedUserInterface.Helpers
{
    public class ExpandoObjectEx : IDictionary<string, object>
    {
        private readonly ExpandoObject _obj;
        private readonly string _id;

        public ICollection<string> Keys => ((IDictionary<string, object>)_obj).Keys;

        public ICollection<object> Values => ((IDictionary<string, object>)_obj).Values;

        public int Count => ((ICollection<KeyValuePair<string, object>>)_obj).Count;

        public bool IsReadOnly => ((ICollection<KeyValuePair<string, object>>)_obj).IsReadOnly;

        public object this[string key] { get => ((IDictionary<string, object>)_obj)[key]; set => ((IDictionary<string, object>)_obj)[key] = value; }

        public ExpandoObjectEx(ExpandoObject obj)
        {
            _obj = obj;
            // GetId must run after _obj is assigned, because it reads through this wrapper, whose
            // members forward to _obj; in the other order the lookup would throw
            // NullReferenceException.
            _id = GetId(this);
        }

        private static string GetId(ExpandoObjectEx obj)
        {
            // The cast goes through this wrapper's own ContainsKey and indexer, which read the
            // wrapped ExpandoObject.
            var x = (IDictionary<string, object>)obj;
            if (x.ContainsKey("ListingId"))
            {
                // ListingId takes precedence, so an object holding both ListingId 42 and
                // OrderLineItemId 7 gets the id "42".
                return Convert.ToString(x["ListingId"])!;
            }
            else if (x.ContainsKey("OrderLineItemId"))
            {
                return Convert.ToString(x["OrderLineItemId"])!;
            }

            // ExpandoObject keeps reference identity, so two wrappers of the same ExpandoObject
            // share this id, while separate objects without either key usually differ.
            return obj._obj.GetHashCode().ToString();
        }

        public override bool Equals(object? obj)
        {
            if (obj == null || obj is not ExpandoObjectEx) { return false; }

            // The other object's id is recomputed from its current keys rather than taken from its
            // stored _id.
            return _id.Equals(GetId((ExpandoObjectEx)obj));
        }

        public override int GetHashCode()
        {
            // Hashing the same id that Equals compares keeps equal objects in the same hash
            // bucket.
            return _id.GetHashCode();
        }

        public void Add(string key, object value)
        {
            ((IDictionary<string, object>)_obj).Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return ((IDictionary<string, object>)_obj).ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return ((IDictionary<string, object>)_obj).Remove(key);
        }

        public bool TryGetValue(string key, [MaybeNullWhen(false)] out object value)
        {
            return ((IDictionary<string, object>)_obj).TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<string, object> item)
        {
            ((IDictionary<string, object>)_obj).Add(item.Key, item.Value);
        }

        public void Clear()
        {
            ((ICollection<KeyValuePair<string, object>>)_obj).Clear();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_obj).Contains(item);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)_obj).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_obj).Remove(item);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, object>>)_obj).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_obj).GetEnumerator();
        }
    }
}
