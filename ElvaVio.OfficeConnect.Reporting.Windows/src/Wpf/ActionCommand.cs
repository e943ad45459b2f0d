using System;
using ElvaVio.OfficeConnect.Reporting.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    /// <summary>
    /// A command that always runs its action (the reporting <see cref="RelayCommand"/> without a
    /// predicate).
    /// </summary>
    public class ActionCommand : RelayCommand
    {
        public ActionCommand(Action<object> execute)
            : base(execute)
        {
        }
    }
}
