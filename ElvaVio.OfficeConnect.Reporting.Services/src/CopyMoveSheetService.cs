/*
 * Copies or moves sheets between spreadsheet workbooks and keeps the reporting document model in
 * step with the sheets. The public Copy and Move overloads pass a copy flag to one of three
 * private CopyMove variants: into a new workbook, into a named workbook, or before a given sheet.
 * Each variant runs the spreadsheet operation inside ExecuteWithoutScreenUpdates. It then runs a
 * CopyMoveSheetAction that maps the original model sheets to the new sheet names, or, for a move
 * within one book, raises a SheetGenerationCompleted change instead. A target workbook without a
 * document gets one built from the source's report definition and bound to the source's data
 * instance. CanCopy and CanMove check a planned operation by comparing instance identities
 * resolved through GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
  public class CopyMoveSheetService: ICopyMoveSheetService
  {
    /// <summary>
    /// Gives access to data sessions and the session's current data instance. It is used to bind a
    /// new document to a data instance and to resolve instances for comparison.
    /// </summary>
    private readonly ApplicationSession applicationSession;
    private readonly ISpreadsheetApplicationClient applicationClient;
    private readonly ILocationManager locationManager;
    /// <summary>
    /// Maps workbook clients to reporting documents. GetOrCreateDocument relies on GetDocument
    /// returning null for a workbook that has no document yet.
    /// </summary>
    private readonly DocumentManager documentManager;

    /// <summary>
    /// All four dependencies are required, and a null argument throws ArgumentNullException naming
    /// that parameter.
    /// </summary>
    public CopyMoveSheetService(ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient, ILocationManager locationManager, DocumentManager documentManager)
    {
      this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
      this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
      this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
      this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
    }

    /// <inheritdoc/>
    public void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo)
    {
      // With no target given, the sheets go to a workbook the spreadsheet creates. The true
      // argument selects copy, and the Move overloads pass false.
      this.CopyMove(sourceSheetInfo, true);
    }

    /// <inheritdoc/>
    public void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo)
    {
      this.CopyMove(sourceSheetInfo, targetBookInfo, true);
    }

    /// <inheritdoc/>
    public void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo)
    {
      this.CopyMove(sourceSheetInfo, beforeSheetInfo, true);
    }

    /// <inheritdoc/>
    public CanCopyMoveResult CanCopy(BookLocationInfo bookInfo, BookLocationInfo targetBookInfo)
    {
      if (bookInfo == null)
      {
        throw new ArgumentNullException(nameof(bookInfo));
      }

      // Only the source workbook must have a reporting document. The target may lack one, because
      // the copy creates it through GetOrCreateDocument.
      var document = this.documentManager.GetDocument(this.applicationClient.GetContainerClient(bookInfo.BookName));
      if (document == null)
      {
        throw new InvalidOperationException("Copy/Move is only allowed from a reporting document.");
      }

      // A null targetBookInfo is still compared, because GetInstance resolves it to the session's
      // current instance.
      if (this.RequiresInstanceConvert(bookInfo, targetBookInfo))
      {
        return CanCopyMoveResult.InstanceConvert;
      }

      return CanCopyMoveResult.Allowed;
    }

    /// <inheritdoc/>
    public void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo)
    {
      this.CopyMove(sourceSheetInfo, false);
    }

    /// <inheritdoc/>
    public void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo)
    {
      this.CopyMove(sourceSheetInfo, targetBookInfo, false);
    }

    /// <inheritdoc/>
    public void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo)
    {
      this.CopyMove(sourceSheetInfo, beforeSheetInfo, false);
    }

    /// <inheritdoc/>
    public CanCopyMoveResult CanMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo)
    {
      // Only the first entry's book is read, so all entries are treated as coming from that book.
      if (sourceSheetInfo.IsNullOrEmpty())
      {
        throw new ArgumentException("Value can't be null or empty.");
      }

      var sourceBookInfo = sourceSheetInfo.First().BookLocationInfo;

      // A move within the same book is allowed at once, and the names are compared
      // case-insensitively. A null target makes Equals(null) false, so a move to a new workbook
      // goes on to the checks below.
      if (sourceBookInfo.BookName.Equals(targetBookInfo?.BookName, StringComparison.OrdinalIgnoreCase))
      {
        return CanCopyMoveResult.Allowed;
      }

      var visibleSheets = this.applicationClient.GetContainerClient(sourceBookInfo.BookName).AllVisibleSheetNames;
      // Moving every visible sheet out would leave the source with none visible. The names are
      // compared as sets, so order and repeats in the selection make no difference: visible {A, B}
      // with selection {B, A, A} gives MovingAllSheetsNotAllowed.
      if (new HashSet<string>(visibleSheets).SetEquals(sourceSheetInfo.Select(s => s.SheetInfo.SheetName)))
      {
        return CanCopyMoveResult.MovingAllSheetsNotAllowed;
      }

      // Otherwise a move must pass the same checks as a copy: the source needs a reporting
      // document, and a different target instance requires conversion.
      return this.CanCopy(sourceBookInfo, targetBookInfo);
    }

    private void CopyMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, bool isCopy)
    {
      if (sourceSheetInfo.IsNullOrEmpty())
      {
        throw new ArgumentException("Value can't be null or empty.", nameof(sourceSheetInfo));
      }

      // The same GUID is passed to both the start and the completion timing event, which pairs
      // them.
      var operationId = Guid.NewGuid().ToString();
      TimingEventSource.Log.EventStarted(EventType.CopySheet, operationId);

      var sourceBookInfo = sourceSheetInfo.First().BookLocationInfo;
      var sourceBookName = sourceBookInfo.BookName;
      // The source document; GetSheet on it later turns each original sheet key into its model
      // sheet.
      var document = this.documentManager.GetDocument(this.applicationClient.GetContainerClient(sourceBookName));
      IWorkbookClient newWorkbookClient = null;
      Document newDocument = null;

      this.applicationClient.ExecuteWithoutScreenUpdates(() =>
      {
        // make sure the copy/move is done before making the new sheet active. The calls below will invisibly activate the copied sheets
        // to do the copying so we need to be careful to make sure we re-activate the first one before continuing
        CopyMoveSheetResult result;
        // With no new workbook yet, the sheets are copied or moved without a target name, so the
        // spreadsheet creates a workbook and returns its name in result.TargetBookName.
        if (newWorkbookClient == null)
        {
          result = isCopy
            ? this.applicationClient.CopySheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo))
            : this.applicationClient.MoveSheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo));
          newWorkbookClient = this.applicationClient.GetContainerClient(result.TargetBookName);

          (newDocument, _) = this.GetOrCreateDocument(newWorkbookClient, document, this.GetInstance(sourceBookInfo));
          // The new document takes the created workbook's name; the else branch passes this name
          // as the explicit target.
          newDocument.Name = result.TargetBookName;
        }
        else
        {
          result = isCopy
            ? this.applicationClient.CopySheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo), newDocument.Name)
            : this.applicationClient.MoveSheets(sourceBookName, sourceSheetInfo.Select(s => s.SheetInfo), newDocument.Name);
        }

        // Pairs each source model sheet, found by its original sheet key, with its new sheet name.
        // Select is deferred, so the GetSheet lookups run only when the sequence is enumerated.
        var copyMoveSheetInfo = result.SheetResults.Select(r => new CopyMoveSheetInfo(document.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));
        // The target book info is null, so the target instance identity falls back to the
        // session's current instance. The sheets are not marked dirty.
        this.ExecuteCopyMoveAction(document, copyMoveSheetInfo, newDocument, sourceBookInfo, null, isCopy, markSheetsAsDirty: false);
      });

      // switch to the book and sheet that were copied to
      this.applicationClient.GetContainerClient(sourceBookName).Activate();
      newWorkbookClient.Activate();

      TimingEventSource.Log.EventCompleted(EventType.CopySheet, operationId);
    }

    private void CopyMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo, bool isCopy)
    {
      if (sourceSheetInfo.IsNullOrEmpty())
      {
        throw new ArgumentException("Value can't be null or empty.", nameof(sourceSheetInfo));
      }

      if (targetBookInfo == null)
      {
        throw new ArgumentNullException(nameof(targetBookInfo));
      }

      var operationId = Guid.NewGuid().ToString();
      TimingEventSource.Log.EventStarted(EventType.CopySheet, operationId);

      var sourceBookInfo = sourceSheetInfo.First().BookLocationInfo;
      var sourceBookName = sourceBookInfo.BookName;
      var sourceBookClient = this.applicationClient.GetContainerClient(sourceBookName);
      var sourceDocument = this.documentManager.GetDocument(sourceBookClient);

      var markTargetAsDirty = false;
      var toDifferentBook = false;
      Document targetDocument;
      IWorkbookClient targetBookClient;

      // is it from/to the same book, or a different one?
      if (sourceBookName.Equals(targetBookInfo.BookName, StringComparison.Ordinal))
      {
        // This same-book check is ordinal and so case-sensitive, unlike the case-insensitive check
        // in CanMove. On a match the source and target share both client and document.
        targetBookClient = sourceBookClient;
        targetDocument = sourceDocument;
      }
      else
      {
        toDifferentBook = true;
        // A different book may have no reporting document, in which case GetOrCreateDocument
        // creates one from the source. Its existing flag becomes markTargetAsDirty, so copied
        // sheets are marked dirty only in a document that was already there.
        targetBookClient = this.applicationClient.GetContainerClient(targetBookInfo.BookName);
        (targetDocument, markTargetAsDirty) = this.GetOrCreateDocument(targetBookClient, sourceDocument, this.GetInstance(sourceBookInfo));
      }

      this.applicationClient.ExecuteWithoutScreenUpdates(() =>
      {
        // this call also changes active sheet to the new workbook. We're ignoring that because we activate the first sheet back below (in domodification)
        var result = isCopy
          ? this.applicationClient.CopySheets(
        sourceBookName,
        sourceSheetInfo.Select(s => s.SheetInfo),
        targetBookInfo.BookName)
          : this.applicationClient.MoveSheets(
            sourceBookName,
            sourceSheetInfo.Select(s => s.SheetInfo),
            targetBookInfo.BookName);

        // A move within the same book only reorders sheets, so no sheet mapping is built. Copies,
        // and moves to another book, run the CopyMoveSheetAction.
        if (isCopy || toDifferentBook)
        {
          var copyMoveSheetInfo = result.SheetResults.Select(r => new CopyMoveSheetInfo(sourceDocument.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));
          this.ExecuteCopyMoveAction(sourceDocument, copyMoveSheetInfo, targetDocument, sourceBookInfo, targetBookInfo, isCopy, markTargetAsDirty);
        }
        else
        {
          // this will save the changes of moving sheets within the same book
          this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(sourceDocument, DocumentChangeType.SheetGenerationCompleted));
        }
      });

      // Reactivation happens only when two books were involved. The target is activated last, so
      // it stays in front.
      if (toDifferentBook)
      {
        // Switch to the original workbook and sheet that was selected
        sourceBookClient.Activate();
        targetBookClient.Activate();
      }

      TimingEventSource.Log.EventCompleted(EventType.CopySheet, operationId);
    }

    private void CopyMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo, bool isCopy)
    {
      if (sourceSheetInfo.IsNullOrEmpty())
      {
        throw new ArgumentException("Value can't be null or empty.", nameof(sourceSheetInfo));
      }

      if (beforeSheetInfo == null)
      {
        throw new ArgumentNullException(nameof(beforeSheetInfo));
      }

      var operationId = Guid.NewGuid().ToString();
      TimingEventSource.Log.EventStarted(EventType.CopySheet, operationId);

      var sourceBookInfo = sourceSheetInfo.First().BookLocationInfo;
      var sourceBookName = sourceBookInfo.BookName;
      var sourceBookClient = this.applicationClient.GetContainerClient(sourceBookName);
      var sourceDocument = this.documentManager.GetDocument(sourceBookClient);

      // The destination book is the one that holds the sheet the new sheets are inserted before.
      var targetBookName = beforeSheetInfo.BookLocationInfo.BookName;

      var markTargetAsDirty = false;
      var toDifferentBook = false;
      Document targetDocument;
      IWorkbookClient targetBookClient;

      // is it from/to the same book, or a different one?
      if (sourceBookName.Equals(targetBookName, StringComparison.Ordinal))
      {
        // Same book: the operation reuses the source client and document, so no document lookup or
        // creation is needed.
        targetBookClient = sourceBookClient;
        targetDocument = sourceDocument;
      }
      else
      {
        toDifferentBook = true;
        targetBookClient = this.applicationClient.GetContainerClient(targetBookName);
        (targetDocument, markTargetAsDirty) = this.GetOrCreateDocument(targetBookClient, sourceDocument, this.GetInstance(sourceBookInfo));
      }

      this.applicationClient.ExecuteWithoutScreenUpdates(() =>
      {
        // this call also changes active sheet to the new workbook. We're ignoring that because we activate the first sheet back below (in domodification)
        var result = isCopy
          ? this.applicationClient.CopySheets(
        sourceBookName,
        sourceSheetInfo.Select(s => s.SheetInfo),
        targetBookName,
        beforeSheetInfo.SheetInfo.SheetName)
          : this.applicationClient.MoveSheets(
            sourceBookName,
            sourceSheetInfo.Select(s => s.SheetInfo),
            targetBookName,
            beforeSheetInfo.SheetInfo.SheetName);

        // Same rule as the book-target variant: only a move within one book skips the action.
        if (isCopy || toDifferentBook)
        {
          var copyMoveSheetInfo = result.SheetResults.Select(r => new CopyMoveSheetInfo(sourceDocument.GetSheet(r.OriginalSheet.SheetKey), r.NewSheet.SheetName));
          // The before-sheet's book is passed as the target book info, so the target instance
          // identity is read from that workbook.
          this.ExecuteCopyMoveAction(sourceDocument, copyMoveSheetInfo, targetDocument, sourceBookInfo, beforeSheetInfo.BookLocationInfo, isCopy, markTargetAsDirty);
        }
        else
        {
          // this will save the changes of moving sheets within the same book
          this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(sourceDocument, DocumentChangeType.SheetGenerationCompleted));
        }
      });

      if (toDifferentBook)
      {
        // Switch to the original workbook and sheet that was selected
        sourceBookClient.Activate();
        targetBookClient.Activate();
      }

      TimingEventSource.Log.EventCompleted(EventType.CopySheet, operationId);
    }

    /// <summary>
    /// Returns the workbook's document together with whether it already existed. basedOn is read
    /// only when a new document has to be made, and if it has no ReportDocumentDefinition the call
    /// throws InvalidOperationException.
    /// </summary>
    private (Document document, bool existing) GetOrCreateDocument(IWorkbookClient workbookClient, Document basedOn, DataInstance targetInstance)
    {
      // check if it already exists
      var document = this.documentManager.GetDocument(workbookClient);

      var existing = true;
      if (document == null)
      {
        // doesn't exist so create it
        var documentDefinition = basedOn.GetDefinition<ReportDocumentDefinition>() ?? throw new InvalidOperationException("The based on document should have a report document definition.");

        document = this.documentManager.GetOrCreateDocument(workbookClient);
        // The source definition is deep-cloned without its groups, so the new document does not
        // share definition objects with the source.
        document.AddDefinition<IDocumentDefinition>(documentDefinition.DeepCloneWithoutGroups());

        // Binds the new workbook's data session to targetInstance, so the new book works against
        // the same data instance as its source.
        this.applicationSession.GetDataSession(workbookClient.Identity).DataInstance = targetInstance;
        // Raises DefinitionAdded only after the definition and instance are both in place.
        this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(document, DocumentChangeType.DefinitionAdded));
        existing = false;
      }

      return (document, existing);
    }

    private void ExecuteCopyMoveAction(Document sourceDocument, IEnumerable<CopyMoveSheetInfo> copyMoveSheetInfo, Document targetDocument, BookLocationInfo sourceBookInfo, BookLocationInfo targetBookInfo, bool isCopy, bool markSheetsAsDirty)
    {
      // Instance identities are resolved for both books, and a null book info resolves to the
      // session's current instance.
      var copyMoveAction = new CopyMoveSheetAction(
        this.applicationClient,
        this.documentManager,
        this.locationManager,
        copyMoveSheetInfo,
        sourceDocument,
        targetDocument,
        isCopy,
        this.GetInstanceIdentity(sourceBookInfo),
        this.GetInstanceIdentity(targetBookInfo),
        markSheetsAsDirty);
      copyMoveAction.Execute();
    }

    private bool RequiresInstanceConvert(BookLocationInfo sourceBookInfo, BookLocationInfo targetBookInfo)
    {
      var targetIdentity = this.GetInstanceIdentity(targetBookInfo);
      // True only when the target has an identity and it differs from the source's: source A with
      // target B gives true, while A with A gives false.
      return targetIdentity != null &&
        !this.GetInstanceIdentity(sourceBookInfo).Equals(targetIdentity);
    }

    /// <summary>
    /// Despite the parameter name, this is used for both source and target books.
    /// </summary>
    private Identity GetInstanceIdentity(BookLocationInfo targetBookInfo) => this.GetInstance(targetBookInfo).Id;

    private DataInstance GetInstance(BookLocationInfo bookLocationInfo)
    {
      // A null book info stands for the session's current instance, used for a new workbook.
      if (bookLocationInfo == null)
      {
        return this.applicationSession.CurrentInstance;
      }

      var workbookClient = this.applicationClient.GetContainerClient(bookLocationInfo.BookName);
      // A reporting workbook uses the instance of its own data session; any other workbook falls
      // back to the current instance.
      return workbookClient.IsReportingWorkbook
        ? this.applicationSession.GetDataSession(workbookClient.Identity).DataInstance
        : this.applicationSession.CurrentInstance;
    }
  }
}
