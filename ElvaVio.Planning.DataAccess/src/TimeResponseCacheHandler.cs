/*
 * Moves time data (the custom-calendar flag, the stratum chain and the period hierarchy) between a
 * TimeResponse and the SQLite planning store. Retrieve reads instance properties, periods and
 * strata and rebuilds nested Period and Stratum objects, while StoreInternal flattens them back
 * into rows. Strata form a single chain linked by ParentId with at most one child per level, and
 * the default stratum is recorded in the instance properties rather than on a stratum row. Periods
 * form a tree whose roots have no parent, and they are written depth first with each period ahead
 * of its descendants.
 */
namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    using Period = Client.Period;

    internal partial class TimeResponseCacheHandler : ElementResponseCacheHandler<TimeResponse, TimeRequest>
    {
        /// <inheritdoc />
        public TimeResponseCacheHandler(string databaseFilePath) : base(databaseFilePath) { }
        public TimeResponseCacheHandler() { }

        protected override TimeResponse Retrieve(TimeRequest request, SQLiteConnection connection)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var output = new TimeOutput();
            using (var spodb = GetPlanningDbContext(connection))
            {
                var instanceProperties = GetInstanceProperties(spodb);
                // With no stored instance properties, the calendar is reported as not custom and
                // no stratum is marked as default.
                output.IsCustomCalendar = instanceProperties?.IsCustomCalendar ?? false;

                // Source data
                var dict = new Dictionary<string, Period>();
                // Each period is attached to its parent through the shared dictionary, which works
                // only when a parent is returned before its children; periods with a null ParentId
                // become the top level.
                foreach (var periodQueryResult in GetPeriods(spodb))
                {
                    // Reconstruct hieararchy
                    var period = CreatePeriod(periodQueryResult, dict);
                    if (periodQueryResult.Period.ParentId == null)
                        output.Periods.Add(period);
                }

                // Reconstruct strata
                var stratum = this.GetStratum(spodb.Strata, null); // Get root stratum
                // The root is the stratum with a null ParentId; when none exists, the output keeps
                // no stratum.
                if (stratum != null)
                    output.Stratum = CreateStratum(stratum, instanceProperties?.DefaultStratumId);
            }

            return new TimeResponse
                   {
                       Output = output,
                       Success = true
                   };
        }

        protected override async Task StoreInternal(SQLiteConnection connection, TimeResponse response)
        {
            // Sanity check
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // Initialize instance properties
            var instanceProperties = connection.GetInstanceProperties();
            instanceProperties.IsCustomCalendar = response.Output.IsCustomCalendar;

            // Store strata
            var cnt = 0;
            // Only a chain rooted in a stratum is stored; a response without one, or whose insert
            // reports zero rows, throws, so periods are never written without strata.
            if (response.Output?.Stratum != null)
                cnt = await connection.InsertStrata(GetStrata(response.Output?.Stratum, instanceProperties)).ConfigureAwait(false);

            if (cnt == 0)
                throw new InvalidOperationException("No strata where saved.");

            // Must run after InsertStrata, because GetStrata sets DefaultStratumId only while the
            // insert enumerates it.
            connection.SetInstanceProperties(instanceProperties);

            // Store periods
            if (!response.Output.Periods.IsNullOrEmpty())
            {
                // The built-in time entity row is inserted with the response's sequence number
                // before the periods that refer to its id.
                var entity = Entity.GetKnownEntity(BuiltInEntityId.Time);
                entity.SequenceNumber = response.Output.SequenceNumber;
                await connection.InsertEntities(new[] { entity }).ConfigureAwait(false);
                var periods = GetModelElements(response.Output.Periods, entity.Id, 0);
                await connection.InsertElements(periods.modelElements).ConfigureAwait(false);
                await connection.InsertPeriodProperties(periods.properties).ConfigureAwait(false);
            }
        }

        protected override bool ShouldResponseBeCached(TimeResponse response)
        {
            if (response == null)
                return false;

            // Worth caching when there is a stratum or at least one period; a response whose
            // Output is null yields null on both sides and is skipped.
            return response.Output?.Stratum != null || response.Output?.Periods?.IsNullOrEmpty() == false;
        }

        #region Helpers

        private static Client.Stratum CreateStratum(StratumQueryResult stratum, string defaultStratum)
        {
            // Marks as default only the stratum whose id equals the stored default id, and
            // recurses down the child chain.
            return new Client.Stratum
                   {
                       Id = stratum.Stratum.StratumId,
                       Code = stratum.Stratum.Code,
                       IsDefault = stratum.Stratum.StratumId == defaultStratum,
                       Name = stratum.Stratum.Name,
                       ShortName = stratum.Stratum.ShortName,
                       ChildStratum = stratum.ChildStratum != null ? CreateStratum(stratum.ChildStratum, defaultStratum) : null
                   };
        }

        /// <summary>
        /// Flattens the period tree depth first, each element followed by its descendants, with one
        /// property row per element. Among siblings sortOrder rises by one per period, and a
        /// period's children start at its own value plus one: for top periods A and B starting from
        /// 0, A gets 0, A's two children get 1 and 2, and B gets 1.
        /// </summary>
        private static (IEnumerable<Element> modelElements, IEnumerable<PeriodProperty> properties) GetModelElements(
            System.Collections.ObjectModel.Collection<Period> periods,
            string entityId,
            int sortOrder,
            string parentId = null)
        {
            var elements = new List<Element>();
            var properties = new List<PeriodProperty>();
            foreach (var period in periods)
            {
                // Initialize
                var element = CreateElement(period, entityId, sortOrder++, parentId);
                element.ShortName = period.ShortName;
                element.ShortName = period.ShortName;
                element.Code = period.Code;

                elements.Add(element);
                properties.Add(GetPeriodProperties(period));

                var children = GetModelElements(period.Periods, entityId, sortOrder, period.Id);
                elements.AddRange(children.modelElements);
                properties.AddRange(children.properties);
            }

            return (elements, properties);
        }

        /// <summary>
        /// Walks the chain from the root and gives each row the previous stratum's id as its
        /// ParentId. The body runs lazily, so DefaultStratumId is set only while the result is
        /// enumerated; if several strata are flagged as default, the last one wins.
        /// </summary>
        private static IEnumerable<Stratum> GetStrata(Client.Stratum stratum, InstanceProperty instanceProperties)
        {
            Client.Stratum parent = null;
            while (stratum != null)
            {
                var modelStratum = new Stratum
                                   {
                                       Code = stratum.Code,
                                       Name = stratum.Name,
                                       ShortName = stratum.ShortName,
                                       StratumId = stratum.Id,
                                       ParentId = parent?.Id
                                   };

                if (stratum.IsDefault)
                    instanceProperties.DefaultStratumId = stratum.Id;

                parent = stratum;
                yield return modelStratum;

                stratum = stratum.ChildStratum;
            }
        }

        /// <summary>
        /// Gets the stored properties of a period.
        /// </summary>
        private static PeriodProperty GetPeriodProperties(Period period)
        {
            // Local dates are converted to UTC, while UTC and unspecified dates are stored
            // unchanged.
            var ret = new PeriodProperty
                      {
                          ElementId = period.Id,
                          EntityId = BuiltInEntityId.Time.ValueToString(),
                          StartDate = period.StartDate.Kind == DateTimeKind.Local ? period.StartDate.ToUniversalTime() : period.StartDate,
                          EndDate = period.EndDate.Kind == DateTimeKind.Local ? period.EndDate.ToUniversalTime() : period.EndDate,
                          TimeSlot = period.Timeslot,
                          StratumId = period.StratumId,
                          EncodedTimePeriod = period.EncodedTimePeriod,
                          LegacyTimeId = period.LegacyTimeId,
                          LegacySheetTimeId = period.LegacySheetTimeId
                      };

            return ret;
        }

        /// <summary>
        /// Builds the chain below parentId recursively; SingleOrDefault returns null when no
        /// stratum has that parent and throws when more than one does, so each level must hold at
        /// most one stratum.
        /// </summary>
        private StratumQueryResult GetStratum(IEnumerable<Stratum> strata, string parentId)
        {
            return strata
                .Where(stratum => stratum.ParentId == parentId)
                .Select(stratum => new StratumQueryResult
                                   {
                                       Stratum = stratum,
                                       ChildStratum = this.GetStratum(strata, stratum.StratumId)
                                   })
                .SingleOrDefault();
        }

        #endregion

        #region Classes

        private class StratumQueryResult
        {
            public Stratum Stratum { get; set; }
            public StratumQueryResult ChildStratum { get; set; }
        }

        private class PeriodQueryResult
        {
            public Element Period { get; set; }
            public PeriodProperty Properties { get; set; }
        }

        /// <summary>
        /// Registers the period by id, so a duplicate id makes Dictionary.Add throw; a period whose
        /// parent id is not yet registered stays unattached and, because it has a parent, is not
        /// listed among the top periods either.
        /// </summary>
        private Period CreatePeriod(PeriodQueryResult periodQueryResult, Dictionary<string, Period> periods)
        {
            var element = periodQueryResult.Period;
            var properties = periodQueryResult.Properties;

            // Create period
            var period = new Period
                         {
                             Id = element.Id,
                             Name = element.Name,
                             Code = element.Code,
                             ShortName = element.ShortName,
                             EncodedTimePeriod = properties.EncodedTimePeriod,
                             EndDate = properties.EndDate,
                             LegacySheetTimeId = properties.LegacySheetTimeId,
                             LegacyTimeId = properties.LegacyTimeId,
                             StartDate = properties.StartDate,
                             StratumId = properties.StratumId,
                             Timeslot = properties.TimeSlot,
                         };

            periods.Add(period.Id, period);

            // Hook up children
            if (element.ParentId != null && periods.TryGetValue(element.ParentId, out var parent))
                parent.Periods.Add(period);

            return period;
        }

        #endregion
    }
}
