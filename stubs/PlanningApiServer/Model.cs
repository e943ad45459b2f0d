// Part of the Planning web API stand-in (stubs/PlanningApiServer): one instance's model and data rows, read from the
// data file, with the lookups the answers are computed from (member trees, the calendar, currency rates).
namespace PlanningApiServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// One row of data: the value of one leaf account at one level, version and month, with its dimension values.
    /// </summary>
    internal sealed class DataRow
    {
        public string Account { get; set; }
        public string Level { get; set; }
        public string Version { get; set; }
        public string Period { get; set; }
        public Dictionary<string, string> Dimensions { get; } = new Dictionary<string, string>();
        public decimal Value { get; set; }
    }

    /// <summary>
    /// The model of an instance in the data file.
    /// </summary>
    internal sealed class Model
    {
        public Model(XElement instance)
        {
            this.Instance = instance;
            this.Accounts = instance.Element("accounts");
            this.Attributes = instance.Element("attributes");
            this.Currencies = instance.Element("currencies");
            this.Dimensions = instance.Element("dimensions");
            this.Levels = instance.Element("levels");
            this.Time = instance.Element("time");
            this.Versions = instance.Element("versions");
            this.Calendar = this.Time == null ? null : new Calendar(this.Time);
            this.Rows = (instance.Element("data")?.Elements("row") ?? Enumerable.Empty<XElement>()).Select(ReadRow).ToList();
        }

        public XElement Instance { get; }
        public XElement Accounts { get; }
        public XElement Attributes { get; }
        public XElement Currencies { get; }
        public XElement Dimensions { get; }
        public XElement Levels { get; }
        public XElement Time { get; }
        public XElement Versions { get; }
        public Calendar Calendar { get; }
        public IList<DataRow> Rows { get; }

        public string SystemCurrency => (string)this.Instance.Attribute("systemCurrency");

        public string DefaultVersion => (string)this.Versions?.Descendants("version").FirstOrDefault(v => (bool?)v.Attribute("isDefaultVersion") == true)?.Attribute("id");

        /// <summary>The ids of the member with the given id and of all members below it, in a tree of elements of one name.</summary>
        public static HashSet<string> Subtree(XElement container, string name, string id)
        {
            var member = container?.Descendants(name).FirstOrDefault(e => (string)e.Attribute("id") == id);
            return member == null
                ? new HashSet<string>()
                : new HashSet<string>(member.DescendantsAndSelf(name).Select(e => (string)e.Attribute("id")));
        }

        public XElement Attribute(string id) => this.Attributes?.Elements("attribute").FirstOrDefault(a => (string)a.Attribute("id") == id);

        public XElement Dimension(string id) => this.Dimensions?.Elements("dimension").FirstOrDefault(d => (string)d.Attribute("id") == id);

        public string LevelCurrency(string levelId) =>
            (string)this.Levels?.Descendants("level").FirstOrDefault(l => (string)l.Attribute("id") == levelId)?.Attribute("currency") ?? this.SystemCurrency;

        /// <summary>The rate of a currency, in units of the system currency.</summary>
        public decimal Rate(string currencyCode)
        {
            var currency = this.Currencies?.Elements("currency").FirstOrDefault(c => (string)c.Attribute("code") == currencyCode);
            return currency?.Attribute("rate") == null ? 1m : decimal.Parse((string)currency.Attribute("rate"), CultureInfo.InvariantCulture);
        }

        private static DataRow ReadRow(XElement element)
        {
            var row = new DataRow
            {
                Account = (string)element.Attribute("account"),
                Level = (string)element.Attribute("level"),
                Version = (string)element.Attribute("version"),
                Period = (string)element.Attribute("period"),
                Value = decimal.Parse((string)element.Attribute("value"), CultureInfo.InvariantCulture),
            };
            foreach (var pair in PlanningApiServer.SplitIds((string)element.Attribute("dims")))
            {
                var parts = pair.Split(':');
                row.Dimensions[parts[0]] = parts[1];
            }

            return row;
        }
    }

    /// <summary>
    /// A standard calendar of years, quarters and months, made from the first year and the number of years of the data
    /// file's time element. Ids: yyyy for a year, yyyyQ for a quarter, yyyyMM for a month; strata: 3 year, 2 quarter, 1 month.
    /// </summary>
    internal sealed class Calendar
    {
        private readonly XElement time;

        public Calendar(XElement time)
        {
            this.time = time;
            var firstYear = (int)time.Attribute("firstYear");
            var years = (int)time.Attribute("years");
            var timeslot = 0;
            for (var year = firstYear; year < firstYear + years; year++)
            {
                var yearPeriod = this.Add(null, year.ToString(CultureInfo.InvariantCulture), "3", year.ToString(CultureInfo.InvariantCulture),
                    new DateTime(year, 1, 1), new DateTime(year, 12, 31), -1);
                for (var quarter = 1; quarter <= 4; quarter++)
                {
                    var start = new DateTime(year, quarter * 3 - 2, 1);
                    var quarterPeriod = this.Add(yearPeriod, string.Format(CultureInfo.InvariantCulture, "{0}{1}", year, quarter), "2",
                        string.Format(CultureInfo.InvariantCulture, "Q{0} {1}", quarter, year), start, start.AddMonths(3).AddDays(-1), -1);
                    for (var month = start; month < start.AddMonths(3); month = month.AddMonths(1))
                    {
                        this.Add(quarterPeriod, month.ToString("yyyyMM", CultureInfo.InvariantCulture), "1",
                            month.ToString("MMM yyyy", CultureInfo.InvariantCulture), month, month.AddMonths(1).AddDays(-1), timeslot++);
                    }
                }
            }
        }

        public IList<Period> Periods { get; } = new List<Period>();

        public IEnumerable<Period> Months => this.Periods.Where(p => p.StratumId == "1");

        public Period Find(string id) => this.Periods.FirstOrDefault(p => p.Id == id);

        /// <summary>The months of a period.</summary>
        public HashSet<string> MonthsOf(string periodId)
        {
            var period = this.Find(periodId);
            return period == null ? new HashSet<string>() : this.MonthsBetween(period.Start, period.End);
        }

        /// <summary>The months from the start of the period of the given stratum that holds the as-of period, to the end of the as-of period.</summary>
        public HashSet<string> MonthsToDate(string asOfId, string stratumId)
        {
            var asOf = this.Find(asOfId);
            var container = asOf == null ? null : this.Periods.FirstOrDefault(p => p.StratumId == stratumId && p.Start <= asOf.Start && asOf.End <= p.End);
            return container == null ? new HashSet<string>() : this.MonthsBetween(container.Start, asOf.End);
        }

        /// <summary>The months from the start of one period to the end of another.</summary>
        public HashSet<string> MonthsSpanned(string startId, string endId)
        {
            var start = this.Find(startId);
            var end = this.Find(endId);
            return start == null || end == null ? new HashSet<string>() : this.MonthsBetween(start.Start, end.End);
        }

        public XElement ToXml()
        {
            return new XElement("time", new XAttribute("isCustom", "0"), new XAttribute("seqNo", (string)this.time.Attribute("seqNo") ?? "0"),
                new XElement("stratum", Stratum("3", "year", "Year", "Yr", false),
                    new XElement("stratum", Stratum("2", "qtr", "Quarter", "Qtr", false),
                        new XElement("stratum", Stratum("1", "month", "Month", "Mo", true)))),
                this.Periods.Where(p => p.Parent == null).Select(p => p.ToXml()));
        }

        private static object[] Stratum(string id, string code, string label, string shortName, bool isDefault)
        {
            return new object[]
            {
                new XAttribute("code", code), new XAttribute("label", label), new XAttribute("shortName", shortName), new XAttribute("id", id),
                new XAttribute("inUse", "true"), isDefault ? new XAttribute("isDefault", "true") : null,
            };
        }

        private HashSet<string> MonthsBetween(DateTime start, DateTime end)
        {
            return new HashSet<string>(this.Months.Where(m => start <= m.Start && m.End <= end).Select(m => m.Id));
        }

        private Period Add(Period parent, string id, string stratumId, string label, DateTime start, DateTime end, int timeslot)
        {
            var period = new Period { Id = id, StratumId = stratumId, Label = label, Start = start, End = end, Timeslot = timeslot, Parent = parent };
            this.Periods.Add(period);
            parent?.Children.Add(period);
            return period;
        }
    }

    internal sealed class Period
    {
        public string Id { get; set; }
        public string StratumId { get; set; }
        public string Label { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public int Timeslot { get; set; }
        public Period Parent { get; set; }
        public IList<Period> Children { get; } = new List<Period>();

        public XElement ToXml()
        {
            return new XElement("period",
                new XAttribute("code", this.Id), new XAttribute("label", this.Label), new XAttribute("shortName", this.Label),
                new XAttribute("stratumId", this.StratumId),
                this.Timeslot > -1 ? new XAttribute("timeslot", this.Timeslot.ToString(CultureInfo.InvariantCulture)) : null,
                new XAttribute("id", this.Id),
                new XAttribute("start", this.Start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new XAttribute("end", this.End.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                this.Children.Select(c => c.ToXml()));
        }
    }
}
