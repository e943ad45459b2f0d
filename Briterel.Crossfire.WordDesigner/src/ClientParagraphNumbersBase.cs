/*
 * Holds the list of parsed paragraph number items; subclasses fill the protected field and callers
 * read it through the property.
 */
using System.Collections.Generic;
using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Briterel.Crossfire.WordDesigner
{
	public class ClientParagraphNumbersBase
	{
		#region Public Properties
		protected List<ParagraphNumberItemBase> listNumericItems = new List<ParagraphNumberItemBase>();
		public List<ParagraphNumberItemBase> ListNumericItems
		{
			get
			{
				return listNumericItems;
			}
		}
		#endregion
	}
}
