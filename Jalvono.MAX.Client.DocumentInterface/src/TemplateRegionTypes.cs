/*
 * Defines a single selection kind and a bit-flag set that combines several kinds.
 */
using System;

namespace Jalvono.MAX.Client.DocumentInterface
{
   public enum ExcelSelection { Cell = 0, Row = 1, Col = 2, Folio = 3, Any = 4 };

   [Flags]
   public enum ExcelSelectionTypes
   {
      None = 0,
      Cell = 1,
      Row = 2,
      Column = 4,
   }
}
