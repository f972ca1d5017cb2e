/*
 * Reads the add-on catalog from a read-only SQLite file and turns each CatalogItem row into a
 * Product. LoadProducts opens the connection through CreateProductDatabaseConnection, which first
 * checks that the folder and file exist. It then maps the columns, splits the comma-separated
 * folder lists, derives IsModular and PackageFolder, prefixes the image paths and the UI name, and
 * calls Reload on each product. The connection, command and reader are disposed when LoadProducts
 * returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Launcher;

public static class ProductCatalog
{
    private static string GetBasePath()
    {
        // The database path is the data root plus three fixed segments, normalized by
        // FileUtilities.
        string sDbLocation = Path.Combine(AddonManager.GetDataRoot(), ResourceStrings.GetString(-489462281), ResourceStrings.GetString(-489462275), ResourceStrings.GetString(-489462295));
        return FileUtilities.NormalizePath(sDbLocation);
    }

    /// <summary>
    /// Converts the Products Database into a List of product objects
    /// </summary>
    /// <returns></returns>
    public static List<Product> LoadProducts()
    {
        // Creates one Product per CatalogItem row, ordered by UiName. Enum.Parse throws on
        // SimType, Aircraft or ProdType text it does not recognise, and that aborts the whole
        // load.
        List<Product> evderiaProductList = new List<Product>();

        using SQLiteConnection sqlite = CreateProductDatabaseConnection();
        using SQLiteCommand sqliteCommand = sqlite.CreateCommand();
        // Columns are read by name, so their order in the table does not matter.
        sqliteCommand.CommandText = "SELECT * from CatalogItem ORDER BY UiName";
        sqliteCommand.CommandType = System.Data.CommandType.Text;
        using SQLiteDataReader products = sqliteCommand.ExecuteReader();

        while (products.Read())
        {
            Product evderiaProduct = new Product();
            // Convert.ToInt32 throws on a NULL ProductNumber, while ToString on the other NULL
            // columns gives an empty string.
            evderiaProduct.ProductNumber = Convert.ToInt32(products["ProductNumber"]);
            evderiaProduct.Name = products["Name"].ToString();
            evderiaProduct.RegistryName = products["RegistryName"].ToString();
            evderiaProduct.UiName = products["UiName"].ToString();
            evderiaProduct.RegistrySubKeyName = products["RegistrySubKeyName"].ToString();
            evderiaProduct.Blurb = products["Blurb"].ToString();
            evderiaProduct.HeaderImage1 = products["HeaderImage1"].ToString();
            evderiaProduct.HeaderImage2 = products["HeaderImage2"].ToString();
            evderiaProduct.Url = products["Url"].ToString();
            evderiaProduct.Is2RegistryName = products["Is2RegistryName"].ToString();
            evderiaProduct.ReadmeLink = products["ReadmeLink"].ToString();
            // Enum.Parse is case-sensitive and also accepts numeric text.
            evderiaProduct.SimType = (Simulators.SimulatorKind)Enum.Parse(typeof(Simulators.SimulatorKind), products["SimType"].ToString());
            evderiaProduct.LiveryName = products["LiveryName"].ToString();
            evderiaProduct.Aircraft = (AddonManager.AircraftType)Enum.Parse(typeof(AddonManager.AircraftType), products["Aircraft"].ToString());
            evderiaProduct.ProdType = (Product.ProductType)Enum.Parse(typeof(Product.ProductType), products["ProdType"].ToString());
            // An unparsable or empty version leaves LatestServerVersion null instead of failing
            // the row.
            Version.TryParse(products["LatestServerVersion"].ToString(), out Version latestServerVer);
            evderiaProduct.LatestServerVersion = latestServerVer;


            string sfolders = products["Folders"].ToString();
            string afolders = products["AdditionalFolders"].ToString();
            string bfolders = products["BaseFolders"].ToString();

            // Read Folders
            if (!string.IsNullOrEmpty(sfolders))
            {
                // Split keeps spaces and empty pieces, so "A, B" yields "A" and " B".
                List<string> sfoldersList = new List<string>(sfolders.Split(','));
                evderiaProduct.Folders = sfoldersList;
            }

            // Read Additional Folders
            if (!string.IsNullOrEmpty(afolders))
            {
                List<string> afoldersList = new List<string>(afolders.Split(','));
                evderiaProduct.AdditionalFolders = afoldersList;
            }

            // Read Base Folders
            if (!string.IsNullOrEmpty(bfolders))
            {
                List<string> bfoldersList = new List<string>(bfolders.Split(','));
                evderiaProduct.BaseFolders = bfoldersList;
            }

            // Detect modular architecture: modular aircraft should not have
            // livery-enum aircraft, should only be for MSFS 2024, and should have no SimObjects folders.
            bool hasFolders = new[] { sfolders, afolders, bfolders }.Any(f => !string.IsNullOrEmpty(f) && f.Contains("SimObjects", StringComparison.OrdinalIgnoreCase));

            bool isLiveryEnumAircraft = evderiaProduct.Aircraft switch
            {
                AddonManager.AircraftType.Spots => true,
                AddonManager.AircraftType.Libs => true,
                AddonManager.AircraftType.PackageImages => true,
                _ => false
            };
            // For example, an MSFS2024 row of a non-livery aircraft with all three folder columns
            // empty is modular. The same row with Folders "simobjects\Airplanes\X" is not, because
            // the SimObjects match ignores case.
            evderiaProduct.IsModular = !isLiveryEnumAircraft && evderiaProduct.SimType == Simulators.SimulatorKind.MSFS2024 && !hasFolders;
            // PackageFolder comes from BaseFolders alone, even when Folders names SimObjects.
            evderiaProduct.PackageFolder = GetPackageFolder(bfolders);

            if (evderiaProduct.IsModular && hasFolders)
            {
                Logger.Log(ResourceStrings.GetString(-489444369) + evderiaProduct.Name + ResourceStrings.GetString(-489444410));
            }

            if (evderiaProduct.HeaderImage1 != null) { evderiaProduct.HeaderImage1 = AppContext.Current2.GetPackagesPath() + evderiaProduct.HeaderImage1; }
            if (evderiaProduct.HeaderImage2 != null) { evderiaProduct.HeaderImage2 = AppContext.Current2.GetPackagesPath() + evderiaProduct.HeaderImage2; }
            // A UiName containing "[]" gets a closed-lock prefix and any other gets an open-lock
            // one. The prefix becomes part of the stored UiName.
            if (evderiaProduct.UiName.Contains("[]"))
            {
                evderiaProduct.UiName = "🔒 " + evderiaProduct.UiName;
            }
            else
            {
                evderiaProduct.UiName = "🔓 " + evderiaProduct.UiName;
            }
            evderiaProduct.Reload();

            evderiaProductList.Add(evderiaProduct);
        }

        return evderiaProductList;
    }

    private static string GetPackageFolder(string? basePath)
    {
        // Null, empty or whitespace input falls back to SimObjects.
        if (string.IsNullOrWhiteSpace(basePath))
        {
            return "SimObjects";
        }

        // Only the first comma piece counts, so " \Community\Pack\ ,Other" gives "Community\Pack".
        // A first piece made only of spaces or slashes falls back to SimObjects.
        var parts = basePath.Split(',', StringSplitOptions.None);
        var firstTrimmed = parts[0].Trim().Trim('\\', '/');
        if (!string.IsNullOrWhiteSpace(firstTrimmed))
        {
            return firstTrimmed;
        }

        return "SimObjects";
    }


    private static SQLiteConnection CreateProductDatabaseConnection()
    {
        SQLiteConnection oSQLiteConnection = default;
        string sDBPath = GetBasePath();
        string? sDBPathFolder = Path.GetDirectoryName(sDBPath);
        // The folder is checked before the file, so the error names which part is missing.
        if (string.IsNullOrWhiteSpace(sDBPathFolder) || !Directory.Exists(sDBPathFolder))
        {
            throw new DirectoryNotFoundException(ResourceStrings.GetString(-489444639) + sDBPathFolder);
        }

        if (!File.Exists(sDBPath))
        {
            throw new FileNotFoundException(ResourceStrings.GetString(-489444664), sDBPath);
        }

        try
        {
            // Mode=ReadOnly and Read Only=True open the file without write access.
            var connection = new SQLiteConnection("Data Source=" + sDBPath + ";Version=3;Mode=ReadOnly;Read Only=True;");
            connection.Open();
            oSQLiteConnection = connection;
        }
        catch (SQLiteException sqliteExp)
        {
            Logger.Log($"{ResourceStrings.GetString(-489444695)}{sqliteExp}");
            // Open failures are logged and rethrown, and other exception types pass through
            // unlogged.
            throw;
        }

        return oSQLiteConnection;
    }
}
