/*
 * Validation result for a folder configuration whose message gives the folder's ModelId. IsError
 * is overridden to return false, so these results describe folders without marking themselves as
 * errors.
 */
using SW.Common.Configs.Sections;

namespace SW.Common.Helpers.Validate
{
    /// <summary>
    /// Object that store an error for EpdmFolderConfiguration Configuration Section
    /// </summary>
    public class FolderError : ValidateResultGeneric<EpdmFolderConfiguration>
    {
        public override bool IsError
        {
            get
            {
                return false;
            }
        }

        public override string Message
        {
            get
            {
                return $"EpdmFolderConfiguration with ModelId = {Target?.ModelId} is invalid. {Info}";
            }
        }
    }
}
