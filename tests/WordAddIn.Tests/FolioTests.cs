using System;
using System.IO;
using System.Linq;
using Briterel.Crossfire.WordDesigner;
using Jalvono.MAX.Crossfire.Managers;
using Microsoft.Office.Core;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class FolioTests : IDisposable
    {
        private readonly WordAddInFixture word;
        private readonly string file = Path.Combine(Path.GetTempPath(), "h041-folio-" + Guid.NewGuid().ToString("N") + ".docx");

        public FolioTests(WordAddInFixture word)
        {
            this.word = word;
        }

        [Fact]
        public void TheFolioIsSavedInTheDocumentAndReadBackWhenItOpens()
        {
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            document.Content.Text = "Revenue grew 12.5 percent.";
            // The first tag gives a document its folio (as the document's CreateMarkupLink does).
            DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(document.GetDocumentContainerIdentity());

            document.SaveAs2(file);
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);

            // The folio is a custom XML part of the saved file.
            var reopened = word.App.OpenDocument(file);
            Assert.Single(reopened.CustomXMLParts.Cast<CustomXMLPart>(), p => p.XML.Contains("<FolioIdentifier>"));
            // Opening it while logged in reads the folio back into the document data.
            var folioData = DocumentDataManager.TheMgr.GetWordDocumentData(((W._Document)reopened).GetDocumentContainerIdentity());
            Assert.Equal(Path.GetFileNameWithoutExtension(file), folioData.MyFolioProperties.Name);
            Assert.Equal(LocalCacheMgr.TheMgr.CurrentUserName, folioData.MyNuggetInfo.ModifiedBy.UserName);
            ((W._Document)reopened).Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        public void Dispose()
        {
            File.Delete(file);
        }
    }
}
