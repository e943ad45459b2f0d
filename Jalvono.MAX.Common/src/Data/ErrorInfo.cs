using System;
using System.Diagnostics;
using System.Collections; 
using System.Text; 
using System.Runtime.CompilerServices;
using RD=ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;
using Jalvono.MAX.Common.Resources;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Describes an error with a resource key, format parameters and diagnostic details.
    /// </summary>
    [Serializable]
    public class ErrorInfo
    {
        public static readonly String DEFAULT_RESOURCE_KEY="UnspecifiedError";

        /// <summary>
        /// Resource Key to be used to get the production ready
        /// error message.
        /// </summary>
        private String stringResourceKey;

        /// <summary>
        /// Flag indicating whether the resource key was
        /// found in the string resources.
        /// </summary>
        private bool isStringKeyFound;

        /// <summary>
        /// If the resource key was found, this field holds the the 
        /// arguments to be passed into a call to String.Format with the already
        /// retrieved format string
        /// </summary>
        private object[] paramList;

        /// <summary>
        /// This field holds the message of the original exception
        /// </summary>
        private String originalErrorMsg;
        /// <summary>
        /// This field holds the machine name for the server mode
        /// or the empty string for the desktop mode
        /// </summary>
        private String originatingServer;

        /// <summary>
        /// The 'message" property of an exception;
        /// </summary>
        private String exceptionMsg;

        /// <summary>
        /// The 'stackTrace" property of an exception;
        /// </summary>
        private String stackTrace;
        /// <summary>
        /// The Message of an inner exception, if there exists one.
        /// </summary>
        private String innerExceptionMsg;
        /// <summary>
        /// The Stack trace of an inner exception, if there exists one.
        /// </summary>
        private String innerStackTrace;

        /// <summary>
        /// A sophisticated stack trace which can help the developer trace many times the cause of an error
        /// </summary>
        private String debugStackTrace;

        /// <summary>
        /// Property setters and getters
        /// </summary>
        public String StringResourceKey
        {
            get { return stringResourceKey; }
            // Null or empty falls back to DEFAULT_RESOURCE_KEY, and isStringKeyFound is
            // recomputed. If the new key is not a resource key, it is used as the message text.
            set
            {
                if(value== null || value == String.Empty)
                {
                    stringResourceKey = DEFAULT_RESOURCE_KEY;
                }
                else
                {
                    stringResourceKey = value;
                }
                isStringKeyFound = StringResourceUtility.ContainsKey(stringResourceKey);
                if (!isStringKeyFound)
                {
                    stringValue = stringResourceKey;
                }
            }
        }

        private string stringValue = String.Empty;

        public string StringValue
        {
            get { return stringValue; }
            set 
            {
                if (value == null || value == String.Empty)
                {
                    stringValue = String.Empty;
                }
                else
                {
                    stringValue = value;
                }
            }
        }

        public object[] ParamList
        {
            get { return paramList; }
            set { paramList = value; }
        }
        public String OriginalErrorMsg
        {
            get { return originalErrorMsg; }
            set { originalErrorMsg = value; }
        }

        public String OriginatingServer
        {
            get { return originatingServer;}
            set { originatingServer = value;}
        }

       
        private DateTime timeStamp = DateTime.MinValue;
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        public String ExceptionMsg
        {
            get { return exceptionMsg; }
            set { exceptionMsg = value;}
        }

        public String StackTrace
        {
            get { return stackTrace; }
            set { stackTrace = value; }
        }

        public String InnerExceptionMsg
        {
            get { return innerExceptionMsg; }
            set { innerExceptionMsg = value; }
        }

        public String InnerStackTrace
        {
            get { return innerStackTrace; }
            set { innerStackTrace = value; }
        }

        public String DebugStackTrace
        {
            get { return debugStackTrace; }
            set { debugStackTrace = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ErrorInfo() : this(true){}
        /// <summary>
        /// The default constructor captures a debug stack trace and stamps local time.
        /// </summary>
        private ErrorInfo(bool useDebugStackTrace): this (ErrorInfo.DEFAULT_RESOURCE_KEY, new ArrayList(), DateTime.Now, null, useDebugStackTrace){}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">
        ///     Resource key used by StringResourceUtility. If the key is not found,
        ///     it is used as the message text.
        /// </param>
        /// <param name="listParams">
        ///     List of additional parameters needed by the resource string
        /// </param>
        /// <param name="errorTime">
        ///     Time the error occurred.
        /// </param>
        /// <param name="server">
        ///     The name of the server where the error occurred. (Use NULL for desktop application use)
        /// </param>
        /// <param name="useDebugStackTrace">
        ///     Whether to capture the current stack trace.
        /// </param>
        private ErrorInfo(String key, System.Collections.ArrayList listParams, DateTime errorTime, String server, bool useDebugStackTrace)
        {
            Initialize(key, listParams, errorTime, server, useDebugStackTrace);
        }

        private void Initialize(String key, System.Collections.ArrayList listParams, DateTime errorTime, String server, bool useDebugStackTrace)
        {
            // An empty or null list becomes an empty array rather than null. This lets ToString
            // format with no arguments.
            if (listParams != null && listParams.Count > 0)
            {
                Initialize(key, server, errorTime, useDebugStackTrace, listParams.ToArray());
            }
            else
            {
                Initialize(key, server, errorTime, useDebugStackTrace, new object[]{});
            }
        }

        private void Initialize(String key, String server, DateTime errorTime, bool useDebugStackTrace, params object[] paramList)
        {
            if (key == null || key == String.Empty)
            {
                stringResourceKey = "UnspecifiedError";
            }
            else
            {
                stringResourceKey = key;
            }//if-else

            // This tests the raw key, not the fallback. With a null or empty key, stringValue is
            // set to that key.
            if (StringResourceUtility.ContainsKey(key))
            {
                isStringKeyFound = true;
            }
            else
            {
                stringValue = key;
                isStringKeyFound = false;
            }//if-else
            this.paramList = paramList;
            timeStamp = errorTime;
            originatingServer = server;

            if (useDebugStackTrace == true)
            {
                StringBuilder sbDebugStackTrace = new StringBuilder();
                StackTrace s = new StackTrace(true);
                String mtxIndent = "";

                // Starts at frame 1 to skip Initialize itself. Each deeper frame is indented two
                // more spaces.
                for (int i = 1; i < s.FrameCount; i++)
                {
                    StackFrame sf = s.GetFrame(i);
                    sbDebugStackTrace.Append(String.Format("{0} Method: {1}\n", mtxIndent, sf.GetMethod()));
                    sbDebugStackTrace.Append(String.Format("{0} File: {1}\n", mtxIndent, sf.GetFileName()));
                    sbDebugStackTrace.Append(String.Format("{0} Line Number: {1}\n", mtxIndent, sf.GetFileLineNumber()));
                    mtxIndent = mtxIndent + "  ";
                }//for
                debugStackTrace = sbDebugStackTrace.ToString();
            }
        }

 
        /// <summary>
        /// Skips values that are null or that print as empty. It puts a newline before every entry
        /// except the first and prefixes each value with its localized label.
        /// </summary>
        private static void AddToString(StringBuilder Builder, object NewStringObj, string LabelKey)
        {
            if(NewStringObj == null || NewStringObj.ToString().Length == 0)
                return;

            if (Builder.Length > 0)
                Builder.Append(Environment.NewLine);

            if (LabelKey == null || LabelKey.Length == 0)
            {
                Builder.Append(NewStringObj.ToString());
            }
            else
            {
                Builder.Append(String.Format("{0}: {1}",
                    StringResourceUtility.GetString(LabelKey),
                    NewStringObj.ToString()
                    ));
            }
        }

        /// <summary>
        /// Returns only the message, with no diagnostics. A literal brace in the text throws
        /// FormatException from String.Format whenever parameters are present.
        /// </summary>
        public String ToBriefString()
        {
            if (isStringKeyFound)
            {
                if (ParamList == null || ParamList.Length == 0)
                    return StringResourceUtility.GetString(StringResourceKey);
                else
                    return String.Format(
                        StringResourceUtility.GetString(StringResourceKey), ParamList);
            }
            else
            {
                if (ParamList == null || ParamList.Length == 0)
                    return StringValue;
                else
                    return String.Format(
                        StringValue, ParamList);
            }
        }

        /// <summary>
        /// ToString()
        /// </summary>
        public override String ToString()
        {
            StringBuilder bldr = new StringBuilder();
            if (isStringKeyFound == true)
            {
                if (ParamList != null)
                {
                    bldr.Append(
                        String.Format(
                        StringResourceUtility.GetString(StringResourceKey),
                        ParamList
                        ));
                }
                else
                {
                    bldr.Append(
                        StringResourceUtility.GetString(StringResourceKey)
                        );
                }
            }
            else
            {
                // ParamList is normally an empty array here, so the format still runs and braces
                // in stringValue still matter.
                if (ParamList != null)
                {
                    bldr.Append(
                        String.Format(
                        stringValue,
                        ParamList
                        ));
                }
                else
                {
                    bldr.Append(stringValue);
                }
            }//if-else

            // TimeStamp is always printed, because even DateTime.MinValue has text.
            AddToString(bldr, TimeStamp, "Common.TimeOfError");
            AddToString(bldr, OriginatingServer, "Common.ServerName");
            AddToString(bldr, OriginalErrorMsg, "Common.OriginalError");
            AddToString(bldr, ExceptionMsg, "Common.Exception");
            AddToString(bldr, StackTrace, "Common.StackTrace");
            AddToString(bldr, InnerExceptionMsg, "Common.InnerException");
            AddToString(bldr, InnerStackTrace, "Common.StackTrace");
            AddToString(bldr, DebugStackTrace, "Common.StackTrace");
            
            return bldr.ToString();
        }



        /// <summary>
        /// GetHashCode()
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }



        /// <summary>
        /// Equals
        /// Calls Utilities.CheckEquals for each of the fields.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            ErrorInfo target = obj as ErrorInfo;
            if (target == null)
                return false;

            if (!Utilities.CheckEquals(this.stringResourceKey, target.stringResourceKey))
                return false;
            if (!Utilities.CheckEquals(this.isStringKeyFound, target.isStringKeyFound))
                return false;
            if (!Utilities.CheckEquals(this.stringValue, target.stringValue))
                return false;
            // Casting to Array selects the array overload of CheckEquals, so the parameters are
            // compared as arrays.
            if (!Utilities.CheckEquals((Array)this.paramList, (Array)target.paramList))
                return false;
            if (!Utilities.CheckEquals(this.originalErrorMsg, target.originalErrorMsg))
                return false;
            if (!Utilities.CheckEquals(this.originatingServer, target.originatingServer))
                return false;
            if (!Utilities.CheckEquals(this.timeStamp, target.timeStamp))
                return false;
            if (!Utilities.CheckEquals(this.exceptionMsg, target.exceptionMsg))
                return false;
            if (!Utilities.CheckEquals(this.stackTrace, target.stackTrace))
                return false;
            if (!Utilities.CheckEquals(this.innerExceptionMsg, target.innerExceptionMsg))
                return false;
            if (!Utilities.CheckEquals(this.innerStackTrace, target.innerStackTrace))
                return false;
            if (!Utilities.CheckEquals(this.debugStackTrace, target.debugStackTrace))
                return false;
            return true;
        }
    }
}
