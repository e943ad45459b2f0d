/*
 * Holds the per-user update state (check and failure dates, offered version and release date,
 * postponement) and turns it into bytes with BinaryFormatter for the update client to store.
 * Reading back uses a binder that maps only this struct's and Version's type names. Any other type
 * named in the data throws SerializationException, and a result of another type throws
 * InvalidDataException. Equality looks only at Version and AvailableUpdateReleaseDate, so two
 * records for the same offer are equal whatever their check dates.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Windows
{
	[Serializable]
	public struct UpdateCheckInfo : IEquatable<UpdateCheckInfo>
	{
		public Version Version { get; internal set; }
		public DateTime LastCheckDate { get; internal set; }
		public DateTime FailedCheckDate { get; internal set; }
		public DateTime AvailableUpdateReleaseDate { get; internal set; }
		public DateTime DatePostponed { get; internal set; }
		public bool HasBeenPostponed { get; internal set; }

		public byte[] ToByteArray()
		{
			var binaryFormatter = new BinaryFormatter();

			using (var memoryStream = new MemoryStream())
			{
				binaryFormatter.Serialize(memoryStream, this);

				return memoryStream.ToArray();
			}
		}

		public static UpdateCheckInfo FromByteArray(byte[] data)
		{
			// Null or empty input is rejected with ArgumentException before anything is
			// deserialized.
			if (data.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(data));
			}

			var binaryFormatter = new BinaryFormatter();
			binaryFormatter.Binder = new CheckDataBinder();

			using (var memoryStream = new MemoryStream(data))
			{
				var result = binaryFormatter.Deserialize(memoryStream);

				if (!(result is UpdateCheckInfo))
				{
					throw new InvalidDataException("The provided data does not represent an UpdateCheckInfo object.");
				}

				return (UpdateCheckInfo)result;
			}
		}

		public override bool Equals(object obj)
		{
			if (!(obj is UpdateCheckInfo))
			{
				return false;
			}

			return this.Equals((UpdateCheckInfo)obj);
		}

		public bool Equals(UpdateCheckInfo other)
		{
			return this.Version == other.Version && this.AvailableUpdateReleaseDate == other.AvailableUpdateReleaseDate;
		}

		public override int GetHashCode()
		{
			return GeneralUtility.CombineHashCodes(this.Version, this.AvailableUpdateReleaseDate);
		}

		public static bool operator ==(UpdateCheckInfo first, UpdateCheckInfo second)
		{
			return first.Equals(second);
		}

		public static bool operator !=(UpdateCheckInfo first, UpdateCheckInfo second)
		{
			return !first.Equals(second);
		}

		/// <summary>
		/// Version 0.0 with MinValue dates; DatePostponed and the check dates default to MinValue
		/// and HasBeenPostponed to false.
		/// </summary>
		public readonly static UpdateCheckInfo Empty = new UpdateCheckInfo() { AvailableUpdateReleaseDate = DateTime.MinValue, Version = new Version(0, 0) };

		sealed class CheckDataBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// The assembly name is ignored; only the full type name decides.
				if (typeName == typeof(UpdateCheckInfo).FullName)
				{
					return typeof(UpdateCheckInfo);
				}

				if (typeName == typeof(Version).FullName)
				{
					return typeof(Version);
				}

				throw new SerializationException("Unexpected type in the update check data: " + typeName);
			}
		}
	}
}
