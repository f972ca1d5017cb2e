/*
 * Opens a zip file for reading and looks for one named entry, checking that its FullName matches
 * exactly. If it is there, two more entries are looked up by name, using that entry's name as a
 * prefix. GetEntry returns null for missing names, so absent entries raise no error. The archive
 * is disposed at the end.
 */
using System.IO.Compression;

internal sealed class ZipPackageReader
{
    public void ReadZipEntries(string tempUpdateFilename)
    {
        string[] array = new string[]
        {
            ResourceStrings.GetString(-489479736),
            ResourceStrings.GetString(-489446661)
        };
        using (ZipArchive zipArchive = ZipFile.OpenRead(tempUpdateFilename))
        {
            ZipArchiveEntry zipArchiveEntry = zipArchive.GetEntry(ResourceStrings.GetString(-489446680));
            if (zipArchiveEntry != null && zipArchiveEntry.FullName == ResourceStrings.GetString(-489446680))
            {
                foreach (string text in array)
                {
                    zipArchive.GetEntry(ResourceStrings.GetString(-489446680) + text);
                }
            }
        }
    }
}
