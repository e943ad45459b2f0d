/*
 * Identity for a data instance, keyed by a single integer that drives equality, hashing and a
 * one-element XML form.
 */
using System;
using System.Xml.Linq;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
	public class DataInstanceIdentity : Identity
	{
		private readonly int id;

		public const string XmlElementName = "instance";
		private const string IdAttributeName = "id";

		public int Id { get { return this.id; } }

		public DataInstanceIdentity(int id)
		{
			this.id = id;
		}

		/// <summary>
		/// Any other Identity subclass, or null, compares unequal; two instances with the same Id
		/// compare equal, matching the hash, which is the Id itself.
		/// </summary>
		public override bool Equals(Identity other)
		{
			DataInstanceIdentity dataInstanceIdentity = other as DataInstanceIdentity;

			if (dataInstanceIdentity == null)
			{
				return false;
			}

			return this.Id == dataInstanceIdentity.Id;
		}

		protected override int GetHashCodeInternal()
		{
			return this.Id;
		}

		/// <summary>
		/// Id 5 is written as &lt;instance id="5"/&gt;, which FromXml reads back after checking the
		/// element name.
		/// </summary>
		public override XElement ToXml()
		{
			return
				new XElement(DataInstanceIdentity.XmlElementName, new XAttribute(DataInstanceIdentity.IdAttributeName, this.Id));
		}

		public static DataInstanceIdentity FromXml(XElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			element.AssertName(XmlElementName);

			return new DataInstanceIdentity(element.GetAttributeValue<int>(IdAttributeName));
		}
	}
}
