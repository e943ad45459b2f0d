/*
 * Command that hands its execute step to an Action<object> and its can-execute check to an
 * optional Predicate<object>, both supplied at construction.
 */
using System;

using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class RelayCommand : BaseCommand
    {
        protected Predicate<object> Predicate { get; }
        protected Action<object> Action { get; }

        public RelayCommand(Action<object> execute)
        {
            Action = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            Action = execute ?? throw new ArgumentNullException(nameof(execute));
            Predicate = canExecute;
        }

        public bool CanExecute()
        {
            // Parameterless check, evaluated with a null parameter.
            return CanExecuteInternal(null);
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            // With no predicate the command is always executable.
            return Predicate == null || Predicate(parameter);
        }

        protected void Execute()
        {
            // Runs the action with a null parameter.
            ExecuteInternal(null);
        }

        protected override void ExecuteInternal(object parameter)
        {
            Action(parameter);
        }
    }
}
