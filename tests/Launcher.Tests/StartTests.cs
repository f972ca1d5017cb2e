using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Launcher;
using Xunit;

/// <summary>
/// The parts of the start that run without WPF: the folder overrides the switches apply, the
/// product catalogue the update pass loads, and the messages page's read state.
/// </summary>
[Collection("AppDataOverride")]
public class StartTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));

    public StartTests()
    {
        Directory.CreateDirectory(root);
        AddonManager.SetAppDataOverride(root);
    }

    public void Dispose()
    {
        AddonManager.SetAppDataOverride(null);
        AddonManager.SetDocumentsOverride(null);
        AddonManager.SetLocalAppDataOverride(null);
        AddonManager.SetDesktopOverride(null);
        AddonManager.SetTempPathOverride(null);
        try
        {
            Directory.Delete(root, true);
        }
        catch (IOException)
        {
        }
    }

    private static string CatalogPath()
    {
        return FileUtilities.NormalizePath(Path.Combine(AddonManager.GetDataRoot(), ResourceStrings.GetString(-489462281), ResourceStrings.GetString(-489462275), ResourceStrings.GetString(-489462295)));
    }

    private static void AddProduct(SQLiteConnection connection, int number, string uiName, string version)
    {
        using SQLiteCommand command = connection.CreateCommand();
        command.CommandText = "INSERT INTO CatalogItem VALUES (@number, @name, 'Reg', @uiName, 'Sub', 'Blurb', 'h1.png', 'h2.png', 'https://example.invalid', 'Reg2', 'readme', 'MSFS2024', 'Livery', 'PackageImages', 'Utility', @version, '', '', '')";
        command.Parameters.AddWithValue("@number", number);
        command.Parameters.AddWithValue("@name", "Product" + number);
        command.Parameters.AddWithValue("@uiName", uiName);
        command.Parameters.AddWithValue("@version", version);
        command.ExecuteNonQuery();
    }

    [Fact]
    public void LoadProductsReadsEveryCatalogueRowOrderedByUiName()
    {
        AppContext.Current2 = new AddonManager();
        string path = CatalogPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
        {
            connection.Open();
            using (SQLiteCommand create = connection.CreateCommand())
            {
                create.CommandText = "CREATE TABLE CatalogItem (ProductNumber INTEGER, Name TEXT, RegistryName TEXT, UiName TEXT, RegistrySubKeyName TEXT, Blurb TEXT, HeaderImage1 TEXT, HeaderImage2 TEXT, Url TEXT, Is2RegistryName TEXT, ReadmeLink TEXT, SimType TEXT, LiveryName TEXT, Aircraft TEXT, ProdType TEXT, LatestServerVersion TEXT, Folders TEXT, AdditionalFolders TEXT, BaseFolders TEXT)";
                create.ExecuteNonQuery();
            }
            AddProduct(connection, 7, "Zulu", "1.2.3");
            AddProduct(connection, 3, "Alpha", "2.0");
        }
        SQLiteConnection.ClearAllPools();

        List<Product> products = ProductCatalog.LoadProducts();

        Assert.Equal(2, products.Count);
        Assert.Equal("Product3", products[0].Name);
        Assert.Equal(3, products[0].ProductNumber);
        Assert.Equal(new Version(2, 0), products[0].LatestServerVersion);
        Assert.Equal("Product7", products[1].Name);
        Assert.Equal(AppContext.Current2.GetPackagesPath() + "h1.png", products[1].HeaderImage1);
    }

    [Fact]
    public void LoadProductsThrowsWhenTheCatalogueFileIsMissing()
    {
        string path = CatalogPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path));

        Assert.Throws<FileNotFoundException>(() => ProductCatalog.LoadProducts());
    }

    [Fact]
    public void EnsureDataDirectoryCreatesTheDataFolderUnderTheAppDataOverride()
    {
        AddonManager.EnsureDataDirectory();

        Assert.StartsWith(root, AddonManager.GetDataRoot());
        Assert.True(Directory.Exists(AddonManager.GetDataRoot()));
    }

    [Fact]
    public void EachSwitchOverrideReplacesItsFolder()
    {
        AddonManager.SetDocumentsOverride(Path.Combine(root, "docs"));
        AddonManager.SetLocalAppDataOverride(Path.Combine(root, "local"));
        AddonManager.SetDesktopOverride(Path.Combine(root, "desktop"));
        AddonManager.SetTempPathOverride(Path.Combine(root, "temp"));

        Assert.Equal(root, AddonManager.GetAppDataPath());
        Assert.Equal(Path.Combine(root, "docs"), AddonManager.GetDocumentsPath());
        Assert.Equal(Path.Combine(root, "local"), AddonManager.GetLocalAppDataPath());
        Assert.Equal(Path.Combine(root, "desktop"), AddonManager.GetDesktopPath());
        Assert.Equal(Path.Combine(root, "temp"), AddonManager.GetTempPath());
    }

    private static SyncState Message(int id)
    {
        SyncState message = new SyncState { Title = "Message " + id };
        message.SetCurrentIndex(id);
        message.SetPath("Text " + id);
        return message;
    }

    [Fact]
    public void AMessageMarkedReadShowsReadInANewMessageList()
    {
        AppContext.Current2 = new AddonManager();
        AddonManager.EnsureDataDirectory();
        AppContext.Current2.Addons = new List<SyncState> { Message(1), Message(2) };
        MessageListViewModel first = new MessageListViewModel(message => new MessageItemViewModel(message));

        first.Messages[0].MarkAsRead.Execute(null);
        MessageListViewModel second = new MessageListViewModel(message => new MessageItemViewModel(message));

        Assert.Contains(1, AppContext.Current2.DisabledIds);
        // Hide is the read state the item view model shows (mark-read button collapsed).
        Assert.Equal(SyncState.SyncProgress.Hide, second.Messages[0].Message.GetProgress());
        Assert.Equal(SyncState.SyncProgress.Show, second.Messages[1].Message.GetProgress());
    }

    [Fact]
    public void AnUnknownSavedIdLeavesEveryMessageUnread()
    {
        AppContext.Current2 = new AddonManager();
        AppContext.Current2.Addons = new List<SyncState> { Message(1), Message(2) };
        AppContext.Current2.DisabledIds.Add(99);

        MessageListViewModel messages = new MessageListViewModel(message => new MessageItemViewModel(message));

        Assert.All(messages.Messages, item => Assert.Equal(SyncState.SyncProgress.Show, item.Message.GetProgress()));
    }
}
