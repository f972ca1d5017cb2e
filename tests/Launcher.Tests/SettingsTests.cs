using System;
using System.IO;
using Launcher;
using Xunit;

/// <summary>
/// SettingsViewModel derives from ViewModelBase, whose WPF-typed members need PresentationCore,
/// which the Linux test host lacks; so these tests drive the AddonManager / FileUtilities calls
/// that SettingsViewModel.SaveCommand and its SelectedChannelType setter make.
/// </summary>
[Collection("AddonManager statics")]
public class SettingsTests
{
    private static readonly string Sep = ResourceStrings.GetString(-489487712);

    /// <summary>A manager whose data folder is a new temp folder, with Settings.ini holding the given lines.</summary>
    private static (AddonManager manager, string ini) NewManager(params string[] lines)
    {
        string root = Directory.CreateTempSubdirectory("settings").FullName;
        AddonManager.SetAppDataOverride(root);
        FolderPaths.SetAppDataOverride(root);
        FolderPaths.SetLocalAppDataOverride(root);
        AddonManager.SetTestMode(true);
        var manager = new AddonManager { OfflineMode = true };
        AppContext.Current2 = manager;
        // The same path ReplaceFileLinePrefix builds for the data folder's Settings.ini.
        string ini = FileUtilities.NormalizePath(AddonManager.GetDataRoot() + ResourceStrings.GetString(-489480422) + "Settings.ini");
        Directory.CreateDirectory(Path.GetDirectoryName(ini));
        File.WriteAllLines(ini, lines);
        return (manager, ini);
    }

    [Fact]
    public void ChangedSettingIsWrittenUnderItsKeyAndUnchangedOneIsNot()
    {
        var (manager, ini) = NewManager("HardwarePanel" + Sep + "False", "ForumRemember" + Sep + "untouched");

        // Save calls each setter only for a value that differs; the setters also write only on a change.
        manager.SetHardwarePanel(true);
        manager.SetForumRemember(manager.ForumRemember);

        string[] lines = File.ReadAllLines(ini);
        Assert.Contains("HardwarePanel" + Sep + "True", lines);
        Assert.Contains("ForumRemember" + Sep + "untouched", lines);
        Assert.True(manager.HardwarePanel);
    }

    [Fact]
    public void ChannelChangeAppliesAtOnceAndIsStored()
    {
        var (manager, ini) = NewManager("PollingPercentage" + Sep + "Beta");

        // What the SelectedChannelType setter calls for a channel other than the stored one
        // (it then marks Save to restart the program).
        manager.ApplyReleaseChannel(AddonManager.ReleaseChannel.Public);

        Assert.Equal(AddonManager.ReleaseChannel.Public, manager.GetChannel());
        Assert.Contains("PollingPercentage" + Sep + "Public", File.ReadAllLines(ini));
    }

    [Fact]
    public void MissingAddonConfigFileIsReportedNotThrown()
    {
        var (manager, _) = NewManager();
        manager.SetSelectedSim(new Simulators(Simulators.SimulatorKind.MSFS));

        // No simulator config under the temp data folders: the store reports it and returns no entries.
        var entries = ConfigStore.LoadEntries();
        Assert.True(entries == null || entries.Count == 0);
        ConfigStore.UpdateEntryState(new ReportSettings());
    }
}
