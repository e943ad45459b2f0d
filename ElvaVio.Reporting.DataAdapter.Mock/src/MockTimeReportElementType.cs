/*
 * A mock time element type that passes identity and name to its base and declares itself unable to
 * group.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockTimeReportElementType
        : MockReportElementType
    {
        public MockTimeReportElementType(MockReportElementTypeIdentity identity, String name)
            : base(identity, name)
        { }

        /// <summary>
        /// The name comes from the identity's entity type text, and a null identity gives a null
        /// name.
        /// </summary>
        public MockTimeReportElementType(MockReportElementTypeIdentity identity)
            : base(identity, identity?.EntityType.ToString())
        { }

        public override bool CanGroup => false;
    }
}
