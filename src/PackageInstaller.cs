/*
 * Installs or updates a licensed product into one selected simulator by comparing local files with
 * a server file list and copying only what differs. InstallAsync drives the whole run. It records
 * the product, simulator and paths in instance fields, then scans local folders into entries that
 * pair a relative path with an MD5 hash. It subtracts those from the server list, requests and
 * downloads a package of the missing files, extracts and copies it, then writes links, registry
 * values and cache files. The scanning, deploy and mapping helpers read those instance fields, so
 * they depend on InstallAsync having set them first. Progress is one running total in a static
 * field, pushed to listeners through a lock-free multicast delegate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Launcher;

/// <summary>
/// An instance holds the state of one install at a time: InstallAsync overwrites its fields at the
/// start, so two installs running on one instance would mix their state.
/// </summary>
public sealed class PackageInstaller
{
 /// <summary>
 /// Running progress total. It is static, so every installer instance adds to and reports the same
 /// number. InstallAsync and DownloadPackageAsync set it back to 0 at the start of a stage, and
 /// ReportProgress adds each step and hands the sum to listeners.
 /// </summary>
 private static int progressValue;

 /// <summary>
 /// One client shared by all instances and reused by every FetchLinesAsync attempt. The 20-second
 /// timeout makes a stalled request fail that attempt, so the retry loop can move on.
 /// </summary>
 private static readonly HttpClient httpClient;

 /// <summary>
 /// Rewrite table for MapInstallPaths: the first key, in enumeration order, that an entry contains
 /// is replaced by its value. Several keys map to themselves. Entries containing them land in this
 /// branch and come out unchanged, instead of falling to the default branch, which would add a
 /// prefix.
 /// </summary>
 private static readonly Dictionary<string, string> pathReplacements;

 /// <summary>
 /// Product of the current install, set by InstallAsync. AddFileEntry, IsExcludedDirectory,
 /// GetMissingFiles and the error logging read its name, livery name and modular flag.
 /// </summary>
 private Product currentProduct;

 /// <summary>
 /// Simulator of the current install, set by InstallAsync. Its kind and folders steer the path
 /// rewriting during the scan and the destinations in DeployFiles.
 /// </summary>
 private Simulators currentSim;

 /// <summary>
 /// Reinitialized by each InstallAsync call with the channel, product name and latest server
 /// version. Its kind and version go into the server requests, and its kind is written to the
 /// registry.
 /// </summary>
 private readonly PackageInfo packageInfo = new PackageInfo();

 /// <summary>
 /// Base that scan paths are made relative to: the install folder, replaced by the root folder on
 /// package-based simulators. ScanInstallRoot and ScanSimFolder use it as their default root, and
 /// when it is the root its length is cut from each scanned path.
 /// </summary>
 public string simPath;

 /// <summary>
 /// Entries found by the latest scan. RunScanner replaces the whole list, and InstallAsync diffs
 /// the server list against it.
 /// </summary>
 public List<string> existingFiles = new List<string>();

 /// <summary>
 /// DownloadPackageAsync sets this to false before each download.
 /// </summary>
 public bool hasLegacyLayout;

 public List<string> pendingFiles = new List<string>();

 /// <summary>
 /// Value read from packageInfo.GetVersion(). Its string form is sent with each server request and
 /// logged.
 /// </summary>
 public Version simVersion;

 /// <summary>
 /// Normalized install folder. Unlike simPath, it stays on the install folder for package-based
 /// simulators, and it is the scan root for the product that PrepareInstall handles by name.
 /// </summary>
 public string simDirectory;

 /// <summary>
 /// Holds only the archive file name, not a folder. DownloadPackageAsync derives the extraction
 /// folder name from it.
 /// </summary>
 private string packagePath;

 /// <summary>
 /// Set to the product and simulator of the install before download and deploy. The post-install
 /// steps read them back through the getters.
 /// </summary>
 private Product activeProduct;

 private Simulators selectedSimInstall;

 /// <summary>
 /// Multicast listener list. AddProgressListener and RemoveProgressListener swap it without a lock,
 /// and ReportProgress invokes whatever list is current.
 /// </summary>
 private ProgressHandler progressChanged;

 /// <summary>
 /// Count of files hashed across all parallel scans, updated with Interlocked. Every 200th file
 /// advances progress by one step.
 /// </summary>
 private int fileCounter;

 /// <summary>
 /// Receives the running progress total, not the step size, together with a status message.
 /// </summary>
 public delegate void ProgressHandler(int progress, string message);

 static PackageInstaller()
 {
  HttpClient client = new HttpClient();
  client.Timeout = TimeSpan.FromSeconds(20.0);
  httpClient = client;
  pathReplacements = new Dictionary<string, string>
  {
   {
    ResourceStrings.GetString(-489545251),
    ResourceStrings.GetString(-489545251)
   },
   {
    ResourceStrings.GetString(-489545279),
    ResourceStrings.GetString(-489545279)
   },
   {
    ResourceStrings.GetString(-489545284),
    ResourceStrings.GetString(-489545314)
   },
   {
    ResourceStrings.GetString(-489545603),
    ResourceStrings.GetString(-489545635)
   },
   {
    ResourceStrings.GetString(-489545669),
    ResourceStrings.GetString(-489545698)
   },
   {
    ResourceStrings.GetString(-489551217),
    ResourceStrings.GetString(-489551217)
   },
   {
    ResourceStrings.GetString(-489545485),
    ResourceStrings.GetString(-489545485)
   },
   {
    ResourceStrings.GetString(-489545499),
    ResourceStrings.GetString(-489545499)
   },
   {
    ResourceStrings.GetString(-489545505),
    ResourceStrings.GetString(-489545505)
   },
   {
    ResourceStrings.GetString(-489545521),
    ResourceStrings.GetString(-489545521)
   },
   {
    ResourceStrings.GetString(-489545542),
    ResourceStrings.GetString(-489545542)
   }
  };
 }

 public string GetPackagePath()
 {
  return packagePath;
 }

 public void SetPackagePath(string path)
 {
  packagePath = path;
 }

 public Product GetActiveProduct()
 {
  return activeProduct;
 }

 public void SetActiveProduct(Product product)
 {
  activeProduct = product;
 }

 public Simulators GetSelectedSimInstall()
 {
  return selectedSimInstall;
 }

 public void SetSelectedSimInstall(Simulators simInstall)
 {
  selectedSimInstall = simInstall;
 }

 /// <summary>
 /// Lock-free add: it combines the handler with the list read last and publishes only if the field
 /// still holds that list. If another thread swapped it in between, CompareExchange returns the
 /// newer list and the loop retries on it, so neither caller's change is lost.
 /// </summary>
 public void AddProgressListener(ProgressHandler handler)
 {
  ProgressHandler current = progressChanged;
  ProgressHandler previous;
  do
  {
   previous = current;
   ProgressHandler value = (ProgressHandler)Delegate.Combine(previous, handler);
   current = Interlocked.CompareExchange(ref progressChanged, value, previous);
  }
  while ((object)current != previous);
 }

 /// <summary>
 /// Same retry loop as AddProgressListener. Delegate.Remove takes out the last occurrence of a
 /// handler that was added more than once, and a handler not in the list leaves the list unchanged.
 /// </summary>
 public void RemoveProgressListener(ProgressHandler handler)
 {
  ProgressHandler current = progressChanged;
  ProgressHandler previous;
  do
  {
   previous = current;
   ProgressHandler value = (ProgressHandler)Delegate.Remove(previous, handler);
   current = Interlocked.CompareExchange(ref progressChanged, value, previous);
  }
  while ((object)current != previous);
 }

 /// <summary>
 /// Runs one install or update. It returns without an exception when the simulator folders cannot
 /// be read, the licence is invalid, an update download stops, the server list is empty, too many
 /// Libs files are missing or no package URL comes back. A missing prerequisite for a package-based
 /// aircraft throws instead. The token is only passed to the file-list fetch and the package
 /// downloads.
 /// </summary>
 public async Task InstallAsync(AddonManager.ReleaseChannel channel, Product product, Simulators simInstall, CancellationToken cancellationToken)
 {
  existingFiles = new List<string>();
  AppContext.Current2.SetVerboseLogging(false);
  packageInfo.Initialize(channel, product.Name, product.LatestServerVersion);
  currentProduct = product;
  currentProduct.IsSimInstalled(simInstall.GetKind());
  currentSim = simInstall;
  Logger.Log(ResourceStrings.GetString(-489547902) + product.Name + ResourceStrings.GetString(-489548167));
  // simVersion must be set before BuildVersionMessage below, which reads it.
  simVersion = packageInfo.GetVersion();
  string versionMessage;
  // Picks the product's version for the simulator kind being installed to. FSX, v6 and None have
  // no case here, so nothing is logged for them.
  switch (currentSim.GetKind())
  {
   case Simulators.SimulatorKind.v5:
    versionMessage = BuildVersionMessage(product.Versionv5, simInstall);
    break;
   case Simulators.SimulatorKind.v4:
    versionMessage = BuildVersionMessage(product.Versionv4, simInstall);
    break;
   case Simulators.SimulatorKind.MSFS:
    versionMessage = BuildVersionMessage(product.VersionMsfs, simInstall);
    break;
   case Simulators.SimulatorKind.MSFS2024:
    versionMessage = BuildVersionMessage(product.VersionMsfs2024, simInstall);
    break;
   default:
    versionMessage = null;
    break;
  }
  if (versionMessage != null)
  {
   Logger.Log(versionMessage);
  }
  try
  {
   // For package-based simulators, simPath moves to the root folder while simDirectory keeps the
   // install folder. When GetInstallFolder returns null, both fields keep the values they had
   // before this call. Any exception here ends the install silently, before any progress is
   // reported.
   if (currentSim.GetInstallFolder() != null)
   {
    simPath = currentSim.GetInstallFolder().FullName;
    if (currentSim.IsPackageBased())
    {
     simPath = currentSim.GetRootFolder().ToString();
    }
    simDirectory = FileUtilities.NormalizePath(currentSim.GetInstallFolder().FullName);
   }
   Logger.Log(ResourceStrings.GetString(-489548049) + currentSim.GetKind() + ResourceStrings.GetString(-489548106) + currentSim.GetDocumentsFolder());
  }
  catch (Exception)
  {
   return;
  }
  // The static total may still hold an earlier install's value, so this run restarts it from 0.
  progressValue = 0;
  ReportProgress(0, ResourceStrings.GetString(-489548102));
  try
  {
   // Utility products skip the licence check. For every other product, an invalid licence reports
   // a message and ends the install.
   if (!product.ValidLicence && product.ProdType != Product.ProductType.Utility)
   {
    ReportProgress(0, ResourceStrings.GetString(-489548119));
    return;
   }
  }
  catch (Exception)
  {
   return;
  }
  // The product named by this string gets its own handling in several later steps:
  // PrepareInstall's scan root, RemoveForSimulator, AdjustSimPaths, MapInstallPaths and
  // CompleteSpecialInstall.
  if (product.Name == ResourceStrings.GetString(-489551205))
  {
   ReportProgress(1, ResourceStrings.GetString(-489543332));
  }
  // An update first tries a direct package download. If that download stops the install, the
  // method returns. After a successful deploy it goes on to the scan and diff below.
  if (product.ActionType == Product.ActionKind.Update)
  {
   ReportProgress(1, ResourceStrings.GetString(-489543381));
   Logger.Log(ResourceStrings.GetString(-489543415) + product.ReadRegistryVersion(product.SimType) + ResourceStrings.GetString(-489543237) + product.LatestServerVersion);
   // The server answers with a package URL or a sentinel string. A sentinel, an empty answer, a
   // malformed URI or a download exception all fall through to the full file comparison below, so
   // an update can still complete without the direct package.
   string downloadUrl = await LicenseClient.SendDeviceRequestAsync(product.Name, packageInfo.GetKind().ToString(), simVersion.ToString());
   try
   {
    if (downloadUrl != ResourceStrings.GetString(-489463889) && !string.IsNullOrEmpty(downloadUrl))
    {
     Uri downloadUri = new Uri(downloadUrl);
     if (await DownloadPackageAsync(product, downloadUri, downloadUrl, cancellationToken).ConfigureAwait(false))
     {
      return;
     }
    }
   }
   catch (Exception ex)
   {
    Logger.Log(ResourceStrings.GetString(-489455294) + downloadUrl, AppContext.Current2.IsSteamInstall(), false);
    Logger.Log(ResourceStrings.GetString(-489543249) + ex, AppContext.Current2.IsSteamInstall(), false);
   }
  }
  // Progress restarts for the comparison stage whether or not a direct update package was
  // deployed.
  progressValue = 0;
  ReportProgress(1, ResourceStrings.GetString(-489543283));
  // PrepareInstall fills existingFiles with the local scan and returns 1, which enables the diff
  // below.
  int prepareResult = PrepareInstall(product);
  List<string> missingFiles = new List<string>();
  ReportProgress(1, ResourceStrings.GetString(-489543600));
  // FetchLinesAsync returns an empty list when no URL is available, after cancellation or after
  // three failed attempts. An empty list ends the install here.
  List<string> serverFiles = await FetchLinesAsync(packageInfo.GetKind().ToString(), product.Name, simVersion.ToString(), cancellationToken);
  try
  {
   if (serverFiles.Count == 0)
   {
    Logger.Log(product.Name + ResourceStrings.GetString(-489543622));
    return;
   }
  }
  catch (Exception)
  {
   return;
  }
  ReportProgress(1, ResourceStrings.GetString(-489543432));
  // Lines before the first marker line are the current file list, and lines from the marker on
  // list files to delete. For example, [a, b, M, c, d] gives current [a, b] and obsolete [c, d]
  // once the marker line is removed. Without a marker nothing is deleted and the whole list stays
  // current.
  int sharedIndex = serverFiles.FindIndex((string line) => line.Contains(ResourceStrings.GetString(-489549754)));
  if (sharedIndex != -1)
  {
   List<string> currentFiles = serverFiles.Take(sharedIndex).ToList();
   List<string> obsoleteFiles = serverFiles.Skip(sharedIndex).ToList();
   obsoleteFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549754)));
   obsoleteFiles.RemoveAll((string line) => line == ResourceStrings.GetString(-489480228) || line == null);
   currentFiles.RemoveAll((string line) => line == ResourceStrings.GetString(-489480228) || line == null);
   RemoveObsoleteFiles(obsoleteFiles);
   serverFiles = currentFiles;
  }
  ReportProgress(1, ResourceStrings.GetString(-489543460));
  if (prepareResult == 1)
  {
   // For the named product, server entries are pruned for the selected simulator kind and local
   // paths are rewritten into the server's form, so the two lists can be compared string by
   // string.
   if (product.Name == ResourceStrings.GetString(-489551205))
   {
    serverFiles = RemoveForSimulator(serverFiles, simInstall.GetKind().ToString());
    existingFiles = AdjustSimPaths(existingFiles);
   }
   // Entries carry a content hash, so a local file whose content differs from the server's counts
   // as missing, just like an absent file.
   missingFiles = GetMissingFiles(serverFiles, existingFiles);
  }
  missingFiles = FilterForSimulator(simInstall, missingFiles);
  // Three variant markers are filtered here. With HardwarePanel on a non-package simulator, the
  // first two are dropped and the third kept. Otherwise v4 and v5 each keep a different one of the
  // first two, MSFS and MSFS2024 drop all three, and other kinds drop none.
  if (AppContext.Current2.HardwarePanel & !currentSim.IsPackageBased())
  {
   missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549751)));
   missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549768)));
  }
  else
  {
   switch (currentSim.GetKind())
   {
    case Simulators.SimulatorKind.v4:
     missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549751)));
     missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549781)));
     break;
    case Simulators.SimulatorKind.v5:
     missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549768)));
     missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549781)));
     break;
    case Simulators.SimulatorKind.MSFS:
    case Simulators.SimulatorKind.MSFS2024:
     missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549768)));
     missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549781)));
     missingFiles.RemoveAll((string line) => line.Contains(ResourceStrings.GetString(-489549751)));
     break;
   }
  }
  try
  {
   // The 25% test is covered by the 50% test, so the stop triggers for Libs products other than
   // the named one when more than half of the server list is missing. With 1000 server entries,
   // 501 missing stops the install with a toast and no exception, while 500 continues.
   if (missingFiles.Count > serverFiles.Count * 0.25 && product.Name != ResourceStrings.GetString(-489551205) && missingFiles.Count > serverFiles.Count * 0.5 && product.Aircraft == AddonManager.AircraftType.Libs)
   {
    ToastNotifier.ShowToast(ResourceStrings.GetString(-489543494), ResourceStrings.GetString(-489543526) + product.UiName + ResourceStrings.GetString(-489542826), false);
    Logger.Log(ResourceStrings.GetString(-489543526) + product.UiName + ResourceStrings.GetString(-489542826));
    Logger.Log(ResourceStrings.GetString(-489542848) + missingFiles.Count + ResourceStrings.GetString(-489542854) + product.UiName, AppContext.Current2.IsSteamInstall(), false);
    return;
   }
  }
  catch (Exception)
  {
   return;
  }
  bool blockInstall = false;
  // Package-based installs of non-Libs, non-modular products are checked for prerequisites. More
  // than 500 missing entries containing the marker, a required folder absent under the packages
  // root, or an absent component folder for the aircraft type each set blockInstall. Aircraft
  // types without a case get only the first two checks.
  if (simInstall.IsPackageBased() && product.Aircraft != AddonManager.AircraftType.Libs && !product.IsModular)
  {
   List<string> libraryFiles = missingFiles.Where((string line) => line.Contains(ResourceStrings.GetString(-489549798), StringComparison.OrdinalIgnoreCase)).ToList();
   if (libraryFiles.Count > 500)
   {
    Logger.Log(ResourceStrings.GetString(-489542705) + libraryFiles.Count + ResourceStrings.GetString(-489542721) + product.UiName + ResourceStrings.GetString(-489543081) + product.UiName + ResourceStrings.GetString(-489542826));
    blockInstall = true;
   }
   // The count is logged whether or not the limit was exceeded.
   Logger.Log(ResourceStrings.GetString(-489543115) + product.UiName + ResourceStrings.GetString(-489543151) + libraryFiles.Count);
   string packagesRoot = simInstall.GetPackagesFolder().FullName;
   if (!Directory.Exists(Path.Combine(packagesRoot, ResourceStrings.GetString(-489478590), ResourceStrings.GetString(-489478605), ResourceStrings.GetString(-489473100))))
   {
    blockInstall = true;
   }
   switch (product.Aircraft)
   {
    case AddonManager.AircraftType.A321:
     if (IsMissingComponent(ResourceStrings.GetString(-489543166), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542928), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542934), packagesRoot))
     {
      blockInstall = true;
     }
     break;
    case AddonManager.AircraftType.A321SL:
     if (IsMissingComponent(ResourceStrings.GetString(-489542972), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542979), packagesRoot))
     {
      blockInstall = true;
     }
     break;
    case AddonManager.AircraftType.A321Neo:
     if (IsMissingComponent(ResourceStrings.GetString(-489543022), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489543028), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542301), packagesRoot))
     {
      blockInstall = true;
     }
     break;
    case AddonManager.AircraftType.A320:
     if (IsMissingComponent(ResourceStrings.GetString(-489542312), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542346), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542368), packagesRoot))
     {
      blockInstall = true;
     }
     break;
    case AddonManager.AircraftType.A320SL:
     if (IsMissingComponent(ResourceStrings.GetString(-489542374), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542157), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542168), packagesRoot))
     {
      blockInstall = true;
     }
     break;
    case AddonManager.AircraftType.A320Neo:
     if (IsMissingComponent(ResourceStrings.GetString(-489542203), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542209), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542254), packagesRoot))
     {
      blockInstall = true;
     }
     break;
    case AddonManager.AircraftType.A319:
     if (IsMissingComponent(ResourceStrings.GetString(-489542261), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542535), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542573), packagesRoot))
     {
      blockInstall = true;
     }
     break;
    case AddonManager.AircraftType.A319Neo:
     if (IsMissingComponent(ResourceStrings.GetString(-489542579), packagesRoot) || IsMissingComponent(ResourceStrings.GetString(-489542617), packagesRoot))
     {
      blockInstall = true;
     }
     break;
   }
  }
  // Unlike the other stops, this one throws, so the caller sees the failure after the toast.
  if (blockInstall)
  {
   ToastNotifier.ShowToast(ResourceStrings.GetString(-489543494), ResourceStrings.GetString(-489542630) + product.UiName + ResourceStrings.GetString(-489542826), false);
   throw new Exception(product.UiName + ResourceStrings.GetString(-489542450));
  }
  Logger.Log(ResourceStrings.GetString(-489541806) + product.UiName + ResourceStrings.GetString(-489543151) + missingFiles.Count);
  SetActiveProduct(product);
  SetSelectedSimInstall(currentSim);
  List<string> fileNames = new List<string>();
  // With nothing missing, the download is skipped and the install goes straight to the link,
  // registry and cache steps.
  if (missingFiles.Count != 0)
  {
   // Each entry keeps only the text before its first '|', with trailing whitespace trimmed. The
   // hash is dropped, so the request lists paths only.
   foreach (string entry in missingFiles)
   {
    string[] parts = entry.Split('|');
    fileNames.Add(parts[0].TrimEnd());
   }
   ReportProgress(1, ResourceStrings.GetString(-489541825));
   // Paths are rewritten into the layout the package request uses. Entries not meant for this
   // simulator are left out, so installPaths can be shorter than fileNames.
   List<string> installPaths = MapInstallPaths(fileNames, currentProduct.Name, currentSim.GetKind(), product.LiveryName, currentProduct.IsModular);
   // The paths are joined into one string with one substring replaced throughout. That string is
   // sent with the product name, package kind and version, and the answer is the URL of the
   // package to download.
   string requestPayload = string.Join(ResourceStrings.GetString(-489479361), installPaths).Replace(ResourceStrings.GetString(-489480228), ResourceStrings.GetString(-489451702));
   Logger.Log(ResourceStrings.GetString(-489541857) + packageInfo.GetKind(), AppContext.Current2.IsSteamInstall(), false);
   string packageUrl = await LicenseClient.SendRegistrationRequestAsync(requestPayload, product.Name, packageInfo.GetKind().ToString(), simVersion.ToString());
   ReportProgress(1, ResourceStrings.GetString(-489541876));
   Uri packageUri;
   try
   {
    // A sentinel or empty URL is turned into an exception so that it shares the logging below with
    // a malformed URI. The catch then ends the install without rethrowing.
    if (packageUrl == ResourceStrings.GetString(-489463889) || string.IsNullOrEmpty(packageUrl))
    {
     ToastNotifier.ShowToast(ResourceStrings.GetString(-489541656), ResourceStrings.GetString(-489541691), false);
     throw new Exception(ResourceStrings.GetString(-489541737));
    }
    packageUri = new Uri(packageUrl);
   }
   catch (Exception ex)
   {
    Logger.Log(ResourceStrings.GetString(-489542046) + installPaths.Count + ResourceStrings.GetString(-489542078));
    Logger.Log(ResourceStrings.GetString(-489455294) + packageUrl, AppContext.Current2.IsSteamInstall(), false);
    Logger.Log(ResourceStrings.GetString(-489543249) + ex, AppContext.Current2.IsSteamInstall(), false);
    return;
   }
   // DownloadPackageAsync returns true when the install must stop (failed or cancelled download,
   // locked file, bad archive) and false once the files are deployed.
   if (await DownloadPackageAsync(product, packageUri, packageUrl, cancellationToken).ConfigureAwait(false))
   {
    return;
   }
  }
  // Non-package simulators need file links into the install folder. Utility products skip this
  // step.
  if (GetActiveProduct().ProdType != Product.ProductType.Utility && !currentSim.IsPackageBased())
  {
   ReportProgress(1, ResourceStrings.GetString(-489542089));
   string linkTarget = FileUtilities.NormalizePath(GetSelectedSimInstall().GetInstallFolder().FullName + ResourceStrings.GetString(-489542103));
   // A plain file at a link path is deleted first so a link can take its place. A path that
   // already is a reparse point is kept and not recreated. The Concorde gets one link and other
   // aircraft get two per livery, all pointing at the same target.
   if (GetActiveProduct().Aircraft == AddonManager.AircraftType.Concorde)
   {
    string linkPath = FileUtilities.CombinePath(GetSelectedSimInstall().GetInstallFolder().FullName, ResourceStrings.GetString(-489478590), ResourceStrings.GetString(-489478605), ResourceStrings.GetString(-489423760), ResourceStrings.GetString(-489472693), ResourceStrings.GetString(-489542135));
    if (File.Exists(linkPath) && !IsSymbolicLink(linkPath))
    {
     File.Delete(linkPath);
    }
    if (!File.Exists(linkPath))
    {
     FileUtilities.CreateSymbolicLink(linkPath, linkTarget, FileUtilities.LinkType.File);
    }
   }
   else
   {
    string primaryLink = FileUtilities.NormalizePath(GetSelectedSimInstall().GetInstallFolder().FullName + ResourceStrings.GetString(-489424853) + GetActiveProduct().LiveryName + ResourceStrings.GetString(-489541918));
    string secondaryLink = FileUtilities.NormalizePath(GetSelectedSimInstall().GetInstallFolder().FullName + ResourceStrings.GetString(-489424853) + GetActiveProduct().LiveryName + ResourceStrings.GetString(-489541950));
    if (File.Exists(secondaryLink) && !IsSymbolicLink(secondaryLink))
    {
     File.Delete(secondaryLink);
    }
    if (File.Exists(primaryLink) && !IsSymbolicLink(primaryLink))
    {
     File.Delete(primaryLink);
    }
    if (!File.Exists(secondaryLink))
    {
     FileUtilities.CreateSymbolicLink(secondaryLink, linkTarget, FileUtilities.LinkType.File);
     Logger.Log(ResourceStrings.GetString(-489541982) + linkTarget + ResourceStrings.GetString(-489542002) + secondaryLink);
    }
    if (!File.Exists(primaryLink))
    {
     FileUtilities.CreateSymbolicLink(primaryLink, linkTarget, FileUtilities.LinkType.File);
     Logger.Log(ResourceStrings.GetString(-489541982) + linkTarget + ResourceStrings.GetString(-489542002) + primaryLink);
    }
    ReportProgress(1, ResourceStrings.GetString(-489545350));
   }
   LogSimConfiguration(currentSim);
  }
  // The cache refresh runs only for base packs and add-ons on MSFS and MSFS2024, and never for
  // modular products.
  Product.ProductType activeProductType = GetActiveProduct().ProdType;
  bool refreshCache = activeProductType == Product.ProductType.Basepack || activeProductType == Product.ProductType.Addon;
  if (refreshCache)
  {
   Simulators.SimulatorKind selectedSimKind = GetSelectedSimInstall().GetKind();
   refreshCache = selectedSimKind == Simulators.SimulatorKind.MSFS || selectedSimKind == Simulators.SimulatorKind.MSFS2024;
  }
  if (refreshCache && !GetActiveProduct().IsModular)
  {
   CacheCleaner.RegisterRemixAircraft(true, product.Aircraft, simInstall);
  }
  // Every product except the one named here sends a telemetry report.
  if (GetActiveProduct().Name != ResourceStrings.GetString(-489462275))
  {
   TelemetryReporter.SendReport(GetActiveProduct(), simVersion.ToString(), null, null);
  }
  ReportProgress(1, ResourceStrings.GetString(-489545386));
  // Registry values are written only after the files are deployed. Errors inside are logged and do
  // not stop the install.
  WriteRegistryEntries(product, simInstall.GetKind());
  CacheCleaner.DeleteLiveryFile(currentProduct, currentSim);
  string activeName = GetActiveProduct().Name;
  // Only these two product names get the extra completion step.
  if (activeName == ResourceStrings.GetString(-489551205) || activeName == ResourceStrings.GetString(-489483388))
  {
   CompleteSpecialInstall(currentSim, GetActiveProduct().Name);
  }
  Logger.Log(ResourceStrings.GetString(-489545397) + GetActiveProduct().Name + ResourceStrings.GetString(-489545413));
  // Only package-based simulators get the XML file, and a failure writing it is logged without
  // ending the install.
  if (simInstall.IsPackageBased())
  {
   try
   {
    CacheCleaner.WriteLocalSimXmlFile(AppContext.Current2.IsRefreshing());
   }
   catch (Exception ex)
   {
    Logger.Log(ResourceStrings.GetString(-489428986));
    Logger.Log(ResourceStrings.GetString(-489428758) + ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
   }
  }
  ReportProgress(1, ResourceStrings.GetString(-489545445));
  Product.ProductType productType = product.ProdType;
  // Base packs and add-ons clear the simulator cache. On package-based simulators, a non-modular
  // product also gets a change log in the selected simulator's package and community folders, only
  // where the marker file is not already there and only for MSFS or MSFS2024.
  if (productType == Product.ProductType.Basepack || productType == Product.ProductType.Addon)
  {
   CacheCleaner.ClearCache(GetSelectedSimInstall());
   if (simInstall.IsPackageBased() && !product.IsModular && !File.Exists(FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetPackageFolder().FullName, ResourceStrings.GetString(-489479001))))
   {
    if (simInstall.GetKind() == Simulators.SimulatorKind.MSFS2024)
    {
     CacheCleaner.CreateChangeLog(InstallManager.InstallChannel.Msfs2024);
    }
    else if (simInstall.GetKind() == Simulators.SimulatorKind.MSFS)
    {
     CacheCleaner.CreateChangeLog(InstallManager.InstallChannel.Msfs2020);
    }
   }
   if (simInstall.IsPackageBased() && !product.IsModular && !File.Exists(FileUtilities.CombinePath(AppContext.Current2.GetSelectedSim().GetCommunityFolder().FullName, ResourceStrings.GetString(-489479001))))
   {
    if (simInstall.GetKind() == Simulators.SimulatorKind.MSFS)
    {
     CacheCleaner.CreateCommunityChangeLog(InstallManager.InstallChannel.Msfs2020);
    }
    else if (simInstall.GetKind() == Simulators.SimulatorKind.MSFS2024)
    {
     CacheCleaner.CreateCommunityChangeLog(InstallManager.InstallChannel.Msfs2024);
    }
   }
  }
  // Non-utility products get their livery folder under the root. Directory.CreateDirectory does
  // nothing when the folder already exists.
  if (product.ProdType != Product.ProductType.Utility)
  {
   Directory.CreateDirectory(FileUtilities.NormalizePath(simInstall.GetRootFolder()?.ToString() + ResourceStrings.GetString(-489480422) + product.LiveryName + ResourceStrings.GetString(-489545228)));
  }
  // A total still below 100 gets one more step before the method ends.
  ReportProgress(1, ResourceStrings.GetString(-489545246));
  if (progressValue < 100)
  {
   ReportProgress(1, ResourceStrings.GetString(-489545246));
   Thread.Sleep(10);
  }
 }

 /// <summary>
 /// Reads simVersion and packageInfo, so it must run after both are set.
 /// </summary>
 private string BuildVersionMessage(Version productVersion, Simulators simInstall)
 {
  return ResourceStrings.GetString(-489548184) + productVersion + ResourceStrings.GetString(-489548213) + simInstall.SimName + ResourceStrings.GetString(-489548243) + simVersion + ResourceStrings.GetString(-489548277) + packageInfo.GetKind();
 }

 /// <summary>
 /// Downloads a package into the add-on folder, extracts it next to the archive and deploys it. The
 /// bool means "stop the install". It is true after a cancelled or failed download, a file still
 /// locked after 10 seconds, or an archive that is not a valid zip, and false after a successful
 /// deploy. Exceptions from ExtractArchive and DeployFiles propagate.
 /// </summary>
 private async Task<bool> DownloadPackageAsync(Product product, Uri uri, string uriText, CancellationToken cancellationToken)
 {
  using DownloadManager downloadManager = new DownloadManager();
  string downloadFolder = AppContext.Current2.ResolveAddonPath();
  Directory.CreateDirectory(downloadFolder);
  // The file name is the segment between the first and second occurrence of a separator string in
  // the URL. A segment starting with a given prefix is cut down to its last path component.
  string fileName = uriText.Split(new string[1] { ResourceStrings.GetString(-489463319) }, StringSplitOptions.None)[1];
  if (fileName.StartsWith(ResourceStrings.GetString(-489463331)))
  {
   fileName = Path.GetFileName(fileName);
  }
  // State is recorded before the download starts, because the later steps and messages read it
  // through the getters.
  SetPackagePath(fileName);
  SetActiveProduct(product);
  SetSelectedSimInstall(currentSim);
  hasLegacyLayout = false;
  string archivePath = FileUtilities.NormalizePath(Path.Combine(downloadFolder, fileName));
  PackageInfo downloadInfo = new PackageInfo();
  downloadInfo.SetName(uri.ToString());
  downloadInfo.SetFullPath(fileName);
  downloadInfo.SetSubfolder(archivePath);
  DownloadManager.DownloadResult result = await downloadManager.DownloadAsync(uri.ToString(), archivePath, this, downloadInfo, cancellationToken).ConfigureAwait(false);
  // Cancellation is only logged; other failures also show a toast. Both cases return true.
  if (!result.IsSuccess())
  {
   if (result.IsCancelled())
   {
    Logger.Log(ResourceStrings.GetString(-489548298) + GetActiveProduct().UiName);
   }
   else
   {
    Logger.Log(ResourceStrings.GetString(-489548331) + GetActiveProduct().UiName + ResourceStrings.GetString(-489478327) + result.ErrorMessage);
    ToastNotifier.ShowToast(ResourceStrings.GetString(-489548363), ResourceStrings.GetString(-489548393) + GetActiveProduct().UiName + ResourceStrings.GetString(-489548696), false);
   }
   return true;
  }
  // Progress restarts for extraction. ReportExtractProgress then adds up to 45 per entry.
  progressValue = 0;
  ReportProgress(1, ResourceStrings.GetString(-489548731));
  // The extraction folder sits beside the archive and takes its name without the extension, so
  // "pack.zip" extracts into a folder named "pack" in the download folder.
  string extractFolder = FileUtilities.NormalizePath(Path.Combine(downloadFolder, Path.GetFileNameWithoutExtension(GetPackagePath())));
  // The downloaded file may still be held open, so this waits up to 10 seconds for an exclusive
  // open before giving up.
  if (!WaitForFileUnlocked(archivePath, 10000))
  {
   Logger.Log(ResourceStrings.GetString(-489548761) + GetActiveProduct().UiName + ResourceStrings.GetString(-489548774));
   ToastNotifier.ShowToast(ResourceStrings.GetString(-489548363), ResourceStrings.GetString(-489548576) + GetActiveProduct().UiName + ResourceStrings.GetString(-489548594), false);
   return true;
  }
  // A file that is not yet a valid zip gets one more check after a one-second pause.
  if (FileUtilities2.IsValidZip(archivePath))
  {
   ExtractArchive(archivePath, extractFolder);
  }
  else
  {
   Thread.Sleep(1000);
   if (FileUtilities2.IsValidZip(archivePath))
   {
    ExtractArchive(archivePath, extractFolder);
   }
   else
   {
    Logger.Log(ResourceStrings.GetString(-489548641) + GetActiveProduct().UiName + ResourceStrings.GetString(-489548661));
    ToastNotifier.ShowToast(ResourceStrings.GetString(-489547998), ResourceStrings.GetString(-489548028) + GetActiveProduct().UiName + ResourceStrings.GetString(-489547851), false);
    return true;
   }
  }
  ReportProgress(1, ResourceStrings.GetString(-489547868));
  // DeleteOtherVersions is given the download folder together with this archive and its extraction
  // folder.
  DeployFiles(extractFolder, GetActiveProduct());
  AppContext.Current2.DeleteOtherVersions(downloadFolder, new string[2] { archivePath, extractFolder });
  return false;
 }

 /// <summary>
 /// Polls every 200 ms by opening the file with FileShare.None, which fails while another handle is
 /// open. Every exception counts as locked, including a missing file, so a 10000 ms timeout means
 /// about 50 attempts before it returns false.
 /// </summary>
 private static bool WaitForFileUnlocked(string filePath, int timeoutMilliseconds)
 {
  DateTime utcNow = DateTime.UtcNow;
  while ((DateTime.UtcNow - utcNow).TotalMilliseconds < timeoutMilliseconds)
  {
   try
   {
    using FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
    return true;
   }
   catch
   {
    Thread.Sleep(200);
   }
  }
  return false;
 }

 /// <summary>
 /// An entry is dropped when it contains one of the installed markers and that marker, taken as a
 /// path under the root folder, exists as a file. It is also dropped when it contains any excluded
 /// name. Every other entry passes, in its original order. For example, an entry containing marker
 /// M is removed only if the root folder combined with M is an existing file.
 /// </summary>
 private static List<string> FilterForSimulator(Simulators sim, List<string> files)
 {
  string folderPath = sim.GetRootFolder().FullName;
  List<string> excludedNames = new List<string>
  {
   ResourceStrings.GetString(-489545559),
   ResourceStrings.GetString(-489545593),
   ResourceStrings.GetString(-489545591),
   ResourceStrings.GetString(-489544840)
  };
  List<string> installedMarkers = new List<string>
  {
   ResourceStrings.GetString(-489549634),
   ResourceStrings.GetString(-489549656),
   ResourceStrings.GetString(-489457324),
   ResourceStrings.GetString(-489549682),
   ResourceStrings.GetString(-489548944),
   ResourceStrings.GetString(-489548952),
   ResourceStrings.GetString(-489548980),
   ResourceStrings.GetString(-489549000),
   ResourceStrings.GetString(-489549029),
   ResourceStrings.GetString(-489462570)
  };
  return files.Where((string entry) =>
  {
   foreach (string marker in installedMarkers)
   {
    if (entry.Contains(marker) && File.Exists(Path.Combine(folderPath, marker)))
    {
     return false;
    }
   }
   return !excludedNames.Any((string name) => entry.Contains(name));
  }).ToList();
 }

 /// <summary>
 /// Rewrites local scan entries into the server's path form for the named product. The prefixes are
 /// tested in order and the first match wins. The first rule replaces every occurrence of the
 /// simulator prefix, the others prepend a folder built from the simulator kind, and an entry that
 /// matches none passes unchanged.
 /// </summary>
 private List<string> AdjustSimPaths(List<string> files)
 {
  string path = null;
  List<string> list = new List<string>();
  foreach (string item in files)
  {
   path = item;
   string simPrefix = ResourceStrings.GetString(-489544875) + currentSim.GetKind();
   string adjustedPath = (path.StartsWith(simPrefix) ? path.Replace(simPrefix, ResourceStrings.GetString(-489480422) + currentSim.GetKind() + ResourceStrings.GetString(-489544900)) : (path.StartsWith(ResourceStrings.GetString(-489544937)) ? (ResourceStrings.GetString(-489480422) + currentSim.GetKind() + ResourceStrings.GetString(-489544958) + path) : (path.StartsWith(ResourceStrings.GetString(-489544715)) ? (ResourceStrings.GetString(-489480422) + currentSim.GetKind() + ResourceStrings.GetString(-489544731) + path) : (path.StartsWith(ResourceStrings.GetString(-489544741)) ? (ResourceStrings.GetString(-489480422) + currentSim.GetKind() + ResourceStrings.GetString(-489544731) + path) : (path.StartsWith(ResourceStrings.GetString(-489544756)) ? (ResourceStrings.GetString(-489480422) + currentSim.GetKind() + ResourceStrings.GetString(-489544731) + path) : path)))));
   list.Add(adjustedPath);
  }
  return list;
 }

 /// <summary>
 /// Prunes the list in place and returns the same list object. Only two simulator-kind strings
 /// match, each removing entries that start with its own prefix; any other kind leaves the list
 /// untouched.
 /// </summary>
 private static List<string> RemoveForSimulator(List<string> files, string simKind)
 {
  if (!(simKind == ResourceStrings.GetString(-489544774)))
  {
   if (simKind == ResourceStrings.GetString(-489544797))
   {
    string titlePrefix = ResourceStrings.GetString(-489544802);
    files.RemoveAll((string file) => file.StartsWith(titlePrefix));
   }
  }
  else
  {
   string prefix = ResourceStrings.GetString(-489544792);
   files.RemoveAll((string file) => file.StartsWith(prefix));
  }
  return files;
 }

 /// <summary>
 /// Adds amount to the shared total, notifies listeners with the new total and returns it. An
 /// amount of 0 only resends a message at the current total.
 /// </summary>
 public int ReportProgress(int amount, string message)
 {
  progressValue += amount;
  progressChanged?.Invoke(progressValue, message);
  return progressValue;
 }

 /// <summary>
 /// The named product is scanned from simDirectory under a substitute product name, which
 /// ScanInstallRoot checks to pick its root.
 /// </summary>
 public int PrepareInstall(Product product)
 {
  InstallOptions options = new InstallOptions();
  options.ProductName = product.Name;
  options.SetSourceFiles(product.Folders);
  options.SetRootPath(simPath);
  options.SetBaseFolders(product.BaseFolders);
  options.SetAdditionalFolders(product.AdditionalFolders);
  if (product.Name == ResourceStrings.GetString(-489551205))
  {
   options.SetRootPath(simDirectory);
   options.ProductName = ResourceStrings.GetString(-489549048);
  }
  RunScanner(options);
  return 1;
 }

 /// <summary>
 /// Runs three scan passes over the product's folder lists. Each list runs in parallel and all add
 /// to one ConcurrentBag, so the order of the resulting entries is unspecified. The base and
 /// additional lists may be null and are then skipped. The source list goes straight to
 /// Parallel.ForEach, which throws on null. Each scanner returns the same bag it received.
 /// </summary>
 private void RunScanner(InstallOptions options)
 {
  List<string> sourceFiles = options.GetSourceFiles();
  ConcurrentBag<string> foundFiles = new ConcurrentBag<string>();
  Parallel.ForEach(sourceFiles, (string folder) =>
  {
   foundFiles = ScanInstallRoot(options, folder, foundFiles);
  });
  if (options.GetBaseFolders() != null)
  {
   Parallel.ForEach(options.GetBaseFolders(), (string folder) =>
   {
    foundFiles = ScanSharedFolder(options, folder, foundFiles);
   });
  }
  if (options.GetAdditionalFolders() != null)
  {
   Parallel.ForEach(options.GetAdditionalFolders(), (string folder) =>
   {
    foundFiles = ScanSimFolder(options, folder, foundFiles);
   });
  }
  List<string> list = foundFiles.ToList();
  // For product names containing this string, one substring is replaced in every entry before the
  // list is stored.
  if (options.ProductName.Contains(ResourceStrings.GetString(-489544828)))
  {
   list = (from entry in list
           select entry.Replace(ResourceStrings.GetString(-489549584), ResourceStrings.GetString(-489549600))).ToList();
  }
  existingFiles = list;
 }

 /// <summary>
 /// The folder is concatenated to the root path, not combined, so its text must carry any separator
 /// itself. The root whose length is cut from each file path is simPath, or simDirectory plus a
 /// suffix for the substitute product name set in PrepareInstall.
 /// </summary>
 private ConcurrentBag<string> ScanInstallRoot(InstallOptions options, string folder, ConcurrentBag<string> files)
 {
  string relativeFolder = folder.Trim();
  string rootPath = simPath;
  if (options.ProductName == ResourceStrings.GetString(-489549048))
  {
   rootPath = FileUtilities.NormalizePath(simDirectory + ResourceStrings.GetString(-489548807));
  }
  string fullPath = FileUtilities.NormalizePath(options.GetRootPath() + relativeFolder);
  return ScanDirectory(fullPath, files, rootPath, options.ProductName);
 }

 /// <summary>
 /// Base folders resolve against the documents folder, or against AddonManager.GetAppDataPath()
 /// when the folder contains a marker. Only paths containing one of three names are scanned
 /// recursively. Any other folder contributes just its top-level files, through
 /// ScanSharedDirectory.
 /// </summary>
 private ConcurrentBag<string> ScanSharedFolder(InstallOptions options, string folder, ConcurrentBag<string> files)
 {
  string normalizedFolder = FileUtilities.NormalizePath(folder.Trim());
  string basePath = currentSim.GetDocumentsFolder().FullName;
  if (normalizedFolder.Contains(ResourceStrings.GetString(-489473949), StringComparison.OrdinalIgnoreCase))
  {
   basePath = FileUtilities.NormalizePath(AddonManager.GetAppDataPath());
  }
  string relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
  string fullPath = FileUtilities.CombinePath(basePath, relativePath);
  Logger.Log(ResourceStrings.GetString(-489548841) + basePath + ResourceStrings.GetString(-489548878) + relativePath + ResourceStrings.GetString(-489548895) + fullPath + ResourceStrings.GetString(-489485353), AppContext.Current2.IsSteamInstall(), false);
  if (fullPath.Contains(ResourceStrings.GetString(-489473100), StringComparison.OrdinalIgnoreCase) || fullPath.Contains(ResourceStrings.GetString(-489548912), StringComparison.OrdinalIgnoreCase) || fullPath.Contains(ResourceStrings.GetString(-489468590), StringComparison.OrdinalIgnoreCase))
  {
   return ScanDirectory(fullPath, files, basePath, options.ProductName);
  }
  return ScanSharedDirectory(fullPath, files, basePath);
 }

 /// <summary>
 /// The base folder is chosen by the first marker the folder contains, in this order: app data
 /// path, documents folder, install root, local app data path, else simPath. StripPathPrefix runs
 /// in every branch before the two parts are combined.
 /// </summary>
 private ConcurrentBag<string> ScanSimFolder(InstallOptions options, string folder, ConcurrentBag<string> files)
 {
  string normalizedFolder = FileUtilities.NormalizePath(folder.Trim());
  string basePath = simPath;
  string relativePath;
  if (normalizedFolder.Contains(ResourceStrings.GetString(-489473949), StringComparison.OrdinalIgnoreCase))
  {
   basePath = FileUtilities.NormalizePath(AddonManager.GetAppDataPath());
   relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
  }
  else if (normalizedFolder.Contains(ResourceStrings.GetString(-489469810), StringComparison.OrdinalIgnoreCase))
  {
   basePath = FileUtilities.NormalizePath(currentSim.GetDocumentsFolder() + ResourceStrings.GetString(-489480422));
   relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
  }
  else if (normalizedFolder.Contains(ResourceStrings.GetString(-489548914), StringComparison.OrdinalIgnoreCase))
  {
   basePath = FileUtilities.NormalizePath(AppContext.Current2.GetInstallRoot());
   relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
  }
  else if (normalizedFolder.Contains(ResourceStrings.GetString(-489549600), StringComparison.OrdinalIgnoreCase))
  {
   basePath = FileUtilities.NormalizePath(AddonManager.GetLocalAppDataPath());
   relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
  }
  else
  {
   relativePath = FileUtilities.StripPathPrefix(normalizedFolder);
  }
  string fullPath = FileUtilities.CombinePath(basePath, relativePath);
  Logger.Log(ResourceStrings.GetString(-489549190) + basePath + ResourceStrings.GetString(-489548878) + relativePath + ResourceStrings.GetString(-489548895) + fullPath + ResourceStrings.GetString(-489485353), AppContext.Current2.IsSteamInstall(), false);
  return ScanDirectory(fullPath, files, basePath, options.ProductName);
 }

 /// <summary>
 /// Walks the tree depth-first and adds an entry for each file through AddFileEntry. Files are
 /// skipped in any folder whose full path contains the marker. Because a subfolder's path contains
 /// its parent's, every folder below a match is walked but contributes no files. A missing folder
 /// is logged and the bag is returned unchanged.
 /// </summary>
 public ConcurrentBag<string> ScanDirectory(string directory, ConcurrentBag<string> files, string rootPath, string productName)
 {
  // The try wraps the whole folder. An exception, such as a file that cannot be opened for
  // hashing, ends this folder's work: its remaining files and subfolders are not scanned, while
  // entries already added stay.
  try
  {
   if (!Directory.Exists(directory))
   {
    Logger.Log(ResourceStrings.GetString(-489544821) + productName + ResourceStrings.GetString(-489545129) + directory + ResourceStrings.GetString(-489545123) + rootPath + ResourceStrings.GetString(-489422880), AppContext.Current2.IsSteamInstall(), false);
    return files;
   }
   string[] fileNames = Directory.GetFiles(directory);
   List<string> list = fileNames.ToList();
   if (!directory.Contains(ResourceStrings.GetString(-489478921), StringComparison.OrdinalIgnoreCase))
   {
    foreach (string item in list)
    {
     files = AddFileEntry(item, files, rootPath, productName);
    }
   }
   string[] directories = Directory.GetDirectories(directory);
   List<string> list2 = directories.ToList();
   foreach (string item2 in list2)
   {
    if (!IsExcludedDirectory(item2))
    {
     files = ScanDirectory(item2, files, rootPath, productName);
    }
   }
  }
  catch (Exception value)
  {
   Logger.Log(ResourceStrings.GetString(-489545139) + currentProduct.UiName);
   Logger.Log(value.ToString(), AppContext.Current2.IsSteamInstall(), false);
  }
  return files;
 }

 /// <summary>
 /// Hashes the file, rewrites its path by the first matching rule, then cuts rootPath.Length
 /// characters from the front. rootPath must therefore be a prefix of the path as it stands after
 /// the rewrite. The relative part gets a leading prefix string unless it already starts with it
 /// and lacks the marker that GetMissingFiles filters without HardwarePanel.
 /// </summary>
 private ConcurrentBag<string> AddFileEntry(string filePath, ConcurrentBag<string> files, string rootPath, string productName)
 {
  string entryPath = filePath;
  string fileHash = ComputeFileHash(filePath);
  if (entryPath.Contains(ResourceStrings.GetString(-489551217)))
  {
   AdjustLiveryPath(ref entryPath, productName);
  }
  else if (entryPath.Contains(ResourceStrings.GetString(-489545202)))
  {
   files.Add(ResourceStrings.GetString(-489480422) + entryPath.Substring(rootPath.Length) + ResourceStrings.GetString(-489470136) + fileHash);
  }
  else if (!currentProduct.IsModular && entryPath.Contains(ResourceStrings.GetString(-489480422) + currentProduct.LiveryName + ResourceStrings.GetString(-489544980)))
  {
   entryPath = entryPath.Replace(ResourceStrings.GetString(-489480422) + currentProduct.LiveryName + ResourceStrings.GetString(-489480422), ResourceStrings.GetString(-489480422) + currentProduct.Name + ResourceStrings.GetString(-489480422));
  }
  else if (entryPath.Contains(ResourceStrings.GetString(-489544998)))
  {
   entryPath = entryPath.Replace(ResourceStrings.GetString(-489429778), ResourceStrings.GetString(-489545035) + currentSim.GetKind() + ResourceStrings.GetString(-489480422));
  }
  else if (entryPath.Contains(ResourceStrings.GetString(-489545049)))
  {
   entryPath = entryPath.Replace(ResourceStrings.GetString(-489545049), ResourceStrings.GetString(-489545062));
  }
  else if (entryPath.Contains(ResourceStrings.GetString(-489545074), StringComparison.OrdinalIgnoreCase))
  {
   entryPath = entryPath.Replace(FileUtilities.NormalizePath(AddonManager.GetLocalAppDataPath()) + ResourceStrings.GetString(-489549600), ResourceStrings.GetString(-489549600), StringComparison.OrdinalIgnoreCase);
  }
  if (entryPath.Substring(rootPath.Length).StartsWith(ResourceStrings.GetString(-489480422)) && !entryPath.Contains(ResourceStrings.GetString(-489549605)))
  {
   files.Add(entryPath.Substring(rootPath.Length) + ResourceStrings.GetString(-489470136) + fileHash);
  }
  else
  {
   files.Add(ResourceStrings.GetString(-489480422) + entryPath.Substring(rootPath.Length) + ResourceStrings.GetString(-489470136) + fileHash);
  }
  IncrementFileCounter();
  return files;
 }

 /// <summary>
 /// Returns the lower-case hex MD5 of the file contents, after one substring is removed from
 /// BitConverter's output. The file is opened for reading, so a file that cannot be opened throws
 /// to the caller.
 /// </summary>
 private static string ComputeFileHash(string filePath)
 {
  using MD5 md5 = MD5.Create();
  using FileStream inputStream = File.OpenRead(filePath);
  return BitConverter.ToString(md5.ComputeHash(inputStream)).Replace(ResourceStrings.GetString(-489468266), string.Empty).ToLowerInvariant();
 }

 /// <summary>
 /// For non-package simulators, two replacements are chosen by whether the product has the name
 /// compared here. For package-based ones, the segment made of a prefix and the livery name is
 /// replaced by one fixed string. Either way the path is normalized afterwards.
 /// </summary>
 private void AdjustLiveryPath(ref string path, string productName)
 {
  if (!currentSim.IsPackageBased())
  {
   string oldValue = ResourceStrings.GetString(-489551217);
   string newValue = ((productName == ResourceStrings.GetString(-489448243)) ? ResourceStrings.GetString(-489544341) : ResourceStrings.GetString(-489544374));
   path = path.Replace(oldValue, newValue);
   path = path.Replace((productName != ResourceStrings.GetString(-489448243)) ? ResourceStrings.GetString(-489544442) : ResourceStrings.GetString(-489544416), (productName != ResourceStrings.GetString(-489448243)) ? ResourceStrings.GetString(-489544217) : ResourceStrings.GetString(-489544202));
   path = FileUtilities.NormalizePath(path);
   return;
  }
  path = path.Replace(ResourceStrings.GetString(-489551217) + currentProduct.LiveryName + ResourceStrings.GetString(-489480422), ResourceStrings.GetString(-489544213));
  path = FileUtilities.NormalizePath(path);
 }

 /// <summary>
 /// A path is excluded when it contains the first string but not the second. Otherwise it is
 /// excluded when it contains the third string but not the fourth, unless the current product has
 /// the compared name. Everything else is scanned.
 /// </summary>
 private bool IsExcludedDirectory(string path)
 {
  if (path.Contains(ResourceStrings.GetString(-489478954)) && !path.Contains(ResourceStrings.GetString(-489544242)))
  {
   return true;
  }
  if (!path.Contains(ResourceStrings.GetString(-489425933)) || path.Contains(ResourceStrings.GetString(-489544260)))
  {
   return false;
  }
  return currentProduct.Name != ResourceStrings.GetString(-489448243);
 }

 /// <summary>
 /// Takes the set difference on whole entries, so duplicates collapse and path plus hash must match
 /// exactly. For example, server [x with hash h1, y with h2] against local [x with h1, y with h9]
 /// leaves only y with h2. Without HardwarePanel, entries with the marker are dropped afterwards.
 /// </summary>
 private List<string> GetMissingFiles(List<string> serverFiles, List<string> localFiles)
 {
  Logger.Log(ResourceStrings.GetString(-489544276) + currentProduct.UiName + ResourceStrings.GetString(-489544310) + serverFiles.Count + ResourceStrings.GetString(-489455153) + localFiles.Count + ResourceStrings.GetString(-489455189));
  List<string> list = serverFiles.Except(localFiles).ToList();
  Logger.Log(list.Count + ResourceStrings.GetString(-489455204));
  if (!AppContext.Current2.HardwarePanel)
  {
   list.RemoveAll((string entry) => entry.Contains(ResourceStrings.GetString(-489549605)));
  }
  return list;
 }

 /// <summary>
 /// Scans only the folder's own files, without recursion. A file whose relative part lacks the
 /// leading prefix or carries the marker is dropped, where AddFileEntry would prefix it instead.
 /// Per-file errors are swallowed, so one unreadable file skips only itself. These files do not
 /// advance the file counter.
 /// </summary>
 private static ConcurrentBag<string> ScanSharedDirectory(string directory, ConcurrentBag<string> files, string rootPath)
 {
  if (!Directory.Exists(directory))
  {
   Logger.Log(ResourceStrings.GetString(-489544581) + directory);
   return files;
  }
  string[] fileNames = Directory.GetFiles(directory);
  foreach (string filePath in fileNames)
  {
   try
   {
    string entryPath = filePath;
    string fileHash = ComputeFileHash(filePath);
    if (entryPath.Contains(ResourceStrings.GetString(-489545049)))
    {
     entryPath = entryPath.Replace(ResourceStrings.GetString(-489545049), ResourceStrings.GetString(-489545062));
    }
    else if (entryPath.Contains(ResourceStrings.GetString(-489549584)))
    {
     entryPath = entryPath.Replace(ResourceStrings.GetString(-489549584), ResourceStrings.GetString(-489549600));
    }
    if (entryPath.Substring(rootPath.Length).StartsWith(ResourceStrings.GetString(-489480422)) && !entryPath.Contains(ResourceStrings.GetString(-489549605)))
    {
     files.Add(entryPath.Substring(rootPath.Length) + ResourceStrings.GetString(-489470136) + fileHash);
    }
   }
   catch (Exception)
   {
   }
  }
  return files;
 }

 /// <summary>
 /// Each entry goes through the first branch that matches, and several branches skip it, so the
 /// result can be shorter than the input but stays in input order. For non-modular products,
 /// entries with the first ending are reduced to a prefix plus their third segment: segments s1,
 /// s2, s3, s4 become prefix plus s3. Such entries need at least three non-empty segments.
 /// </summary>
 private static List<string> MapInstallPaths(List<string> files, string productName, Simulators.SimulatorKind simKind, string liveryName, bool isModular)
 {
  List<string> list = new List<string>();
  foreach (string item in files)
  {
   string value = item;
   if (item.EndsWith(ResourceStrings.GetString(-489544615)) && !isModular)
   {
    string[] array = value.Split(new string[1] { ResourceStrings.GetString(-489480422) }, StringSplitOptions.RemoveEmptyEntries);
    value = ResourceStrings.GetString(-489544650) + array[2];
   }
   else if (item.Contains(ResourceStrings.GetString(-489544645)))
   {
    // Entries with these two markers are sent only for MSFS2024.
    if (simKind != Simulators.SimulatorKind.MSFS2024)
    {
     continue;
    }
   }
   else if (item.Contains(ResourceStrings.GetString(-489544663)))
   {
    if (simKind != Simulators.SimulatorKind.MSFS2024)
    {
     continue;
    }
    value = item;
   }
   else if (item.EndsWith(ResourceStrings.GetString(-489472735)))
   {
    // Mirrors the variant filter in InstallAsync for entries with this ending, plus a
    // HardwarePanel rule: with HardwarePanel the first two variants are skipped, and without it
    // the third. Entries that pass and contain the compared name get the same prefix treatment as
    // the default branch.
    if (AppContext.Current2.HardwarePanel && (value.Contains(ResourceStrings.GetString(-489549751)) || value.Contains(ResourceStrings.GetString(-489549768))) || !AppContext.Current2.HardwarePanel && value.Contains(ResourceStrings.GetString(-489549781)) || (simKind == Simulators.SimulatorKind.v4 && value.Contains(ResourceStrings.GetString(-489549751))) || (simKind == Simulators.SimulatorKind.v5 && value.Contains(ResourceStrings.GetString(-489549768))) || ((simKind == Simulators.SimulatorKind.MSFS || simKind == Simulators.SimulatorKind.MSFS2024) && (value.Contains(ResourceStrings.GetString(-489549768)) || value.Contains(ResourceStrings.GetString(-489549751)))))
    {
     continue;
    }
    if (value.Contains(ResourceStrings.GetString(-489448243)))
    {
     value = ResourceStrings.GetString(-489544700) + item;
     value = value.Replace(ResourceStrings.GetString(-489544458), ResourceStrings.GetString(-489544700));
    }
   }
   else if (productName == ResourceStrings.GetString(-489551205))
   {
    value = item;
   }
   else if (item.EndsWith(ResourceStrings.GetString(-489544477)))
   {
    value = value.Replace(ResourceStrings.GetString(-489545049), ResourceStrings.GetString(-489545062));
   }
   else if (pathReplacements.Any((KeyValuePair<string, string> pair) => value.Contains(pair.Key)))
   {
    // Only the first matching key is replaced; the break stops the new value from being rewritten
    // a second time.
    foreach (KeyValuePair<string, string> item2 in pathReplacements)
    {
     if (value.Contains(item2.Key))
     {
      value = value.Replace(item2.Key, item2.Value);
      break;
     }
    }
   }
   else
   {
    // Default branch: the entry is prefixed and one substring is replaced with the same prefix
    // string. On MSFS and MSFS2024, one more substitution is applied.
    value = ResourceStrings.GetString(-489544700) + value;
    value = value.Replace(ResourceStrings.GetString(-489544458), ResourceStrings.GetString(-489544700));
    if (simKind == Simulators.SimulatorKind.MSFS || simKind == Simulators.SimulatorKind.MSFS2024)
    {
     value = value.Replace(ResourceStrings.GetString(-489544511), ResourceStrings.GetString(-489544540));
    }
   }
   list.Add(value);
  }
  return list;
 }

 /// <summary>
 /// Copies each known subfolder of the extracted package to its destination. A null destination,
 /// which depends on HardwarePanel, is skipped. So are source folders that do not exist, and the
 /// folders gated by GetPackageType() when GetPackageType() is false. Errors are logged and rethrown,
 /// so a failed copy stops the install before its registry entries are written.
 /// </summary>
 private void DeployFiles(string extractPath, Product product)
 {
  string rootFolder = null;
  try
  {
   Logger.Log(ResourceStrings.GetString(-489544555) + currentSim.GetRootFolder());
   // Legacy files under the root are removed against the extracted tree before anything is copied.
   FileUtilities.DeleteLegacyFiles(currentSim.GetRootFolder().FullName, extractPath);
   ReportProgress(1, ResourceStrings.GetString(-489547868));
   // Destinations use the root folder of AppContext's selected simulator, while currentSim
   // supplies the documents folder, kind and package flag.
   rootFolder = AppContext.Current2.GetSelectedSim().GetRootFolder().FullName;
   // Keys are subfolder names appended to extractPath, and values are destination folders; several
   // subfolders go straight to the root. Three sources share one destination: without
   // HardwarePanel the first two are copied there, with it only the third.
   Dictionary<string, string> dictionary = new Dictionary<string, string>
   {
    { ResourceStrings.GetString(-489543831), rootFolder },
    { ResourceStrings.GetString(-489543872), rootFolder + ResourceStrings.GetString(-489480422) + product.LiveryName + ResourceStrings.GetString(-489543875) },
    { ResourceStrings.GetString(-489543903), AppContext.Current2.HardwarePanel ? null : (rootFolder + ResourceStrings.GetString(-489543930)) },
    { ResourceStrings.GetString(-489543686), AppContext.Current2.HardwarePanel ? null : (rootFolder + ResourceStrings.GetString(-489543930)) },
    { ResourceStrings.GetString(-489543725), AppContext.Current2.HardwarePanel ? (rootFolder + ResourceStrings.GetString(-489543930)) : null },
    { ResourceStrings.GetString(-489543736), rootFolder + ResourceStrings.GetString(-489543772) },
    { ResourceStrings.GetString(-489543765), rootFolder + ResourceStrings.GetString(-489543794) },
    { ResourceStrings.GetString(-489544068), rootFolder },
    { ResourceStrings.GetString(-489544112), rootFolder },
    { ResourceStrings.GetString(-489544119), rootFolder },
    { ResourceStrings.GetString(-489544146), rootFolder },
    { ResourceStrings.GetString(-489544178), rootFolder },
    { ResourceStrings.GetString(-489543965), rootFolder + ResourceStrings.GetString(-489543971) },
    { ResourceStrings.GetString(-489543986), FileUtilities.NormalizePath(currentSim.GetDocumentsFolder() + ResourceStrings.GetString(-489545505)) },
    { ResourceStrings.GetString(-489544025), FileUtilities.NormalizePath(currentSim.GetDocumentsFolder() + ResourceStrings.GetString(-489545521)) },
    { ResourceStrings.GetString(-489544037), FileUtilities.NormalizePath(currentSim.GetDocumentsFolder() + ResourceStrings.GetString(-489545542)) },
    { ResourceStrings.GetString(-489429871) + currentSim.GetKind() + ResourceStrings.GetString(-489544900), AppContext.Current2.GetInstallRoot() + ResourceStrings.GetString(-489544875) + currentSim.GetKind() },
    { ResourceStrings.GetString(-489429871) + currentSim.GetKind() + ResourceStrings.GetString(-489544731), simDirectory + ResourceStrings.GetString(-489544937) },
    { ResourceStrings.GetString(-489539201), AddonManager.GetAppDataPath() + ResourceStrings.GetString(-489539221) },
    { ResourceStrings.GetString(-489539263), currentSim.GetDocumentsFolder() + ResourceStrings.GetString(-489539291) },
    { ResourceStrings.GetString(-489539299), currentSim.GetDocumentsFolder() + ResourceStrings.GetString(-489539074) },
    { ResourceStrings.GetString(-489539109), FileUtilities.NormalizePath(AddonManager.GetLocalAppDataPath() + ResourceStrings.GetString(-489539150)) }
   };
   // One more mapping depends on whether the simulator is package-based. For package-based ones it
   // points at the livery folder under the root.
   if (currentSim.IsPackageBased())
   {
    dictionary.Add(ResourceStrings.GetString(-489539163), rootFolder + ResourceStrings.GetString(-489551217) + product.LiveryName);
   }
   else
   {
    dictionary.Add(ResourceStrings.GetString(-489539200), rootFolder + ResourceStrings.GetString(-489539486));
   }
   // Copies run in the dictionary's enumeration order and overwrite. Where two sources share a
   // destination, the later copy wins for files present in both.
   foreach (KeyValuePair<string, string> item in dictionary)
   {
    if (item.Value == null)
    {
     continue;
    }
    string sourceFolder = extractPath + item.Key;
    string targetFolder = FileUtilities.NormalizePath(item.Value);
    if (!Directory.Exists(sourceFolder) || (sourceFolder.Contains(ResourceStrings.GetString(-489544645)) && !currentSim.GetPackageType()) || (sourceFolder.Contains(ResourceStrings.GetString(-489544663)) && !currentSim.GetPackageType()))
    {
     continue;
    }
    CopyDirectory(sourceFolder, targetFolder, true);
   }
   // One file at the root is deleted once copying is done, if present.
   if (File.Exists(FileUtilities.NormalizePath(rootFolder + ResourceStrings.GetString(-489539489))))
   {
    File.Delete(FileUtilities.NormalizePath(rootFolder + ResourceStrings.GetString(-489539489)));
   }
  }
  catch (Exception value2)
  {
   Logger.Log(ResourceStrings.GetString(-489539546) + value2.Message);
   throw;
  }
 }

 private bool IsSymbolicLink(string path)
 {
  // Any reparse point counts, so junctions are treated as links too. Callers check File.Exists
  // before asking.
  FileInfo fileInfo = new FileInfo(path);
  return (fileInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
 }

 /// <summary>
 /// Writes version values for the installed product. The simulator suffix selects a key per
 /// simulator. Aircraft types from A319 to Concorde use the profile key and the product's subkey
 /// name, while Spots and Libs use a fixed value name. Any failure is logged only, so the install
 /// carries on.
 /// </summary>
 private void WriteRegistryEntries(Product product, Simulators.SimulatorKind simKind)
 {
  try
  {
   ReportProgress(1, ResourceStrings.GetString(-489547868));
   string registryRoot = ResourceStrings.GetString(-489539584);
   string registryHive = ResourceStrings.GetString(-489539375);
   string simSuffix = string.Empty;
   string valueName = string.Empty;
   string keyPath = string.Empty;
   switch (simKind)
   {
    case Simulators.SimulatorKind.FSX:
     simSuffix = ResourceStrings.GetString(-489446714);
     break;
    case Simulators.SimulatorKind.v4:
    case Simulators.SimulatorKind.v5:
    case Simulators.SimulatorKind.v6:
     simSuffix = ResourceStrings.GetString(-489446707) + simKind;
     break;
    case Simulators.SimulatorKind.MSFS:
     simSuffix = ResourceStrings.GetString(-489539391);
     break;
    case Simulators.SimulatorKind.MSFS2024:
     simSuffix = ResourceStrings.GetString(-489539403);
     break;
   }
   AddonManager.AircraftType aircraft = product.Aircraft;
   // The range test depends on the enum's declaration order: every member declared between A319
   // and Concorde takes this branch.
   if (aircraft >= AddonManager.AircraftType.A319 && aircraft <= AddonManager.AircraftType.Concorde)
   {
    keyPath = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489539449) + product.RegistryName + simSuffix;
    valueName = product.RegistrySubKeyName;
    // Outside MSFS and MSFS2024, the machine key is deleted with its subtree and recreated with
    // the version, so no older values remain. Its errors are logged, and the profile writes below
    // still run.
    if (simKind != Simulators.SimulatorKind.MSFS2024 && simKind != Simulators.SimulatorKind.MSFS)
    {
     try
     {
      RegistryHelper.DeleteMachineKeyTree(registryRoot, registryHive, product.Is2RegistryName + ResourceStrings.GetString(-489538713));
      RegistryHelper.EnsureRegistryValue(registryRoot, registryHive, product.Is2RegistryName + ResourceStrings.GetString(-489538713), ResourceStrings.GetString(-489538731), product.LatestServerVersion.ToString());
     }
     catch (Exception value2)
     {
      Logger.Log(ResourceStrings.GetString(-489538738) + value2);
     }
    }
   }
   else if (aircraft == AddonManager.AircraftType.Spots || aircraft == AddonManager.AircraftType.Libs)
   {
    keyPath = ResourceStrings.GetString(-489539419) + product.RegistryName + simSuffix;
    valueName = ResourceStrings.GetString(-489479982);
   }
   // Two values are written under the key: the product version and the package kind.
   RegistryHelper.WriteRegistryValueWithLog(keyPath, true, valueName, product.LatestServerVersion.ToString());
   RegistryHelper.WriteRegistryValueWithLog(keyPath, true, ResourceStrings.GetString(-489461976), packageInfo.GetKind().ToString());
  }
  catch (Exception value)
  {
   Logger.Log(ResourceStrings.GetString(-489538814) + value.Message);
  }
 }

 /// <summary>
 /// Only v5 produces a log line. The listed kinds do nothing, and any other enum value throws
 /// ArgumentOutOfRangeException, which InstallAsync does not catch.
 /// </summary>
 private void LogSimConfiguration(Simulators sim)
 {
  switch (sim.GetKind())
  {
   case Simulators.SimulatorKind.v5:
    try
    {
     string text = sim.GetInstallFolder().FullName + ResourceStrings.GetString(-489459256);
     FileUtilities.NormalizePath(sim.GetInstallFolder().FullName + ResourceStrings.GetString(-489459290));
     text = FileUtilities.NormalizePath(text);
     string text2 = ResourceStrings.GetString(-489538608) + text + ResourceStrings.GetString(-489476785);
     Logger.Log(ResourceStrings.GetString(-489538684) + text2 + ResourceStrings.GetString(-489538975));
    }
    catch (Exception value)
    {
     Logger.Log(ResourceStrings.GetString(-489459659) + value);
    }
    break;
   case Simulators.SimulatorKind.None:
   case Simulators.SimulatorKind.v4:
   case Simulators.SimulatorKind.MSFS:
   case Simulators.SimulatorKind.MSFS2024:
   case Simulators.SimulatorKind.FSX:
   case Simulators.SimulatorKind.v6:
    break;
   default:
    throw new ArgumentOutOfRangeException();
  }
 }

 /// <summary>
 /// Maps an entry index to a share of 45 progress points, truncated: entry 3 of 10 gives 13.5,
 /// passed on as 13. ExtractArchive calls it only from inside its loop, so total is at least 1.
 /// </summary>
 public void ReportExtractProgress(int current, int total, string entryName)
 {
  double num = (double)current / total * 45.0;
  ReportProgress((int)num, ResourceStrings.GetString(-489538982) + Path.GetFileName(entryName));
 }

 /// <summary>
 /// Extracts every entry with overwrite and reports progress per entry. An entry whose resolved
 /// path leaves the destination throws InvalidDataException and stops the extraction; entries
 /// already written stay on disk.
 /// </summary>
 public void ExtractArchive(string archivePath, string destinationPath)
 {
  string extractPath = Path.GetFullPath(destinationPath);
  // The trailing separator makes the prefix test match whole folder names, so a destination "out"
  // does not accept a sibling such as "outside".
  string compareWithDirectoryTrimmed = extractPath.EndsWith(Path.DirectorySeparatorChar) ? extractPath : (extractPath + Path.DirectorySeparatorChar);
  using ZipArchive zipArchive = ZipFile.OpenRead(archivePath);
  int totalEntries = zipArchive.Entries.Count;
  int entryCount = 0;
  foreach (ZipArchiveEntry entry in zipArchive.Entries)
  {
   string entryPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
   if (!(entryPath == extractPath) && !entryPath.StartsWith(compareWithDirectoryTrimmed, StringComparison.OrdinalIgnoreCase))
   {
    throw new InvalidDataException(ResourceStrings.GetString(-489539024) + entry.FullName);
   }
   // Entries with an empty name are folder entries and only create the folder. File entries create
   // their parent folder first.
   if (string.IsNullOrWhiteSpace(entry.Name))
   {
    Directory.CreateDirectory(entryPath);
   }
   else
   {
    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
    entry.ExtractToFile(entryPath, overwrite: true);
   }
   entryCount++;
   ReportExtractProgress(entryCount, totalEntries, entry.FullName);
  }
 }

 /// <summary>
 /// Overwrites existing files and clears ReadOnly on each copy, so a later install can overwrite
 /// them again. Files and subfolders are copied in parallel. An error is logged for the folder
 /// where it happened and rethrown to the caller.
 /// </summary>
 public void CopyDirectory(string sourcePath, string destinationPath, bool recursive = true)
 {
  try
  {
   if (!Directory.Exists(sourcePath))
   {
    Logger.Log(ResourceStrings.GetString(-489426474) + sourcePath);
    return;
   }
   DirectoryInfo directoryInfo = new DirectoryInfo(sourcePath);
   DirectoryInfo[] directories = directoryInfo.GetDirectories();
   if (!directoryInfo.Exists)
   {
    throw new DirectoryNotFoundException(ResourceStrings.GetString(-489426504) + sourcePath);
   }
   if (!Directory.Exists(destinationPath))
   {
    Directory.CreateDirectory(destinationPath);
   }
   Parallel.ForEach(directoryInfo.GetFiles(), (FileInfo file) =>
   {
    string targetPath = Path.Combine(destinationPath, file.Name);
    file.CopyTo(targetPath, true);
    File.SetAttributes(targetPath, File.GetAttributes(targetPath) & ~FileAttributes.ReadOnly);
   });
   if (recursive)
   {
    // Parallel.ForEach wraps a subfolder's failure in AggregateException, so the catch below logs
    // it again at each parent level before it reaches the caller.
    Parallel.ForEach(directories, (DirectoryInfo subdirectory) =>
    {
     string targetPath = Path.Combine(destinationPath, subdirectory.Name);
     CopyDirectory(subdirectory.FullName, targetPath, recursive);
    });
   }
  }
  catch (Exception ex)
  {
   Logger.Log(ResourceStrings.GetString(-489539066) + currentProduct.UiName + ResourceStrings.GetString(-489478327) + ex.Message);
   Logger.Log(ResourceStrings.GetString(-489426868) + ex, AppContext.Current2.IsSteamInstall(), false);
   throw;
  }
 }

 /// <summary>
 /// Entries containing the skip string are never deleted. Paths that ResolveFilePath cannot resolve are only
 /// logged. After each delete, empty folders around it are pruned, even when the file was already
 /// gone.
 /// </summary>
 private void RemoveObsoleteFiles(List<string> files)
 {
  string entry = null;
  List<string> list = new List<string>();
  if (files.Count == 0)
  {
   return;
  }
  foreach (string item2 in files)
  {
   entry = item2;
   if (entry.Contains(ResourceStrings.GetString(-489538839)))
   {
    continue;
   }
   // Only the path before the first '|' is resolved, against the current simulator, its install
   // folder, its kind and the product's registry name.
   string resolvedPath = CacheCleaner.ResolveFilePath(entry.Split('|')[0], currentSim, simDirectory, currentSim.GetKind().ToString(), currentProduct.RegistryName);
   if (resolvedPath != null)
   {
    list.Add(resolvedPath);
   }
   else
   {
    Logger.Log(ResourceStrings.GetString(-489538875) + entry);
   }
  }
  foreach (string item3 in list)
  {
   // Each file has its own try, so one failure is logged and the remaining files are still
   // processed.
   try
   {
    string parentFolder = Path.GetDirectoryName(item3);
    if (File.Exists(item3))
    {
     File.Delete(item3);
     if (Directory.Exists(parentFolder))
     {
      DeleteEmptyParentFolders(parentFolder, ResourceStrings.GetString(-489486472));
     }
    }
    else if (Directory.Exists(parentFolder))
    {
     DeleteEmptyParentFolders(parentFolder, ResourceStrings.GetString(-489486472));
    }
   }
   catch (Exception value)
   {
    Logger.Log(ResourceStrings.GetString(-489538928) + value.Message);
   }
  }
 }

 /// <summary>
 /// Goes up one level at a time from the starting folder, deleting each folder while it is empty.
 /// The walk stops at the first folder that is not empty or that has one of the protected names.
 /// </summary>
 private static void DeleteEmptyParentFolders(string folderPath, string stopFolderName)
 {
  DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
  // The walk also stops at the drive root of the starting path, and names are compared
  // case-insensitively. For example, after a file in A/B/C is deleted with C and B empty and A
  // holding other files, C and B are removed and A is kept.
  while (directoryInfo != null && directoryInfo.FullName != Path.GetPathRoot(folderPath))
  {
   if (directoryInfo.Name.Equals(stopFolderName, StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(ResourceStrings.GetString(-489473100), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(ResourceStrings.GetString(-489468590), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(ResourceStrings.GetString(-489472766), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(ResourceStrings.GetString(-489487235), StringComparison.OrdinalIgnoreCase) || directoryInfo.Name.Equals(ResourceStrings.GetString(-489473949), StringComparison.OrdinalIgnoreCase))
   {
    return;
   }
   if (!IsDirectoryEmpty(directoryInfo.FullName))
   {
    return;
   }
   Directory.Delete(directoryInfo.FullName);
   Logger.Log(ResourceStrings.GetString(-489538186) + directoryInfo.FullName);
   directoryInfo = directoryInfo.Parent;
  }
 }

 private static bool IsDirectoryEmpty(string path)
 {
  // Any stops at the first entry, so a large folder is not listed in full.
  return !Directory.EnumerateFileSystemEntries(path).Any();
 }

 /// <summary>
 /// Only the two product names get a progress step and a log line; any other name returns without
 /// reporting.
 /// </summary>
 private void CompleteSpecialInstall(Simulators sim, string productName)
 {
  if (productName == ResourceStrings.GetString(-489483388))
  {
   _ = sim.GetInstallFolder().FullName;
  }
  else if (productName == ResourceStrings.GetString(-489551205))
  {
   FileUtilities.NormalizePath(sim.GetDocumentsFolder() + ResourceStrings.GetString(-489544937));
  }
  else
  {
   return;
  }
  FileUtilities.NormalizePath(sim.GetOpenXrFolder().FullName + ResourceStrings.GetString(-489538218));
  ReportProgress(1, ResourceStrings.GetString(-489538238));
  Logger.Log(ResourceStrings.GetString(-489538259) + productName);
 }

 /// <summary>
 /// Resolves the list URL through LicenseClient, then downloads it with up to three attempts and
 /// returns its non-blank lines. A blank, sentinel or non-absolute URL returns an empty list
 /// without sending a request.
 /// </summary>
 public async Task<List<string>> FetchLinesAsync(string channel, string productName, string version, CancellationToken cancellationToken)
 {
  List<string> lines = new List<string>();
  string responseUrl = await LicenseClient.ReadResponseFieldAsync(productName, channel, version);
  if (string.IsNullOrWhiteSpace(responseUrl) || responseUrl == ResourceStrings.GetString(-489463889))
  {
   Logger.Log(ResourceStrings.GetString(-489549241) + productName + ResourceStrings.GetString(-489480046) + channel + ResourceStrings.GetString(-489485256));
   return lines;
  }
  if (!Uri.TryCreate(responseUrl, UriKind.Absolute, out Uri requestUri))
  {
   Logger.Log(ResourceStrings.GetString(-489549279) + productName + ResourceStrings.GetString(-489470136) + channel + ResourceStrings.GetString(-489470136) + version);
   Logger.Log(ResourceStrings.GetString(-489549312) + responseUrl, AppContext.Current2.IsSteamInstall(), false);
   return lines;
  }
  for (int attempt = 1; attempt <= 3; attempt++)
  {
   try
   {
    Logger.Log(ResourceStrings.GetString(-489549088) + attempt + ResourceStrings.GetString(-489467396) + productName + ResourceStrings.GetString(-489470136) + channel + ResourceStrings.GetString(-489470136) + version);
    using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri);
    using HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
    // A non-success status moves straight to the next attempt without the delay, and three of them
    // end the loop.
    if (!response.IsSuccessStatusCode)
    {
     Logger.Log(ResourceStrings.GetString(-489549107) + (int)response.StatusCode + ResourceStrings.GetString(-489549147) + productName + ResourceStrings.GetString(-489470136) + channel + ResourceStrings.GetString(-489470136) + version);
     continue;
    }
    using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
    using StreamReader reader = new StreamReader(stream);
    while (!reader.EndOfStream)
    {
     string line = await reader.ReadLineAsync().ConfigureAwait(false);
     if (!string.IsNullOrWhiteSpace(line))
     {
      lines.Add(line);
     }
    }
    Logger.Log(ResourceStrings.GetString(-489549168) + lines.Count + ResourceStrings.GetString(-489548425));
    return lines;
   }
   catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
   {
    Logger.Log(ResourceStrings.GetString(-489548442));
    return new List<string>();
   }
   catch (Exception ex)
   {
    Logger.Log(ResourceStrings.GetString(-489548477) + attempt + ResourceStrings.GetString(-489548506) + ex.Message);
    if (attempt == 3)
    {
     Logger.Log(ResourceStrings.GetString(-489548522) + 3 + ResourceStrings.GetString(-489463873));
     return new List<string>();
    }
    // Waits 1 s after the first failure and 2 s after the second. A cancellation during this wait
    // is thrown from inside the catch block and leaves the method instead of returning an empty
    // list.
    await Task.Delay(1000 * attempt, cancellationToken).ConfigureAwait(false);
   }
  }
  return lines;
 }

 private void IncrementFileCounter()
 {
  // Interlocked keeps each file counted once under the parallel scans; 1000 files counted from 0
  // give five progress steps.
  if (Interlocked.Increment(ref fileCounter) % 200 == 0)
  {
   ReportProgress(1, ResourceStrings.GetString(-489543283));
  }
 }

 /// <summary>
 /// True when the component folder is absent under the root and two fixed segments. InstallAsync's
 /// required-folder check uses the same two segments.
 /// </summary>
 internal static bool IsMissingComponent(string componentName, string rootPath)
 {
  return !Directory.Exists(Path.Combine(rootPath, ResourceStrings.GetString(-489478590), ResourceStrings.GetString(-489478605), componentName));
 }

 /// <summary>
 /// Settings handed from PrepareInstall to the scanners. The lists are stored by reference, not
 /// copied, so they are the product's own lists.
 /// </summary>
 private sealed class InstallOptions
 {
  private string productName;

  private List<string> sourceFiles;

  private string rootPath;

  private List<string> baseFolders;

  private List<string> additionalFolders;

  public string ProductName
  {
   get
   {
    return productName;
   }
   set
   {
    productName = value;
   }
  }

  public List<string> GetSourceFiles()
  {
   return sourceFiles;
  }

  public void SetSourceFiles(List<string> files)
  {
   sourceFiles = files;
  }

  public string GetRootPath()
  {
   return rootPath;
  }

  public void SetRootPath(string path)
  {
   rootPath = path;
  }

  public List<string> GetBaseFolders()
  {
   return baseFolders;
  }

  public void SetBaseFolders(List<string> folders)
  {
   baseFolders = folders;
  }

  public List<string> GetAdditionalFolders()
  {
   return additionalFolders;
  }

  public void SetAdditionalFolders(List<string> folders)
  {
   additionalFolders = folders;
  }
 }
}
