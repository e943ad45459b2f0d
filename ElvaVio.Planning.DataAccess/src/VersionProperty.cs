/*
 * Entity Framework mapping for extra properties of version elements, keyed by element id and then
 * entity id. It holds start and end version, plan and scroll markers, plus a flag for actuals
 * versions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElvaVio.Planning.DataAccess
{
    internal class VersionProperty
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
        /// All six string columns are limited to 64 characters, and PlanningDbContext maps each of
        /// them as non-Unicode text.
        /// </summary>
        [StringLength(64)]
        public string StartVersion { get; set; }

        [StringLength(64)]
        public string LeftScroll { get; set; }

        [StringLength(64)]
        public string StartScroll { get; set; }

        [StringLength(64)]
        public string StartPlan { get; set; }

        [StringLength(64)]
        public string EndVersion { get; set; }

        [StringLength(64)]
        public string EndPlan { get; set; }

        public bool IsActualsVersion { get; set; }
    }
}
