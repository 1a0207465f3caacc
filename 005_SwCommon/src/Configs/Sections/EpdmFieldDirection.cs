/*
 * Operations a field mapping applies to: create, write, search, or any of them.
 */
namespace SW.Common.Configs.Sections
{
    public enum EpdmFieldDirection
    {
        Create,
        Write,
        Search,
        Any
    }
}
