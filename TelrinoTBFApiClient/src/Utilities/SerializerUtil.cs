/*
 * Turns objects and lists into XML text with XmlSerializer and back. Deserializing separates null
 * input, which gives the type's default, from empty text, which gives a freshly constructed
 * instance without running the serializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Telrino.TBF.ApiClient.Utilities
{
    public static class SerializerUtil
    {
        public static string SerializeGeneric<T>(T @object)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StringWriter writer = new StringWriter())
            {

                serializer.Serialize(writer, @object);

                return writer.ToString();
            }
        }

        public static T DeserializeGeneric<T>(string serializedObject)
            where T : new()
        {
            if (serializedObject == null)
            {
                // For a reference type this is null.
                return default(T);
            }

            if (serializedObject.Length == 0)
            {
                // Empty text skips parsing, so it gives an empty object or empty list rather than
                // an error.
                return new T();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StringReader reader = new StringReader(serializedObject))
            {
                return (T)(serializer.Deserialize(reader));
            }
        }

        public static string SerializeGenericList<T>(List<T> list)
        {
            return SerializeGeneric<List<T>>(list);
        }

        public static List<T> DeserializeGenericList<T>(string listXml)
        {
            return DeserializeGeneric<List<T>>(listXml);
        }

    }
}
