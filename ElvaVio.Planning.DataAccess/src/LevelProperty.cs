/*
 * Entity Framework mapping for extra properties of level elements. Rows are keyed by element id
 * and then entity id, and hold a currency code and a workflow status.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElvaVio.Planning.DataAccess
{
    internal class LevelProperty
    {
        public LevelProperty()
        {
        }

        public LevelProperty(string elementId, string entityId, string currency, int workflowStatus)
        {
            ElementId = elementId;
            EntityId = entityId;
            Currency = currency;
            WorkflowStatus = workflowStatus;
        }

        [Key]
        [Column(Order = 0)]
        [StringLength(128)]
        public string ElementId { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string EntityId { get; set; }

        /// <summary>
        /// Limited to 8 characters and stored as non-Unicode text, as PlanningDbContext configures
        /// it.
        /// </summary>
        [StringLength(8)]
        public string Currency { get; set; }

        public int WorkflowStatus { get; set; }
    }
}
