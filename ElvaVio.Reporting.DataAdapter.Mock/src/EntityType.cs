namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Zero is Unknown, so a default value means no entity type was set.
    /// </summary>
    public enum EntityType
    {
        Unknown = 0,
        Account = 1,
        Level = 2,
        Dimension = 3,
        Calendar = 4,
        Context = 5,
        Scenario = 6,
        Currency = 7,
    }
}
