using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Contains methods for checking EULA acceptance status.
	/// </summary>
	public class EulaCheckClient : IEulaCheckClient
	{
		/// <summary>
		/// Minimum license date allowed
		/// </summary>
		private const int MinimumAllowedLicenseAcceptedDate = 20141002;

		/// <summary>
		/// Gets if the user has accepted the EULA or not.
		/// </summary>
		/// <value>
		/// <c>true</c> if the user has accepted the EULA; otherwise, <c>false</c>.
		/// </value>
		[SuppressMessage("Microsoft.Design",
			"CA1031:DoNotCatchGeneralExceptionTypes",
			Justification = "API boundary.")]
		public bool IsEulaAccepted
		{
			get
			{
				int acceptedLicenseDate = ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement);

				// The stored value is a date as a yyyyMMdd number, so a plain integer comparison
				// orders dates; a missing entry reads below the minimum and shows the dialog.
				if (acceptedLicenseDate < MinimumAllowedLicenseAcceptedDate)
				{
					using (LicenseAgreementForm eulaForm = new LicenseAgreementForm
					{
						ProductDisplayName = ApplicationMessageBox.ApplicationName
					})
					{
						if (eulaForm.ShowDialog(ApplicationMessageBox.DefaultOwner) != DialogResult.Yes)
						{
							// Declining leaves the registry unchanged, so the dialog appears again
							// on the next check.
							return false;
						}

						// Today's date, for example 2 March as 0302 after the year, is stored in
						// the same yyyyMMdd form that the comparison above reads.
						ApplicationRegistry.SetIntValue(
							ApplicationRegistry.Entry.AcceptedLicenseAgreement,
							Convert.ToInt32(
								DateTime.Now.Date.ToString(
									"yyyyMMdd",
									CultureInfo.InvariantCulture),
								CultureInfo.InvariantCulture));
					}
				}

				return true;
			}
		}
	}
}
