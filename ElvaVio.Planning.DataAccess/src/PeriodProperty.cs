/*
 * Entity Framework mapping for the period data of time elements, keyed by element id and then
 * entity id. It holds start and end dates, a time slot, a stratum id, and encoded and legacy time
 * identifiers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElvaVio.Planning.DataAccess
{
    internal class PeriodProperty
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(128)]
        public string ElementId { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(128)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string EntityId { get; set; }

        /// <summary>
        /// Connection strings from ElementDatabaseHelper set DateTimeKind to Utc, so these dates
        /// read back marked as UTC.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int TimeSlot { get; set; }

        [StringLength(128)]
        public string StratumId { get; set; }

        /// <summary>
        /// PlanningDbContext maps EncodedTimePeriod and LegacySheetTimeId as non-Unicode text.
        /// </summary>
        [StringLength(10)]
        public string EncodedTimePeriod { get; set; }

        [StringLength(128)]
        public string LegacyTimeId { get; set; }

        [StringLength(10)]
        public string LegacySheetTimeId { get; set; }
    }
}
