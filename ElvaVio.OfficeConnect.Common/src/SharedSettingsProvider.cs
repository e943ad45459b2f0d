/*
 * Keeps settings in shared.config in the company-wide shared folder; the empty setter pins the
 * application name to the company name.
 */
namespace ElvaVio.OfficeConnect.Common
{
	public class SharedSettingsProvider : CustomSettingsProvider
	{
		public const string ConfigFileName = "shared.config";

		public override string ApplicationName
		{
			get => ProductInfo.CompanyNameShort;
			set { }
		}

		protected override string SettingsDirectory => ProductInfo.SharedDataFolder;

		protected override string SettingsFileName => ConfigFileName;
	}
}
