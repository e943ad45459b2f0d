/*
 * Pairs a report element identity with a changeable enabled flag, and records once whether that
 * identity is an injected one.
 */
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	internal class ReportElementIdentityInfo
	{
		public ReportElementIdentity Identity { get; }

		public bool Enabled { get; set; }

		public bool Injected { get; }

		public ReportElementIdentityInfo(ReportElementIdentity identity, bool enabled)
		{
			Identity = identity;
			Enabled = enabled;
			// Set once from the identity's runtime type; this holds because Identity has no
			// setter.
			Injected = identity is InjectedElementIdentity;
		}
	}
}
