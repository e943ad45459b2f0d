/*
 * Entity Framework mapping for the Element table. Each row is an element keyed by its own Id
 * together with the Id of the Entity it belongs to, and holds names, a code, a description, a
 * parent id, a type and a sort order.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElvaVio.Planning.DataAccess
{
    [Table("Element")]
    internal class Element
    {
        public Element()
        {
        }

        public Element(string id, string entityId, string name, string uniqueName, string shortName)
        {
            Id = id;
            EntityId = entityId;
            Name = name;
            UniqueName = uniqueName;
            ShortName = shortName;
        }

        /// <summary>
        /// Column Order 0 and 1 on Id and EntityId set the order of the composite key, which EF
        /// requires whenever a key spans two properties.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(128)]
        public string Id { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string EntityId { get; set; }

        [Required]
        [StringLength(2048)]
        public string Name { get; set; }

        [StringLength(64)]
        public string ShortName { get; set; }

        [StringLength(2048)]
        public string UniqueName { get; set; }

        [StringLength(2048)]
        public string Description { get; set; }

        [StringLength(2048)]
        public string Code { get; set; }

        public short? Type { get; set; }

        public string ParentId { get; set; }

        public bool IsRestricted { get; set; }

        public int SortOrder { get; set; }

        /// <summary>
        /// It is virtual so that EF can lazy-load the owning Entity through a proxy.
        /// </summary>
        public virtual Entity Entity { get; set; }
    }
}
