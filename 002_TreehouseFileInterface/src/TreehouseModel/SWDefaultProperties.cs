/*
 * Holds five summary strings for a document (author, keywords, comments, title and subject) in
 * public fields. An instance is built from the five values or copied from another instance. Each
 * field is serialized under its own name, and the deserialization constructor reads it back under
 * that name.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace TreehouseModel
{
    [Serializable]
    public class SWDefaultProperties : System.Runtime.Serialization.ISerializable
    {
        public string author;
        public string keywords;
        public string comments;
        public string title;
        public string subject;

        public SWDefaultProperties(string author, string keywords, string comments, string title, string subject)
        {
            this.author = author;
            this.keywords = keywords;
            this.comments = comments;
            this.title = title;
            this.subject = subject;
        }

        /// <summary>
        /// Copies field by field; because strings are immutable, the copy shares no changeable
        /// state with props.
        /// </summary>
        public SWDefaultProperties(SWDefaultProperties props)
        {
            this.author = props.author;
            this.keywords = props.keywords;
            this.comments = props.comments;
            this.title = props.title;
            this.subject = props.subject;
        }

        /// <summary>
        /// The entry names must match the ones written by GetObjectData.
        /// </summary>
        protected SWDefaultProperties(SerializationInfo info, StreamingContext context)
        {
            this.author = info.GetString("author");
            this.keywords = info.GetString("keywords");
            this.comments = info.GetString("comments");
            this.title = info.GetString("title");
            this.subject = info.GetString("subject");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("author", this.author);
            info.AddValue("keywords", this.keywords);
            info.AddValue("comments", this.comments);
            info.AddValue("title", this.title);
            info.AddValue("subject", this.subject);
        }
    }
}
