/*
 * Wraps a live Excel interop application for the reporting layer. It hands out workbook,
 * worksheet, progress, clipboard and dialog clients, and runs actions with screen updates
 * suppressed, under a wait cursor, or on the dispatcher captured at construction. Two pieces of
 * state persist between calls: suppression location clients per workbook identity, which live
 * until CleanUp or Dispose, and a per-book cache of worksheet clients keyed by sheet id.
 * EnableReportingSheetCaching fills that cache, GetWorksheetClient reads it and falls back to a
 * scan, and DisableReportingSheetCaching drops it. The public copy and move overloads validate
 * their arguments and then funnel into CopyMoveSheets, which chooses one of three CopyMove paths
 * and reports where each sheet ended up.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;
using Application = Microsoft.Office.Interop.Excel.Application;
using XlMousePointer = Microsoft.Office.Interop.Excel.XlMousePointer;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	public sealed partial class ApplicationClient : ISpreadsheetApplicationClient, IApplicationClient<ISpreadsheetRibbonClient, IWorkbookClient>, IDisposable
	{
		/// <summary>
		/// Passed to every ExcelApplicationWindow this class creates, both in the constructor and
		/// when the window is recreated after being destroyed.
		/// </summary>
		private const int ExcelApplicationWindowId = 100;

		/// <summary>
		/// Captured from the constructing thread, and ExecuteOnUIThread marshals onto it, so the
		/// instance must be built on the thread that should run those calls.
		/// </summary>
		private readonly Dispatcher dispatcher;
		private readonly Application application;
		/// <summary>
		/// Filled on demand by GetSuppressionLocationClient and emptied by both CleanUp overloads;
		/// it is a plain Dictionary with no locking.
		/// </summary>
		private readonly Dictionary<Identity, SuppressionLocationsClient> suppressionLocationClients;
		/// <summary>
		/// Maps book name to sheet id to worksheet client; only the outer map is concurrent, and
		/// each inner dictionary is a plain Dictionary.
		/// </summary>
		private readonly ConcurrentDictionary<string, Dictionary<Guid, IWorksheetClient>> reportSheetClientsCache;

		public bool HasActiveWorkbook
		{
			get { return (application.ActiveWorkbook != null); }
		}

		public ISpreadsheetRibbonClient RibbonClient
		{
			get;
		}

		public ICellExplorerClient CellExplorerClient
		{
			// Each read builds a new instance; nothing is kept between reads.
			get { return new CellExplorerClient(); }
		}

		public IRepeatingReportClient RepeatingReportClient
		{
			// A new instance on every read, sharing this object's DialogClient.
			get { return new RepeatingReportClient(this.DialogClient); }
		}

		public ILocationProvider LocationProvider
		{
			get;
		}
		public IDialogClient DialogClient
		{
			get;
		}

		public ApplicationClient(Application application, ISpreadsheetRibbonClient ribbonClient)
		{
			// Dispatcher.CurrentDispatcher creates a dispatcher for the calling thread if it has
			// none yet.
			this.dispatcher = Dispatcher.CurrentDispatcher;
			this.suppressionLocationClients = new Dictionary<Identity, SuppressionLocationsClient>();
			this.reportSheetClientsCache = new ConcurrentDictionary<string, Dictionary<Guid, IWorksheetClient>>();

			this.DialogClient = new DialogClient();

			this.application = application ?? throw new ArgumentNullException("application");
			this.RibbonClient = ribbonClient ?? throw new ArgumentNullException("ribbonClient");
			this.LocationProvider = new LocationProvider(this.application);

			// The Destroyed handler swaps in a fresh window with the same id, so one window object
			// stays attached for the life of this client.
			applicationWindow = new ExcelApplicationWindow(this.application, ExcelApplicationWindowId);
			applicationWindow.Destroyed += ApplicationWindowDestroyed;
		}

		public IWorkbookClient GetActiveWorkbookClient()
		{
			var workbook = application.ActiveWorkbook;
			// Returns a new wrapper on every call, or null when Excel has no active workbook.
			return workbook != null ? new WorkbookClient(workbook) : null;
		}

		public IEnumerable<IWorkbookClient> GetAllOpenContainerClients()
		{
			// Lazy iterator: each enumeration walks the live Workbooks collection, so callers such
			// as HasWorkbook and Any stop wrapping at the first match.
			foreach (Microsoft.Office.Interop.Excel.Workbook w in application.Workbooks)
			{
				yield return new WorkbookClient(w);
			}
		}

		public bool HasWorkbook(string fullName)
		{
			// Ordinal comparison, so the case must match; CopyMoveSheets, by contrast, compares
			// book names ignoring case.
			return GetAllOpenContainerClients().Any(c => c.FullName.Equals(fullName, StringComparison.Ordinal));
		}

		public void ExecuteWithoutScreenUpdates(Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			application.ExecuteWithoutScreenUpdates(action);
		}

		public TResult ExecuteOnUIThread<TResult>(Func<TResult> func)
		{
			if (func == null)
			{
				throw new ArgumentNullException("func");
			}

			// Dispatcher.Invoke blocks until func has run on the dispatcher thread and returns its
			// result; if the caller is already on that thread, func runs inline.
			return dispatcher.Invoke(func);
		}

		public bool TryExecute(Action action)
		{
			return application.TryExecute(action);
		}

		public async Task TryExecute(Action action, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string waitMessage)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			// Chooses the screen-update-suppressing variant; ConfigureAwait(false) means the code
			// after the await does not return to the caller's synchronization context.
			if (suppressScreenUpdates)
			{
				await application.TryExecuteWithoutScreenUpdates(action, timeout, progressProvider, waitMessage)
					.ConfigureAwait(false);
				return;
			}

			await application.TryExecute(action, timeout, progressProvider, waitMessage)
				.ConfigureAwait(false);
		}

		public IWorkbookClient GetContainerClient(Guid documentId)
		{
			// SingleOrDefault throws if two open workbooks report the same document id, and a null
			// result becomes an InvalidOperationException, so this never returns null.
			return GetAllOpenContainerClients().SingleOrDefault(c => documentId.Equals(c.GetDocumentId())) ??
				   throw new InvalidOperationException("No workbook client exists for the given document id: " + documentId);
		}

		public IWorkbookClient GetContainerClient(string fullName)
		{
			// fullName must not be null, because its Equals is the call that performs the match.
			return GetAllOpenContainerClients().SingleOrDefault(c => fullName.Equals(c.FullName, StringComparison.Ordinal)) ??
				   throw new InvalidOperationException("No workbook client exists for the given name: {0}" + fullName);
		}

		public IWorkbookClient GetContainerClient(Identity containerIdentity)
		{
			return GetAllOpenContainerClients().SingleOrDefault(c => containerIdentity.Equals(c.Identity)) ??
				   throw new InvalidOperationException("No workbook client exists for the given identity: {0}" + containerIdentity);
		}

		public IProgressClient GetProgressClient(bool isModal, CancellationTokenSource cancellationTokenSource)
		{
			return new ProgressClient(isModal, cancellationTokenSource);
		}

		public void CleanUp(Identity workbookIdentity)
		{
			if (workbookIdentity == null)
			{
				throw new ArgumentNullException("workbookIdentity");
			}

			// The entry is removed before the client is disposed, so the map never hands out a
			// disposed client; an unknown identity is a no-op.
			if (suppressionLocationClients.TryGetValue(workbookIdentity, out var suppressionLocationClient))
			{
				suppressionLocationClients.Remove(workbookIdentity);
				suppressionLocationClient.Dispose();
			}
		}

		public ISelectionManager CreateLocationStateManager()
		{
			return new ApplicationSelectionManager(application);
		}

		public ISuppressionLocationsClient GetSuppressionLocationClient(Identity identity)
		{
			if (identity == null)
			{
				throw new ArgumentNullException("identity");
			}

			// Get-or-create: repeated calls with the same identity return the same instance until
			// a CleanUp overload removes it.
			if (!suppressionLocationClients.TryGetValue(identity, out SuppressionLocationsClient suppressionLocationClient))
			{
				suppressionLocationClient = new SuppressionLocationsClient();
				suppressionLocationClients.Add(identity, suppressionLocationClient);
				return suppressionLocationClient;
			}

			return suppressionLocationClient;
		}

		public IClipboardClient<CopyDefinitionInfo> CreateClipboardClient()
		{
			return new ClipboardClient();
		}

		public void CleanUp()
		{
			// Disposes every client and then empties the map, so later
			// GetSuppressionLocationClient calls build fresh clients.
			foreach (SuppressionLocationsClient c in suppressionLocationClients.Values) { c.Dispose(); }
			suppressionLocationClients.Clear();
		}

		public void Dispose()
		{
			// Clears the suppression clients first and then releases the window; the sheet cache
			// is not touched.
			CleanUp();
			applicationWindow.Dispose();
		}

		private void OnSheetChange(object Sh, Microsoft.Office.Interop.Excel.Range Target)
		{
			// Calls StopDragDrop and then asks Excel to undo, reverting the sheet change that
			// raised this handler.
			StopDragDrop();
			application.Undo();
		}

		public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets)
		{
			// A null target book sends CopyMoveSheets down the parameterless Copy path, so the
			// sheets go into a new workbook.
			return CopyMoveSheets(bookName, sheets, null, true);
		}

		public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName)
		{
			if (string.IsNullOrEmpty(targetBookName))
			{
				throw new ArgumentException("Value can't be null or empty.", "targetBookName");
			}
			// moveToEnd places the copies after the last visible sheet of the target book instead
			// of before or after a named sheet.
			return CopyMoveSheets(bookName, sheets, targetBookName, true, moveToEnd: true);
		}

		public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string beforeSheetName)
		{
			if (string.IsNullOrEmpty(targetBookName)) { throw new ArgumentException("Value can't be null or empty.", "targetBookName"); }
			if (string.IsNullOrEmpty(beforeSheetName)) { throw new ArgumentException("Value can't be null or empty.", "beforeSheetName"); }

			// The before-sheet name is passed as the target sheet with copyAfter left false, which
			// inserts the copies before it.
			return CopyMoveSheets(bookName, sheets, targetBookName, true, beforeSheetName);
		}

		public CopyMoveSheetResult CopySheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string targetSheetName, bool copyAfter)
		{
			if (string.IsNullOrEmpty(targetBookName)) { throw new ArgumentException("The target book name cannot be null or empty.", "targetBookName"); }
			if (string.IsNullOrEmpty(targetSheetName)) { throw new ArgumentException("The target sheet name cannot be null or empty.", "targetSheetName"); }

			return CopyMoveSheets(bookName, sheets, targetBookName, true, targetSheetName, copyAfter);
		}

		public CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets)
		{
			return CopyMoveSheets(bookName, sheets, null, false);
		}

		public CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName)
		{
			if (string.IsNullOrEmpty(targetBookName))
			{
				throw new ArgumentException("Value can't be null or empty.", "targetBookName");
			}
			return CopyMoveSheets(bookName, sheets, targetBookName, false, moveToEnd: true);
		}

		public CopyMoveSheetResult MoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, string beforeSheetName)
		{
			if (string.IsNullOrEmpty(targetBookName)) { throw new ArgumentException("Value can't be null or empty.", "targetBookName"); }
			if (string.IsNullOrEmpty(beforeSheetName)) { throw new ArgumentException("Value can't be null or empty.", "beforeSheetName"); }

			return CopyMoveSheets(bookName, sheets, targetBookName, false, beforeSheetName);
		}
		public void ExecuteAsBusy(Action action)
		{
			if (action == null) { throw new ArgumentNullException("action"); }

			// The cursor that was showing before is saved and restored in finally, so it comes
			// back even if the action throws.
			const XlMousePointer busy = XlMousePointer.xlWait;
			XlMousePointer original = application.Cursor;
			try
			{
				application.Cursor = busy;
				action.Invoke();
			}
			finally
			{
				application.Cursor = original;
			}
		}

		public void EnableReportingSheetCaching(string bookName, IEnumerable<Guid> sheetIds)
		{
			// A null list is treated as empty. With an empty id set the existing cache is still
			// cleared, and the loop stops on the first sheet because 0 == 0. Duplicate ids
			// collapse in the HashSet.
			if (sheetIds == null) { sheetIds = new HashSet<Guid>(); }
			var idsSet = new HashSet<Guid>(sheetIds);

			Microsoft.Office.Interop.Excel.Workbook workbook = application.GetWorkbook(bookName);
			// An unknown book returns early and leaves any existing cache for that name untouched.
			if (workbook == null) { return; }

			// An existing entry is reused and cleared, so clients from an earlier call do not
			// survive.
			if (!reportSheetClientsCache.TryGetValue(bookName, out Dictionary<Guid, IWorksheetClient> cache))
			{
				cache = new Dictionary<Guid, IWorksheetClient>();
				reportSheetClientsCache.TryAdd(bookName, cache);
			}
			else
			{
				cache.Clear();
			}

			IEnumerable<WorksheetClient> wsClients = workbook.Sheets.OfType<Microsoft.Office.Interop.Excel.Worksheet>().Select(s => new WorksheetClient(s));
			foreach (WorksheetClient wsClient in wsClients)
			{
				var sheetId = wsClient.GetSheetId();
				if (idsSet.Contains(sheetId)) { cache[sheetId] = wsClient; }
				// Stops scanning once every requested id has been found. For example, ids {A, B}
				// end the loop as soon as the count reaches 2. Ids that are absent from the book
				// keep the counts apart, so the whole book is walked.
				if (idsSet.Count == cache.Count) { break; }
			}
		}

		public IEnumerable<Guid> EnableReportingSheetCaching(string bookName, IEnumerable<string> sheetNames)
		{
			var set = new HashSet<Guid>();
			Microsoft.Office.Interop.Excel.Workbook workbook = application.GetWorkbook(bookName);
			if (workbook == null) { return set; }

			if (!reportSheetClientsCache.TryGetValue(bookName, out Dictionary<Guid, IWorksheetClient> cache))
			{
				cache = new Dictionary<Guid, IWorksheetClient>();
				reportSheetClientsCache.TryAdd(bookName, cache);
			}
			else
			{
				cache.Clear();
			}

			// With no names, every worksheet is considered; otherwise each named worksheet is
			// looked up in the order given.
			IEnumerable<IWorksheetClient> sheets = sheetNames.IsNullOrEmpty()
				? workbook.Worksheets.Cast<Microsoft.Office.Interop.Excel.Worksheet>().Select(s => new WorksheetClient(s))
				: sheetNames.Select(s => new WorksheetClient(workbook.Worksheets[s]));

			foreach (IWorksheetClient sheet in sheets)
			{
				Guid id = sheet.GetSheetId();
				// Sheets without an id (Guid.Empty) and protected sheets are neither cached nor
				// returned, so the returned set lists exactly the ids now cached.
				if (id != Guid.Empty && !sheet.IsProtected)
				{
					cache[id] = sheet;
					set.Add(id);
				}
			}

			return set;
		}

		public void DisableReportingSheetCaching(string bookName)
		{
			// Only drops the book's entry; the cached clients are not disposed.
			reportSheetClientsCache.TryRemove(bookName, out Dictionary<Guid, IWorksheetClient> cache);
		}

		public IWorksheetClient GetWorksheetClient(string bookName, Guid sheetId)
		{
			IWorksheetClient client = null;
			// Cache first. On a miss, whether no entry for the book or no entry for the id, the
			// worksheets are scanned for a matching reporting sheet key. A scan hit is not added
			// to the cache, and null is returned when nothing matches.
			if (reportSheetClientsCache.TryGetValue(bookName, out Dictionary<Guid, IWorksheetClient> cache))
			{
				cache.TryGetValue(sheetId, out client);
			}

			if (client == null)
			{
				Microsoft.Office.Interop.Excel.Workbook workbook = application.GetWorkbook(bookName);
				Microsoft.Office.Interop.Excel.Worksheet worksheet = workbook.Sheets.OfType<Microsoft.Office.Interop.Excel.Worksheet>()
					.FirstOrDefault(s => s.GetReportingSheetKey() == sheetId);
				if (worksheet != null) { client = new WorksheetClient(worksheet); }
			}

			return client;
		}

		private void ApplicationWindowDestroyed(object sender, EventArgs e)
		{
			// Unhooks the old window before disposing it, then creates and hooks a replacement
			// with the same id, so the handler keeps covering each new window.
			applicationWindow.Destroyed -= ApplicationWindowDestroyed;
			applicationWindow.Dispose();

			applicationWindow = new ExcelApplicationWindow(application, ExcelApplicationWindowId);
			applicationWindow.Destroyed += ApplicationWindowDestroyed;
		}

		private CopyMoveSheetResult CopyMoveSheets(string bookName, IEnumerable<SheetInfo> sheets, string targetBookName, bool copy, string targetSheetName = null, bool copyAfterTarget = false, bool moveToEnd = false)
		{
			if (string.IsNullOrEmpty(bookName))
			{
				throw new ArgumentException("Value can't be null or empty.", "bookName");
			}

			// sheets must contain at least one entry, and every entry needs a sheet name; the
			// first empty name aborts before Excel is touched.
			if (sheets.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", "sheets");
			}

			var sheetList = new List<SheetInfo>();
			var msg = new StringBuilder();
			// Copies the sequence into a list so it is enumerated once; the list order later pairs
			// inputs with resulting sheets, and the names go into the log.
			foreach (SheetInfo s in sheets)
			{
				if (string.IsNullOrEmpty(s.SheetName))
				{
					throw new ArgumentException("Sheet name can't be null or empty.", "sheets");
				}

				msg.AppendLine(s.SheetName);
				sheetList.Add(s);
			}

			Logger.WriteInformation("{0} sheets: {1}\r\nSource book: {2}\r\nTarget book: {3}\r\nTarget sheet: {4}\r\n{0} after: {5}\r\nMove to end: {6}",
				copy ? "Copying" : "Moving", msg.ToString(), bookName, targetBookName, targetSheetName, copyAfterTarget, moveToEnd);

			// Only the file-name part is used, so bookName may be a full path as long as the book
			// is open under that file name.
			Microsoft.Office.Interop.Excel.Workbook workbook = application.Workbooks[Path.GetFileName(bookName)];
			// Indexing Worksheets with an array of names yields one Sheets collection, so every
			// sheet is copied or moved in a single Excel operation.
			dynamic sourceWorksheets = workbook.Worksheets[sheetList.Select(s => s.SheetName).ToArray()];

			Microsoft.Office.Interop.Excel.Workbook targetWorkbook = null;
			// The same book (compared ignoring case) reuses the source workbook; a null or empty
			// target name leaves targetWorkbook null.
			if (bookName.Equals(targetBookName, StringComparison.OrdinalIgnoreCase))
			{
				targetWorkbook = workbook;
			}
			else if (!string.IsNullOrEmpty(targetBookName))
			{
				targetWorkbook = application.Workbooks[Path.GetFileName(targetBookName)];
			}

			// A target sheet is resolved only when a name is given and the target book was found.
			dynamic targetSheet = string.IsNullOrEmpty(targetSheetName) ? null : targetWorkbook?.Sheets[targetSheetName];
			// A named target sheet wins; otherwise moveToEnd with a known book appends after its
			// last visible sheet; otherwise the parameterless path below is used.
			if (targetSheet != null)
			{
				return CopyMove(sourceWorksheets, targetSheet, sheetList, targetWorkbook, copy, copyAfterTarget);
			}

			if (moveToEnd && targetWorkbook != null)
			{
				return CopyMove(sourceWorksheets, sheetList, targetWorkbook, copy);
			}

			return CopyMove(sourceWorksheets, sheetList, copy);
		}

		/// <summary>
		/// Dispatches to Excel's Copy or Move with After or Before set to the target sheet.
		/// </summary>
		private static void CopyMove(Microsoft.Office.Interop.Excel.Sheets sourceWorksheets, dynamic targetWorksheet, bool copy, bool afterTarget)
		{
			if (copy)
			{
				if (afterTarget)
				{
					sourceWorksheets.Copy(After: targetWorksheet);
					return;
				}

				sourceWorksheets.Copy(Before: targetWorksheet);
				return;
			}

			if (afterTarget)
			{
				sourceWorksheets.Move(After: targetWorksheet);
				return;
			}

			sourceWorksheets.Move(Before: targetWorksheet);
		}

		private static CopyMoveSheetResult CopyMove(Microsoft.Office.Interop.Excel.Sheets sourceWorksheets, dynamic targetWorksheet, IList<SheetInfo> sheetList, Microsoft.Office.Interop.Excel.Workbook targetWorkbook,
			bool copy, bool afterTarget)
		{
			var sheetResultList = new List<CopyMoveSheetResultEntry>();
			CopyMove(sourceWorksheets, targetWorksheet, copy, afterTarget);

			// The target's index is read after the operation, so it reflects any shift that the
			// insertion caused.
			int targetWorksheetIndex = targetWorksheet.Index;
			int firstResultingSheetIndex;
			int lastResultingSheetIndex;
			// Hidden sheets directly after the target are counted past before the new block
			// starts. Example: target at 3, hidden sheet at 4, two copies give results at 5 and 6.
			if (afterTarget)
			{
				{
					dynamic next = targetWorksheet.Next;
					while (next != null && next.Visible != Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible)
					{
						targetWorksheetIndex++;
						next = next.Next;
					}
				}

				firstResultingSheetIndex = targetWorksheetIndex + 1;
				lastResultingSheetIndex = targetWorksheetIndex + sheetList.Count;
			}
			else
			{
				// Sheets inserted before the target push its index up by their count. Example:
				// target now at 6 with two sheets gives results at 4 and 5.
				firstResultingSheetIndex = targetWorksheetIndex - sheetList.Count;
				lastResultingSheetIndex = targetWorksheetIndex - 1;
			}

			var msg = new StringBuilder();
			for (int i = firstResultingSheetIndex; i <= lastResultingSheetIndex; i++)
			{
				dynamic resultingSheet = targetWorkbook.Worksheets[i];
				// Results are paired by position, so the i-th resulting sheet is matched with the
				// i-th input sheet.
				var original = sheetList[i - firstResultingSheetIndex];
				int newSheetIndex = resultingSheet.Index;
				string newSheetName = resultingSheet.Name;
				msg.AppendLine(string.Format(CultureInfo.InvariantCulture, "Original sheet: '{0}', New sheet index: {1}, New sheet name: '{2}'", original.SheetName, newSheetIndex, newSheetName));
				sheetResultList.Add(new CopyMoveSheetResultEntry(original, new SheetInfo(newSheetIndex, newSheetName)));
			}

			string targetBookName = targetWorkbook.Name;
			Logger.WriteInformation("Copy/Move result:\r\nTarget book name: {0}\r\n{1}", targetBookName, msg.ToString());
			return new CopyMoveSheetResult(targetBookName, sheetResultList);
		}

		private static CopyMoveSheetResult CopyMove(Microsoft.Office.Interop.Excel.Sheets sourceWorksheets, IList<SheetInfo> sheetList, Microsoft.Office.Interop.Excel.Workbook targetWorkbook, bool copy)
		{
			var sheetResultList = new List<CopyMoveSheetResultEntry>();
			(dynamic lastVisibleSheet, int targetWorksheetIndex) = GetLastVisibleSheet(targetWorkbook);
			if (copy)
			{
				sourceWorksheets.Copy(After: lastVisibleSheet);
				// Copies start right after the last visible sheet. Example: last visible at 4
				// gives the first copy at 5.
				targetWorksheetIndex++;
			}
			else
			{
				bool sameBook = ((Microsoft.Office.Interop.Excel.Workbook)sourceWorksheets.Parent).Name == targetWorkbook.Name;
				sourceWorksheets.Move(After: lastVisibleSheet);
				// For a move within one book, the last visible sheet's index drops by the number of moved sheets
				// that stood before it, and the moved block ends at the old index. Example: index
				// 4 with two sheets gives results read from 3 and 4. From another book, the
				// moved sheets start right after the last visible sheet, as for a copy.
				targetWorksheetIndex = sameBook ? targetWorksheetIndex - sheetList.Count + 1 : targetWorksheetIndex + 1;
			}
			
			var msg = new StringBuilder();
			for (int i = 0; i < sheetList.Count; i++)
			{
				dynamic resultingSheet = targetWorkbook.Sheets[targetWorksheetIndex + i];
				var original = sheetList[i];
				int newSheetIndex = resultingSheet.Index;
				string newSheetName = resultingSheet.Name;
				msg.AppendLine(string.Format(CultureInfo.InvariantCulture, "Original sheet: '{0}', New sheet index: {1}, New sheet name: '{2}'", original.SheetName, newSheetIndex, newSheetName));
				sheetResultList.Add(new CopyMoveSheetResultEntry(original, new SheetInfo(newSheetIndex, newSheetName)));
			}

			string targetBookName = targetWorkbook.Name;
			Logger.WriteInformation("Copy/Move result:\r\nTarget book name: {0}\r\n{1}", targetBookName, msg.ToString());
			return new CopyMoveSheetResult(targetBookName, sheetResultList);
		}

		private CopyMoveSheetResult CopyMove(Microsoft.Office.Interop.Excel.Sheets sourceWorksheets, IList<SheetInfo> sheetList, bool copy)
		{
			if (copy)
			{
				// Without Before or After, Excel creates a new workbook holding the copied or
				// moved sheets.
				sourceWorksheets.Copy();
			}
			else
			{
				sourceWorksheets.Move();
			}

			var copyMoveResults = new List<CopyMoveSheetResultEntry>();
			var msg = new StringBuilder();
			foreach (SheetInfo s in sheetList)
			{
				// Each input is paired with itself, so the index and name recorded are the source
				// values rather than ones read back from the new book.
				copyMoveResults.Add(new CopyMoveSheetResultEntry(s, s));
				msg.AppendLine(string.Format(CultureInfo.InvariantCulture, "Original sheet: '{0}', New sheet index: {1}, New sheet name: '{2}'", s.SheetName, s.SheetIndex, s.SheetName));
			}

			// The new workbook is taken to be the last entry in the Workbooks collection.
			string targetBookName = application.Workbooks[application.Workbooks.Count].Name;
			Logger.WriteInformation("Copy/Move result:\r\nTarget book name: {0}\r\n{1}", targetBookName, msg.ToString());
			return new CopyMoveSheetResult(targetBookName, copyMoveResults);
		}

		private static (dynamic newTargetSheet, int newTargetSheetIndex) GetLastVisibleSheet(Microsoft.Office.Interop.Excel.Workbook book)
		{
			dynamic lastVisibleWorksheet = null;
			int visibleWorksheetIndex = 0;

			// Walks every sheet, not only worksheets, and keeps the highest Index among the
			// visible ones, whatever the enumeration order.
			foreach (dynamic sheet in book.Sheets)
			{
				if (sheet.Visible == Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible)
				{
					int index = sheet.Index;
					if (visibleWorksheetIndex < index)
					{
						visibleWorksheetIndex = index;
						lastVisibleWorksheet = sheet;
					}
				}
			}

			return (lastVisibleWorksheet, visibleWorksheetIndex);
		}
	}
}
