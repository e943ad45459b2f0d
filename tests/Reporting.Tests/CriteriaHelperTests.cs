/*
 * Checks that CriteriaHelper.UpdateCriteria keeps a currency element the criteria already hold:
 * the EUR child of the Mock adapter's Currency tree, added to the instance's element set, comes
 * back as the only identity.
 */
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Xunit;
using static Reporting.Tests.TestReport;

namespace Reporting.Tests
{
    public class CriteriaHelperTests
    {
        [Fact]
        public void ACurrencyTheUserChoseStaysInTheCriteria()
        {
            var logOn = new MockLogOn(MockLogOn.MockAdapterId, MockLogOn.ValidUser);
            var instance = logOn.Service.GetInstances().Single();
            var session = new DataSession(instance, logOn.Service);
            // Elements are read with MostCurrent so that the Currency tree and its EUR child can
            // be found by name.
            var elements = session.GetElements(GetElementsOption.MostCurrent);
            var euro = IdOf(elements.ElementTrees.Single(t => t.Value.Name == "Currency").Children.Single(n => n.Value.Name == "EUR"));
            var criteria = new ReportCriteria();
            criteria.AddElementSet(instance).AddElementIdentity(euro);

            var helper = new CriteriaHelper(new ReportContext(instance, new ReportElementResultProvider(session)), session.CalendarManager, false);

            Assert.Equal(new[] { euro }, helper.UpdateCriteria(criteria).GetElementIdentities(instance));
        }
    }
}
