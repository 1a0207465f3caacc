using System.Collections.Generic;
using EPDM.Interop.epdm;

namespace epdmconnector
{
    /// <summary>
    /// A connection to one vault view, as the settings program uses it.
    /// </summary>
    public interface IEpdmConnectionManager
    {
        bool Connected { get; }
        string RootFolderPath { get; }
        IEdmVault5 GetPDMVaultInstance();
        List<string> GetVaultVariablesList();
        List<string> GetVaultSerialsGeneratorsList();
        IEdmDictionary5 GetOrCreateDictionary(string name, bool create = true);
        IEdmFolder5 SelectFolder(string path, string caption);
    }
}
