using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	/// <summary>
	/// Strongly-typed interface for getting and setting custom document property values.
	/// </summary>
	internal class WorkbookPropertiesClient : ICustomPropertiesClient
	{
		private const int WorkbookInaccessibleError = -2147221080;
		private const int ExcelBusyError = -2146777998;
		private const int CallRejectedError = -2147417846;

		/// <summary>
		/// Held as dynamic so that every property access and call is late-bound through the COM
		/// object at run time.
		/// </summary>
		private readonly dynamic customDocumentProperties;

		/// <summary>
		/// Initializes an instance of the <see cref="WorkbookPropertiesClient"/> class.
		/// </summary>
		/// <param name="customDocumentProperties">The target <see cref="Microsoft.Office.Core.DocumentProperties"/> object.</param>
		public WorkbookPropertiesClient(object customDocumentProperties)
		{
			this.customDocumentProperties = customDocumentProperties
				?? throw new ArgumentNullException(nameof(customDocumentProperties));
		}

		/// <summary>
		/// Gets the value of a property with the specified name.
		/// </summary>
		/// <typeparam name="T">
		/// The data type of the property; <c>T</c> must be supported by a type converter
		/// <see cref="TypeConverter"/> and allow conversion to and from <see cref="string"/>.
		/// </typeparam>
		/// <param name="propertyName">The name of a property.</param>
		/// <returns>The value of a property.</returns>
		public T GetValue<T>(string propertyName)
		{
			// The converter lookup runs before the property lookup, so an unsupported T fails even
			// when the property is absent.
			var typeConverter = TypeDescriptor.GetConverter(typeof(T));
			if (typeConverter == null)
			{
                throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
			}

			var item = GetProperty(propertyName);
			if (item != null)
			{
				try
				{
                    // Values are always stored as invariant strings, so reading back uses the
                    // invariant parse to match SetValue on any machine culture.
                    return (T)typeConverter.ConvertFromInvariantString(item.Value);
				}
				catch (FormatException ex)
				{
                    // Only a FormatException is swallowed; the caller then gets default(T), the
                    // same result as a missing property.
                    Logger.LogException(ex, "Error converting workbook property '" + propertyName + "' of type " + typeof(T));
				}
			}

			return default;
		}

		/// <summary>
		/// Sets or removes the value of a property with the specified name.
		/// </summary>
		/// <typeparam name="T">
		/// The data type of the property; <c>T</c> must be supported by a type converter
		/// <see cref="TypeConverter"/> and allow conversion to and from <see cref="string"/>.
		/// </typeparam>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="value">The new value of the property.</param>
		public void SetValue<T>(string propertyName, T value)
		{
			var typeConverter = TypeDescriptor.GetConverter(typeof(T));
			if (typeConverter == null)
			{
                throw new NotSupportedException(FormattableString.Invariant($"Type, {typeof(T)} is not supported."));
			}

			// A null item means either no such property or an inaccessible or busy workbook; in
			// both cases a new property is added.
			var item = GetProperty(propertyName);
			if (item == null)
			{
				// Every value is stored as a string property, whatever T is, and the converter
				// turns it back into T on read.
				customDocumentProperties.Add(propertyName, false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, typeConverter.ConvertToInvariantString(value));
			}
			else
			{
				item.Value = typeConverter.ConvertToInvariantString(value);
			}
		}

		/// <summary>
		/// Removes a property with the specified name.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		public void RemoveProperty(string propertyName)
		{
			dynamic item = GetProperty(propertyName);
			// Nothing happens when the property is missing or the workbook could not be read.
			item?.Delete();
		}

		private dynamic GetProperty(string propertyName)
		{
			try
			{
				// An empty collection returns before the enumeration is started.
				if (customDocumentProperties.Count == 0)
				{
					return null;
				}

				foreach (dynamic customDocumentProperty in customDocumentProperties)
				{
                    // Names are matched ordinally and case-sensitively, and the first match wins
                    // if several share a name.
                    if (customDocumentProperty.Name.Equals(propertyName, StringComparison.Ordinal))
					{
						return customDocumentProperty;
					}
				}
			}
			catch (COMException e) when (e.ErrorCode == WorkbookInaccessibleError)
			{
				//this error means that we can't open CustomDocumentProperties at this point of time
				Logger.WriteVerbose("Cannot get CustomDocumentProperty \"{0}\". The Workbook is inaccessible.{1}{2}", propertyName, Environment.NewLine, e.ToString());
			}
			catch (COMException e) when (e.ErrorCode == ExcelBusyError ||
							             e.ErrorCode == CallRejectedError)
			{
				//this can happen for actions like Save As or Insert File
				Logger.WriteVerbose("Cannot get CustomDocumentProperty \"{0}\". The Excel application is busy.{1}{2}", propertyName, Environment.NewLine, e.ToString());
			}

			return null;
		}
	}
}
