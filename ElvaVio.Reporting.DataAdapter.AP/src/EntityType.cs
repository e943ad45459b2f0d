using System;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// EntityType
    /// </summary>
    public enum EntityType
    {
        /// <summary>None</summary>
        None = 0,
        /// <summary>Account</summary>
        Account = 1,
        /// <summary>AccountAttribute</summary>
        AccountAttribute = 2,
        /// <summary>Currency</summary>
        Currency = 3,
        /// <summary>Dimension</summary>
        Dimension = 4,
        /// <summary>DimensionAttribute</summary>
        DimensionAttribute = 5,
        /// <summary>Level</summary>
        Level = 6,
        /// <summary>LevelAttribute</summary>
        LevelAttribute = 7,
        /// <summary>Time</summary>
        Time = 8,
        /// <summary>Version</summary>
        Version = 9,
        /// <summary>Context</summary>
        Context = 100
    }
}
