/*
 * Supplies product and company names from CommonStrings and builds per-user folder paths from
 * them, creating each folder on access if it is missing. The product name and window caption
 * depend on the build variant, but each is cached in a static field on the first call. Later calls
 * therefore return the first result, whatever variant they pass.
 */
using System;
using System.IO;

namespace ElvaVio.OfficeConnect.Common
{
	public static class ProductInfo
	{
		private static string productName;
		private static string windowCaption;

		public static string ProductNameShort { get; } = CommonStrings.ProductNameShort;

		public static string CompanyNameShort { get; } = CommonStrings.CompanyNameShort;

		public static string PlanningProductNameShort { get; } = CommonStrings.PlanningProductNameShort;

		public static string LocalApplicationDataFolder
		{
			get
			{
				// LocalApplicationData is the machine-local profile folder, as opposed to the
				// roaming ApplicationData used below; the result is <folder>\<company>\<product>.
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyNameShort, ProductNameShort);
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);

				return path;
			}
		}

		public static string ApplicationDataFolder
		{
			get
			{
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyNameShort, ProductNameShort);
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);

				return path;
			}
		}

		public static string SharedDataFolder
		{
			get
			{
				// Stops at the company level, so every product of the company shares this folder;
				// SharedSettingsProvider keeps shared.config here.
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyNameShort);
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);

				return path;
			}
		}
		
		public static string GetProductName(BuildVariant buildVariant)
		{
			// A null or empty resource string is not treated as cached, so the next call chooses
			// again from its own variant.
			if (string.IsNullOrEmpty(productName))
			{
				switch (buildVariant) 
				{
				case BuildVariant.Beta:
					productName = CommonStrings.ProductNameBeta;
					break;
				case BuildVariant.Preview:
					productName = CommonStrings.ProductNamePreview;
					break;
				default:
					productName = CommonStrings.ProductName;
					break;
				} 
			}
			return productName;			
		}
		
		public static string GetWindowCaption(BuildVariant buildVariant)
		{
			if (string.IsNullOrEmpty(windowCaption))
			{
				switch (buildVariant) 
				{
				case BuildVariant.Beta:
					windowCaption = CommonStrings.WindowCaptionBeta;
					break;
				case BuildVariant.Preview:
					windowCaption = CommonStrings.WindowCaptionPreview;
					break;
				default:
					windowCaption = CommonStrings.WindowCaption;
					break;
				} 
			}
			return windowCaption;			
		}
	}
}
