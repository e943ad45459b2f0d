using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using Jalvono.MAX.Common.Utilities;
using Xunit;

namespace Common.Tests
{
    public class LoggingAndUtilityTests
    {
        /// <summary>
        /// initializeData needs both SourceName and a numeric CategoryId. A missing key, value or
        /// number is refused.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("SourceName")]
        [InlineData("SourceName=App;CategoryId")]
        [InlineData("SourceName=App;CategoryId=x")]
        [InlineData("CategoryId=1")]
        public void EventLogListener_RejectsBadInitializeData(string initializeData)
        {
            Assert.ThrowsAny<ArgumentException>(() => new EventLogWithCategoryTraceListener(initializeData));
        }

        [Fact]
        public void EventLogListener_RejectsACategoryOutsideTheEventLogRange()
        {
            // 70000 does not fit the 16-bit category number that the event log takes.
            Assert.Throws<ArgumentOutOfRangeException>(() => new EventLogWithCategoryTraceListener("SourceName=App;CategoryId=70000"));
        }

        [Fact]
        public void Logger_RejectsAMissingExceptionOrPrefix()
        {
            Assert.Throws<ArgumentNullException>(() => ((Exception)null).LogException());
            // An empty prefix is refused, not just a null one.
            Assert.Throws<ArgumentException>(() => new InvalidOperationException().LogException(string.Empty));
        }

        [Fact]
        public void Helpers_CheckArgumentsAndCombineHashesInOrder()
        {
            // Swapping the inputs changes the result (35 against 67), so the order of combination
            // matters.
            Assert.Equal(35, 1.CombineHashCodes(2));
            Assert.Equal(67, new[] { 2, 1 }.CombineHashCodes());
            Assert.Equal("x", "x".CheckNotNull("value"));
            Assert.Throws<ArgumentNullException>(() => ((string)null).CheckNotNull("value"));
            // An empty sequence is refused as well as null.
            Assert.Throws<ArgumentException>(() => new int[0].CheckNotNullOrEmpty("values"));
        }

        [Theory]
        [InlineData("0", LabelType.ReportElement)]
        [InlineData("SystemVariable", LabelType.System)]
        public void LabelType_ReadsTheWrittenNumberUnderEitherName(string written, LabelType expected)
        {
            var element = new System.Xml.Linq.XElement(LabelDefinition.ElementName, new System.Xml.Linq.XAttribute("type", written));
            Assert.Equal(expected, element.GetAttributeValue<LabelType>("type"));
        }

        [Fact]
        public void WordToNumberConverter_FindsDatesNumbersAndNilWords()
        {
            var matches = WordToNumberConverter.RegexWordDatesAndWordNumbers
                .Matches("Revenue for March 2021 was 1,234.5 against (12) and nil for 15 April 2020")
                .Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Value.Trim())
                .ToArray();

            Assert.Contains("March 2021", matches);
            Assert.Contains("1,234.5", matches);
            // The parentheses are part of the match, and "nil" counts as a number word.
            Assert.Contains("(12)", matches);
            Assert.Contains("nil", matches);
            Assert.Contains("15 April 2020", matches);
        }
    }
}
