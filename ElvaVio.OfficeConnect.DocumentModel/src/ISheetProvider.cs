/*
 * Resolves a Sheet from its Guid; implementations decide what a missing id returns.
 */
using System;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    public interface ISheetProvider
    {
        Sheet GetSheet(Guid id);
    }
}
