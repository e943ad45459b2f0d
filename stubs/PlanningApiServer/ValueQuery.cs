// Part of the Planning web API stand-in (stubs/PlanningApiServer): answers a custom report values call. Each segment of
// the X and Y axes gives the combinations of its tiers' elements (an element or a rollup of elements); a cell is the sum
// of the data rows that every element of its row, its column and the filter axis admits, in the requested currency.
namespace PlanningApiServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    internal sealed class ValueQuery
    {
        private readonly Model model;
        private readonly XElement report;

        public ValueQuery(Model model, XElement report)
        {
            this.model = model;
            this.report = report;
        }

        /// <summary>A restriction of the data rows made by one tier element; a currency element converts instead.</summary>
        private sealed class Constraint
        {
            public Func<DataRow, bool> Admits { get; set; }
            public string Currency { get; set; }
            public bool IsVersion { get; set; }
        }

        /// <summary>An element (or rollup) of one tier, with the coordinate that names it in the answer.</summary>
        private sealed class Member
        {
            public XElement Coordinate { get; set; }
            public Constraint Constraint { get; set; }
        }

        public XElement Answer()
        {
            if (this.report == null)
            {
                return PlanningApiServer.Failure("invalid-request", "The call holds no report.");
            }

            try
            {
                var yMembers = this.AxisMembers("Y");
                var xMembers = this.AxisMembers("X");
                var filters = this.Axis("FILTER")?.Elements("segment").SelectMany(s => s.Elements("tier"))
                    .Select(t => this.TierMember(t, t.Elements().ToList())).ToList() ?? new List<Member>();

                var columns = xMembers.Select((m, i) => new { Id = "c" + i.ToString(CultureInfo.InvariantCulture), Members = m }).ToList();
                var suppress = (string)this.report.Attribute("suppress-zeroes");
                var rows = new List<XElement>();
                foreach (var rowMembers in yMembers)
                {
                    var cells = new List<XElement>();
                    foreach (var column in columns)
                    {
                        var value = this.Value(rowMembers.Concat(column.Members).Concat(filters).Select(m => m.Constraint).ToList());
                        if (value.HasValue)
                        {
                            cells.Add(new XElement("cell", new XAttribute("col", column.Id), new XAttribute("value", value.Value.ToString(CultureInfo.InvariantCulture))));
                        }
                    }

                    // "1" suppresses rows without data, "2" rows without data or with zeroes only.
                    if ((suppress == "1" && cells.Count == 0) || (suppress == "2" && cells.All(c => (decimal)c.Attribute("value") == 0m)))
                    {
                        continue;
                    }

                    rows.Add(new XElement("row", new XElement("coords", rowMembers.Select(m => m.Coordinate)), cells));
                }

                return PlanningApiServer.Success(new XElement("report",
                    filters.Count > 0 ? new XElement("filters", filters.Select(f => f.Coordinate)) : null,
                    new XElement("cols", columns.Select(c => new XElement("col", new XAttribute("id", c.Id), new XElement("coords", c.Members.Select(m => m.Coordinate))))),
                    new XElement("rows", rows)));
            }
            catch (QueryException e)
            {
                return PlanningApiServer.Failure(e.Key, e.Message);
            }
        }

        private XElement Axis(string type) => this.report.Elements("axis").FirstOrDefault(a => (string)a.Attribute("type") == type);

        /// <summary>The combinations of an axis: per segment, one member of each tier for every element of the tier.</summary>
        private List<List<Member>> AxisMembers(string type)
        {
            var axis = this.Axis(type) ?? throw new QueryException("invalid-request", "The report has no " + type + " axis.");
            var combinations = new List<List<Member>>();
            foreach (var segment in axis.Elements("segment"))
            {
                IEnumerable<List<Member>> segmentCombinations = new[] { new List<Member>() };
                foreach (var tier in segment.Elements("tier"))
                {
                    var members = tier.Elements().Select(e => this.TierMember(tier, new List<XElement> { e })).ToList();
                    segmentCombinations = segmentCombinations.SelectMany(c => members, (c, m) => c.Concat(new[] { m }).ToList()).ToList();
                }

                combinations.AddRange(segmentCombinations);
            }

            return combinations;
        }

        /// <summary>The member made by the given elements or rollups of a tier: the rows any of their elements admits.</summary>
        private Member TierMember(XElement tier, IList<XElement> items)
        {
            var type = (string)tier.Attribute("type");
            var entityId = (string)tier.Attribute("entity-id");
            var elements = items.SelectMany(i => i.Name == "rollup" ? i.Elements("el") : new[] { i }).ToList();
            var coordinate = new XElement("coord",
                new XAttribute("type", type == "time" ? "period" : type),
                entityId != null ? new XAttribute("entity-id", entityId) : null,
                elements.Select(e => new XElement("el", e.Attributes())));
            return new Member { Coordinate = coordinate, Constraint = this.Constrain(type, entityId, elements) };
        }

        private Constraint Constrain(string type, string entityId, IList<XElement> elements)
        {
            switch (type)
            {
                case "acct":
                    return Within(r => r.Account, this.Union(elements, e => Model.Subtree(this.model.Accounts, "account", Id(e))));
                case "lvl":
                    return Within(r => r.Level, this.Union(elements, e => Model.Subtree(this.model.Levels, "level", Id(e))));
                case "ver":
                    {
                        var constraint = Within(r => r.Version, this.Union(elements, e => Model.Subtree(this.model.Versions, "version", Id(e))));
                        constraint.IsVersion = true;
                        return constraint;
                    }

                case "time":
                    return Within(r => r.Period, this.Union(elements, this.Months));
                case "dim":
                    return this.DimensionConstraint(entityId, elements, e => Model.Subtree(this.model.Dimension(entityId), "dimensionValue", Id(e)));
                case "dAttr":
                    {
                        var attribute = this.model.Attribute(entityId) ?? throw new QueryException("no-dims-match-attributes", "Unknown attribute " + entityId + ".");
                        var dimension = (string)attribute.Attribute("dimension-id");
                        return this.DimensionConstraint(dimension, elements, e => this.AttributeMembers(attribute, Id(e), this.model.Dimension(dimension), "dimensionValue", "no-dims-match-attributes"));
                    }

                case "aAttr":
                    return this.AttributeConstraint(entityId, elements, r => r.Account, this.model.Accounts, "account", "no-accounts-match-attributes");
                case "lAttr":
                    return this.AttributeConstraint(entityId, elements, r => r.Level, this.model.Levels, "level", "no-levels-match-attributes");
                case "cur":
                    {
                        var currency = this.model.Currencies?.Elements("currency").FirstOrDefault(c => (string)c.Attribute("id") == Id(elements.First()));
                        return new Constraint { Currency = (string)currency?.Attribute("code") ?? throw new QueryException("invalid-request", "Unknown currency.") };
                    }

                default:
                    throw new QueryException("invalid-request", "Unknown tier type " + type + ".");
            }
        }

        private HashSet<string> Months(XElement element)
        {
            var calendar = this.model.Calendar;
            switch ((string)element.Attribute("complex-type"))
            {
                case "ptd":
                    return calendar.MonthsToDate((string)element.Attribute("as-of"), (string)element.Attribute("stratum-id"));
                case "timespan":
                    return calendar.MonthsSpanned((string)element.Attribute("start"), (string)element.Attribute("end"));
                default:
                    return calendar.MonthsOf(Id(element));
            }
        }

        /// <summary>Rows whose value of a dimension is among the given values; an uncategorized element admits rows without a value.</summary>
        private Constraint DimensionConstraint(string dimensionId, IList<XElement> elements, Func<XElement, HashSet<string>> values)
        {
            var admitted = this.Union(elements.Where(e => !IsUncategorized(e)), values);
            var uncategorized = elements.Any(IsUncategorized);
            return new Constraint
            {
                Admits = r => r.Dimensions.TryGetValue(dimensionId ?? string.Empty, out var value) ? admitted.Contains(value) : uncategorized,
            };
        }

        /// <summary>Rows of the accounts or levels that hold one of the given attribute values; uncategorized: that hold none.</summary>
        private Constraint AttributeConstraint(string attributeId, IList<XElement> elements, Func<DataRow, string> key, XElement tree, string name, string noMatchKey)
        {
            var attribute = this.model.Attribute(attributeId) ?? throw new QueryException(noMatchKey, "Unknown attribute " + attributeId + ".");
            var admitted = this.Union(elements.Where(e => !IsUncategorized(e)), e => this.AttributeMembers(attribute, Id(e), tree, name, noMatchKey));
            if (elements.Any(IsUncategorized))
            {
                var categorized = this.Union(attribute.Elements("attributeValue"), v => this.AttributeMembers(attribute, (string)v.Attribute("id"), tree, name, null));
                return new Constraint { Admits = r => admitted.Contains(key(r)) || !categorized.Contains(key(r)) };
            }

            return Within(key, admitted);
        }

        /// <summary>The members (with the members below them) of an attribute value and of the values below it.</summary>
        private HashSet<string> AttributeMembers(XElement attribute, string valueId, XElement tree, string name, string noMatchKey)
        {
            var members = new HashSet<string>();
            foreach (var value in attribute.Descendants("attributeValue").Where(v => (string)v.Attribute("id") == valueId).SelectMany(v => v.DescendantsAndSelf("attributeValue")))
            {
                foreach (var member in PlanningApiServer.SplitIds((string)value.Attribute("members")))
                {
                    members.UnionWith(Model.Subtree(tree, name, member));
                }
            }

            if (members.Count == 0 && noMatchKey != null)
            {
                throw new QueryException(noMatchKey, "No member holds the attribute value " + valueId + ".");
            }

            return members;
        }

        private HashSet<string> Union(IEnumerable<XElement> elements, Func<XElement, HashSet<string>> ids)
        {
            var union = new HashSet<string>();
            foreach (var element in elements)
            {
                union.UnionWith(ids(element));
            }

            return union;
        }

        /// <summary>The cell value: the sum of the admitted rows (of the default version unless a version is given), or null without rows.</summary>
        private decimal? Value(IList<Constraint> constraints)
        {
            var filters = constraints.Where(c => c.Admits != null).Select(c => c.Admits).ToList();
            var currency = constraints.Select(c => c.Currency).LastOrDefault(c => c != null) ?? this.model.SystemCurrency;
            var defaultVersion = this.model.DefaultVersion;
            var hasVersion = constraints.Any(c => c.IsVersion);
            decimal? sum = null;
            foreach (var row in this.model.Rows)
            {
                if ((hasVersion || row.Version == defaultVersion) && filters.All(f => f(row)))
                {
                    sum = (sum ?? 0m) + row.Value * this.model.Rate(this.model.LevelCurrency(row.Level)) / this.model.Rate(currency);
                }
            }

            return sum.HasValue ? decimal.Round(sum.Value, 2) : (decimal?)null;
        }

        private static Constraint Within(Func<DataRow, string> key, HashSet<string> ids) => new Constraint { Admits = r => ids.Contains(key(r)) };

        private static string Id(XElement element) => (string)element.Attribute("id");

        private static bool IsUncategorized(XElement element) => (string)element.Attribute("rollup-mode") == "U";

        private sealed class QueryException : Exception
        {
            public QueryException(string key, string message)
                : base(message)
            {
                this.Key = key;
            }

            public string Key { get; }
        }
    }
}
