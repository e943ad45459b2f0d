using System;
using System.Text;

using Jalvono.MAX.Common.DataModel;

namespace Jalvono.MAX.Common.Data.Activity
{
    /// <summary>    
    /// Basically all properties are need to save a activity, this was needed because Plan Activity had more needs -- one example is 
    /// StartDate, EndDate and PlanCode were needed to display on the ActivityCenter but not in the other tables
    /// PlanActivity inherits from this class and adds those properties.
    /// </summary>
    [Serializable]
    public class ContentActivityInfo : ActivityInfo
    {
        #region Members...

        /// <summary>
        /// Operation name to be stored in the database
        /// </summary>
        public static readonly string ACTIVITY_CREATE = "Create";

        #endregion Members

        #region Constructors

        public ContentActivityInfo() : base()
        { 
        }

        /// <summary>
        /// The base copy constructor already copies EntityId, IsEntityLocked and ActivityState.
        /// This constructor adds the fields declared here.
        /// </summary>
        public ContentActivityInfo(ContentActivityInfo copy) : base(copy)
        {
            Description = copy.Description;
            OperationType = copy.OperationType;
            UserName = copy.UserName;
            UserEmail = copy.UserEmail;
            IsEntityLocked = copy.IsEntityLocked;
            ProgressionStatus = copy.ProgressionStatus;
            LockedByUserName = copy.LockedByUserName;
            Modified = copy.Modified;            
        }

        #endregion Constructors

        #region Properties

        public string Description { get; set; }

        /// <summary>
        /// Name Of the Activity object to save (Create, Delete), don't use OperationName as a property
        /// </summary>
        public OperationType OperationType { get; set; }

        /// User that created the Activity
        public string UserName { get; set; }

        /// userEmail id  of the user, so the model controller can figure out the role
        public string UserEmail { get; set; }

        /// Typically User tying to complete the activity
        public ProgressionStatus ProgressionStatus { get; set; }

        /// Typically user that owns the lock from the server DB, probably need the user id also
        public string LockedByUserName { get; set; }

        /// Pretty User friendly, more discriptive than ProgressionStatus, is Expired, Locked
        public string Modified { get; set; }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            string notDefined = "not defined";
            StringBuilder sb = new StringBuilder();
            // add props here...
            sb.AppendFormat("Base:{0}, Description:{1}, OperationType:{2}, UserName:{3}, UserEmail:{4}, ProgressionStatus:{5}",
                base.ToString(),
                Description != null ? Description : notDefined, 
                this.OperationType.ToString(),
                this.UserName,
                this.UserEmail,
                this.ProgressionStatus.ToString()
                );

            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            // A plain ActivityInfo fails this cast, so it is never equal to a ContentActivityInfo
            // here.
            ContentActivityInfo other = obj as ContentActivityInfo;
            if (other == null)
            {
                return false;
            }
            // Base equality covers the shared fields. The checks below compare only Description,
            // OperationType, UserName, UserEmail and ProgressionStatus.
            if (!base.Equals(obj))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.Description, other.Description))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.OperationType, other.OperationType))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.UserName, other.UserName))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.UserEmail, other.UserEmail))
            {
                return false;
            }
            if (!Utilities.CheckEquals(this.ProgressionStatus, other.ProgressionStatus))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stays on the base hash so that objects equal under Equals above still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion Methods

        #region Clone

        /// <summary>
        /// Keeps the runtime type ContentActivityInfo. A subclass must override this again or it
        /// will clone as this type.
        /// </summary>
        public override object Clone()
        {
            return new ContentActivityInfo(this);
        }
        #endregion Clone
    }
}
