using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Turns an object into XML text and back (XmlSerializer): public fields and properties, arrays,
/// lists, enums and nested classes or structs round-trip; dictionaries cannot be written.
/// </summary>
public static class Serializer
{
    public static string SerializeObject<T>(T pObject)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (StringWriter writer = new StringWriter())
        {
            serializer.Serialize(writer, pObject);
            return writer.ToString();
        }
    }

    /// <summary>
    /// Throws on text that is not such XML.
    /// </summary>
    public static T DeserializeObject<T>(string pXmlizedString)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (StringReader reader = new StringReader(pXmlizedString))
        {
            return (T)serializer.Deserialize(reader);
        }
    }
}
