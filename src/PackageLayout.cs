#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8618
/// <summary>
/// Describes a package's file layout. The content array stays null until it is assigned.
/// </summary>
internal sealed class PackageLayout
{
    public LayoutEntry[] content { get; set; }
}

/// <summary>
/// One file of a package layout: its path relative to the package folder, its size in bytes and
/// its last write time as a file time.
/// </summary>
internal sealed class LayoutEntry
{
    public string path { get; set; }
    public long size { get; set; }
    public long date { get; set; }
}
