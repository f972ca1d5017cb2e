#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8618
using EVDERIA.Core.Packaging;

/// <summary>
/// Describes a package's file layout. The content array stays null until it is assigned.
/// </summary>
internal sealed class PackageLayout
{
    public LayoutEntry[] content { get; set; }
}
