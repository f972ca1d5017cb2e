/*
 * Keeps a locally extracted package in step with a server file list. CheckForUpdates first stores
 * the latest server version. If the extract folder does not exist yet, it downloads the full
 * archive through a key lookup and installs it. Otherwise it fetches the server's list of
 * path-and-hash entries and hashes the local files into the same format. It then asks the
 * activation service for an archive covering entries that differ, installs that archive, and
 * deletes files under one subfolder that the server no longer lists. Failures are logged and are
 * never rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using AddonManager;

public sealed class PackageUpdater
{
    private Version _latestVersion;
    private string _downloadUrl;

    public string GetInstallerPath()
    {
        return Path.Combine(ProductManager.GetDataFolder(), StringTable.GetString(-489452119));
    }

    public string GetExtractDirectory()
    {
        return Path.Combine(ProductManager.GetDataFolder(), StringTable.GetString(-489462281), StringTable.GetString(-489462349));
    }

    public Version GetLatestVersion()
    {
        return _latestVersion;
    }

    public void SetLatestVersion(Version V)
    {
        _latestVersion = V;
    }

    public string GetDownloadUrl()
    {
        return _downloadUrl;
    }

    public void SetDownloadUrl(string U)
    {
        _downloadUrl = U;
    }

    public void CheckForUpdates()
    {
        try
        {
            // The version must be stored first, because the list lookup and the activation request
            // both read it back through GetLatestVersion.
            SetLatestVersion(AppContext.AppContext.FindProduct(ProductManager.AircraftType.PackageImages).LatestServerVersion);

            // A missing extract folder means a first install; that branch always returns, so no
            // hashing or cleanup happens on it.
            if (!Directory.Exists(GetExtractDirectory()))
            {
                Directory.CreateDirectory(GetInstallerPath());
                string archiveName = DownloadInitialPackage();
                // A null name means no URL was found or the URL lacked the split string; both
                // cases are already logged.
                if (archiveName == null)
                {
                    return;
                }
                try
                {
                    if (InstallArchive(archiveName))
                    {
                        return;
                    }
                }
                catch (Exception E)
                {
                    FileLogger.Log(StringTable.GetString(-489452132) + E.Message);
                }
                return;
            }

            List<string> localFiles = new List<string>();
            List<string> fileNames = new List<string>();
            ProductManager.ReleaseChannel channel = AppContext.AppContext.GetCurrentChannel();
            // upToDate becomes true only for one specific lookup answer; any other empty list
            // means the lookup or the download produced nothing.
            List<string> serverFiles = DownloadFileList(channel.ToString(), StringTable.GetString(-489462275), GetLatestVersion(), out bool upToDate);

            // An empty list either just logs (up to date) or switches the app to offline mode; a
            // later non-empty list switches it back.
            if (serverFiles.Count == 0)
            {
                if (upToDate)
                {
                    FileLogger.Log(StringTable.GetString(-489452443));
                    return;
                }
                FileLogger.Log(StringTable.GetString(-489452298));
                AppContext.AppContext.OfflineMode = true;
                return;
            }

            if (AppContext.AppContext.OfflineMode)
            {
                AppContext.AppContext.OfflineMode = false;
                FileLogger.Log(StringTable.GetString(-489452340));
            }

            List<string> wantedFiles = serverFiles.Where(f => f.Contains(StringTable.GetString(-489452081))).ToList();

            // Entries are compared as whole strings, so local ones must match the server format: a
            // prefixed relative path, a joiner, then lowercase hex MD5. Only the root and five
            // subfolders are hashed, and none of them recursively.
            localFiles = ComputeHashes(GetExtractDirectory(), localFiles, GetExtractDirectory());
            localFiles = ComputeHashes(GetExtractDirectory() + StringTable.GetString(-489452385), localFiles, GetExtractDirectory());
            localFiles = ComputeHashes(GetExtractDirectory() + StringTable.GetString(-489452415), localFiles, GetExtractDirectory());
            localFiles = ComputeHashes(GetExtractDirectory() + StringTable.GetString(-489451654), localFiles, GetExtractDirectory());
            localFiles = ComputeHashes(GetExtractDirectory() + StringTable.GetString(-489451671), localFiles, GetExtractDirectory());
            localFiles = ComputeHashes(GetExtractDirectory() + StringTable.GetString(-489451687), localFiles, GetExtractDirectory());

            // A changed hash and a missing file both appear as missing; server entries that repeat
            // collapse to one.
            List<string> missingFiles = GetMissingFiles(serverFiles, localFiles);
            if (missingFiles.Count != 0)
            {
                // Only the path part before the first '|' is sent, and one string in the joined
                // list is replaced by another before submission.
                fileNames = GetFileNames(missingFiles, fileNames);
                string joined = string.Join(StringTable.GetString(-489479361), fileNames).Replace(StringTable.GetString(-489480228), StringTable.GetString(-489451702));
                string product = StringTable.GetString(-489462275);
                channel = AppContext.AppContext.GetCurrentChannel();
                string downloadUrl = ActivationService.SubmitActivation(joined, product, channel.ToString(), GetLatestVersion().ToString());

                // An empty result or the sentinel string means no archive is offered; the cleanup
                // below still runs.
                if (string.IsNullOrEmpty(downloadUrl) || downloadUrl == StringTable.GetString(-489463889))
                {
                    FileLogger.Log(StringTable.GetString(-489451728));
                }
                else
                {
                    // The text after the first occurrence of the split string supplies the local
                    // file name through Path.GetFileName; a URL without it is logged and skipped.
                    string[] urlParts = downloadUrl.Split(new string[] { StringTable.GetString(-489463319) }, StringSplitOptions.None);
                    if (urlParts.Length >= 2)
                    {
                        string fileName = Path.GetFileName(urlParts[1]);
                        WebClient client = new WebClient();
                        client.DownloadFile(new Uri(downloadUrl), GetInstallerPath() + StringTable.GetString(-489480422) + fileName);
                        try
                        {
                            // A true result means the download was not a valid zip, and then the
                            // stale-file cleanup is skipped.
                            if (InstallArchive(fileName))
                            {
                                return;
                            }
                        }
                        catch (Exception E)
                        {
                            FileLogger.Log(StringTable.GetString(-489452132) + E.Message);
                        }
                    }
                    else
                    {
                        FileLogger.Log(StringTable.GetString(-489451532));
                    }
                }
            }

            // Cleanup runs whether or not anything was fetched, and it checks every file under one
            // subfolder recursively against the wanted list.
            string[] existingFiles = Directory.GetFiles(GetExtractDirectory() + StringTable.GetString(-489452415), StringTable.GetString(-489487749), SearchOption.AllDirectories);
            for (int i = 0; i < wantedFiles.Count; i++)
            {
                // Wanted entries are cut to the trimmed path before '|', so they compare with the
                // relative paths built below.
                string[] parts = wantedFiles[i].Split('|');
                wantedFiles[i] = parts[0].Trim();
            }
            foreach (string existingFile in existingFiles)
            {
                int index = existingFile.IndexOf(StringTable.GetString(-489452081));
                // A local file maps to its path below the extract folder with the prefix string
                // added; a path lacking the subfolder text maps to an empty string instead.
                string relativePath = index != -1 ? StringTable.GetString(-489480422) + existingFile.Substring(GetExtractDirectory().Length).TrimStart('\\') : string.Empty;
                if (!wantedFiles.Contains(relativePath))
                {
                    try
                    {
                        // Delete failures are ignored, so the remaining files are still checked.
                        File.Delete(existingFile);
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch (Exception E)
        {
            FileLogger.Log(StringTable.GetString(-489451593) + E.Message);
            FileLogger.LogMessage(StringTable.GetString(-489451593) + E.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
        }
    }

    /// <summary>
    /// The entries are appended to the list passed in, and that same list is returned.
    /// </summary>
    private static List<string> GetFileNames(List<string> entries, List<string> fileNames)
    {
        foreach (string entry in entries)
        {
            string[] parts = entry.Split('|');
            fileNames.Add(parts[0].TrimEnd());
        }
        return fileNames;
    }

    private string DownloadInitialPackage()
    {
        string product = StringTable.GetString(-489462275);
        ProductManager.ReleaseChannel channel = AppContext.AppContext.GetCurrentChannel();
        // Every comma-separated entry whose first field names the product sets the URL from its
        // second field, so the last such entry wins.
        string[] entries = ActivationService.LookupComputerKeys(product, channel.ToString());

        // A sentinel first entry skips the scan, and the URL keeps any value stored earlier, which
        // is null on a new instance.
        if (entries[0] != StringTable.GetString(-489463889))
        {
            foreach (string entry in entries)
            {
                string[] parts = entry.Split(',');
                if (parts[0] == StringTable.GetString(-489462275))
                {
                    SetDownloadUrl(parts[1]);
                }
            }
        }

        if (string.IsNullOrEmpty(GetDownloadUrl()))
        {
            FileLogger.Log(StringTable.GetString(-489451632));
            return null;
        }

        string[] urlParts = GetDownloadUrl().Split(new string[] { StringTable.GetString(-489463319) }, StringSplitOptions.None);
        if (urlParts.Length < 2)
        {
            FileLogger.Log(StringTable.GetString(-489451946));
            return null;
        }

        string fileName = Path.GetFileName(urlParts[1]);
        WebClient client = new WebClient();
        // The archive is saved under the installer folder with the derived name, which
        // InstallArchive rebuilds the same way.
        client.DownloadFile(new Uri(GetDownloadUrl()), GetInstallerPath() + StringTable.GetString(-489480422) + fileName);
        return fileName;
    }

    /// <summary>
    /// Returns true only when the file is not a valid zip; after extraction it removes matching
    /// leftovers from three folders and returns false.
    /// </summary>
    private bool InstallArchive(string fileName)
    {
        if (FileUtilities.IsValidZipArchive(GetInstallerPath() + StringTable.GetString(-489480422) + fileName))
        {
            ExtractZip(GetInstallerPath() + StringTable.GetString(-489480422) + fileName, GetInstallerPath());
        }
        else
        {
            FileLogger.Log(StringTable.GetString(-489451997));
            return true;
        }

        DeleteMatchingFiles(GetExtractDirectory() + StringTable.GetString(-489451855));
        DeleteMatchingFiles(GetExtractDirectory() ?? string.Empty);
        DeleteMatchingFiles(GetExtractDirectory() + StringTable.GetString(-489452081));
        return false;
    }

    /// <summary>
    /// Existing files are overwritten, extraction errors are swallowed, and the finally block
    /// deletes the archive whether or not extraction succeeded.
    /// </summary>
    public void ExtractZip(string archivePath, string targetDirectory)
    {
        try
        {
            Directory.CreateDirectory(targetDirectory);
            ZipFile.ExtractToDirectory(archivePath, targetDirectory, true);
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            if (File.Exists(archivePath))
            {
                File.Delete(archivePath);
            }
        }
    }

    private static List<string> DownloadFileList(string channel, string product, Version version, out bool upToDate)
    {
        upToDate = false;
        List<string> lines = new List<string>();
        string listUrl = ActivationService.LookupCachedValue(product, channel, version.ToString());

        // Two sentinel answers short-circuit: one means up to date and the other means no list;
        // any other answer is used as a URL.
        if (listUrl == StringTable.GetString(-489467288))
        {
            upToDate = true;
            return lines;
        }
        if (listUrl == StringTable.GetString(-489464122))
        {
            return lines;
        }

        WebClient client = new WebClient();
        try
        {
            Uri uri = new Uri(listUrl);
            // The list goes to a product-named file in the data folder, is read line by line, and
            // is then deleted.
            string tempName = product + StringTable.GetString(-489451872);
            string tempPath = Path.Combine(ProductManager.GetDataFolder(), tempName);
            client.DownloadFile(uri, tempPath);
            lines = File.ReadLines(tempPath).ToList();
            File.Delete(tempPath);
        }
        catch (Exception E)
        {
            // On failure the method shows a toast, logs the URL and the exception, and returns the
            // empty list, which the caller treats as offline.
            ToastNotifier.ShowToast(StringTable.GetString(-489451878), StringTable.GetString(-489455246), false);
            FileLogger.Log(StringTable.GetString(-489455294) + listUrl);
            FileLogger.Log($"{StringTable.GetString(-489455318)}{E}");
        }
        return lines;
    }

    private static void DeleteMatchingFiles(string directory)
    {
        try
        {
            // Only top-level files whose path contains the fixed text are deleted; any error stops
            // the remaining deletes in that folder without being reported.
            foreach (string file in Directory.GetFiles(directory).Where(f => f.Contains(StringTable.GetString(-489452103))))
            {
                File.Delete(file);
            }
        }
        catch
        {
        }
    }

    private List<string> GetMissingFiles(List<string> serverFiles, List<string> localFiles)
    {
        FileLogger.Log($"{StringTable.GetString(-489455359)}{serverFiles.Count}{StringTable.GetString(-489455153)}{localFiles.Count}{StringTable.GetString(-489455189)}");
        // Except uses ordinal string equality and returns distinct entries.
        List<string> missingFiles = serverFiles.Except(localFiles).ToList();
        FileLogger.Log($"{missingFiles.Count}{StringTable.GetString(-489455204)}");
        return missingFiles;
    }

    private List<string> ComputeHashes(string directory, List<string> entries, string rootDirectory)
    {
        // The list passed in is grown in place; a folder that cannot be listed adds nothing, and a
        // file that cannot be hashed is logged and skipped.
        List<string> result = entries;
        try
        {
            string[] files = Directory.GetFiles(directory);
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    using var md5 = MD5.Create();
                    FileInfo fi = new FileInfo(files[i]);
                    string filePath = fi.FullName;
                    using var stream = File.OpenRead(filePath);

                    // BitConverter.ToString gives uppercase hex pairs joined by hyphens, such as
                    // 0A-1B; one string is removed and the result is lower-cased.
                    string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace(StringTable.GetString(-489468266), string.Empty).ToLowerInvariant();

                    // The relative path is the full path minus the root's length; the prefix
                    // string is added only when it is not already there, so both cases give the
                    // same form.
                    if (fi.FullName.Substring(rootDirectory.Length).StartsWith(StringTable.GetString(-489480422)))
                    {
                        result.Add(fi.FullName.Substring(rootDirectory.Length) + StringTable.GetString(-489470136) + hash);
                    }
                    else
                    {
                        result.Add(StringTable.GetString(-489480422) + fi.FullName.Substring(rootDirectory.Length) + StringTable.GetString(-489470136) + hash);
                    }
                }
                catch (Exception E)
                {
                    FileLogger.Log(StringTable.GetString(-489455519));
                    FileLogger.LogMessage($"{StringTable.GetString(-489455519)}{E}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
                }
            }
        }
        catch (Exception)
        {
        }
        return result;
    }
}
