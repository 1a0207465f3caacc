/*
 * Reads and writes configuration text as files, resolving relative names against the folder held
 * in ConfigStorage.
 */
using System;
using System.IO;

namespace SW.Common.Configs.Providers
{
	public class FileConfigProvider : BasicConfigProvider
	{
		public FileConfigProvider(string configStorage) : base(configStorage) 
		{
		}

		public override string LoadConfigAsString(string sourceName)
		{
			string fullPath = GetFullPath(sourceName);
			if (!File.Exists(fullPath))
			{
				throw new ArgumentException($"Config reading issue. File with name \"{fullPath}\" does not exist");
			}

			return File.ReadAllText(fullPath);
		}

		string GetFullPath(string sourceName)
		{
			string fullPath = sourceName;
			if(!Path.IsPathRooted(sourceName))
			{
				// For example, storage C:\cfg with source app.xml gives C:\cfg\app.xml, while
				// blank storage leaves the name relative to the current directory.
				fullPath = string.IsNullOrWhiteSpace(ConfigStorage.ToString()) ? sourceName : Path.Combine(ConfigStorage.ToString(), sourceName);
			}

			return fullPath;	
		}

		public override void SaveConfig(string sourceName, string sectonString)
		{
			string fullPath = GetFullPath(sourceName);
			string directory = Path.GetDirectoryName(fullPath);
			// Missing folders are created before writing, and an existing file is overwritten.
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			File.WriteAllText(fullPath, sectonString);
		}
	}
}
