namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// The answer returned to the installer bundle for an error or progress message; the values are
    /// those of the Windows dialog results the bundle engine uses.
    /// </summary>
    public enum BundleResult
    {
        Error = -1,
        None = 0,
        Ok = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
        Close = 8,
        Help = 9,
        TryAgain = 10,
        Continue = 11,
    }
}
