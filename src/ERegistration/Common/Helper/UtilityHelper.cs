/*
 * Two small helpers: XML serialization of any object by its runtime type, and joining strings with
 * a delimiter.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Helper
{
    public class UtilityHelper
    {
        public static string SerializeObjectToXML(object item)
        {
            // Uses the runtime type, so a derived object serializes with its own members, and a
            // null item throws NullReferenceException. Written through a StringWriter, the XML
            // header declares utf-16.
            XmlSerializer serializer = new XmlSerializer(item.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, item);
                return writer.ToString();
            }
        }

        public static string ConvertListToGenericDelimited(List<string> items, string delimiter)
        {
            // string.Join writes null items as empty, e.g. ["a", null, "b"] with "," gives "a,,b".
            // An empty list gives an empty string, and a null list throws ArgumentNullException.
            return string.Join(delimiter, items);
        }
    }
}
