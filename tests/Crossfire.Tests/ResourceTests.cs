using Jalvono.MAX.Common.Data;
using Xunit;

namespace Crossfire.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ErrorInfo_ShowsTheResourceTextAndLabelledDetails()
        {
            var error = new ErrorInfo { ExceptionMsg = "Range 'Revenue' not found" };

            // The brief form gives only the resource text; the exception message appears only in
            // ToString, with its label.
            Assert.Equal("An unspecified error occurred.", error.ToBriefString());
            Assert.Contains("Exception: Range 'Revenue' not found", error.ToString());
        }
    }
}
