/*
 * Reads Excel's Link Source clipboard format through COM and turns it into sheet and name parts.
 * GetLinkSourceName fetches the format as an IStream from the COM data object, loads a moniker
 * from that stream and splits the composite moniker. It then returns the display name of the
 * second part, or null at any failed step. TryParseLinkSourceName splits that text on '!' into a
 * sheet name and a range string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DataFormats = System.Windows.Forms.DataFormats;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
namespace ElvaVio.Common.Office.Excel.Clipboard
{
    using Clipboard = System.Windows.Forms.Clipboard;

    /// <summary>
    ///For an explanation on the clipboard interaction, read http://narkive.com/CEcC0zbr.2
    ///To see what the Link Source data looks like,
    ///     1. Copy an item in excel
    ///     2. Download the SDK at http://www.microsoft.com/en-us/download/details.aspx?id=21767
    ///              Find and install Visual Studio Moniker Display Program Files -> SDKPackages\MonikerDisplay\x86\vs_moniker_display_enu_32bit.msi
    ///     3. Open the Visual Studio Moniker Display Program (in start menu under microsoft)
    ///     4. File-->Open Clipboard
    ///</summary>
    internal class LinkSourceFormatReader
    {
        internal static string GetLinkSourceName()
        {
            if (!Clipboard.ContainsData("Link Source"))
            {
                return null;
            }

            // The as-cast yields null when the clipboard object does not implement the COM
            // IDataObject interface.
            var clipboardIDataObject = Clipboard.GetDataObject() as IDataObject;
            if (clipboardIDataObject == null)
            {
                return null;
            }

            var iStream = IStreamFromDataObject(clipboardIDataObject);
            if (iStream == null)
            {
                return null;
            }

            var outerMostMoniker = IMonikerFromIStream(iStream);
            if (outerMostMoniker == null)
            {
                return null;
            }

            return GetLinkSourceNameFromCompositeMoniker(outerMostMoniker);
        }

        internal static bool TryParseLinkSourceName(string linkSourceName, out string sheetName, out string rangeString)
        {
            sheetName = null;
            rangeString = null;
            if (string.IsNullOrEmpty(linkSourceName))
            {
                return false;
            }

            // The text must give exactly three parts. For example, "A!B!C" gives the sheet name
            // "B" and the range string "C", and the first part is ignored.
            var parts = linkSourceName.Split("!".ToCharArray());
            if (parts.Length != 3)
            {
                return false;
            }

            sheetName = parts[1];
            rangeString = parts[2];
            return true;
        }

        private static IStream IStreamFromDataObject(IDataObject dataObject)
        {
            var medium = default(STGMEDIUM);
            var format = default(FORMATETC);
            // The request asks for the Link Source format as a stream of its content. An lindex of
            // -1 means all of the data, and a zero ptd means no target device.
            format.cfFormat = (short)DataFormats.GetFormat("Link Source").Id;
            format.dwAspect = DVASPECT.DVASPECT_CONTENT;
            format.lindex = -1;
            format.ptd = IntPtr.Zero;
            format.tymed = TYMED.TYMED_ISTREAM;

            dataObject.GetData(ref format, out medium);
            // For a TYMED_ISTREAM medium, unionmember holds the stream's interface pointer.
            return Marshal.GetObjectForIUnknown(medium.unionmember) as IStream;
        }

        private static IMoniker IMonikerFromIStream(IStream iStream)
        {
            // The stream is rewound to its start, since an origin of 0 means seeking from the
            // beginning, so the moniker is loaded from the first byte.
            iStream.Seek(0, 0, IntPtr.Zero);
            Guid monikerGuid = Marshal.GenerateGuidForType(typeof(stdole.IUnknown));
            object loadedMoniker;
            var result = NativeMethods.OleLoadFromStream(iStream, ref monikerGuid, out loadedMoniker);
            // A zero HRESULT means success. Any other result, or an object that is not an
            // IMoniker, gives null.
            return result == 0 ? loadedMoniker as IMoniker : null;
        }

        private static string GetLinkSourceNameFromCompositeMoniker(IMoniker compositeMoniker)
        {
            //This is the only way I could find to get the linked source name.  
            //It seems odd it has to be done this way, but it works
            var splitMonikers = SplitCompositeMoniker(compositeMoniker);
            IBindCtx bindContext;
            string linkDataName = null;
            // The conditions short-circuit, so a bind context is created only when the split gives
            // exactly two monikers. Any other count returns null.
            if (splitMonikers != null &&
                splitMonikers.Count == 2 &&
                NativeMethods.CreateBindCtx(0, out bindContext) == 0 &&
                bindContext != null)
            {
                splitMonikers[1].GetDisplayName(bindContext, null, out linkDataName);
            }

            return linkDataName;
        }

        private static List<IMoniker> SplitCompositeMoniker(IMoniker compositeMoniker)
        {
            var monikerList = new List<IMoniker>();
            IEnumMoniker monikerEnumerator;
            // Enumerates the component monikers from left to right.
            compositeMoniker.Enum(fForward: true, ppenumMoniker: out monikerEnumerator);

            if (monikerEnumerator == null)
            {
                return null;
            }

            var nextMoniker = new IMoniker[1];
            // Next returns 0 while it fetches a moniker and a nonzero code at the end. The
            // one-element array is reused for each fetch.
            while (monikerEnumerator.Next(1, nextMoniker, IntPtr.Zero) == 0)
            {
                monikerList.Add(nextMoniker[0]);
            }

            return monikerList;
        }
    }
}
