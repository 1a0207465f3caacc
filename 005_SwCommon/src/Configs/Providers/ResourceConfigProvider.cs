/*
 * Reads configuration text from resources embedded in the assembly containing this code; saving
 * throws NotSupportedException.
 */
using System;
using System.Reflection;
using System.IO;

namespace SW.Common.Configs.Providers
{
	public class ResourceConfigProvider : BasicConfigProvider
	{
		public ResourceConfigProvider(object configStorage) : base(configStorage) 
		{
		}

		public override string LoadConfigAsString(string sourceName)
		{
			if (!string.IsNullOrWhiteSpace(ConfigStorage.ToString()))
			{
				// Storage acts as a resource name prefix, so storage MyApp.Configs with source
				// app.xml looks up MyApp.Configs.app.xml.
				sourceName = ConfigStorage?.ToString() + "." + sourceName;
			}

			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sourceName))
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}

		public override void SaveConfig(string sourceName, string sectonString)
		{
			throw new NotSupportedException("Saving configuration to embedded resources is not supported");
		}
	}
}
