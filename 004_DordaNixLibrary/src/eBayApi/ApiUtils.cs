using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace DordaNix.Library.eBayApi
{
    internal class ApiUtils
    {
        /// <summary>
        /// Keyed by type full name, root element and namespace, so one type read under two
        /// different roots gets two serializers. Entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> _cachedSerializers = new();
        /// <summary>
        /// Guards the dictionary, which is not thread-safe; count 1 lets one caller at a time check
        /// and add.
        /// </summary>
        private static readonly SemaphoreSlim _cachedSerializersSemaphore = new(1, 1);

        internal static string SerializeObject(object requestObj, bool formatIndented = false)
        {
            // Note: There is a BUG whereby serializing an object of type X with root element 
            //       named X results in an exception: 
            //          Missing Namespace: "System.InvalidOperationException: 
            //                              There was an error generating the XML document. ---> 
            //                              System.InvalidOperationException: 
            //                              The XML element '<x xmlns=''></x>' from namespace '' 
            //                              references a method and a type. Change the method's 
            //                              message name using WebMethodAttribute or change the type's 
            //                              TypeName using XmlTypeAttribute to avoid conflicts."
            var xs = new XmlSerializer(requestObj.GetType());

            // Reports UTF-8 so the XML declaration says utf-8 instead of the utf-16 a plain
            // StringWriter would give.
            using (var ms = new Utf8StringWriter())
            using (var xw = new XmlTextWriter(ms) { Formatting = formatIndented ? Formatting.Indented : Formatting.None })
            {
                // A new serializer is built on every call here, without the cache used for
                // reading.
                xs.Serialize(xw, requestObj);
                return ms.ToString();
            }
        }

        internal static string SerializeObject(object requestObj, 
            string requestRootElement, string requestNamespace = null, bool formatIndented = false)
        {
            // A null namespace leaves the root element without an xmlns. The override replaces only
            // the root name and namespace of the object's own type; its members keep their attributes.
            var xs = GetXmlSerializer(requestObj.GetType(), requestRootElement, requestNamespace).GetAwaiter().GetResult();

            using (var ms = new Utf8StringWriter())
            using (var xw = new XmlTextWriter(ms) { Formatting= formatIndented ? Formatting.Indented : Formatting.None })
            {
                xs.Serialize(xw, requestObj);
                return ms.ToString();
            }
        }

        internal static T Deserialize<T>(string xml)
        {
            var xs = new XmlSerializer(typeof(T));
            using (var tr = new StringReader(xml))
            using (var xr = new XmlTextReader(tr) { DtdProcessing = DtdProcessing.Ignore })
            {
                // Any failure to parse, including malformed XML or a wrong root, is swallowed and
                // yields default(T), so callers must check for null.
                var rsp = default(T);
                try
                {
                    rsp = (T)xs.Deserialize(xr);
                }
                catch { }
                return rsp;
            }
        }

        internal static async Task<T> Deserialize<T>(string xml, string rootElementName, string rootElementNameSpace)
        {
            // Awaited before the readers are opened, so nothing is held open while waiting on the
            // semaphore.
            var xs = await GetXmlSerializer(typeof(T), rootElementName, rootElementNameSpace).ConfigureAwait(false);
            var rsp = default(T);

            using (var tr = new StringReader(xml))
            using (var xr = new XmlTextReader(tr) { DtdProcessing = DtdProcessing.Ignore })
            {
                try
                {
                    rsp = (T)xs.Deserialize(xr);
                }
                catch { }
            }
            return rsp;
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }

        private static async Task<XmlSerializer> GetXmlSerializer(
            System.Type type, string rootElementName, string rootElementNameSpace)
        {
            // Taken before the lookup so two callers cannot both miss and add the same key, which
            // would throw on Add.
            await _cachedSerializersSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                string cacheKey = $"{type.FullName}::{rootElementName}::{rootElementNameSpace}";

                if (_cachedSerializers.ContainsKey(cacheKey))
                {
                    return _cachedSerializers[cacheKey];
                }

                var rootAttr = new XmlRootAttribute(rootElementName) { Namespace = rootElementNameSpace };
                var ordAttr = new XmlAttributes { XmlRoot = rootAttr };
                var aoAttrs = new XmlAttributeOverrides();
                aoAttrs.Add(type, ordAttr);

                var serializer = new XmlSerializer(type, aoAttrs);
                _cachedSerializers.Add(cacheKey, serializer);
                return serializer;
            }
            finally
            {
                // Released in finally so a throwing XmlSerializer constructor does not leave the
                // cache locked forever.
                _cachedSerializersSemaphore.Release();
            }
        }
    }
}
