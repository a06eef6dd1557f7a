namespace TelreVo
{
    /// <summary>
    /// What a download or data load reports itself doing.
    /// </summary>
    public enum LoaderState
    {
        Idle = 0,
        Downloading,
        Extracting,
        Loading,
        Error
    }
}
