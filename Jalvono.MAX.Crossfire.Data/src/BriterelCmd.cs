/*
 * Base for undoable commands that run as a fixed sequence of steps. Execute records when it
 * started, runs the pre-step and then the abstract core step. If the core step succeeds it runs
 * the post-step, otherwise the failure step, and returns the core step's result. Subclasses must
 * supply Undo and Redo. The static documentDataMgr is shared by every command and is left out of
 * serialization.
 */
using System;
using System.Xml.Serialization;


namespace Jalvono.MAX.Crossfire.Data
{
    [Serializable]
    public abstract class BriterelCmd
    {
        protected string description = string.Empty;
        protected string descriptionType = string.Empty;

        // Guid to separate Design Sheets processing
        protected Guid designSheetKey = Guid.Empty;

        public string Description { get => description; set => description = value; }
        public string DescriptionType { get => descriptionType; set => descriptionType = value; }

        // Form manager interface
        [NonSerialized]
        [XmlIgnore]
        public static Jalvono.MAX.Crossfire.Data.Interfaces.IDocumentDataManager documentDataMgr;

        private DateTime timeStamp;

        public DateTime MyTimeStamp => timeStamp;

        protected BriterelCmd()
        {

        }

        protected BriterelCmd(string commandDescriptionType)
        {          
            this.descriptionType = commandDescriptionType;
        }

        /// <summary>
        /// The timestamp is set before any step runs, so MyTimeStamp holds the start time even if a
        /// later step throws. ExecuteStep's result alone decides whether PostExecuteStep or
        /// ExecuteFailureStep follows.
        /// </summary>
        public bool Execute()
        {
            this.timeStamp = DateTime.Now;
            PreExecuteStep();

            if (this.ExecuteStep() == true)
            {
                PostExecuteStep();

                return true;
            }

            ExecuteFailureStep();

            return false;
        }

        protected virtual void PreExecuteStep() { }

        protected abstract bool ExecuteStep();

        protected virtual void PostExecuteStep() { }

        protected virtual void ExecuteFailureStep() { }

        public abstract bool Undo();

        public abstract bool Redo();
    }
}
