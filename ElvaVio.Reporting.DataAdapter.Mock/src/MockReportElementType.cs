/*
 * Mock report element type whose behaviour is driven by the EntityType of its
 * MockReportElementTypeIdentity. It offers two labels, Name and Description, and marks accounts,
 * levels, calendars and scenarios as required to explore. Only currency prevents multiple elements
 * per coordinate, and each listed entity type gets a fixed sort position. When the identity is not
 * a mock type identity, PreventMultiplePerCoordinate and SortOrder fall back to the base class and
 * KnownElementType gives Unknown.
 */
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    public class MockReportElementType : ReportElementType
    {
        /// <inheritdoc />
        public MockReportElementType(MockReportElementTypeIdentity identity, string name) : base(identity, name)
        { }


        /// <inheritdoc />
        public MockReportElementType(MockReportElementTypeIdentity identity, string name, bool isRestricted) : this(identity, name)
        {
            // Set after the chained constructor so the getter-only override holds the value; the
            // other constructors leave it false.
            IsRestricted = isRestricted;
        }

        /// <inheritdoc />
        /// <remarks>
        /// The name is taken from the <see cref="EntityType"/> of the identity.
        /// </remarks>
        public MockReportElementType(MockReportElementTypeIdentity identity) : base(identity, identity?.EntityType.ToString())
        {
        }

        /// <inheritdoc />
        public override bool IsRestricted { get; }

        /// <inheritdoc />
        public override IEnumerable<ReportElementLabelDefinition> SupportedLabels
        {
            get
            {
                // Label ids 1 and 2 here match the names in GetLabelDisplayName and the values
                // Level.GetLabelValue returns.
                return new[]
                {
                    new ReportElementLabelDefinition(1, 1, Id),
                    new ReportElementLabelDefinition(2, 1, Id)
                };
            }
        }

        /// <inheritdoc />
        public override string GetLabelDisplayName(int id)
        {
            switch (id)
            {
                case 1: return "Name";
                case 2: return "Description";
                default: return string.Empty;
            }
        }

        /// <inheritdoc />
        public override bool IsRequiredToExplore
        {
            get
            {
                // A direct cast: an identity that is not a MockReportElementTypeIdentity throws
                // here, whereas the properties below fall back to base values.
                var mockId = (MockReportElementTypeIdentity)Id;
                switch (mockId.EntityType)
                {
                    case EntityType.Account:
                    case EntityType.Level:
                    case EntityType.Calendar:
                    case EntityType.Scenario:
                        return true;
                    default:
                        return false;
                }

            }
        }

        /// <inheritdoc />
        public override bool PreventMultiplePerCoordinate
        {
            get
            {
                var mockId = Id as MockReportElementTypeIdentity;

                // True only for Currency types; for example, a Level type returns false.
                return mockId == null ? base.PreventMultiplePerCoordinate : mockId.EntityType == EntityType.Currency;
            }
        }

        /// <inheritdoc />
        public override int SortOrder
        {
            get
            {
                var mockId = Id as MockReportElementTypeIdentity;
                if (mockId == null)
                {
                    return base.SortOrder;
                }

                // Positions run from 1 for Account to 7 for Context, so Level sorts 2 and Calendar
                // 6; entity types not listed use the base order.
                switch (mockId.EntityType)
                {
                    case EntityType.Account:
                        return 1;
                    case EntityType.Level:
                        return 2;
                    case EntityType.Scenario:
                        return 3;
                    case EntityType.Currency:
                        return 4;
                    case EntityType.Dimension:
                        return 5;
                    case EntityType.Calendar:
                        return 6;
                    case EntityType.Context:
                        return 7;
                    default:
                        return base.SortOrder;
                }
            }
        }

        /// <inheritdoc />
        public override KnownElementType KnownElementType => (Id as MockReportElementTypeIdentity)?.EntityType switch
        {
            EntityType.Calendar => KnownElementType.Calendar,
            EntityType.Context => KnownElementType.Context,
            _ => KnownElementType.Unknown,
        };
    }
}
