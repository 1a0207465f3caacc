/*
 * Stores each configuration string in one fixed-name dictionary on the connection object, keyed by
 * source name, through late-bound dynamic calls.
 */
namespace SW.Common.Configs.Providers
{
	public class VaultConfigProvider : BasicConfigProvider
	{
		private readonly object _epdmConnection;

		public VaultConfigProvider(object configStorage) : base(configStorage) 
		{
			_epdmConnection = configStorage;
		}

		public override string LoadConfigAsString(string sourceName)
		{
			// Members are resolved at run time through dynamic, so a connection object without
			// GetOrCreateDictionary or GetDictionaryString fails only when this runs.
			dynamic dict = ((dynamic)_epdmConnection).GetOrCreateDictionary("SWE_SWEPDM_Connector_Settings");

			return ((dynamic)_epdmConnection).GetDictionaryString(dict, sourceName);
		}

		public override void SaveConfig(string sourceName, string sectonString)
		{
			//Create cfg dictionary if it does not exist
			dynamic dict = ((dynamic)_epdmConnection).GetOrCreateDictionary("SWE_SWEPDM_Connector_Settings");

			((dynamic)_epdmConnection).SetDictionaryString(dict, sourceName, sectonString);
		}
	}
}
