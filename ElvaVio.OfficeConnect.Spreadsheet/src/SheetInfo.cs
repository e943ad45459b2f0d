using System;
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
	/// <summary>
	/// Stores information which uniquely identifies a SheetLocation and a user-visible SheetName.  
	/// A sheet name is only set when a SheetLocation is constructed from a SheetLocationInfo instance.  
	/// 
	/// This struct is meant to be used in place-of a SheetLocation which may
	/// help improve performance in a case where you need to retrieve many
	/// sheet idenifiers, but do not need their full-graph.
	/// </summary>
	[DebuggerDisplay("Sheet {SheetKey},{SheetIndex},{SheetName}")]
	public struct SheetInfo : IComparable, IComparable<SheetInfo>, IEquatable<SheetInfo>
	{
		/// <summary>
		/// Default value: Guid.Empty key, index 0 and a null name.
		/// </summary>
		public static readonly SheetInfo Empty;

		#region Properties
		/// <summary>
		/// Goes through Equals, so SheetName is ignored: new SheetInfo(0, "Sheet1") counts as empty
		/// because its key is Guid.Empty and its index is 0.
		/// </summary>
		public bool IsEmpty { get { return this == Empty; }}
		public Guid SheetKey { get; }
		public int SheetIndex { get; }
		public string SheetName { get; }

		#endregion

		#region Constructors

		public SheetInfo(Guid sheetKey) : this(sheetKey, 0) {}

		public SheetInfo(int sheetIndex) : this(Guid.Empty, sheetIndex) {}
		
		public SheetInfo(int sheetIndex, string sheetName) : this(Guid.Empty, sheetIndex, sheetName) {}

		public SheetInfo(Guid sheetKey, int sheetIndex) : this(sheetKey, sheetIndex, null) {} 

		public SheetInfo(Guid sheetKey, string sheetName) : this(sheetKey, 0, sheetName) {} 

		public SheetInfo(Guid sheetKey, int sheetIndex, string sheetName)
		{
			SheetKey = sheetKey;
			SheetIndex = sheetIndex;
			SheetName = sheetName;
		}
		#endregion Constructors

		#region Public Interface Methods

		#region IComparable/IComparable<SheetInfo>/IEquatable<SheetInfo> Implementation
		public int CompareTo(object obj)
		{
			if (!(obj is SheetInfo))
			{
				// Null also lands here, since it is not a SheetInfo.
				throw new ArgumentException("Value must be a SheetInfo", "obj");
			}

			return CompareTo((SheetInfo)obj);
		}

		/// <summary>
		/// Compares two SheetInfo instances.  Sheet index is the primary index (note, sheet indices themselves may not be unique)
		/// 
		/// </summary>
		public int CompareTo(SheetInfo other)
		{
			// Orders by index alone, so two sheets with different keys and the same index compare
			// as 0 while Equals returns false.
			return SheetIndex.CompareTo(other.SheetIndex);
		}

		public bool Equals(SheetInfo other)
		{
			// SheetName takes no part in equality; instances that differ only by name are equal.
			return SheetKey.Equals(other.SheetKey) &&
						 SheetIndex == other.SheetIndex;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is SheetInfo)) { return false;}

			return Equals((SheetInfo)obj);
		}

		/// <summary>
		/// Hashes the same two fields Equals uses, so equal values always get equal hash codes.
		/// </summary>
		public override int GetHashCode() { return ElvaVio.Common.GeneralUtility.CombineHashCodes(SheetKey, SheetIndex); }

		public static bool operator ==(SheetInfo left, SheetInfo right) { return left.Equals(right); }

		public static bool operator !=(SheetInfo left, SheetInfo right) { return !left.Equals(right);	}

		public static bool operator <(SheetInfo left, SheetInfo right) { return (left.CompareTo(right) < 0);}

		public static bool operator <=(SheetInfo left, SheetInfo right) { return (left.CompareTo(right) <= 0);}

		public static bool operator >(SheetInfo left, SheetInfo right) { return (left.CompareTo(right) > 0);}

		public static bool operator >=(SheetInfo left, SheetInfo right) { return (left.CompareTo(right) >= 0);}
		#endregion // IComparable<SheetInfo>/IEquatable<SheetInfo> Implementation

		#endregion // Public Interface Methods
	}
}
