/*
 * Turns the Data payload of an ApiResponse into .NET values. Convert<T> deserializes a JToken
 * payload into T and casts any other payload. ConvertToExpandoObjectsEx wraps a JSON array or
 * object as a list of ExpandoObjectEx. It relies on ConvertJTokenToObject, which walks the token
 * tree recursively: a JValue becomes its raw value, a JObject becomes an ExpandoObject keyed by
 * property name, and a JArray becomes an object array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace SharedUserInterface.Helpers
{
    public static class JTokenToDotNetObject
    {
        public static T? Convert<T>(this DordaNix.Library.Api.Responses.ApiResponse apiResponse)
        {
            // A missing response or payload gives default(T): null for reference types, 0 for int.
            if (apiResponse == null || apiResponse.Data == null) { return default; }
            if (apiResponse.Data is JToken token) { return token.ToObject<T>(); }

            // A payload that is not a JToken is cast directly, which throws InvalidCastException
            // if it is not a T.
            return (T)apiResponse.Data;
        }

        public static List<ExpandoObjectEx> ConvertToExpandoObjectsEx(DordaNix.Library.Api.Responses.ApiResponse apiResponse)
        {
            Console.WriteLine("ConvertToExpandoObjectsEx() invoked");
            List<ExpandoObjectEx> lst = null!;
            // A null payload returns null, not an empty list, so callers must check for null
            // before using Count.
            if (apiResponse.Data == null) { return lst; }

            lst = new List<ExpandoObjectEx>();

            if (apiResponse.Data is JArray)
            {
                Console.WriteLine("apiResponse.Data is JArray");
                var jArray = (JArray)apiResponse.Data;
                // Only object elements are kept; numbers, strings or nested arrays in the array
                // are dropped, and so are its null items.
                foreach (var item in ((object[])ConvertJTokenToObject(jArray)!).OfType<ExpandoObject>())
                {
                    var newObj = new ExpandoObjectEx(item);
                    lst.Add(newObj);
                }
            }
            else if (apiResponse.Data is JObject)
            {
                Console.WriteLine("apiResponse.Data is JObject");
                var jObject = (JObject)apiResponse.Data;
                var result = (ExpandoObject)ConvertJTokenToObject(jObject)!;
                lst.Add(new ExpandoObjectEx(result));
            }
            else
            {
                // Any payload other than a JArray or JObject gives an empty list.
                Console.WriteLine($"apiResponse.Data is not handled");
            }


            Console.WriteLine($"ConvertToExpandoObjectsEx() returning {lst.Count} objs");
            return lst;
        }

        public static object? ConvertJTokenToObject(JToken? token)
        {
            // A JSON null becomes null; Json.NET stores JSON integers as Int64, so 5 becomes 5L.
            if (token is JValue) return ((JValue)token).Value;

            if (token is JObject)
            {
                var expando = new ExpandoObject();

                // Each property value is converted recursively, so {"a":1,"b":[2]} becomes an
                // expando with a = 1L and b = object[] { 2L }; a null property value is stored as
                // null.
                token
                    .Where(childToken => childToken is JProperty)
                    .Select(childToken => (childToken as JProperty)!)
                    .ToList()
                    .ForEach(property => {
                        ((IDictionary<string, object>)expando).Add(property.Name, ConvertJTokenToObject(property.Value)!);
                    });

                return expando;
            }

            if (token is JArray)
            {
                // Sized to the full count; a null item leaves its slot null, so [1, null, 2] gives
                // {1, null, 2}.
                var array = new object[((JArray)token).Count];

                int index = 0;
                foreach (var itemToken in ((JArray)token))
                {
                    var value = ConvertJTokenToObject(itemToken);
                    if (value != null)
                    {
                        array[index] = value;
                    }
                    index++;
                }
                return array;
            }


            // Token kinds with no branch above end here; a null token fails earlier with
            // NullReferenceException from GetType.
            throw new ArgumentException(string.Format("Unknown token type '{0}'", token!.GetType()), "token");
        }
    }
}
