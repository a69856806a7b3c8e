/*
 * Wraps a byte array for transport as an XML string. Serialize writes this object with
 * XmlSerializer, where the bytes appear as base64 text. Deserialize rebuilds an object from such a
 * string.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;

[Serializable()]
public class HWTurnData
{
    public byte[] bytes;
    public string Serialize()
    {
        XmlSerializer serializer = new XmlSerializer(this.GetType());
        using (StringWriter textWriter = new StringWriter())
        {
            serializer.Serialize(textWriter, this);
            return textWriter.ToString();
        }
    }

    public static HWTurnData Deserialize(string data)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(HWTurnData));
        using (TextReader textReader = new StringReader(data))
        {
            XmlTextReader xmlReader = new XmlTextReader(textReader);
            // A null XmlResolver stops the reader from resolving external resources, such as DTDs
            // or entities, while parsing.
            xmlReader.XmlResolver = null;
            return (HWTurnData)serializer.Deserialize(xmlReader);
        }
    }
}
