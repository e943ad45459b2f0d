using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a switch time element relativity service that provides methods for switching relativity of time elements.</summary>
    public interface ISwitchTimeElementRelativityService
    {
        /// <summary>Determines whether the switching can be allowed and returns the value interpreting it.</summary>
        CanSwitchTimeElementRelativityResult CanSwitchTimeElementRelativity();

        /// <summary>Switches the selected elements and the primary time elements if required to the time type as in the result.</summary>
        /// <param name="groupBehavior">The group behavior indicates the behavior for failed validation</param>
        SwitchTimeElementRelativityResult SwitchTimeElements(BreakGroupPromptResponse groupBehavior);
    }
}
