/*
 * Carries the URL, target frame and status code of a failed browser navigation. As a
 * CancelEventArgs, it lets a handler set Cancel.
 */
namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;

    public class WebBrowserNavigateErrorEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// These are HRESULT values that a handler can compare with StatusCode.
        /// </summary>
        public const int UnknownProtocolStatusCode = -2146697203;
        public const int ResourceNotFoundStatusCode = -2146697211;

        public Uri Url { get; }

        public string TargetFrame { get; }
        
        public int StatusCode { get; }

        public WebBrowserNavigateErrorEventArgs(Uri url, string targetFrame, int statusCode)
        {
            Url = url;
            TargetFrame = targetFrame;
            StatusCode = statusCode;
        }
    }
}
