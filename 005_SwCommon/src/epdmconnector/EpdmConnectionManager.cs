using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPDM.Interop.epdm;
using SW.Common.Helpers;
using SW.Common.Interfaces;
using SW.Common.Logger;

namespace epdmconnector
{
    /// <summary>
    /// Logs in to the named vault view and reads and writes what the settings program keeps there:
    /// the vault's variables and serial-number generators, and strings in vault dictionaries.
    /// Without a vault name nothing is logged in to; the manager can then only list the vaults.
    /// </summary>
    public class EpdmConnectionManager : IEpdmConnectionManager
    {
        private readonly ILog _logger = LogManager.GetLogger("EpdmConnectionManager");
        private readonly IEdmVault5 _vault = new EdmVault5();
        private readonly UserInteractionProvider _userInteraction;

        public EpdmConnectionManager(string vaultName, int parentWnd, UserInteractionProvider userInteraction)
        {
            _userInteraction = userInteraction;
            if (string.IsNullOrWhiteSpace(vaultName))
            {
                return;
            }
            try
            {
                _vault.LoginAuto(vaultName, parentWnd);
                _logger.Debug("Logged in to vault " + vaultName);
            }
            catch (Exception ex)
            {
                // The manager stays unconnected; GetPDMVaultInstance returns null and the vault
                // readers fail with the vault's error.
                _logger.Error("Cannot log in to vault " + vaultName + ": " + ex.Message);
            }
        }

        public bool Connected => _vault.IsLoggedIn;

        public string RootFolderPath => _vault.RootFolderPath;

        public IEdmVault5 GetPDMVaultInstance()
        {
            return Connected ? _vault : null;
        }

        public List<string> GetVaultsList(bool loggedInOnly)
        {
            return _vault.GetVaultNames(loggedInOnly).ToList();
        }

        public List<string> GetVaultVariablesList()
        {
            return _vault.GetVariableNames().ToList();
        }

        public List<string> GetVaultSerialsGeneratorsList()
        {
            return _vault.GetSerialNumberGeneratorNames().ToList();
        }

        /// <summary>The named vault dictionary; null when it does not exist and create is false.</summary>
        public IEdmDictionary5 GetOrCreateDictionary(string name, bool create = true)
        {
            return _vault.GetDictionary(name, create);
        }

        /// <summary>The string kept under key, null when the dictionary or the key is missing.</summary>
        public string GetDictionaryString(IEdmDictionary5 dict, string key)
        {
            string value;
            return dict != null && dict.StringGetAt(key, out value) ? value : null;
        }

        public void SetDictionaryString(IEdmDictionary5 dict, string key, string value)
        {
            dict.StringSetAt(key, value);
        }

        /// <summary>
        /// Lets the user pick a vault folder, starting at path (relative to the vault root, or
        /// full). Null when the user cancels or picks a folder outside the vault.
        /// </summary>
        public IEdmFolder5 SelectFolder(string path, string caption)
        {
            string selected = _userInteraction?.BrowseForFolder(Path.Combine(RootFolderPath, path ?? ""), caption);
            return selected == null ? null : _vault.GetFolderFromPath(selected);
        }
    }
}
