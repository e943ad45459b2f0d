namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Builds an action from the operations collected on the factory.
    /// </summary>
    public abstract class ActionFactory
    {
        /// <summary>
        /// Gets a value indicating whether the actions this factory builds can be reverted.
        /// </summary>
        public abstract bool IsActionReversible { get; }

        public abstract IAction CreateAction();

        protected abstract ReversibleAction CreateReversibleActionInternal();
    }
}
