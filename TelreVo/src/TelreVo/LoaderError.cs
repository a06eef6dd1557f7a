namespace TelreVo
{
    /// <summary>
    /// Why a start-up step failed; None while it is fine.
    /// </summary>
    public enum LoaderError
    {
        None = 0,
        NotEnoughStorage,
        DownloadError,
        WriteError,
        LoadError,
        FailedToConnect
    }
}
