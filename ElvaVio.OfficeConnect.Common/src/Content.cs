/*
 * Reads the license agreement, an RTF file embedded in this assembly and found relative to the
 * Content type's namespace, afresh on every access.
 */
using System.IO;
using System.Reflection;

namespace ElvaVio.OfficeConnect.Common
{
	public static class Content
	{
		public static string EndUserLicenseAgreement
		{
			get
			{
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Content), "eula.rtf"))
				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
