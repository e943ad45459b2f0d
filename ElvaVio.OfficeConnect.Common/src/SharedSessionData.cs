/*
 * Keeps three flags and the active task pane in a small named memory-mapped block, so every
 * component in the current process that opens the block reads and writes the same values through a
 * lazily created singleton. Values are located by field name inside the SharedInfo layout and
 * copied in or out through a fresh view on each access. Setting ActiveTaskPane,
 * NotifySheetTypeChanged and NotifyLogout raise only this instance's InternalNotification event,
 * while RaiseNotificationEvent maps a NotificationType to the matching specific event. Dispose
 * closes this instance's map handle.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace ElvaVio.OfficeConnect.Common
{
	public sealed class SharedSessionData : IDisposable
	{
		private const string MapName = "fcbef46a-094e-4270-9bb2-02fd1cc12d65 ";
		
		private static readonly Lazy<SharedSessionData> instance = new Lazy<SharedSessionData>(() => new SharedSessionData());
		private readonly MemoryMappedFile mapped = null;
		private readonly int dataSize;
		private bool disposed;

		/// <summary>
		/// Occurs when excel add-in internal data needs to be updated in another add-in.
		/// </summary>
		public event EventHandler<InternalNotificationEventArgs> InternalNotification = (s, e) => { };

		/// <summary>
		/// Occurs when sheet type for the active window in excel is changed in another add-in.
		/// </summary>
		public event EventHandler SheetTypeChanged = (s, e) => { };

		/// <summary>
		/// Occurs when active task pane is changed in another add-in.
		/// </summary>
		public event EventHandler ActiveTaskPaneChanged = (s, e) => { };

		/// <summary>
		/// Occurs when the user is logged out in another plugin.
		/// </summary>
		public event EventHandler LoggedOut = (s, e) => { };

		public TaskPaneType ActiveTaskPane
		{
			get => ReadValue<TaskPaneType>(nameof(SharedInfo.TaskPaneType));
			set
			{
				WriteValue(nameof(SharedInfo.TaskPaneType), value);
				NotifyActiveTaskPaneChanged();
			}
		}

		public bool IsReportingLoaded
		{
			get => ReadValue<bool>(nameof(SharedInfo.IsReportingLoaded));
			set => WriteValue(nameof(SharedInfo.IsReportingLoaded), value);
		}

		public bool IsPlanningLoaded
		{
			get => ReadValue<bool>(nameof(SharedInfo.IsPlanningLoaded));
			set
			{
				if (disposed) return;

				WriteValue(nameof(SharedInfo.IsPlanningLoaded), value);
			}
		}

		public bool SuppressReportingFileOpenErrors
		{
			get => ReadValue<bool>(nameof(SharedInfo.SuppressReportingFileOpenErrors));
			set
			{
				if (disposed) return;

				WriteValue(nameof(SharedInfo.SuppressReportingFileOpenErrors), value);
			}
		}

		public static SharedSessionData Instance => instance.Value;

		/// <summary>
		/// Defines the layout of the shared block. Fields are found by name through
		/// Marshal.OffsetOf, so renaming one needs its nameof in the matching property to follow,
		/// and reordering fields shifts the offsets that other users of the same map read.
		/// </summary>
		private struct SharedInfo
		{
			public bool IsReportingLoaded;
			public bool IsPlanningLoaded;
			public bool SuppressReportingFileOpenErrors;
			public TaskPaneType TaskPaneType;
		}

		private SharedSessionData()
		{
			dataSize = Marshal.SizeOf(typeof(SharedInfo));
			int currentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
			// The process id is appended, so each process gets its own block. CreateOrOpen creates
			// the map for the first caller and opens the existing one for later callers.
			mapped = MemoryMappedFile.CreateOrOpen(MapName + currentProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture), dataSize);

			// Each construction writes Reporting into the shared block, even when the map already
			// existed, and raises InternalNotification before any subscriber can be attached.
			ActiveTaskPane = TaskPaneType.Reporting;
		}

		public void NotifySheetTypeChanged()
		{
			RaiseInternalNotification(NotificationType.SheetTypeChanged);
		}

		public void NotifyLogout()
		{
			RaiseInternalNotification(NotificationType.LoggedOut);
		}

		public void RaiseNotificationEvent(NotificationType notificationType)
		{
			// The events start with empty handlers, so they can be invoked without a null check; a
			// type without a case raises nothing.
			switch (notificationType)
			{
				case NotificationType.SheetTypeChanged:
					SheetTypeChanged(this, EventArgs.Empty);
					break;
				case NotificationType.ActiveTaskPaneChanged:
					ActiveTaskPaneChanged(this, EventArgs.Empty);
					break;
				case NotificationType.LoggedOut:
					LoggedOut(this, EventArgs.Empty);
					break;
			}
		}

		/// <summary>
		/// Dispose open handles, i.e call this when the process that created an instance of this class closes.
		/// </summary>
		public void Dispose()
		{
			// Repeated calls do nothing, so disposing twice is harmless.
			if (disposed)
				return;

			mapped?.Dispose();

			disposed = true;
		}

		private void NotifyActiveTaskPaneChanged()
		{
			RaiseInternalNotification(NotificationType.ActiveTaskPaneChanged);
		}

		private void RaiseInternalNotification(NotificationType type)
		{
			InternalNotification(this, new InternalNotificationEventArgs(type));
		}

		private T ReadValue<T>(string fieldName) where T : struct
		{
			// Each access opens and disposes its own view over the whole block.
			using (MemoryMappedViewAccessor accessor = mapped.CreateViewAccessor(0, dataSize))
			{
				accessor.Read(Marshal.OffsetOf(typeof(SharedInfo), fieldName).ToInt64(), out T value);
				return value;
			}
		}

		private void WriteValue<T>(string fieldName, T value) where T : struct
		{
			using (MemoryMappedViewAccessor accessor = mapped.CreateViewAccessor(0, dataSize))
			{
				accessor.Write(Marshal.OffsetOf(typeof(SharedInfo), fieldName).ToInt64(), ref value);
			}
		}
	}
}
