/*
 * Minimal file model with a file name and a link flag; BomLine uses FileName as its FileRefID.
 */
namespace SW.Common.Interfaces
{
   public interface IBaseFileModel
    {
        bool IsLinked { get; }
        string FileName { get; }
        
    }
}
