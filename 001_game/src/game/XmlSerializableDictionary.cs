/*
 * Adds XML reading and writing to a SerializableDictionary so it can go through XmlSerializer.
 * Each entry is written as an Item element holding the serialized key, followed by a VALUE element
 * holding the serialized value, and ReadXml reads the same layout back into the dictionary. The
 * key and value types are taken from the generic arguments.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace game
{
    public class XmlSerializableDictionary<TKey, TValue> : SerializableDictionary<TKey, TValue>, IXmlSerializable
    {
        private static readonly string[] DefaultValueTypeNames = new string[15]
        {
            "System.Boolean",
            "System.Byte",
            "System.Char",
            "System.DateTime",
            "System.Decimal",
            "System.Double",
            "System.Guid",
            "System.Int16",
            "System.Int32",
            "System.Int64",
            "System.Object",
            "System.String",
            "System.Timespan",
            "System.UInt16",
            "System.UInt32"
        };

        /// <summary>
        /// Returns null, which IXmlSerializable allows.
        /// </summary>
        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            // An empty element, self-closing or with an end tag, is consumed whole, so the caller's
            // reader continues after it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
                return;
            }
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Temporary hack to solve the XmlNodeType.Text problem
                if (reader.NodeType == XmlNodeType.Text) {
                    reader.ReadString();
                    continue;
                }

                // Each entry must appear as Item then VALUE; any other element name makes
                // ReadStartElement throw an XmlException.
                reader.ReadStartElement("Item");
                // A new XmlSerializer is made for each key and value, and it expects the type's
                // default root element, such as string or int.
                TKey key = (TKey) new XmlSerializer(typeof (TKey)).Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("VALUE");
                Type valueType;
                try
                {
                    valueType = typeof (TValue);
                }
                catch (Exception ex)
                {
                    throw new Exception("Kyllä cannot determine Type for serialized Value.  Consider using ValueType property to explicitly declare the Type.", ex);
                }
                TValue value = (TValue) new XmlSerializer(valueType).Deserialize(reader);
                // Entries whose value deserializes to null are dropped, not added.
                if (value != null)
                    this.Add(key, value);
                reader.ReadEndElement();
                // MoveToContent skips whitespace and comments so the loop sees the next Item or
                // the closing tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            Type type;
            try
            {
                type = typeof (TValue);
            }
            catch (Exception ex)
            {
                throw new Exception("Kyllä cannot determine Type for serialized Value.  Consider using ValueType property to explicitly declare the Type.", ex);
            }
            // Writes only the entries; the enclosing element is written by the caller, as
            // IXmlSerializable requires.
            foreach (TKey key in this.Keys)
            {
                TValue value = this[key];
                writer.WriteStartElement("Item");
                // A null key or value is written as the string "{NULLSTRING}" in its place.
                new XmlSerializer(typeof (TKey)).Serialize(writer, (object) key ?? "{NULLSTRING}");
                writer.WriteEndElement();
                writer.WriteStartElement("VALUE");
                new XmlSerializer(type).Serialize(writer, (object) value ?? "{NULLSTRING}");
                writer.WriteEndElement();
            }
        }
    }
}
