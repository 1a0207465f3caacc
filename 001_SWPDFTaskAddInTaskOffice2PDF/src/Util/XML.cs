using System.IO;
using System.Xml.Serialization;

namespace SWPDFTaskAddIn.Task.Office2PDF.Util
{
    /// <summary>Objects kept as XML text in task values, such as the run's output list.</summary>
    public static class XML
    {
        public static string SerializeObject<T>(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeObject<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
