using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Provides methods for updating all report locations based on the specified book, sheet and skipUnlocated flag.</summary>
    public interface IUpdateLocationsService
    {
        /// <summary>Updates the report locations in the specified book.</summary>
        /// <param name="bookName">The name of the book to update for the report locations.</param>
        /// <param name="deletePartsWithoutLocation">Specify whether the report locations without location in the book should be deleted or not.</param>
        void Update(string bookName, bool deletePartsWithoutLocation);

        /// <summary>Updates the report locations in the specified book and specified sheet.</summary>
        /// <param name="bookName">The name of the book to update for the report locations.</param>
        /// <param name="sheet">The sheet in the book to update for report locations.</param>
        /// <param name="deletePartsWithoutLocation">Specify whether the report locations without location in the book should be deleted or not.</param>
        void Update(string bookName, Sheet sheet, bool deletePartsWithoutLocation);

        /// <summary>Updates the report locations in the specified book and returns the updated LocationCaches.</summary>
        /// <param name="bookName">The name of the book to update for the report locations.</param>
        /// <param name="deletePartsWithoutLocation">Specify whether the report locations without location in the book should be deleted or not.</param>
        LocationCacheCollection UpdateAndGetLocationCaches(string bookName, bool deletePartsWithoutLocation);

        /// <summary>Updates the report locations in the specified book and specified sheet and returns the updated LocationCache.</summary>
        /// <param name="bookName">The name of the book to update for the report locations.</param>
        /// <param name="sheet">The sheet in the book to update for report locations.</param>
        /// <param name="deletePartsWithoutLocation">Specify whether the report locations without location in the book should be deleted or not.</param>
        ILocationCache UpdateAndGetLocationCache(string bookName, Sheet sheet, bool deletePartsWithoutLocation);
    }
}
