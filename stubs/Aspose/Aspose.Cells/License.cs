// Stand-in for Aspose.Cells.License. The real library checks a signed licence file; this stand-in can verify
// none, so every licence is refused and SetLicense always throws.
using System;

namespace Aspose.Cells
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException(
                "The licence '" + licenseName + "' cannot be verified: this Aspose.Cells stand-in accepts no licence.");
        }
    }
}
