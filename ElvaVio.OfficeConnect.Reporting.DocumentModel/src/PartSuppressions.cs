using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Describes the settings related to suppressing output for a given report part.
	/// </summary>
	public sealed class PartSuppressions : IXmlSerializable, IEquatable<PartSuppressions>, IDeepCloneable<PartSuppressions>
	{
		private const string SuppressRoundingAttributeName = "suppressRounding";
		private const string SuppressNullAttributeName = "suppressNull";
		private const string SuppressZeroAttributeName = "suppressZero";
		private const string SuppressedLocationsCollectionElementName = "suppressedLocations";

		/// <summary>
		/// A sorted set drops duplicate locations and keeps a stable order, which equality and XML
		/// output both rely on.
		/// </summary>
		private SortedSet<Location> suppressionLocations = new SortedSet<Location>();

		/// <summary>
		/// Flag that determines if the output should have rounding suppressed.
		/// </summary>
		public bool? SuppressRounding { get; set; }

		/// <summary>
		/// Flag that determines if the output should have nulls suppressed.
		/// </summary>
		public bool? SuppressNull { get; set; }

		/// <summary>
		/// Flag that determines if the output should have zeros suppressed.
		/// </summary>
		public bool? SuppressZero { get; set; }

		/// <summary>
		/// Gets the suppression locations.
		/// </summary>
		public IReadOnlyCollection<Location> SuppressionLocations => suppressionLocations;

		/// <summary>
		/// Gets a value indicating whether this definition has suppressions.
		/// </summary>
		public bool HasSuppressions => this.SuppressNull.HasValue || this.SuppressRounding.HasValue || this.SuppressZero.HasValue || suppressionLocations.Count > 0;

		/// <summary>
		/// Gets a value indicating whether this definition has selection properties.
		/// </summary>
		public bool HasSelectionProperties => this.SuppressNull.HasValue || this.SuppressRounding.HasValue || this.SuppressZero.HasValue;

		/// <summary>
		/// Add suppression locations.
		/// </summary>
		/// <param name="locations">Locations to suppress.</param>
		public void AddSuppressionLocations(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException(nameof(locations));
			}

			// Duplicates already present are ignored by the set.
			foreach (Location location in locations)
			{
				this.suppressionLocations.Add(location);
			}
		}

		/// <summary>
		/// Clear suppression locations, if any.
		/// </summary>
		public void ClearSuppressionLocations() => this.suppressionLocations.Clear();

        #region IXmlSerializable implementation

        /// <inheritdoc />
        public XmlSchema GetSchema() => null;

		/// <inheritdoc />
		public void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			reader.MoveToElement();

			// Attributes are read before moving into the content, while the reader still sits on
			// the element; a missing attribute leaves the flag null.
			this.SuppressNull = reader.GetNullableAttributeValue<bool>(SuppressNullAttributeName);
			this.SuppressRounding = reader.GetNullableAttributeValue<bool>(SuppressRoundingAttributeName);
			this.SuppressZero = reader.GetNullableAttributeValue<bool>(SuppressZeroAttributeName);

			// An empty element has no end tag, so it is skipped instead of ReadStartElement and
			// ReadEndElement.
			if (reader.IsEmptyElement)
			{
				// Skip empty elements to handle keeping the reader state consistent.
				reader.Skip();
				return;
			}

			// Read the wrapper start tag.
			reader.ReadStartElement();
			reader.MoveToContent();

			// Unknown child elements and non-element nodes are skipped so newer or extra content
			// does not stop the read.
			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case SuppressedLocationsCollectionElementName:
							// The set is replaced, not merged, so locations present before reading
							// are dropped.
							this.suppressionLocations = new SortedSet<Location>(reader.GetCollection<Location>(
								"Location",
								r =>
								{
									var serializer = new LocationSerializer();
									serializer.ReadXml(r);
									return serializer.ToLocation();
								}));
							break;
						default:
							reader.Skip();
							break;
					}
				}
				else
				{
					reader.Skip();
				}

				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		/// <inheritdoc />
		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// Unset flags write no attribute, so reading back gives null again rather than false.
			if (this.SuppressNull.HasValue)
			{
				writer.WriteAttributeString(SuppressNullAttributeName, XmlConvert.ToString(this.SuppressNull.Value));
			}

			if (this.SuppressRounding.HasValue)
			{
				writer.WriteAttributeString(SuppressRoundingAttributeName, XmlConvert.ToString(this.SuppressRounding.Value));
			}

			if (this.SuppressZero.HasValue)
			{
				writer.WriteAttributeString(SuppressZeroAttributeName, XmlConvert.ToString(this.SuppressZero.Value));
			}

			// The collection element is written only when non-empty; reading treats its absence as
			// no locations.
			if (this.suppressionLocations.Count > 0)
			{
				writer.WriteEnumerable(this.SuppressionLocations, SuppressedLocationsCollectionElementName, (xmlWriter, location) => ((LocationSerializer)location).WriteXml(xmlWriter));
			}
		}

		#endregion

		#region Equality

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var other = obj as PartSuppressions;
			return other != null && this.Equals(other);
		}

		/// <inheritdoc />
		public bool Equals(PartSuppressions other)
		{
			if (other == null)
			{
				return false;
			}

			// SequenceEqual is order sensitive, which works because both sides are sorted sets.
			return other.SuppressNull == this.SuppressNull
				   && other.SuppressRounding == this.SuppressRounding
				   && other.SuppressZero == this.SuppressZero
				   && other.SuppressionLocations.SequenceEqual(this.SuppressionLocations);
		}

		/// <summary>
		/// Compares two objects of type PartSuppressions in the order they are passed in.
		/// </summary>
		/// <param name="left">first object to compare</param>
		/// <param name="right">second object to compare</param>
		/// <returns>True if both the objects are equal, false otherwise.</returns>
		public static bool operator ==(PartSuppressions left, PartSuppressions right)
		{
			return left?.Equals(right) ?? right is null;
		}

		/// <summary>
		/// Compares two objects of type PartSuppressions in the order they are passed in.
		/// </summary>
		/// <param name="left">first object to compare</param>
		/// <param name="right">second object to compare</param>
		/// <returns>True if both the objects are not equal, false otherwise.</returns>
		public static bool operator !=(PartSuppressions left, PartSuppressions right)
		{
			return !(left == right);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Locations are left out of the hash; equal objects still hash alike since equal flags
			// give equal hashes.
			return GeneralUtility.CombineHashCodes(this.SuppressNull, this.SuppressRounding, this.SuppressZero);
		}

		#endregion

		#region DeepClone implementation

		/// <inheritdoc />
		public PartSuppressions DeepClone()
		{
			var clone = new PartSuppressions
			{
				SuppressNull = this.SuppressNull,
				SuppressZero = this.SuppressZero,
				SuppressRounding = this.SuppressRounding
			};
			// Locations are cloned so the copy shares no location instances with the original.
			clone.AddSuppressionLocations(this.suppressionLocations.Select(l => l.DeepClone()));
			return clone;
		}

		#endregion
	}
}
