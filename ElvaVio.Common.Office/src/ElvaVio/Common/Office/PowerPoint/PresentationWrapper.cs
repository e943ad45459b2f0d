using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using PP = Microsoft.Office.Interop.PowerPoint;
using XL = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Common.Office.PowerPoint
{
    /// <summary>
    /// Wrapper class around the <see cref="PP.Presentation"/> class.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public sealed class PresentationWrapper : IDisposable
    {
        /// <summary>
        /// Sources with this extension are refreshed by opening them in a separate Excel instance.
        /// </summary>
        private const string AOCWorkbookExtention = ".xlsxai";
        private const string ExcelLinksPrefix = "Excel.Sheet";

        private PP.Presentation currentPresentation;

        /// <summary>
        /// Initializes a new instance of the <see cref="PresentationWrapper"/> class.
        /// </summary>
        /// <param name="presentation">The presentation.</param>
        public PresentationWrapper(PP.Presentation presentation)
        {
            currentPresentation = presentation;
        }

        /// <summary>
        /// Gets all excel links for the <see cref="Link"/>'s.
        /// </summary>
        /// <returns>An array of <see cref="Link"/>.</returns>
        public IEnumerable<Link> GetExcelLinks()
        {
            // get all linked ole objects from all slides
            var links = currentPresentation.Slides.Cast<PP.Slide>().SelectMany(slide => slide.Shapes.Cast<PP.Shape>(), (slide, shape) => new
            {
                slide,
                shape
            })
            .Where(c => c.shape != null && c.shape.Type == MsoShapeType.msoLinkedOLEObject && c.shape.OLEFormat.ProgID.StartsWith(ExcelLinksPrefix, StringComparison.OrdinalIgnoreCase) && c.shape.LinkFormat != null && !string.IsNullOrEmpty(c.shape.LinkFormat.SourceFullName))
            .Select(c => new
            {
                c,
                ls = LinkSource.FromSourceFullName(c.shape.LinkFormat.SourceFullName)
            })
            .Where(c => c.ls != null)
            .Select(c => new Link(c.c.shape.LinkFormat, c.ls));

            // Materialized so slides and shapes are walked once through COM and each source name
            // is parsed once. Only linked OLE objects whose ProgID starts with Excel.Sheet and
            // whose source name parses are kept.
            return links.ToArray();
        }

        /// <summary>
        /// Refreshes a collection of links.
        /// </summary>
        /// <param name="links">Collection of links to be refreshed.</param>
        /// <exception cref="ArgumentNullException"><paramref name="links"/></exception>
        public static void RefreshLinks(IEnumerable<Link> links)
        {
            if (links == null)
            {
                throw new ArgumentNullException(nameof(links));
            }

            // Grouped by source file so each workbook is verified, and if needed opened, only
            // once. Keys compare case sensitively, so paths that differ only in case form separate
            // groups.
            var groups = from l in links.ValidLinks()
                group l by l.Source.FilePath into newGroup
                select newGroup;

            foreach (var currentGroup in groups)
            {
                // Verify if all given links and sources are still valid
                LinkSource.VerifyLinks(currentGroup.Key, from l in currentGroup select l.Source);

                // Refresh Links for those sources that are found
                var refreshableLinks = (from l in currentGroup select l).RefreshableLinks();
                // refreshableLinks is deferred and reads Status, so it reflects the state after
                // VerifyLinks. It is enumerated again inside the refresh call.
                if (!refreshableLinks.Any())
                {
                    // None of these can not be refreshed.
                    // For example, the sheets or charts were removed.
                    // We don't need to do anything.
                    continue;
                }

                // Sources with the .xlsxai extension are opened in Excel for the update. Other
                // sources are updated directly.
                if (IsAOCWorkbook(currentGroup.Key))
                {
                    RefreshWithFileOpen(currentGroup.Key, refreshableLinks);
                }
                else
                {
                    Refresh(refreshableLinks);
                }
            }
        }

        private static void Refresh(IEnumerable<Link> links)
        {
            foreach (var l in links)
            {
                // Do not overrwrite broken link property
                // just call update for each link
                l.LinkFormat.Update();
                // Set only after Update returns, so a link that throws, and every link after it,
                // keeps Refreshed false.
                l.Refreshed = true;
            }
        }

        private static bool IsAOCWorkbook(string fileName)
        {
            // GetExtension returns only the last extension, and case is ignored: "Book.XLSXAI"
            // matches, "book.xlsxai.bak" does not.
            return string.Equals(AOCWorkbookExtention, System.IO.Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase);
        }

        private static void RefreshWithFileOpen(string filePath, IEnumerable<Link> links)
        {
            XL.Application xlApp = null;
            XL.Workbooks xlWorkbooks = null;
            XL.Workbook xlSourcewb = null;

            try
            {
                // A separate Excel instance, with screen updating off, holds the workbook open
                // while the links update.
                xlApp = new XL.Application { ScreenUpdating = false };
                xlWorkbooks = xlApp.Workbooks;

                // Opened read only so the refresh never writes to the source workbook.
                xlSourcewb = xlWorkbooks.Open(
                    filePath,
                    ReadOnly: true);

                Refresh(links);
            }
            finally
            {
                // Cleanup runs in reverse order of acquisition: workbook, Workbooks collection,
                // then application. Each step runs only for objects actually obtained, so Excel
                // still quits if Open fails.
                if (xlSourcewb != null)
                {
                    // Closed without saving.
                    xlSourcewb.Close(false);
                    ReleaseComObject(xlSourcewb);
                }

                if (xlWorkbooks != null)
                {
                    ReleaseComObject(xlWorkbooks);
                }

                if (xlApp != null)
                {
                    // ScreenUpdating is restored before Quit.
                    xlApp.ScreenUpdating = true;
                    xlApp.Quit();
                    ReleaseComObject(xlApp);
                }
            }
        }

        private static void ReleaseComObject(object value)
        {
            // Failures, such as a null or non-COM argument, are swallowed so cleanup of the
            // remaining objects continues.
            try
            {
                // FinalReleaseComObject drops the runtime wrapper's reference count to zero, so
                // this process no longer keeps the COM object alive.
                Marshal.FinalReleaseComObject(value);
            }
            catch (Exception)
            {
                // Allow pass to finally
            }
            finally
            {
                value = null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Releases the presentation's runtime wrapper. This instance must not be used
            // afterwards.
            ReleaseComObject(currentPresentation);
        }
    }
}
