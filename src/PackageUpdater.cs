/*
 * Keeps a local package folder in line with a server. CheckForUpdates reads the latest server
 * version. If the packages folder is missing, DownloadPackage and ApplyPackage fetch and unpack a
 * full archive. Otherwise it downloads the server's list of "path | hash" lines and builds the
 * same format from local file hashes. It sends the names of the differing entries back, then
 * downloads and applies the package returned. Finally it prunes files from one alternate folder
 * that the server list does not name. The version and URL are kept in the two fields and reach
 * later steps through their getters and setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Launcher;

public sealed class PackageUpdater
{
    private Version packageImagesVersion;
    private string tempFileName;

    public string GetInstallDirectory()
    {
        return Path.Combine(AddonManager.GetDataRoot(), @"TempCabins");
    }
    /// <summary>
    /// Path.Combine puts TempCabinFiles under the data root plus one resource segment. The sibling
    /// folders used later are built by appending text straight to this path, so they are siblings
    /// such as TempCabinFiles_AltA, not subfolders.
    /// </summary>
    public string GetPackagesDirectory() 
    { 
        return Path.Combine(AddonManager.GetDataRoot(), ResourceStrings.GetString(-489462281), "TempCabinFiles"); 
    }

    public Version GetLatestVersion()
    {
        return packageImagesVersion;
    }

    public void SetLatestVersion(Version version)
    {
        packageImagesVersion = version;
    }

    public string GetDownloadUrl()
    {
        return tempFileName;
    }

    public void SetDownloadUrl(string setUrl)
    {
        tempFileName = setUrl;
    }

    /// <summary>
    /// Brings the local package folder up to date with the files listed on the server.
    /// </summary>
    public void CheckForUpdates()
    {
        try
        {
            Version latestServerVersion = AppContext.Current2.FindProductByAircraft(AddonManager.AircraftType.PackageImages).LatestServerVersion;
            SetLatestVersion(latestServerVersion);

            // A missing folder means a first install. The full archive is downloaded and applied,
            // and the method ends whatever ApplyPackage returns.
            if (!Directory.Exists(GetPackagesDirectory()))
            {
                Directory.CreateDirectory(GetInstallDirectory());
                string fileName = DownloadPackage();
                if (fileName == null)
                {
                    return;
                }
                try
                {
                    if (ApplyPackage(fileName)) return;
                }
                catch (Exception e)
                {
                    Logger.Log(ResourceStrings.GetString(-489452132) + e.Message);
                }
                return;
            }

            List<string> localFiles = new List<string>();
            List<string> serverFiles = new List<string>();
            List<string> missingFiles = new List<string>();
            List<string> requestedFiles = new List<string>();
            AddonManager.ReleaseChannel channel = AppContext.Current2.GetChannel();
            serverFiles = FetchFileList(channel.ToString(), ResourceStrings.GetString(-489462275), GetLatestVersion(), out bool upToDate);

            // An empty list means either that the server reported no change or that the list could
            // not be had. Only the second case sets offline mode. A non-empty list clears that
            // mode below.
            if (serverFiles.Count == 0)
            {
                if (upToDate)
                {
                    Logger.Log(ResourceStrings.GetString(-489452443));
                    return;
                }
                Logger.Log(ResourceStrings.GetString(-489452298));
                AppContext.Current2.OfflineMode = true;
                return;
            }

            if (AppContext.Current2.OfflineMode)
            {
                AppContext.Current2.OfflineMode = false;
                Logger.Log(ResourceStrings.GetString(-489452340));
            }

            // The HostApp entries are captured before any local work. They decide which files in
            // the _AltA69 folder survive the pruning at the end.
            List<string> hostAppFiles = serverFiles.Where(f => f.Contains("HostApp")).ToList();

            // All six calls add to the same list, each reading only the top level of its folder. A
            // missing folder adds nothing and is not an error.
            localFiles = VerifyLocalFolder(GetPackagesDirectory(), localFiles, GetPackagesDirectory());
            localFiles = VerifyLocalFolder(GetPackagesDirectory() + @"_AltA", localFiles, GetPackagesDirectory());
            localFiles = VerifyLocalFolder(GetPackagesDirectory() + @"_AltA69", localFiles, GetPackagesDirectory());
            localFiles = VerifyLocalFolder(GetPackagesDirectory() + ResourceStrings.GetString(-489451654), localFiles, GetPackagesDirectory());
            localFiles = VerifyLocalFolder(GetPackagesDirectory() + ResourceStrings.GetString(-489451671), localFiles, GetPackagesDirectory());
            localFiles = VerifyLocalFolder(GetPackagesDirectory() + ResourceStrings.GetString(-489451687), localFiles, GetPackagesDirectory());

            // Entries compare as whole strings, so a file whose hash changed is counted as missing
            // just like a file that is absent.
            missingFiles = GetMissingFiles(serverFiles, localFiles);
            if (missingFiles.Count != 0)
            {
                requestedFiles = ExtractFileNames(missingFiles, requestedFiles);
                // The server receives only the path part of each entry, comma-joined, with any
                // newline characters removed.
                string fileList = string.Join(",", requestedFiles).Replace("\n", "");
                string key = ResourceStrings.GetString(-489462275);
                channel = AppContext.Current2.GetChannel();

                //Send back list of needed files to the server
                string neededFilesResponse = LicenseClient.SendRegistrationRequest(fileList, key, channel.ToString(), GetLatestVersion().ToString());

                if (string.IsNullOrEmpty(neededFilesResponse) || neededFilesResponse == ResourceStrings.GetString(-489463889))
                {
                    Logger.Log(ResourceStrings.GetString(-489451728));
                }
                else
                {
                    // The response is split at a separator string, and the second piece is taken
                    // as the file name. The whole response is still used as the download URI.
                    string[] neededFilesResponseParams = neededFilesResponse.Split(new string[] { ResourceStrings.GetString(-489463319) }, StringSplitOptions.None);
                    if (neededFilesResponseParams.Length >= 2)
                    {
                        string fileName = neededFilesResponseParams[1];
                        if (fileName.StartsWith(ResourceStrings.GetString(-489463331)))
                        {
                            fileName = Path.GetFileName(fileName);
                        }
                        WebClient webClient = new WebClient();
                        // GetPackageFilePath throws for a name that resolves outside the install
                        // folder, and the outer catch logs it.
                        webClient.DownloadFile(new Uri(neededFilesResponse), GetPackageFilePath(fileName));
                        try
                        {
                            // A true result means the download was not a valid archive and ends
                            // the method. After an extraction, execution continues to the pruning.
                            if (ApplyPackage(fileName)) return;
                        }
                        catch (Exception e)
                        {
                            Logger.Log(ResourceStrings.GetString(-489452132) + e.Message);
                        }
                    }
                    else
                    {
                        Logger.Log(ResourceStrings.GetString(-489451532));
                    }
                }
            }

            // The search is recursive. A missing _AltA69 folder throws here, and the outer catch
            // logs it.
            string[] altFiles = Directory.GetFiles(GetPackagesDirectory() + @"_AltA69", ResourceStrings.GetString(-489487749), SearchOption.AllDirectories);
            for (int i = 0; i < hostAppFiles.Count; i++)
            {
                string[] itemParts = hostAppFiles[i].Split('|');
                hostAppFiles[i] = itemParts[0].Trim();
            }

            foreach (string altFile in altFiles)
            {
                int index = altFile.IndexOf("HostApp");
                // Example: with packages at C:\D\TempCabinFiles, the file
                // C:\D\TempCabinFiles_AltA69\HostApp\a.dll maps to \_AltA69\HostApp\a.dll. A path
                // without HostApp maps to the empty string, which the list does not contain, so
                // that file is deleted.
                string relativePath = index != -1 ? @"\" + altFile.Substring(GetPackagesDirectory().Length).TrimStart('\\') : string.Empty;
                if (!hostAppFiles.Contains(relativePath))
                {
                    try
                    {
                        // A file that cannot be deleted is skipped, and the remaining files are
                        // still processed.
                        File.Delete(altFile);
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch (Exception e)
        {
            Logger.Log(ResourceStrings.GetString(-489451593) + e.Message);
            Logger.Log(ResourceStrings.GetString(-489451593) + e.ToString(), AppContext.Current2.IsSteamInstall(), false);
        }
    }

    private static List<string> ExtractFileNames(List<string> entries, List<string> fileNames)
    {
        foreach (var item in entries)
        {
            string[] itemParts = item.Split('|');
            // Keeps the text before the first '|' without trailing spaces, e.g. "\a.bin | 9f0c"
            // becomes "\a.bin". Names are appended to the passed list, which is also returned.
            fileNames.Add(itemParts[0].TrimEnd());
        }
        return fileNames;
    }

    /// <summary>
    /// Looks up the package URL on the server and downloads the package into the install directory.
    /// </summary>
    /// <returns>The downloaded file name, or null.</returns>
    private string DownloadPackage()
    {
        string key = ResourceStrings.GetString(-489462275);
        AddonManager.ReleaseChannel channel = AppContext.Current2.GetChannel();
        string[] entries = LicenseClient.FetchLicenseList(key, channel.ToString());

        // Each accepted entry is "name,url". When several names equal the key, the last one wins.
        // If none matches, the field keeps any URL set by an earlier call on this instance.
        if (entries[0] != ResourceStrings.GetString(-489463889))
        {
            foreach (string entry in entries)
            {
                string[] entryParts = entry.Split(',');
                if (entryParts[0] == ResourceStrings.GetString(-489462275))
                {
                    SetDownloadUrl(entryParts[1]);
                }
            }
        }

        if (string.IsNullOrEmpty(GetDownloadUrl()))
        {
            Logger.Log(ResourceStrings.GetString(-489451632));
            return null;
        }

        // As in CheckForUpdates, the second piece after the separator gives the file name, and the
        // full stored URL is the download source.
        string[] urlParts = GetDownloadUrl().Split(new string[] { ResourceStrings.GetString(-489463319) }, StringSplitOptions.None);
        if (urlParts.Length < 2)
        {
            Logger.Log(ResourceStrings.GetString(-489451946));
            return null;
        }

        string fileName = urlParts[1];
        if (fileName.StartsWith(ResourceStrings.GetString(-489463331)))
        {
            fileName = Path.GetFileName(fileName);
        }

        WebClient wc = new WebClient();
        wc.DownloadFile(new Uri(GetDownloadUrl()), GetPackageFilePath(fileName));
        return fileName;
    }

    private string GetPackageFilePath(string fileName)
    {
        // The trailing separator stops a sibling such as TempCabins2 from passing the prefix test.
        // A name like ..\x.zip resolves above the folder and is rejected.
        string baseDirectory = Path.GetFullPath(GetInstallDirectory()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string filePath = Path.GetFullPath(GetInstallDirectory() + @"\" + fileName);
        if (!filePath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
        {
            throw new IOException("Package file name resolves outside the install directory: " + fileName);
        }
        return filePath;
    }

    /// <summary>
    /// Extracts the downloaded package and removes excluded files from the package folders.
    /// </summary>
    /// <returns>True when the package is not a valid archive.</returns>
    private bool ApplyPackage(string fileName)
    {
        // Only a valid archive is extracted. The clean-up that follows then runs on the packages
        // folder, on TempCabinFilesHostApp and on one more folder named by a resource string.
        if (FileUtilities.IsValidZipArchive(GetInstallDirectory() + @"\" + fileName))
        {
            ExtractArchive(GetInstallDirectory() + @"\" + fileName, GetInstallDirectory());
        }
        else
        {
            Logger.Log(ResourceStrings.GetString(-489451997));
            return true;
        }

        DeleteExcludedFiles(GetPackagesDirectory() + ResourceStrings.GetString(-489451855));
        DeleteExcludedFiles(GetPackagesDirectory() ?? string.Empty);
        DeleteExcludedFiles(GetPackagesDirectory() + "HostApp");
        return false;
    }

    public void ExtractArchive(string archivePath, string destinationDirectory)
    {
        try
        {
            // Extraction overwrites existing files. A failure is swallowed, so the caller cannot
            // tell whether extraction succeeded. The finally block deletes the archive either way.
            Directory.CreateDirectory(destinationDirectory);
            ZipFile.ExtractToDirectory(archivePath, destinationDirectory, true);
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

    private static List<string> FetchFileList(string channel, string key, Version version, out bool upToDate)
    {
        upToDate = false;
        List<string> fileList = new List<string>();
        string response = LicenseClient.FetchValueForKey(key, channel, version.ToString());

        // Two response strings are checked first: one reports the installed version as current and
        // sets upToDate, and the other yields an empty list. Any other response is treated as the
        // URI of a text list.
        if (response == ResourceStrings.GetString(-489467288))
        {
            upToDate = true;
            return fileList;
        }

        if (response == ResourceStrings.GetString(-489464122))
        {
            return fileList;
        }

        string listPath;
        WebClient wc = new WebClient();
        try
        {
            Uri listUri = new Uri(response);
            string listFileName = key + ResourceStrings.GetString(-489451872);
            listPath = Path.Combine(AddonManager.GetDataRoot(), listFileName);
            wc.DownloadFile(listUri, listPath);
            // Each line of the downloaded list becomes one entry, and the temporary copy is
            // deleted afterwards. If that delete fails, the catch shows a toast but the entries
            // already read are still returned.
            fileList = File.ReadLines(listPath).ToList();
            File.Delete(listPath);
        }
        catch (Exception e)
        {
            ToastNotifier.ShowToast(ResourceStrings.GetString(-489451878), ResourceStrings.GetString(-489455246), false);
            Logger.Log(ResourceStrings.GetString(-489455294) + response);
            Logger.Log($"{ResourceStrings.GetString(-489455318)}{e}");
        }
        return fileList;
    }

    private static void DeleteExcludedFiles(string directory)
    {
        try
        {
            // Only the top level of the folder is searched. The marker is matched anywhere in the
            // full path, directory part included. One failed delete, or a missing folder, stops
            // the rest of this folder's clean-up without an error.
            string[] filePaths = Directory.GetFiles(directory);
            foreach (string filePath in filePaths.Where(f => f.Contains(ResourceStrings.GetString(-489452103))))
            {
                File.Delete(filePath);
            }
        }
        catch
        {
        }
    }

    private List<string> GetMissingFiles(List<string> serverFiles, List<string> localFiles)
    {
        List<string> filesFound = new List<string>();
        Logger.Log($"{ResourceStrings.GetString(-489455359)}{serverFiles.Count}{ResourceStrings.GetString(-489455153)}{localFiles.Count}{ResourceStrings.GetString(-489455189)}");
        // Except also removes duplicate server entries, so the count logged next counts each
        // distinct entry once.
        filesFound = serverFiles.Except(localFiles).ToList();
        Logger.Log($"{filesFound.Count}{ResourceStrings.GetString(-489455204)}");
        return filesFound;
    }

    private List<string> VerifyLocalFolder(string currentCabinPath, List<string> localTempFileList, string cabinsDirectory)
    {
        List<string> fileList = new List<string>();
        // The caller's list is the one filled and returned, so successive calls keep adding to it.
        fileList = localTempFileList;
        try
        {
            string[] filePaths = Directory.GetFiles(currentCabinPath);

            foreach (var filePath in filePaths)
            {
                try
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        FileInfo newFileInfo = new FileInfo(filePath);
                        var fullFileName = newFileInfo.FullName;

                        using (var stream = File.OpenRead(fullFileName))
                        {
                            // The MD5 digest is written as lowercase hex without dashes, matching
                            // the hash half of the server's "path | hash" lines.
                            var cleanHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace(@"-", string.Empty).ToLowerInvariant();

                            // The path is cut after the packages folder and given exactly one
                            // leading backslash. For example, C:\D\TempCabinFiles_AltA\x.bin
                            // becomes \_AltA\x.bin | hash, and C:\D\TempCabinFiles\y.bin becomes
                            // \y.bin | hash.
                            if (newFileInfo.FullName.Substring(cabinsDirectory.Length).StartsWith(@"\"))
                            {
                                fileList.Add(newFileInfo.FullName.Substring(cabinsDirectory.Length) + @" | " + cleanHash);
                            }
                            else
                            {
                                fileList.Add(@"\" + newFileInfo.FullName.Substring(cabinsDirectory.Length) + @" | " + cleanHash);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A file that cannot be read is logged and left out of the list, so it is
                    // later counted as missing if the server lists it.
                    Logger.Log(ResourceStrings.GetString(-489455519));
                    Logger.Log($"{ResourceStrings.GetString(-489455519)}{e}", AppContext.Current2.IsSteamInstall(), false);
                }
            }
        }
        catch (Exception)
        {
        }
        return fileList;
    }
}
