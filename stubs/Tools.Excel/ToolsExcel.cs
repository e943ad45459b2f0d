// Stand-in for the VSTO runtime's Excel programming model (Microsoft.Office.Tools.Excel): the
// application factory an Excel add-in's ThisAddIn is created with, and its runtime implementation.
namespace Microsoft.Office.Tools.Excel
{
    /// <summary>The factory handed to an Excel add-in (Globals.Factory).</summary>
    public interface ApplicationFactory : Factory
    {
    }
}

namespace OfficeStandIn.Tools.Excel
{
    using System.Reflection;
    using Microsoft.Office.Tools.Excel;
    using OfficeStandIn.Excel;

    public class ExcelApplicationFactory : StandInFactory, ApplicationFactory
    {
        /// <summary>Loads an Excel add-in (its ThisAddIn) into the Excel stand-in, as the VSTO runtime does.</summary>
        public static AddInHost LoadAddIn(Assembly addInAssembly, ExcelApplication application)
        {
            return AddInHost.Load(addInAssembly, new ExcelApplicationFactory(), application);
        }
    }
}
