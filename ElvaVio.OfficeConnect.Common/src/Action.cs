namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Specifies the end state of an action.
    /// </summary>
    public enum ActionEndState
    {
        /// <summary>
        /// Specifies the action was just selected.
        /// </summary>
        None,

        /// <summary>
        /// Specifies action was successful.
        /// </summary>
        Success,

        /// <summary>
        /// Specifies the action failed.
        /// </summary>
        Failed,

        /// <summary>
        /// Specifies the action was cancelled.
        /// </summary>
        Canceled
    }

    /// <summary>
    /// Interface defining the action base class.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Execute the desired action.
        /// </summary>
        /// <returns>An object containing the results of the action taken.</returns>
        ActionResult Execute();
    }
}
