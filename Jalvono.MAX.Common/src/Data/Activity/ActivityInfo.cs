using System;
using System.Text;
using Jalvono.MAX.Common.DataModel;

namespace Jalvono.MAX.Common.Data.Activity
{
    /// <summary>
    /// Data representation of an activity typically used with peek or other call for information only
    /// </summary>
    [Serializable]
    public class ActivityInfo : Persistence.DtoEntity
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor, which serialization needs, so keep it.
        /// </summary>
        public ActivityInfo() : base()
        { 
        }

        public ActivityInfo(Guid id) : base(id)
        {
        }

        public ActivityInfo(ActivityInfo copy) : base(copy)
        {
            EntityId = copy.EntityId;
            IsEntityLocked = copy.IsEntityLocked;
            ActivityState = copy.ActivityState;
        }

        #endregion Constructors
        #region Properties
        /// Id of the path
        public string EntityId { get; set; }

        /// Id of the acitivity object could be content or report
        public string ActivityId { get; set; }

        /// Is the locked only if it exists on another plan file, path, etc.
        public bool IsEntityLocked { get; set; }

        /// State of the activity
        public ActivityState ActivityState { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Hardcoded return bool in this class if doing BLUF this is the answer you are looking for
        /// else add a method to set this property before giving it back
        /// </summary>
        /// <returns></returns>
        public bool IsActivityNotAllowed()
        {
            bool hardCodedResult = false;

            // Being locked or executing alone still allows the activity; only both together block
            // it.
            if (ActivityState == ActivityState.Executing && IsEntityLocked)
            {
                hardCodedResult = true;
            }

             return hardCodedResult;
        }

        /// <summary>
        /// hardcoded return bool in this class if doing BLUF this is the answer you are looking for
        /// </summary>
        /// <param name="id">id of the activity (could be content or a report)</param>
        /// <returns></returns>
        public bool IsActivityNotAllowed(string id)
        {
            bool hardCodedResult = false;
            // new Guid throws on a null or badly formatted id. An id that parses but differs from
            // RecId returns false (allowed) without checking state or lock.
            if (RecId == new Guid(id))
            { 
                hardCodedResult = IsActivityNotAllowed();
            }

            return hardCodedResult;
        }

        public override string ToString()
        {
            string notDefined = "not defined";
            StringBuilder sb = new StringBuilder();
            // add props here...
            sb.AppendFormat("RecId:{0}, EntityId:{1}, IsEntityLocked:{2}, ActivityState:{3}",
                RecId.ToString(),
                this.EntityId != null ? this.EntityId.ToString() : notDefined, 
                this.IsEntityLocked.ToString(), 
                this.ActivityState.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Checks the type first, then the base state, then EntityId, IsEntityLocked and
        /// ActivityState.
        /// </summary>
        public override bool Equals(object obj)
        {
            ActivityInfo other = obj as ActivityInfo;
            if (other == null)
            {
                return false;
            }
            if (!base.Equals(obj))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.EntityId, other.EntityId))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.IsEntityLocked, other.IsEntityLocked))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.ActivityState, other.ActivityState))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes on base state only. Equals always requires base.Equals, so equal objects still
        /// get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

       #endregion Methods

        #region Clone

        /// <summary>
        /// Goes through the copy constructor. Subclasses override this so a clone keeps its runtime
        /// type.
        /// </summary>
        public override object Clone()
        {
            return new ActivityInfo(this);
        }
        #endregion Clone
    }
}
