public enum VersionStatus
{
    Unknown,
    UpToDate,
    OutOfDate
}
