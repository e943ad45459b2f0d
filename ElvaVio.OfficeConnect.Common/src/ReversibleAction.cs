using System;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// An action that can be undone. Execute and Revert run the derived class's work and keep
    /// <see cref="Status"/>: a successful Execute marks it Executed, a successful Revert marks it
    /// Reverted, and any other result leaves it as it was.
    /// </summary>
    public abstract class ReversibleAction : IAction
    {
        public ReversibleActionStatus Status { get; protected set; } = ReversibleActionStatus.Unexecuted;

        public ActionResult Execute()
        {
            ActionResult result = ExecuteInternal();
            if (result == ActionResult.Success)
            {
                Status = ReversibleActionStatus.Executed;
            }

            return result;
        }

        public ActionResult Revert()
        {
            ActionResult result = RevertInternal();
            if (result == ActionResult.Success)
            {
                Status = ReversibleActionStatus.Reverted;
            }

            return result;
        }

        protected abstract ActionResult ExecuteInternal();

        /// <summary>
        /// Actions that can't be undone keep this default, which throws.
        /// </summary>
        protected virtual ActionResult RevertInternal()
        {
            throw new NotSupportedException();
        }
    }
}
