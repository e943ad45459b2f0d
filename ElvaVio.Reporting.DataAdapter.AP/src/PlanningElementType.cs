/*
 * Describes a planning element type (account, currency, level, time, context, version, dimension
 * and the attribute kinds), deriving its behaviour from the EntityType held in its
 * PlanningElementTypeIdentity. Label definitions and sort order are computed once in the
 * constructor and cached, while the other properties switch on the entity type each time they are
 * read. The fixed types are shared static instances built from localized names during type
 * initialization. GetElementType returns those shared instances, or builds a fresh instance for
 * dimension and attribute types, which need an entity id. GetUniqueTypeName keeps user-defined
 * type names from clashing with the reserved fixed-type names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents an element type in the planning hierarchy.
    /// </summary>
    [DebuggerDisplay("{GetEntityTypeName(EntityType)}")]
    public class PlanningElementType : ReportElementType
    {
        /// <summary>
        /// Built once by GetLabelDefinitions in the constructor; the SupportedLabels getter returns
        /// this same sequence on every read.
        /// </summary>
        private readonly IEnumerable<ReportElementLabelDefinition> supportedLabels;
        private readonly int sortOrder;

        public PlanningElementType(PlanningElementTypeIdentity identity, string name, bool isRestricted)
            : base(identity, name)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            // Both helpers switch on the entity type read through Id. Running them once here lets
            // SupportedLabels and SortOrder return cached values instead of re-evaluating the
            // switch.
            supportedLabels = GetLabelDefinitions();
            sortOrder = GetSortOrder();
            IsRestricted = isRestricted;
        }

        /// <summary>
        /// Builds an unrestricted type with IsRestricted false. The static fixed types and the
        /// dimension and attribute types from GetElementType are all built through this overload.
        /// </summary>
        public PlanningElementType(PlanningElementTypeIdentity identity, string name)
            : this(identity, name, false)
        {
        }

        public override bool IsRequiredToExplore
        {
            get
            {
                // This is a hard cast, so Id must be a PlanningElementTypeIdentity. Account,
                // level, dimension and version return true; time, currency, context and the
                // attribute types return false.
                EntityType entityType = ((PlanningElementTypeIdentity)Id).EntityType;
                switch (entityType)
                {
                    case EntityType.Account:
                    case EntityType.Level:
                    case EntityType.Dimension:
                    case EntityType.Version:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public override KnownElementType KnownElementType
        {
            get
            {
                // The null-conditional maps a null Id to EntityType.None, which, like every type
                // other than time and context, yields KnownElementType.None.
                EntityType entityType = ((PlanningElementTypeIdentity)Id)?.EntityType ?? EntityType.None;
                switch (entityType)
                {
                    case EntityType.Time:
                        return KnownElementType.Calendar;
                    case EntityType.Context:
                        return KnownElementType.Scenario;
                    default:
                        return KnownElementType.None;
                }
            }
        }

        public override IEnumerable<ReportElementLabelDefinition> SupportedLabels
        {
            get { return supportedLabels; }
        }

        public override bool PreventMultiplePerCoordinate
        {
            get
            {
                // True only for context and currency; every other entity type, including the
                // attribute kinds, returns false.
                EntityType entityType = ((PlanningElementTypeIdentity)Id).EntityType;
                return entityType == EntityType.Context || entityType == EntityType.Currency;
            }
        }

        public override bool CanGroup
        {
            get
            {
                EntityType entityType = ((PlanningElementTypeIdentity)Id).EntityType;
                // Context and time report false; every other type, including dimension and the
                // attribute kinds, reports true.
                return entityType != EntityType.Context && entityType != EntityType.Time;
            }
        }

        public static PlanningElementType AccountElementType
        {
            get { return accountElementType; }
        }

        public static PlanningElementType CurrencyElementType
        {
            get { return currencyElementType; }
        }

        public static PlanningElementType LevelElementType
        {
            get { return levelElementType; }
        }

        public static PlanningElementType TimeElementType
        {
            get { return timeElementType; }
        }

        public static PlanningElementType VersionElementType
        {
            get { return versionElementType; }
        }

        public static PlanningElementType ContextElementType
        {
            get { return contextElementType; }
        }

        /// <summary>
        /// Set only through the three-argument constructor, since the two-argument overload passes
        /// false.
        /// </summary>
        public override bool IsRestricted { get; }

        public override RequiredElementTypeSetInfo RequiredTypeSetInfo
        {
            get
            {
                // Account and level share one RequiredElementTypeSetInfo instance, so both report
                // the same set id and the account message. Time has its own set, and dimension,
                // version and every other type report null.
                EntityType entityType = ((PlanningElementTypeIdentity)Id).EntityType;
                switch (entityType)
                {
                    case EntityType.Account:
                    case EntityType.Level:
                        return accountTypeSetInfo;

                    case EntityType.Dimension:
                    case EntityType.Version:
                        return null;

                    case EntityType.Time:
                        return timeTypeSetInfo;

                    default:
                        return null;
                }
            }
        }

        public override string GetLabelDisplayName(int id)
        {
            // Casts the integer id to LabelId. Ids outside the five labels handled here fall
            // through to the base implementation.
            switch ((LabelId)id)
            {
                case LabelId.Name:
                    return Strings.NameLabel;
                case LabelId.Code:
                    return Strings.CodeLabel;
                case LabelId.ShortName:
                    return Strings.ShortNameLabel;
                case LabelId.StartDate:
                    return Strings.LabelStartDate;
                case LabelId.EndDate:
                    return Strings.LabelEndDate;
                default:
                    return base.GetLabelDisplayName(id);
            }
        }

        public override int SortOrder
        {
            get { return sortOrder; }
        }

        public static PlanningElementType GetElementType(EntityType entityType, int entityId)
        {
            // Fixed types return their shared static instance and ignore entityId. Dimension and
            // attribute types get a new instance on each call, keyed by entityId and carrying a
            // placeholder name that passes the constructor's non-empty check. Context and any
            // unlisted type return null.
            switch (entityType)
            {
                case EntityType.Account:
                    return AccountElementType;
                case EntityType.Currency:
                    return CurrencyElementType;
                case EntityType.Level:
                    return LevelElementType;
                case EntityType.Version:
                    return VersionElementType;
                case EntityType.AccountAttribute:
                case EntityType.Dimension:
                case EntityType.DimensionAttribute:
                case EntityType.LevelAttribute:
                {
                    PlanningElementTypeIdentity identity = new PlanningElementTypeIdentity(entityType, entityId);
                    const string dummyName = "##NotSet##";
                    return new PlanningElementType(identity, dummyName);
                }
                case EntityType.Time:
                    return TimeElementType;
                default:
                    return null;
            }
        }

        private int GetSortOrder()
        {
            // Unlike the other members, this uses a soft cast, so a non-planning identity falls
            // back to the base sort order instead of throwing.
            PlanningElementTypeIdentity planningIdentity = Id as PlanningElementTypeIdentity;
            if (planningIdentity == null)
            {
                return base.SortOrder;
            }

            // Fixed types sort first in the order account, time, context, level, version,
            // currency, then come the attribute kinds, with dimension last at 10. For example, a
            // LevelAttribute type sorts as 8, after every fixed type.
            switch (planningIdentity.EntityType)
            {
                case EntityType.Account:
                    return 1;
                case EntityType.Time:
                    return 2;
                case EntityType.Context:
                    return 3;
                case EntityType.Level:
                    return 4;
                case EntityType.Version:
                    return 5;
                case EntityType.Currency:
                    return 6;
                case EntityType.AccountAttribute:
                    return 7;
                case EntityType.LevelAttribute:
                    return 8;
                case EntityType.DimensionAttribute:
                    return 9;
                case EntityType.Dimension:
                    return 10;
                default:
                    return base.SortOrder;
            }
        }

        private IEnumerable<ReportElementLabelDefinition> GetLabelDefinitions()
        {
            // Every listed type gets a Name label; account and currency add Code, and dimension
            // and level add ShortName. For an Account type the result holds two definitions, Name
            // then Code, both tied to the planning adapter id and this type's Id.
            EntityType entityType = ((PlanningElementTypeIdentity)Id).EntityType;
            switch (entityType)
            {
                case EntityType.Account:
                    return new[]
                    {
                        new ReportElementLabelDefinition((int)LabelId.Name, PlanningAdapter.PlanningAdapterId, Id),
                        new ReportElementLabelDefinition((int)LabelId.Code, PlanningAdapter.PlanningAdapterId, Id)
                    };
                case EntityType.Currency:
                    return new[]
                    {
                        new ReportElementLabelDefinition((int)LabelId.Name, PlanningAdapter.PlanningAdapterId, Id),
                        new ReportElementLabelDefinition((int)LabelId.Code, PlanningAdapter.PlanningAdapterId, Id)
                    };
                case EntityType.Dimension:
                case EntityType.Level:
                    return new[]
                    {
                        new ReportElementLabelDefinition((int)LabelId.Name, PlanningAdapter.PlanningAdapterId, Id),
                        new ReportElementLabelDefinition((int)LabelId.ShortName, PlanningAdapter.PlanningAdapterId, Id)
                    };
                case EntityType.AccountAttribute:
                case EntityType.DimensionAttribute:
                case EntityType.LevelAttribute:
                case EntityType.Version:
                case EntityType.Context:
                    return new[]
                    {
                        new ReportElementLabelDefinition((int)LabelId.Name, PlanningAdapter.PlanningAdapterId, Id)
                    };
                case EntityType.Time:
                    return new[]
                    {
                        new ReportElementLabelDefinition((int)LabelId.Name, PlanningAdapter.PlanningAdapterId, Id)
                    };
                default:
                    // Unlisted entity types reuse the base label set.
                    return base.SupportedLabels;
            }
        }

        /// <summary>
        /// These name fields must stay above the element-type fields below. Static initializers run
        /// in textual order, and a name still null when PlanningElementTypeFor runs would make it
        /// throw during type initialization.
        /// </summary>
        private static readonly string accountEntityTypeName = Strings.AccountEntityTypeName;
        private static readonly string currencyEntityTypeName = Strings.CurrencyEntityTypeName;
        private static readonly string levelEntityTypeName = Strings.LevelEntityTypeName;
        private static readonly string timeEntityTypeName = Strings.TimeEntityTypeName;
        private static readonly string contextEntityTypeName = Strings.ContextEntityTypeName;
        private static readonly string versionEntityTypeName = Strings.VersionEntityTypeName;

        /// <summary>
        /// Names of the fixed types that user-defined type names must not reuse. Lookups use the
        /// default string comparer, so matching is ordinal and case-sensitive.
        /// </summary>
        private static readonly HashSet<string> reservedTypeNames = new HashSet<string>
        {
            accountEntityTypeName, 
            currencyEntityTypeName, 
            levelEntityTypeName, 
            timeEntityTypeName, 
            contextEntityTypeName, 
            versionEntityTypeName
        };
        
        // These are the type strings for fixed type attribute columns:
        private static readonly string accountAttributeEntityTypeName = Strings.AccountAttributeEntityTypeName;
        private static readonly string dimensionEntityTypeName = Strings.DimensionEntityTypeName;
        private static readonly string dimensionAttributeEntityTypeName = Strings.DimensionAttributeEntityTypeName;
        private static readonly string levelAttributeEntityTypeName = Strings.LevelAttributeEntityTypeName;
        
        /// <summary>
        /// Each shared fixed type is built once, when the class is initialized, with an identity
        /// that carries no entity id.
        /// </summary>
        private static readonly PlanningElementType accountElementType = PlanningElementTypeFor(EntityType.Account, accountEntityTypeName);
        private static readonly PlanningElementType currencyElementType = PlanningElementTypeFor(EntityType.Currency, currencyEntityTypeName);
        private static readonly PlanningElementType levelElementType = PlanningElementTypeFor(EntityType.Level, levelEntityTypeName);
        private static readonly PlanningElementType timeElementType = PlanningElementTypeFor(EntityType.Time, timeEntityTypeName);
        private static readonly PlanningElementType contextElementType = PlanningElementTypeFor(EntityType.Context, contextEntityTypeName);
        private static readonly PlanningElementType versionElementType = PlanningElementTypeFor(EntityType.Version, versionEntityTypeName);

        /// <summary>
        /// Guid.NewGuid gives each set a fresh id whenever the process starts. The ids therefore
        /// tell the account and time sets apart within a run but differ between runs.
        /// </summary>
        private static readonly RequiredElementTypeSetInfo accountTypeSetInfo = new RequiredElementTypeSetInfo(
            Guid.NewGuid(),
            Strings.RequiredTypeAccountMustBeDefined);

        private static readonly RequiredElementTypeSetInfo timeTypeSetInfo = new RequiredElementTypeSetInfo(
            Guid.NewGuid(),
            Strings.RequiredTypeTimeMustBeDefined);

        /// <summary>
        /// Rejects a missing localized name up front. It then builds the identity through the
        /// one-argument constructor, so HasEntityId is false for every fixed type.
        /// </summary>
        private static PlanningElementType PlanningElementTypeFor(EntityType entityType, string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            PlanningElementTypeIdentity identity = new PlanningElementTypeIdentity(entityType);
            return new PlanningElementType(identity, name);
        }

        internal static string GetEntityTypeName(EntityType entityType)
        {
            // Maps each listed entity type to its localized name. Context and any other unlisted
            // type get the unknown-type name.
            switch (entityType)
            {
                case EntityType.Account:
                    return accountEntityTypeName;
                case EntityType.AccountAttribute:
                    return accountAttributeEntityTypeName;
                case EntityType.Currency:
                    return currencyEntityTypeName;
                case EntityType.Dimension:
                    return dimensionEntityTypeName;
                case EntityType.DimensionAttribute:
                    return dimensionAttributeEntityTypeName;
                case EntityType.Level:
                    return levelEntityTypeName;
                case EntityType.LevelAttribute:
                    return levelAttributeEntityTypeName;
                case EntityType.Time:
                    return timeEntityTypeName;
                case EntityType.Version:
                    return versionEntityTypeName;
                default:
                    return Strings.UnknownEntityTypeName;
            }
        }

        /// <summary>
        /// Returns name unchanged unless it equals a reserved fixed-type name. On a clash, a
        /// dimension name is placed into the DimensionTypeName format and any other type's name
        /// into AttributeTypeName. For example, a dimension named exactly like the time type comes
        /// back as that name inside the DimensionTypeName pattern.
        /// </summary>
        internal static string GetUniqueTypeName(string name, EntityType type)
        {
            if (!reservedTypeNames.Contains(name))
            {
                return name;
            }

            if (type == EntityType.Dimension)
            {
                return string.Format(CultureInfo.CurrentCulture, Strings.DimensionTypeName, name);
            }
            else
            {
                return string.Format(CultureInfo.CurrentCulture, Strings.AttributeTypeName, name);
            }
        }
    }
}
