/*
 * Reads an appSettings value and returns an empty string when the key is missing. For DataPath and
 * AdditionalNodeFolder only, every {ExePath} is replaced with the directory of the entry assembly.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;

namespace SeldaVik.Core.Configuration
{
	public static class SettingsReader
	{
		public static string Read(string key)
		{
			string value = ConfigurationManager.AppSettings[key];

			if (value == null)
				return "";

			if (key == "DataPath" || key == "AdditionalNodeFolder")
				value = value.Replace("{ExePath}", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

			return value;
		}
	}
}
