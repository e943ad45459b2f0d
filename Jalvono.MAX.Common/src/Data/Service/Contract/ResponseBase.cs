using System;

namespace Jalvono.MAX.Common.Data.Service.Contract
{
    /// <summary>
    /// Base object that will contain a response header that provides information about
    /// the response object (i.e. was there an error).
    /// </summary>
    [Serializable]
    public class ResponseBase
    {
        /// <summary>
        /// Holds an array of it's messages
        /// </summary>
        public ResponseHeader Header
        {
            get;
            set;
        } = new ResponseHeader();

        /// <summary>
        /// Always override the ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Header.ToString();
        }

    }
}
