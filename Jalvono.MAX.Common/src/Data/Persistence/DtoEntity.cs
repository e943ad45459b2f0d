/*
 * Abstract base for persistence entities whose identity is RecId. Equals compares only RecId, and
 * the hash mixes RecId with the runtime type. Version is copied by the copy constructor but is
 * never compared.
 */
using System;

namespace Jalvono.MAX.Common.Data.Persistence
{
    /// <summary>
    /// Base class for all persistence entries.
    /// </summary>
    [Serializable]
    public abstract class DtoEntity : ICloneable
    {

        public abstract object Clone();

        /// <summary>
        /// Standard Constructor for a DtoEntity
        /// </summary>
        public DtoEntity()
        {            
        }

        public DtoEntity(Guid id)
            : this()
        {
            this.RecId = id;          
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copy"></param>
        public DtoEntity(DtoEntity copy)
        {
            // The copy constructor sets RecId and Version directly instead of chaining to the
            // default constructor.
            this.RecId = copy.RecId;            
            this.Version = copy.Version;
        }

        public virtual Guid RecId { get; set; }
        public virtual Guid Version { get; set; }

        public override int GetHashCode()
        {
            // The type hash is multiplied by 29 and added to the RecId hash; any overflow wraps
            // under C#'s default unchecked arithmetic.
            return 29 * GetType().GetHashCode() + RecId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            DtoEntity dtoEntity = obj as DtoEntity;
            if (dtoEntity != null)
            {
                if (dtoEntity.RecId.Equals(this.RecId))
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            // Shows the runtime type's full name and the RecId in its default hyphenated Guid
            // form, inside square brackets and separated by '#'.
            return String.Format("[{0}#{1}]", this.GetType(), this.RecId.ToString());
        }
    }
}
