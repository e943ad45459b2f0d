/*
 * Turns a three-way yes/no/cancel dialog answer into a break-group decision: null maps to Cancel,
 * true to BreakGroup and false to NoBreakGroup; the method is virtual, so subclasses can override
 * it.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	public class ReportGroupUserClient : DialogClient, IReportGroupUserClient
	{
		public virtual BreakGroupPromptResponse GetBreakGroupPromptResponse(string userMessage)
		{
			bool? response = this.GetYesNoCancelInput(userMessage);

			if (response is null)
			{
				return BreakGroupPromptResponse.Cancel;
			}
			else
			{
				if (response.Value)
				{
					return BreakGroupPromptResponse.BreakGroup;
				}
				else
				{
					return BreakGroupPromptResponse.NoBreakGroup;
				}
			}
		}
	}
}
