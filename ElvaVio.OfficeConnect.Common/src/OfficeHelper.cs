/*
 * Finds out which Office applications are installed and which Office version the host process is,
 * and registers or removes VSTO add-ins in the current user's Office registry. While the type
 * initializes, a fixed table of per-application properties is turned into ApplicationInfo records.
 * Each record takes its executable path from the shell's file association for the application's
 * document ProgID, and its version and bitness from that executable's file. The query methods then
 * read these cached records. The registration methods write or delete one add-in's sub-key under
 * the application's Addins key in HKEY_CURRENT_USER.
 */
using ElvaVio.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace ElvaVio.OfficeConnect.Common
{
	public static class OfficeHelper
	{
		public static OfficeVersion ExecutableVersion { get; } = GetExecutableVersionInternal();

		private const string OfficeRegistryRoot = @"SOFTWARE\Microsoft\Office";
		private const string AddInKeyName = "Addins";
		/// <summary>
		/// Carries the hive name because Registry.GetValue needs a full path, unlike
		/// OfficeRegistryRoot, which is opened relative to Registry.CurrentUser.
		/// </summary>
		private const string OfficeKeyName = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office";
		private const string LoadBehaviorEntry = "LoadBehavior";

		/// <summary>
		/// Row order must match the OfficeAppType values, because every lookup indexes both this
		/// table and the info array by the enum value cast to int.
		/// </summary>
		private static readonly OfficeApplicationProperties[] appProperties = new OfficeApplicationProperties[]
		{
			new OfficeApplicationProperties("Microsoft Excel", "Excel", "Excel.Sheet", "excel.exe", "AI.OfficeConnect.ExcelDesigner"),
			new OfficeApplicationProperties("Microsoft Word", "Word", "Word.Document", "winword.exe", "Briterel.Crossfire.WordDesigner"),
			new OfficeApplicationProperties("Microsoft PowerPoint", "PowerPoint", "PowerPoint.Show", "powerpnt.exe", "Briterel.Crossfire.PowerPointDesigner"),
		};
		/// <summary>
		/// Must stay declared after appProperties, because static initializers run in text order
		/// and GetOfficeProductInfo reads that table.
		/// </summary>
		private static ApplicationInfo[] officeProductInfo = GetOfficeProductInfo();


		public static ApplicationInfo GetApplicationInfo(OfficeAppType type)
		{
			return officeProductInfo[(int)type];
		}

		public static bool IsApplicationInstalled(OfficeAppType type)
		{
			// Version is set only when an executable was found through the file association and
			// its file version was read.
			return officeProductInfo[(int)type].Version != null;
		}


		public static OfficeVersion GetApplicationVersion(OfficeAppType type)
		{
			var product = officeProductInfo[(int)type];
			if (product == null)
				return OfficeVersion.NotInstalled;

			if (product.Version == null)
				return OfficeVersion.NotInstalled;

			return GetOfficeVersion(product.Version);
		}

		public static bool IsToolsForOfficeRuntimeInstalled()
		{
			const string keyPath32 = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4";
			const string keyPath32Retail = keyPath32 + "R";
			const string keyPath64 = @"SOFTWARE\WOW6432Node\Microsoft\VSTO Runtime Setup\v4";
			const string keyPath64Retail = keyPath64 + "R";
			// A 64-bit process looks under WOW6432Node and a 32-bit process under the plain path;
			// in both cases the key with the R suffix is tried first, and either key existing is
			// enough.
			string[] paths = Environment.Is64BitProcess
				? new string[] { keyPath64Retail, keyPath64 }
				: new string[] { keyPath32Retail, keyPath32 };

			foreach (string path in paths)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
				{
					if (key != null)
						return true;
				}
			}

			return false;
		}


		public static void RegisterAddIn(OfficeAppType appType, Assembly addInAssembly, string displayName, string description, AddInLoadBehavior loadBehavior)
		{
			if (addInAssembly == null)
				throw new ArgumentNullException("addInAssembly");

			string assemblyName = addInAssembly.GetName().Name;
			string manifest = Path.ChangeExtension(addInAssembly.CodeBase, ".vsto|vstolocal");

			RegisterAddIn(appType, assemblyName, displayName, description, loadBehavior, manifest);
		}

		public static void RegisterAddIn(OfficeAppType appType, string addInName, string displayName, string description, AddInLoadBehavior loadBehavior, string manifestPath)
		{
			if (string.IsNullOrEmpty(addInName))
				throw new ArgumentException("Value can't be null or empty.", "addInName");

			if (string.IsNullOrEmpty(displayName))
				throw new ArgumentException("Value can't be null or empty.", "displayName");

			if (string.IsNullOrEmpty(description))
				throw new ArgumentException("Value can't be null or empty.", "description");

			if (string.IsNullOrEmpty(manifestPath))
				throw new ArgumentException("Value can't be null or empty.", "manifestPath");

			if (addInName.IndexOf(' ') >= 0)
				throw new ArgumentException("Value can't contain spaces.");
			Logger.WriteVerbose("Setting up add-in sub-key in user Office registry...");

			var officeAppInfo = GetApplicationInfo(appType);
			// CreateSubKey opens keys that exist and creates missing ones, so registering again
			// just overwrites the four values; for Excel the path is
			// SOFTWARE\Microsoft\Office\Excel\Addins\<name> under HKEY_CURRENT_USER.
			using (RegistryKey officeRootKey = Registry.CurrentUser.CreateSubKey(Path.Combine(OfficeRegistryRoot, officeAppInfo.Identifier)))
			using (RegistryKey addInKey = officeRootKey.CreateSubKey(AddInKeyName))
			using (RegistryKey appKey = addInKey.CreateSubKey(addInName))
			{
				appKey.SetValue("FriendlyName", displayName, RegistryValueKind.String);
				appKey.SetValue("Description", description, RegistryValueKind.String);
				// Stored as a DWORD holding the enum's integer value.
				appKey.SetValue(LoadBehaviorEntry, (int)loadBehavior, RegistryValueKind.DWord);
				appKey.SetValue("Manifest", manifestPath, RegistryValueKind.String);
			}
		}

		public static void UnregisterAddIn(OfficeAppType appType, Assembly addInAssembly)
		{
			if (addInAssembly == null)
				throw new ArgumentNullException("addInAssembly");

			string assemblyName = addInAssembly.GetName().Name;
			UnregisterAddIn(appType, assemblyName);
		}

		public static void UnregisterAddIn(OfficeAppType appType, string addInName)
		{
			if (string.IsNullOrEmpty(addInName))
				throw new ArgumentException("Value can't be null or empty.", "addInName");

			if (addInName.IndexOf(' ') >= 0)
				throw new ArgumentException("Value can't contain spaces.");
			Logger.WriteVerbose("Removing add-in sub-key from user's Office registry...");

			var officeAppInfo = GetApplicationInfo(appType);
			using (RegistryKey officeRootKey = Registry.CurrentUser.OpenSubKey(Path.Combine(OfficeRegistryRoot, officeAppInfo.Identifier)))
			{
				// A missing application key or Addins key means nothing is registered, so removal
				// ends quietly.
				if (officeRootKey == null)
					return;

				// Opened writable because deleting a sub-key needs write access to its parent.
				// DeleteSubKey with false ignores an absent add-in, but it throws if the add-in
				// key has sub-keys of its own.
				using (RegistryKey addInKey = officeRootKey.OpenSubKey(AddInKeyName, true))
				{
					if (addInKey == null)
						return;

					addInKey.DeleteSubKey(addInName, false);
				}
			}
		}

		public static bool IsAddInSetToLoadOnStartup(OfficeAppType appType)
		{
			try
			{
				string addinKeyPath = GetFullAddinRegistryKey(appType);

				// Registry.GetValue gives null for a missing key and the null default for a
				// missing value, and Convert.ToInt32 turns null into 0, so an unregistered add-in
				// compares 0 against AutomaticLoadAtStartup.
				object loadValue = Registry.GetValue(addinKeyPath, LoadBehaviorEntry, null);
				return Convert.ToInt32(loadValue, CultureInfo.InvariantCulture) == (int)AddInLoadBehavior.AutomaticLoadAtStartup;
			}
			catch (InvalidCastException)
			{
				// A stored value of an unconvertible kind, such as binary data, a non-numeric
				// string or a number beyond Int32, counts as not loading at startup.
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		private static string GetFullAddinRegistryKey(OfficeAppType appType)
		{
			// Gives a path such as
			// HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\Word\Addins\<RegistryKeyName>, taking
			// the key name from the table rather than from an assembly.
			return Path.Combine(OfficeKeyName,
								appProperties[(int)appType].Identifier,
								AddInKeyName,
								appProperties[(int)appType].RegistryKeyName);
		}

		private static ApplicationInfo[] InitializeOfficeProducts()
		{
			var values = Enum.GetValues(typeof(OfficeAppType));
			var officeProducts = new List<ApplicationInfo>(values.Length);
			// Enum.GetValues lists values in ascending order, so list positions match the enum
			// values only while those run 0, 1, 2 without gaps.
			foreach (OfficeAppType type in values)
			{
				officeProducts.Add(new ApplicationInfo {
					Name = appProperties[(int)type].Name,
					Identifier = appProperties[(int)type].Identifier,
					DefaultProgId = appProperties[(int)type].DocumentProgId,
					ExecutableName = appProperties[(int)type].ExecutableName
				});
			}

			return officeProducts.ToArray();
		}

		/// <summary>
		/// Runs once during type initialization, so the location, version and bitness are read a
		/// single time per process.
		/// </summary>
		private static ApplicationInfo[] GetOfficeProductInfo()
		{
			var officeProducts = InitializeOfficeProducts();
			foreach (ApplicationInfo product in officeProducts)
			{
				SetProductInformation(product);
			}

			return officeProducts;
		}

		private static void SetProductInformation(ApplicationInfo info)
		{
			// Version and Is64Bit stay unset when no executable is associated with the ProgID, and
			// that is what marks the application as not installed.
			info.Location = GetExecutableLocation(info.DefaultProgId);
			if (!string.IsNullOrEmpty(info.Location))
			{
				System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(info.Location);
				info.Version = new Version(fileInfo.FileVersion);
				info.Is64Bit = IsExecutable64Bit(info.Location);
			}
		}

		private static OfficeVersion GetExecutableVersionInternal()
		{
			System.Diagnostics.FileVersionInfo fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
			// Under Mono the main module is the runtime, which has no file version; the program it
			// runs is the first command-line argument.
			if (fileVersion.FileVersion == null)
			{
				fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Environment.GetCommandLineArgs()[0]);
			}

			// For example, a host file version of 14.0.7000.0 maps to Office2010.
			return GetOfficeVersion(new Version(fileVersion.FileVersion));
		}

		private static OfficeVersion GetOfficeVersion(Version version)
		{
			switch (version.Major)
			{
				case 11: return OfficeVersion.Office2003;
				case 12: return OfficeVersion.Office2007;
				case 14: return OfficeVersion.Office2010;
				case 15: return OfficeVersion.Office2013;
				// A major at or below 15 without its own case, such as 13 or 10, gives
				// NotInstalled; any major from 16 up gives LaterVersion.
				default: return version.Major > 15 ? OfficeVersion.LaterVersion : OfficeVersion.NotInstalled;
			}
		}

		private static string GetExecutableLocation(string progId)
		{
			if (!string.IsNullOrEmpty(progId))
			{
				// The first call passes no buffer, so pcchOut receives the needed length and
				// S_FALSE comes back; the second call fills a buffer of that size and returns
				// S_OK.
				uint pcchOut = 0;
				uint result;
				try
				{
					result = NativeMethods.AssocQueryString(0u, AssociationString.Executable, progId, null, null, ref pcchOut);
				}
				catch (DllNotFoundException)
				{
					// Without the Windows shell no file association can be looked up.
					return null;
				}
				if (result == NativeMethods.S_FALSE && pcchOut > 0)
				{
					StringBuilder pszOut = new StringBuilder((int)pcchOut);
					if (NativeMethods.AssocQueryString(0u, AssociationString.Executable, progId, null, pszOut, ref pcchOut) == NativeMethods.S_OK)
					{
						return pszOut.ToString();
					}
				}
			}

			return null;
		}

		private static bool IsExecutable64Bit(string filePath)
		{
			// Only the first 4096 bytes are read, so the NT headers found through e_lfanew must
			// lie within them or Marshal.Copy throws.
			byte[] headersBuffer = new byte[4096];
			TargetPlatform machine = TargetPlatform.Unknown;

			using (FileStream stream = File.OpenRead(filePath))
			{
				stream.Read(headersBuffer, 0, 4096);
				stream.Flush();
			}

			//get the DOS header
			IMAGE_DOS_HEADER dosHeader;
			// Each header is copied into unmanaged memory and marshaled into its struct, and the
			// memory is freed in finally even when marshaling fails.
			var dosHeaderPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IMAGE_DOS_HEADER)));
			try
			{
				Marshal.Copy(headersBuffer, 0, dosHeaderPtr, Marshal.SizeOf(typeof(IMAGE_DOS_HEADER)));
				dosHeader = (IMAGE_DOS_HEADER)Marshal.PtrToStructure(dosHeaderPtr, typeof(IMAGE_DOS_HEADER));
			}
			finally
			{
				Marshal.FreeHGlobal(dosHeaderPtr);
			}

			//get the NT headers
			var ntHeadersPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IMAGE_NT_HEADERS32)));
			try
			{
				// e_lfanew is the file offset of the NT headers. The 32-bit layout is enough here
				// because Machine sits in the file header, which comes before the optional header
				// whose layout differs between 32-bit and 64-bit images.
				Marshal.Copy(headersBuffer, dosHeader.e_lfanew, ntHeadersPtr, Marshal.SizeOf(typeof(IMAGE_NT_HEADERS32)));
				var ntHeaders = (IMAGE_NT_HEADERS32)Marshal.PtrToStructure(ntHeadersPtr, typeof(IMAGE_NT_HEADERS32));
				machine = (TargetPlatform)ntHeaders.FileHeader.Machine;
			}
			finally
			{
				Marshal.FreeHGlobal(ntHeadersPtr);
			}

			// x64 and Itanium images count as 64-bit; any other machine type, such as x86, does
			// not.
			return machine == TargetPlatform.X64 || machine == TargetPlatform.Itanium;
		}


		/// <summary>
		/// RegistryKeyName is the Addins sub-key that IsAddInSetToLoadOnStartup checks; the other
		/// values feed the ApplicationInfo records.
		/// </summary>
		private struct OfficeApplicationProperties
		{
			public string Name { get; set; }
			public string Identifier { get; set; }
			public string DocumentProgId { get; set; }
			public string ExecutableName { get; set; }
			public string RegistryKeyName { get; set; }

			/// <summary>
			/// The this() call zero-initializes the struct so its auto-properties can be assigned
			/// in the constructor body.
			/// </summary>
			public OfficeApplicationProperties(string name, string identifier, string progId, string executable, string registryKeyName)
				: this()
			{
				Name = name;
				Identifier = identifier;
				DocumentProgId = progId;
				ExecutableName = executable;
				RegistryKeyName = registryKeyName;
			}
		}
	}
}
