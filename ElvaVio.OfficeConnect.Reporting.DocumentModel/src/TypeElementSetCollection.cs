using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	/// <summary>
	/// Collection of TypeElementSets
	/// </summary>
	internal class TypeElementSetCollection : System.Collections.ObjectModel.KeyedCollection<ReportElementType, TypeElementSet>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TypeElementSetCollection" /> class.
		/// </summary>
		public TypeElementSetCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypeElementSetCollection" /> class.
		/// </summary>
		/// <param name="comparer">The comparer.</param>
		public TypeElementSetCollection(IEqualityComparer<ReportElementType> comparer) : base(comparer)
		{
		}

		/// <summary>
		/// Gets the key.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>The key.</returns>
		/// <exception cref="ArgumentNullException">item</exception>
		protected override ReportElementType GetKeyForItem(TypeElementSet item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			return item.ElementType;
		}

		/// <summary>
		/// Gets the <typeparamref cref="TypeElementSet" /> for the key specified.
		/// </summary>
		/// <param name="key">The key of the element to get.</param>
		/// <param name="item">The item.</param>
		/// <returns>The elements for the key specified.</returns>
		public bool TryGetItem(ReportElementType key, out TypeElementSet item)
		{
			// An empty collection holds no item.
			if (this.Count == 0)
			{
				item = default(TypeElementSet);
				return false;
			}

			// Dictionaries are optimized for larger collections, so if we have a dictionary use it.
			if (this.Dictionary != null)
			{
				return this.Dictionary.TryGetValue(key, out item);
			}

			// Default to linear search.
			item = this.Items.FirstOrDefault(i => this.Comparer.Equals(key, this.GetKeyForItem(i)));
			return item != null;
		}
	}
}
