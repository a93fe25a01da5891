/*
 * Deserializes XML response text into an object of a requested type. The text is turned into
 * ISO-8859-1 bytes and read by an XmlSerializer that is created once per type and reused on later
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Calmeria.Cargo.DataCollection.BCommHelperResponses
{
    [Serializable]
    public static class ResponseParser
    {
        /// <summary>
        /// Cache of one XmlSerializer per target type, filled on first request and never cleared.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> Serializers = new Dictionary<Type, XmlSerializer>();
        private static readonly Encoding Encoding = Encoding.GetEncoding("ISO-8859-1");
        private static readonly Object SerializersLock = new Object();

        /// <summary>
        /// Parse the response string to an object of type responseType
        /// </summary>
        public static object Parse(string response, Type responseType)
        {
            // The string is encoded to ISO-8859-1 bytes so the serializer reads from a byte
            // stream.
            MemoryStream stream = new MemoryStream(Encoding.GetBytes(response));
            return GetSerializer(responseType).Deserialize(stream);
        }

        private static XmlSerializer GetSerializer(Type type)
        {
            // Lookup and insert run under one lock, because Dictionary is not safe for concurrent
            // writes and two threads could otherwise both add the same type.
            lock(SerializersLock)
            {
                if (!Serializers.ContainsKey(type))
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    Serializers.Add(type, serializer);
                }
                return Serializers[type];
            }
        }
    }
}
