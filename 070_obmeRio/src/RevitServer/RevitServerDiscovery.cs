/*
 * Reads server names from an RSN.ini file under the common application data folder, one name per
 * line. A missing file or a read error gives an empty list rather than an exception.
 */
using System.Collections.Generic;
using System.IO;

namespace obmeRio.RevitServer
{
	internal static class RevitServerDiscovery
	{
		public static List<string> DiscoverServers()
		{
			var names = new List<string>();

			var rsnIniPath = GetRsnIniPath();
			if (!string.IsNullOrEmpty(rsnIniPath) && File.Exists(rsnIniPath))
			{
				try
				{
					var lines = File.ReadAllLines(rsnIniPath);
					foreach (var line in lines)
					{
						// Trimming lets an indented name or a comment marker still be recognised.
						var trimmed = line.Trim();
						// Blank lines and lines starting with '#' or ';' count as comments.
						if (string.IsNullOrWhiteSpace(trimmed) ||
							trimmed.StartsWith("#") ||
							trimmed.StartsWith(";"))
						{
							continue;
						}

						// An exact repeat of a name is kept only once, so the list stays in
						// first-seen order.
						if (!names.Contains(trimmed))
						{
							names.Add(trimmed);
						}
					}
				}
				catch
				{
					// ignore errors reading RSN.ini
				}
			}

			return names;
		}

		private static string GetRsnIniPath()
		{
			// Only the "Revit Server 2024" config folder is searched.
			var version = "2024";
			var companyData = System.Environment.GetFolderPath(
				System.Environment.SpecialFolder.CommonApplicationData);
			var path = Path.Combine(
				companyData,
				"Autodesk",
				"Revit Server " + version,
				"Config",
				"RSN.ini");

			return File.Exists(path) ? path : null;
		}
	}
}
