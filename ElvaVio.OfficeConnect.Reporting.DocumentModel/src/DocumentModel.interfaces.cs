using ElvaVio.OfficeConnect.DocumentModel;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    #region Interfaces
    /// <summary>
    /// Pairs criteria with a switch that turns them on or off without dropping them.
    /// </summary>
    public interface ICriteriaDefinition
    {
        ReportCriteria Criteria { get; set; }
        bool IsCriteriaEnabled { get; set; }
    }

    /// <summary>
    /// This interface represents a report document.
    /// </summary>
    public interface IReportDocument : IVersionedDocument
    {
        /// <summary>
        /// Returns the hosting container identity
        /// </summary>
        string ContainerName { get; }

        /// <summary>
        /// Returns the Sheets collection in ths document.
        /// </summary>
        IEnumerable<IReportSheet> Sheets { get; }
    }

    /// <summary>
    /// A sheet in a report document, identified by Key, that owns the report parts placed on it.
    /// </summary>
    public interface IReportSheet
    {
        /// <summary>
        /// Returns the sheet identity
        /// </summary>
        System.Guid Key { get; }

        /// <summary>
        /// Returns the sheet name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns a collection of report parts.
        /// </summary>
        IEnumerable<IReportPart> ReportParts { get; }

        /// <summary>
        /// Clears the sheet from all report parts.
        /// </summary>
        void ClearParts();

        /// <summary>
        /// Adds a report to the sheet.
        /// </summary>
        /// <param name="reportPart"></param>
        void AddPart(IReportPart reportPart);
    }

    /// <summary>
    /// A part placed on a sheet, identified by Id, whose location can move and which may have
    /// dependent locations that move with it.
    /// </summary>
    public interface IReportPart
    {
        /// <summary>
        /// Returns the report part location.
        /// </summary>
        Locations.Location Location { get; }

        /// <summary>
        /// Returns the report part identity.
        /// </summary>
        System.Guid Id { get; }

        /// <summary>
        /// Updates the report part's location.
        /// </summary>
        /// <param name="location"></param>
        void UpdateLocation(Locations.Location location);


        /// <summary>
        /// Returns a collection of dependent locations
        /// </summary>
        /// <remarks>
        /// Label that depends on another content such as transactions suppression.
        /// may create a chain that is important when managing this part.
        /// </remarks>
        IEnumerable<Location> DependentLocations { get; }

        /// <summary>
        /// Updates a label dependent locations
        /// </summary>
        /// <param name="locations"></param>
        void UpdateDependentLocations(IEnumerable<Location> locations);
    }

    /// <summary>
    /// Kind of change made to a report definition; Unspecified is the default value.
    /// </summary>
    public enum ReportDefinitionChangeType
    {
        Unspecified,
        Added,
        Removed,
        Updated
    }
    #endregion

    /// <summary>
    /// Defines several enumerations, interfaces and classes used by the report APIs.
    /// </summary>

    #region Enumerations

    [Flags]
    public enum ReportElementFilterOptions
    {
        None = 0x00,
        Enabled = 0x01,
        Disabled = 0x02,
        EnabledInjected = 0x04,
        DisabledInjected = 0x08,
        CalendarElements = 0x10,
        StandardElements = 0x20,
        /// <summary>
        /// Shorthand for Enabled together with EnabledInjected, so it matches enabled elements
        /// whether injected or not.
        /// </summary>
        AllEnabled = 0x05 //(Enabled = 0x01 | EnabledInjected = 0x04)
    }

    public enum ReportGroupChangeType
    {
        None,
        Updated,
        Edited
    }
    #endregion

    #region Interfaces

    /// <summary>
    /// Content kept inside a report part; ElementName is the XML element that wraps it when saved
    /// and picks its type when loaded.
    /// </summary>
    public interface IReportPartContent : IXmlSerializable, IDeepCloneable<IReportPartContent>
    {
        /// <summary>
        /// Returns the name in file
        /// </summary>
        string ElementName { get; }
    }

    #endregion

}
