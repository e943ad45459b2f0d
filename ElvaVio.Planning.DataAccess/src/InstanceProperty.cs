/*
 * Entity Framework mapping for the settings of one instance: the default version and stratum ids,
 * a custom-calendar flag, and when the data was last updated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElvaVio.Planning.DataAccess
{
    internal class InstanceProperty
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [StringLength(128)]
        public string Id { get; set; }

        public string DefaultVersionId { get; set; }

        public string DefaultStratumId { get; set; }

        public bool IsCustomCalendar { get; set; }

        /// <summary>
        /// A null value makes GetSequences report DateTime.MinValue.
        /// </summary>
        public DateTime? LastUpdated { get; set; }
    }
}
