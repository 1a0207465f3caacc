using SW.Common.Interfaces;
using System;

namespace SW.Common.FileReferences
{
    /// <summary>
    /// Class that defines reference object
    /// </summary>
    public class FileReference : ICloneable
    {
        public double Quantity;
        public IBaseFileModel fileModel;
        public string FileRefID;
        public int VersionLatest = 0;
        public int VersionReferenced = 0;

        /// <summary>
        /// Property returns String with all reference information for logger
        /// </summary>
        public virtual string InformationString 
        {
            get
            {
                return FileRefID;
            }
        }


        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{nameof(FileReference)}: {nameof(FileRefID)}: {FileRefID}, {nameof(Quantity)}: {Quantity}";
        }

    }
}
