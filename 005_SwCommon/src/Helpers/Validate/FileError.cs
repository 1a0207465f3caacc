using SW.Common.Configs.Sections;

namespace SW.Common.Helpers.Validate
{
    /// <summary>
    /// Object that store an error for EpdmFileConfiguration Configuration Section
    /// </summary>
    public class FileError : ValidateResultGeneric<EpdmFileConfiguration>
    {
        /// <summary>
        /// A null Target prints an empty ModelId instead of throwing.
        /// </summary>
        public override string Message
        {
            get
            {
                return $"EpdmFileConfiguration with ModelId = {Target?.ModelId} is invalid. {Info}";
            }
        }
    }
}
