using System;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	/// <summary>
	/// Unique identity for associating a task pane form with its corresponding workbook.
	/// </summary>
	/// <remarks>
	/// There is no XML serialization constructor, because faux task panes are never serialized.
	/// </remarks>
	public class WorkbookIdentity : Identity
	{
		private const string XmlElementName = "workbookIdentity";
		private const string CodeAttributeName = "id";
		private readonly int id;

		/// <summary>
		/// Creates a unique identity based on an identifier.
		/// </summary>
		/// <param name="workbookId">An identifier.</param>
		public WorkbookIdentity(int workbookId)
		{
			// Zero is rejected as an unset identifier, so every identity holds a non-zero id.
			if (workbookId == 0)
			{
				throw new ArgumentException("The id is not set to a value.");
			}

			// The Office checks run on every construction, so an identity can only be created
			// where the executable version is neither NotInstalled, X86 nor X86C2R.
			if (OfficeHelper.ExecutableVersion == OfficeVersion.NotInstalled)
			{
				throw new InvalidOperationException("Office version can't be Not Installed.");
			}
			
			if (OfficeHelper.ExecutableVersion == OfficeVersion.X86 || OfficeHelper.ExecutableVersion == OfficeVersion.X86C2R)
			{
				throw new InvalidOperationException("This is an unsupported version of Office.");
			}

			id = workbookId;
		}

		/// <inheritdoc/>
        public override bool Equals(Identity other)
        {
            // An Identity of a different subclass converts to null, as does a null other,
            // and the typed overload returns false for it.
            return Equals(other as WorkbookIdentity);
        }

        /// <summary>
        /// Determines whether a <see cref="WorkbookIdentity"/> is equal to this <see cref="WorkbookIdentity"/>.
        /// </summary>
        /// <returns>True if the values are equivalent; otherwise false.</returns>
        /// <param name="other">A <see cref="WorkbookIdentity"/>.</param>
        public bool Equals(WorkbookIdentity other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality rests on the id alone, matching GetHashCodeInternal, so two identities
            // built from the same workbook id are interchangeable as keys.
            return id == other.id;
        }

		/// <summary>
		/// Produces an XML representation of an object that can be used with an XML constructor to create
		/// an equivalent object.
		/// </summary>
		/// <returns>
		/// An XML representation of an object.
		/// </returns>
		public override XElement ToXml()
		{
			// For id 42 this yields <workbookIdentity id="42" />.
			return new XElement(XmlElementName, new XAttribute(CodeAttributeName, id));
		}

		/// <inheritdoc/>
		protected override int GetHashCodeInternal()
		{
			return id.GetHashCode();
		}
	}
}
