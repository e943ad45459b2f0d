/*
 * Entity Framework mapping for the Entity table, which lists the entities that elements belong to.
 * Each entity has a type, a name, a sequence number, and an optional custom type and related
 * entity id. The shorter constructors chain into the full one, setting the sequence number to 0
 * and the custom type and related id to null. GetKnownEntity builds unsaved instances for the five
 * built-in entities.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    [Table("Entity")]
    internal class Entity
    {
        /// <summary>
        /// These are the names GetKnownEntity gives the built-in entities.
        /// </summary>
        private const string LevelEntityName = "Level";
        private const string VersionEntityName = "Version";
        private const string AccountEntityName = "Account";
        private const string TimeEntityName = "Time";
        private const string CurrencyEntityName = "Currency";

        public Entity()
        {
        }

        public Entity(string id, ModelElementType type, string name, int? customEntityType, int sequenceNumber, string relatedEntityId)
        {
            Id = id;
            Type = type;
            Name = name;
            SequenceNumber = sequenceNumber;
            RelatedEntityId = relatedEntityId;
            CustomEntityType = customEntityType;
        }

        public Entity(string id, ModelElementType type, string name, int? customEntityType, int sequenceNumber)
            : this(id, type, name, customEntityType, sequenceNumber, null)
        {
        }

        public Entity(string id, ModelElementType type, string name)
            : this(id, type, name, null, 0, null)
        {
        }

        /// <summary>
        /// DatabaseGenerated None means the code supplies the Id and SQLite does not generate it.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string Id { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string RelatedEntityId { get; set; }

        public ModelElementType Type { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int? CustomEntityType { get; set; }

        [Required]
        [StringLength(64)]
        public string Name { get; set; }

        /// <summary>
        /// DatabaseDataSource.GetSequences reads this and returns it for each entity.
        /// </summary>
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Each built-in id is paired with its ModelElementType and name; for example,
        /// BuiltInEntityId.Time gives type Time and name "Time". The Id string comes from
        /// ValueToString.
        /// </summary>
        public static Entity GetKnownEntity(BuiltInEntityId id)
        {
            switch (id)
            {
                case BuiltInEntityId.Account:
                    return new Entity(id.ValueToString(), ModelElementType.Account, AccountEntityName);
                case BuiltInEntityId.Currency:
                    return new Entity(id.ValueToString(), ModelElementType.Currency, CurrencyEntityName);
                case BuiltInEntityId.Level:
                    return new Entity(id.ValueToString(), ModelElementType.Level, LevelEntityName);
                case BuiltInEntityId.Time:
                    return new Entity(id.ValueToString(), ModelElementType.Time, TimeEntityName);
                case BuiltInEntityId.Version:
                    return new Entity(id.ValueToString(), ModelElementType.Version, VersionEntityName);
                default:
                    // Any other value gives a placeholder with a null Id, the default type and an
                    // empty name instead of throwing.
                    return new Entity(null, default(ModelElementType), string.Empty);
            }
        }
    }
}
