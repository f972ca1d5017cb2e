/*
 * Reads and edits the simulator's UserCfg.opt XML, in which each
 * SimBase.Document/ManifestPaths/Item entry holds Name, Active, Path and Mode values. The file's
 * location depends on the active simulator type and on which install directory InstallManager
 * resolves. LoadMods turns each Item into a SessionData and may rewrite the Path of entries whose
 * name contains modelmatching. SaveModState writes one entry's Active flag back, and
 * RemoveMatchingEntries deletes every modelmatching entry. Each method reloads the file from disk
 * and saves the whole document, so edits are not shared in memory between calls.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

sealed class ModStore
{
	public static List<SessionData> LoadMods()
	{
		// The code-page provider must be registered before Encoding.GetEncoding("windows-1252")
		// below can resolve that code page on .NET Core.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		bool flag = false;
		FileInfo fileInfo = GetConfigFile();
		try
		{
			// When no path can be resolved the result is an empty list, but a missing file (below)
			// returns null, so callers must handle both.
			if (fileInfo == null)
			{
				FileLogger.Log("No valid instance path could be determined.");
				ToastNotifier.ShowToast(StringTable.GetString(-489450571), StringTable.GetString(-489439598), false);
				return new List<SessionData>();
			}
			if (!fileInfo.Exists)
			{
				ToastNotifier.ShowToast(StringTable.GetString(-489450571), StringTable.GetString(-489442945), false);
				FileLogger.Log("personalcfg.xml is not available at: " + fileInfo.FullName);
				return null;
			}
			if (File.Exists(fileInfo.FullName))
			{
				XmlDocument xmlDocument = new XmlDocument();
				using (StreamReader reader = new StreamReader(fileInfo.FullName, Encoding.GetEncoding("windows-1252")))
				{
					xmlDocument.Load(reader);
				}
				List<SessionData> list = new List<SessionData>();
				XmlNodeList? xmlNodeList = xmlDocument.SelectNodes("SimBase.Document/ManifestPaths/Item");
				if (xmlNodeList == null)
				{
					FileLogger.Log("No Manifest-Paths.");
					return new List<SessionData>();
				}
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					SessionData mod = new SessionData();
					XmlNodeList childNodes = xmlNode.ChildNodes;
					// Unknown child elements are ignored, and a repeated element overwrites the
					// earlier value.
					foreach (XmlNode childNode in childNodes)
					{
						string name = childNode.Name;
						if (name == "Name")
						{
							mod.SetToken(childNode.InnerText);
						}
						else if (name == "Active")
						{
							// An empty or unparsable Active value leaves isActive false, so the
							// entry loads as disabled.
							bool.TryParse(childNode.InnerText, out var isActive);
							mod.SetIsEnabled(isActive);
						}
						else if (name == "Path")
						{
							mod.SetUserName(childNode.InnerText);
						}
						else if (name == "Mode")
						{
							mod.SetRegion(childNode.InnerText);
						}
					}
					// Matching ignores case, e.g. a Name of ModelMatching_Default qualifies.
					if (mod.GetToken().ToLowerInvariant().Contains("modelmatching"))
					{
						string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
						string directoryName2 = Path.GetDirectoryName(mod.GetUserName());
						// A correction happens only when both directories are known and differ
						// ignoring case, e.g. a Path under D:\Old\Scripts with the executable in
						// C:\App is rewritten.
						if (!string.IsNullOrEmpty(directoryName2) && !string.IsNullOrEmpty(directoryName) && !string.Equals(directoryName2, directoryName, StringComparison.OrdinalIgnoreCase))
						{
							flag = true;
							XmlNode xmlNode2 = xmlNode.SelectSingleNode("Path");
							if (xmlNode2 != null)
							{
								xmlNode2.InnerText = directoryName + "\\Scripts\\FLT Sim Link";
								// Both the XML node and the SessionData are updated, so the
								// returned list matches what gets saved.
								mod.SetUserName(xmlNode2.InnerText);
								FileLogger.LogMessage("ModelMatching Path auto-corrected to: " + xmlNode2.InnerText, AppContext.AppContext.GetStoreLayoutEnabled(), false);
							}
						}
						FileLogger.Log("ModelMatching found in: " + mod.GetUserName());
						if (mod.GetIsEnabled())
						{
							FileLogger.Log("ModelMatching activeted in " + mod.GetToken() + " profile.");
						}
						else
						{
							FileLogger.Log("ModelMatching deactiveted in " + mod.GetToken() + " profile.");
						}
					}
					list.Add(mod);
				}
				// The file is written back only if some Path was corrected, and only once, after
				// all entries are processed.
				if (flag)
				{
					xmlDocument.Save(fileInfo.FullName);
				}
				return list;
			}
			return new List<SessionData>();
		}
		catch (Exception ex)
		{
			// Any read or parse error is logged and reported to the caller as an empty list.
			FileLogger.Log("Cannot read from personalcfg.xml:" + ex.Message);
			FileLogger.LogMessage("Cannot read from personalcfg.xml:" + ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
			return new List<SessionData>();
		}
	}

	private static FileInfo GetConfigFile()
	{
		return GetConfigFile(AppContext.AppContext.GetActiveSimulator().GetSimType());
	}

	private static FileInfo GetConfigFile(Simulator.SimType simType)
	{
		// MSFS2024 maps to the SixtyFour edition; every other sim type maps to ThirtyTwo.
		InstallManager.GameEdition? edition = ((simType == Simulator.SimType.MSFS2024) ? new InstallManager.GameEdition?(InstallManager.GameEdition.SixtyFour) : new InstallManager.GameEdition?(InstallManager.GameEdition.ThirtyTwo));
		DirectoryInfo directoryInfo = null;
		FileInfo fileInfo = null;
		// The primary install takes precedence and builds its path on GetAppDataFolder. The
		// secondary install, using GetLocalAppDataFolder, is tried only when no primary is found.
		// If neither resolves, null is returned.
		if (InstallManager.ResolvePrimaryInstallDirectory(edition) != null)
		{
			if (edition == InstallManager.GameEdition.ThirtyTwo)
			{
				directoryInfo = new DirectoryInfo(AddonManager.ProductManager.GetAppDataFolder() + "\\Microsoft Flight Simulator");
			}
			if (edition == InstallManager.GameEdition.SixtyFour)
			{
				directoryInfo = new DirectoryInfo(AddonManager.ProductManager.GetAppDataFolder() + "\\Packages\\Microsoft.FlightSimulator_8wekyb3d8bbwe");
			}
			// DirectoryInfo.ToString gives the path it was built from, so this forms
			// folder\UserCfg.opt.
			fileInfo = new FileInfo($"{directoryInfo}\\UserCfg.opt");
		}
		else if (InstallManager.ResolveSecondaryInstallDirectory(edition) != null)
		{
			if (edition == InstallManager.GameEdition.ThirtyTwo)
			{
				directoryInfo = new DirectoryInfo(AddonManager.ProductManager.GetLocalAppDataFolder() + "\\Microsoft Games\\Flight Simulator.X");
			}
			if (edition == InstallManager.GameEdition.SixtyFour)
			{
				directoryInfo = new DirectoryInfo(AddonManager.ProductManager.GetLocalAppDataFolder() + "\\Microsoft Games\\Microsoft Flight Simulator - ACES");
			}
			fileInfo = new FileInfo($"{directoryInfo}\\UserCfg.opt");
		}
		return fileInfo;
	}

	public static FileInfo GetRoamingConfigFile()
	{
		InstallManager.GameEdition? edition = ((AppContext.AppContext.GetActiveSimulator().GetSimType() == Simulator.SimType.MSFS2024) ? new InstallManager.GameEdition?(InstallManager.GameEdition.SixtyFour) : new InstallManager.GameEdition?(InstallManager.GameEdition.ThirtyTwo));
		DirectoryInfo directoryInfo = null;
		FileInfo result = null;
		// Unlike GetConfigFile, this uses the Environment ApplicationData folder directly and
		// covers only the primary install, returning null otherwise.
		if (InstallManager.ResolvePrimaryInstallDirectory(edition) != null)
		{
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string text = ((edition != InstallManager.GameEdition.SixtyFour) ? "Microsoft.FlightSimulator_8wekyb3d8bbwe" : "Microsoft.Limitless_8wekyb3d8bbwe");
			directoryInfo = new DirectoryInfo(folderPath + "\\" + text);
			result = new FileInfo($"{directoryInfo}\\UserCfg.opt");
		}
		return result;
	}

	public static FileInfo GetPackagesConfigFile()
	{
		InstallManager.GameEdition? edition = ((AppContext.AppContext.GetActiveSimulator().GetSimType() == Simulator.SimType.MSFS2024) ? new InstallManager.GameEdition?(InstallManager.GameEdition.SixtyFour) : new InstallManager.GameEdition?(InstallManager.GameEdition.ThirtyTwo));
		DirectoryInfo directoryInfo = null;
		FileInfo result = null;
		// Only the secondary install is considered, and the folder path ends with a suffix looked
		// up from StringTable.
		if (InstallManager.ResolveSecondaryInstallDirectory(edition) != null)
		{
			string text = ((edition != InstallManager.GameEdition.SixtyFour) ? "Microsoft Flight Simulator X" : "Microsoft Flight Simulator");
			directoryInfo = new DirectoryInfo(AddonManager.ProductManager.GetLocalAppDataFolder() + "\\Steam\\steamapps\\common\\" + text + StringTable.GetString(-489442725));
			result = new FileInfo($"{directoryInfo}\\UserCfg.opt");
		}
		return result;
	}

	public static void SaveModState(SessionData mod)
	{
		FileInfo fileInfo = GetConfigFile();
		try
		{
			// A missing file shows a toast and nothing is written.
			if (fileInfo != null && !fileInfo.Exists)
			{
				ToastNotifier.ShowToast(StringTable.GetString(-489450571), StringTable.GetString(-489442945), false);
				return;
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(fileInfo.FullName);
			XmlNodeList? xmlNodeList = xmlDocument.SelectNodes("SimBase.Document/ManifestPaths/Item");
			if (xmlNodeList == null)
			{
				return;
			}
			foreach (XmlNode item in xmlNodeList)
			{
				XmlNode xmlNode = item.SelectSingleNode("Name");
				// Entries match by exact, case-sensitive equality between Name and the mod's
				// token.
				if (xmlNode != null && xmlNode.InnerText == mod.GetToken())
				{
					XmlNode xmlNode2 = item.SelectSingleNode("Active");
					if (xmlNode2 != null)
					{
						// bool.ToString writes "True" or "False", which bool.TryParse in LoadMods
						// reads back.
						xmlNode2.InnerText = mod.GetIsEnabled().ToString();
						// Only the first matching entry that has an Active node is updated.
						break;
					}
				}
			}
			// The document is saved even when no entry matched.
			xmlDocument.Save(fileInfo.FullName);
		}
		catch (Exception)
		{
		}
	}

	public static void RemoveMatchingEntries(Simulator.SimType simType)
	{
		// Takes an explicit sim type, so entries can be removed for a simulator other than the
		// active one.
		FileInfo fileInfo = GetConfigFile(simType);
		try
		{
			if (fileInfo == null || !fileInfo.Exists)
			{
				return;
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(fileInfo.FullName);
			XmlNodeList? xmlNodeList = xmlDocument.SelectNodes("SimBase.Document/ManifestPaths/Item");
			if (xmlNodeList == null)
			{
				return;
			}
			bool flag = false;
			// The nodes are copied into a list first, so removing them from the document does not
			// disturb the iteration.
			foreach (XmlNode item in xmlNodeList.Cast<XmlNode>().ToList())
			{
				// An Item without a Name counts as an empty name and is kept.
				string text = item.SelectSingleNode("Name")?.InnerText ?? string.Empty;
				if (text.ToLowerInvariant().Contains("modelmatching"))
				{
					item.ParentNode?.RemoveChild(item);
					flag = true;
				}
			}
			// The file is saved and the removal logged only when at least one entry was removed.
			if (flag)
			{
				xmlDocument.Save(fileInfo.FullName);
				FileLogger.Log($"ModelMatching removed from {simType}.");
			}
		}
		catch (Exception ex)
		{
			// Errors inside the try are logged, not rethrown.
			FileLogger.Log($"Error in hbp_RemoveModelMatchingFromPersonalCfg({simType}): {ex.Message}");
		}
	}
}
