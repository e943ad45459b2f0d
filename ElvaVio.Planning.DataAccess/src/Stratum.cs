/*
 * Entity Framework mapping for the Stratum table. It has a database-generated integer Id, a
 * separate string StratumId, a required code, name and short name, and a parent id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElvaVio.Planning.DataAccess
{
    [Table("Stratum")]
    internal class Stratum
    {
        /// <summary>
        /// Identity means SQLite assigns this Id when a row is inserted, so new rows can leave it
        /// unset.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [StringLength(128)]
        public string StratumId { get; set; }

        [Required]
        [StringLength(64)]
        public string Code { get; set; }

        [Required]
        [StringLength(255)]
        public string Name { get; set; }

        [Required]
        [StringLength(255)]
        public string ShortName { get; set; }

        public string ParentId { get; set; }
    }
}
