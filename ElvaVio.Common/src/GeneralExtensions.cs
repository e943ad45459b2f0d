/*
 * Provides exception and date helpers. IsCriticalException first strips TargetInvocationException
 * wrappers, then tests for a fixed set of exception types that a caller should not swallow.
 * Unwrap<TException> walks the InnerException chain to the first exception of the requested type.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Threading;

namespace ElvaVio.Common
{
    public static class GeneralExtensions
    {
        public static bool IsCriticalException(this Exception source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var unwrappedException = Unwrap(source);

            // The test uses "is", so subclasses of these four types also count as critical.
            return unwrappedException is OutOfMemoryException
                || unwrappedException is StackOverflowException
                || unwrappedException is ThreadAbortException
                || unwrappedException is SecurityException;
        }

        /// <summary>
        /// This returns the source itself if it already matches. It returns null when no exception
        /// in the chain is a TException, or when the source is null.
        /// </summary>
        public static Exception Unwrap<TException>(this Exception source)
            where TException : Exception
        {
            while (source != null)
            {
                if (source is TException)
                {
                    break;
                }

                source = source.InnerException;
            }

            return source;
        }

        public static string ToSimplePersistableString(this DateTime dateTime)
        {
            // The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss text with no fraction or offset.
            // Any Kind or time zone information is therefore lost.
            return dateTime.ToString("s", CultureInfo.InvariantCulture);
        }

        private static Exception Unwrap(Exception ex)
        {
            // Unwrapping stops at the first exception that is not a TargetInvocationException, or
            // at one with no inner exception, so the innermost reflection wrapper is never
            // returned in place of its cause.
            while (ex.InnerException != null && ex is TargetInvocationException)
            {
                ex = ex.InnerException;
            }

            return ex;
        }
    }
}
