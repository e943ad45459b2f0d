/*
 * Holds a URL with a width and height as an XML-serialized setting; Url is not serialized and
 * reads through XmlUri, giving null when XmlUri is null.
 */
using ElvaVio.Common;
using System;
using System.Configuration;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Common
{
	[Serializable, SettingsSerializeAs(SettingsSerializeAs.Xml)]
	public sealed class WebBrowserSize
	{
		public XmlUri XmlUri { get; set; }

		[XmlIgnore]
		public Uri Url => XmlUri?.Uri;

		public int Height { get; set; }

		public int Width { get; set; }

		private WebBrowserSize()
		{ }

		public WebBrowserSize(Uri url, int width, int height)
		{
			XmlUri = new XmlUri(url);
			Height = height;
			Width = width;
		}
	}
}
