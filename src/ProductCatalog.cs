/*
 * Loads the product catalog from a SQLite file under the add-on data root and turns each row into
 * a Product. OpenConnection checks that the directory and file exist before opening. LoadProducts
 * reads every row, parses the enum columns and splits three comma-separated folder columns. It
 * derives a package folder and a modular flag from those columns, prefixes the header image paths
 * and the display name, then initializes each product's state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Launcher;

public static class ProductCatalog
{
    /// <summary>
    /// The data root and three fixed path segments are combined, then normalized.
    /// </summary>
    private static string GetDatabasePath()
    {
        return FileUtilities.NormalizePath(Path.Combine(AddonManager.GetDataRoot(), ResourceStrings.GetString(-489462281), ResourceStrings.GetString(-489462275), ResourceStrings.GetString(-489462295)));
    }

    /// <summary>
    /// A new connection is opened and disposed on each call. An exception on any row, such as an
    /// enum text that does not parse, aborts the whole load and no list is returned.
    /// </summary>
    public static List<Product> LoadProducts()
    {
        List<Product> list = new List<Product>();
        using (SQLiteConnection sqliteConnection = ProductCatalog.OpenConnection())
        {
            using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
            {
                sqliteCommand.CommandText = ResourceStrings.GetString(-489445356);
                sqliteCommand.CommandType = CommandType.Text;
                using (SQLiteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                {
                    while (sqliteDataReader.Read())
                    {
                        Product product = new Product();
                        product.ProductNumber = new int?(Convert.ToInt32(sqliteDataReader[ResourceStrings.GetString(-489445367)]));
                        product.Name = sqliteDataReader[ResourceStrings.GetString(-489472200)].ToString();
                        product.RegistryName = sqliteDataReader[ResourceStrings.GetString(-489445147)].ToString();
                        product.UiName = sqliteDataReader[ResourceStrings.GetString(-489445168)].ToString();
                        product.RegistrySubKeyName = sqliteDataReader[ResourceStrings.GetString(-489445179)].ToString();
                        product.Blurb = sqliteDataReader[ResourceStrings.GetString(-489449663)].ToString();
                        product.HeaderImage1 = sqliteDataReader[ResourceStrings.GetString(-489445198)].ToString();
                        product.HeaderImage2 = sqliteDataReader[ResourceStrings.GetString(-489445216)].ToString();
                        product.Url = sqliteDataReader[ResourceStrings.GetString(-489445217)].ToString();
                        product.Is2RegistryName = sqliteDataReader[ResourceStrings.GetString(-489445243)].ToString();
                        product.ReadmeLink = sqliteDataReader[ResourceStrings.GetString(-489444489)].ToString();
                        // Enum.Parse accepts a member name or a numeric string and throws
                        // ArgumentException for anything else.
                        product.SimType = (Simulators.SimulatorKind)Enum.Parse(typeof(Simulators.SimulatorKind), sqliteDataReader[ResourceStrings.GetString(-489449675)].ToString());
                        product.LiveryName = sqliteDataReader[ResourceStrings.GetString(-489444508)].ToString();
                        product.Aircraft = (AddonManager.AircraftType)Enum.Parse(typeof(AddonManager.AircraftType), sqliteDataReader[ResourceStrings.GetString(-489444523)].ToString());
                        product.ProdType = (Product.ProductType)Enum.Parse(typeof(Product.ProductType), sqliteDataReader[ResourceStrings.GetString(-489444544)].ToString());
                        System.Version property;
                        // If parsing fails, property is left null, so an empty or malformed
                        // version gives a null LatestServerVersion.
                        System.Version.TryParse(sqliteDataReader[ResourceStrings.GetString(-489444546)].ToString(), out property);
                        product.LatestServerVersion = property;
                        // The three columns are comma-separated lists. Splitting keeps empty
                        // entries and does not trim, so "A, B" yields "A" and " B". An empty
                        // column leaves the matching list property unset.
                        string text = sqliteDataReader[ResourceStrings.GetString(-489444588)].ToString();
                        string text2 = sqliteDataReader[ResourceStrings.GetString(-489444602)].ToString();
                        string text3 = sqliteDataReader[ResourceStrings.GetString(-489444367)].ToString();
                        if (!string.IsNullOrEmpty(text))
                        {
                            List<string> folders = new List<string>(text.Split(',', StringSplitOptions.None));
                            product.Folders = folders;
                        }
                        if (!string.IsNullOrEmpty(text2))
                        {
                            List<string> additionalFolders = new List<string>(text2.Split(',', StringSplitOptions.None));
                            product.AdditionalFolders = additionalFolders;
                        }
                        if (!string.IsNullOrEmpty(text3))
                        {
                            List<string> baseFolders = new List<string>(text3.Split(',', StringSplitOptions.None));
                            product.BaseFolders = baseFolders;
                        }
                        // True when any of the three folder strings contains a fixed marker text,
                        // ignoring case. GetPackageFolder uses the same text as its default
                        // result.
                        bool flag = new string[]
                        {
                            text,
                            text2,
                            text3
                        }.Any((string s) => !string.IsNullOrEmpty(s) && s.Contains(ResourceStrings.GetString(-489473100), StringComparison.OrdinalIgnoreCase));
                        // Aircraft values 14 through 16 rule a product out of being modular. For
                        // example, value 15 makes flag2 true and flag3 false, so IsModular is
                        // false.
                        int aircraft = (int)product.Aircraft;
                        bool flag2 = aircraft >= 14 && aircraft <= 16;
                        bool flag3 = !flag2;
                        // A product is modular only when it targets MSFS2024, its aircraft value
                        // lies outside 14 to 16, and none of its folder strings contains the
                        // marker.
                        product.IsModular = flag3 && product.SimType == Simulators.SimulatorKind.MSFS2024 && !flag;
                        product.PackageFolder = ProductCatalog.GetPackageFolder(text3);
                        if (product.IsModular && flag)
                        {
                            Logger.Log(ResourceStrings.GetString(-489444369) + product.Name + ResourceStrings.GetString(-489444410));
                        }
                        if (product.HeaderImage1 != null)
                        {
                            // The packages path is joined by plain concatenation, with no
                            // separator added.
                            product.HeaderImage1 = AppContext.Current2.GetPackagesPath() + product.HeaderImage1;
                        }
                        if (product.HeaderImage2 != null)
                        {
                            product.HeaderImage2 = AppContext.Current2.GetPackagesPath() + product.HeaderImage2;
                        }
                        // The display name gets one of two prefixes, chosen by whether it already
                        // contains a given text.
                        if (product.UiName.Contains(ResourceStrings.GetString(-489444861)))
                        {
                            product.UiName = ResourceStrings.GetString(-489444856) + product.UiName;
                        }
                        else
                        {
                            product.UiName = ResourceStrings.GetString(-489444614) + product.UiName;
                        }
                        // Called only after every field is set, so state is initialized from the
                        // complete product.
                        product.InitializeState();
                        list.Add(product);
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Takes the first comma-separated entry, trims whitespace and then any slashes at either end.
    /// For example, " /Pkg/ ,Other" becomes "/Pkg/" and then "Pkg". Blank input, or a first entry
    /// that ends up empty, gives the marker text instead.
    /// </summary>
    private static string GetPackageFolder(string baseFolders)
    {
        if (string.IsNullOrWhiteSpace(baseFolders))
        {
            return ResourceStrings.GetString(-489473100);
        }
        string text = baseFolders.Split(',', StringSplitOptions.None)[0].Trim().Trim(new char[] { '\\', '/' });
        if (!string.IsNullOrWhiteSpace(text))
        {
            return text;
        }
        return ResourceStrings.GetString(-489473100);
    }

    /// <summary>
    /// A missing directory or file is reported with a specific exception before any open is tried.
    /// The caller owns the returned open connection and must dispose it.
    /// </summary>
    private static SQLiteConnection OpenConnection()
    {
        SQLiteConnection sqliteConnection = null;
        string text = ProductCatalog.GetDatabasePath();
        string directoryName = Path.GetDirectoryName(text);
        if (string.IsNullOrWhiteSpace(directoryName) || !Directory.Exists(directoryName))
        {
            throw new DirectoryNotFoundException("The database directory does not exist or is not specified. Directory: " + directoryName);
        }
        if (!File.Exists(text))
        {
            throw new FileNotFoundException("Database file not found.", text);
        }
        try
        {
            // The connection string is the path placed between a fixed prefix and suffix. A SQLite
            // failure on open is logged, then rethrown with its original stack trace.
            SQLiteConnection sqliteConnection2 = new SQLiteConnection(ResourceStrings.GetString(-489445271) + text + ResourceStrings.GetString(-489487688));
            sqliteConnection2.Open();
            sqliteConnection = sqliteConnection2;
        }
        catch (SQLiteException ex)
        {
            Logger.Log($"Database connection error: {ex}");
            throw;
        }
        return sqliteConnection;
    }
}
