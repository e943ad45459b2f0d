/*
 * Builds a report name pattern from S and E joined by a delimiter, with E placed first only when
 * ElementNameFirst is set.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class RepeatingReportNameFormat
    {
        public bool ElementNameFirst { get; }
        public string Delimiter { get; }

        public string ReportNameFormat
        {
            get
            {
                // Example: delimiter "-" gives S-E, or E-S when ElementNameFirst is true; a null
                // delimiter concatenates as empty and gives SE.
                if (!ElementNameFirst)
                {
                    return "S" + Delimiter + "E";
                }
                else
                {
                    return "E" + Delimiter + "S";
                }
            }
        }

        public RepeatingReportNameFormat(string delimiter)
        {
            // The single-argument form always puts E second.
            ElementNameFirst = false;
            Delimiter = delimiter;
        }

        public RepeatingReportNameFormat(bool elementNameFirst, string delimiter)
        {
            ElementNameFirst = elementNameFirst;
            Delimiter = delimiter;
        }
    }
}
