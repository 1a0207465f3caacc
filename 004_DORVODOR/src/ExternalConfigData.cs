/*
 * A holder for one setting, the local staging folder path, defaulting to empty.
 */
namespace DORVODOR
{
    public class ExternalConfigData
    {
        public string LocalStagingFolder = "";
        public ExternalConfigData()
        {

        }
    }
}
