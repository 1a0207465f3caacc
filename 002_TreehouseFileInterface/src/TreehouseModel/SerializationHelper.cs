/*
 * Records which file format version applies to the data being read, in a static singleton that
 * other types' deserialization constructors query through Singleton.Version. Every constructor
 * makes its new instance the singleton. A new instance sets the current format, Version0010, and a
 * deserialized instance restores the version stored in the stream. It therefore has to be
 * deserialized before the objects whose reading depends on the version.
 */
using System;
using System.Runtime.Serialization;

namespace TreehouseModel
{
    [Serializable]
    public class SerializationHelper : System.Runtime.Serialization.ISerializable
    {
        static SerializationHelper singleton;

        /// <summary>
        /// Members take the implicit values 0 to 6 in declaration order, so Version0010 is 6 and
        /// LastVersion is 7; version checks compare these numbers.
        /// </summary>
        public enum FileVersion : int {
            Version0000,
            Version0001,
            Version0002,
            Version0003,
            Version0004,
            Version0005,
            Version0010,
            // Custom date strings and linked custom properties are written from Version0010 on.
            CustomDate_5000 = Version0010,
            Linked_Custom_Props_5002 = Version0010,
            LastVersion = Version0010 + 1
        }

        FileVersion version;

        private static void SetSingleton(SerializationHelper s)
        {
            SerializationHelper.singleton = s;
        }

        /// <summary>
        /// After a reset, the next Singleton read creates a fresh helper at Version0010.
        /// </summary>
        public static void ResetSingleton()
        {
            SerializationHelper.singleton = null;
        }

        public static SerializationHelper Singleton
        {
            get
            {
                if (SerializationHelper.singleton == null)
                {
                    SerializationHelper.singleton = new SerializationHelper();
                }
                return SerializationHelper.singleton;
            }
        }

        public FileVersion Version
        {
            get { return this.version; }
        }

        /// <summary>
        /// Creating a helper replaces any version restored earlier from a stream.
        /// </summary>
        public SerializationHelper()
        {
            this.version = FileVersion.Version0010;
            SetSingleton(this);
        }

        #region ISerializable Members

        protected SerializationHelper(SerializationInfo info, StreamingContext context)
        {
            this.version = (FileVersion)info.GetValue("version", typeof(FileVersion));
            SetSingleton(this);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("version", this.version);
        }

        #endregion
    }
}
