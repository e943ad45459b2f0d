/*
 * Describes one Book for a list of Books: where it lives, how its path is shown, its name,
 * description, thumbnail and nugget key, and when it was last accessed. Each constructor that
 * takes values stamps the access time with DateTime.Now, and UpdateLastAccessDatTime refreshes it
 * later. CompareTo orders by that time newest first, so sorting a list of these puts the most
 * recently used Book at the front. ConvertToDisplayPath shortens a path for display and writes it
 * to FolioDisplayPath.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// Object to hold the location of a Book.  It is used to display a list of the Books.
    /// </summary>
    [Serializable]
    public class DisplayFolio : IComparable
    {
        /// <summary>
        /// String fields start as empty text, so ToString and callers reading the getters see empty
        /// text for anything a constructor does not set; the parameterless constructor keeps all of
        /// these defaults.
        /// </summary>
        private bool isLocalFolio = true;
        private string folioPath = string.Empty;
        private string folioDisplayPath = string.Empty;
        private string folioName = string.Empty;
        private string folioDescription = string.Empty;
        private string folioThumbnailPath = string.Empty;
        private string folioNuggetKey = string.Empty;
        /// <summary>
        /// MinValue marks a Book whose access time was never stamped; under CompareTo it sorts
        /// after every stamped Book.
        /// </summary>
        private DateTime lastAccessedDateTime = DateTime.MinValue;

        public DisplayFolio()
        {
        }

        /// <summary>
        /// None of these constructors chains to another; each assigns its own fields and leaves the
        /// rest at their defaults, e.g. this one keeps display path, nugget key and thumbnail
        /// empty.
        /// </summary>
        public DisplayFolio(bool isLocalFolio,
            string folioPath,
            string folioName,
            string folioDescription)
        {
            this.IsLocalFolio = isLocalFolio;
            this.folioPath = folioPath;
            this.folioName = folioName;
            this.folioDescription = folioDescription;
            lastAccessedDateTime = DateTime.Now;
        }

        public DisplayFolio(bool isLocalFolio,
            string folioPath,
            string folioDisplayPath, 
            string folioName,
            string folioDescription)
        {
            this.IsLocalFolio = isLocalFolio;
            this.folioPath = folioPath;
            this.folioDisplayPath = folioDisplayPath;
            this.folioName = folioName;
            this.folioDescription = folioDescription;
            lastAccessedDateTime = DateTime.Now;
        }

        public DisplayFolio(bool isLocalFolio,
            string folioPath,
            string folioDisplayPath,
            string folioName,
            string folioDescription,
            string folioNuggetKey)
        {
            this.IsLocalFolio = isLocalFolio;
            this.folioPath = folioPath;
            this.folioDisplayPath = folioDisplayPath;
            this.folioName = folioName;
            this.folioDescription = folioDescription;
            this.folioNuggetKey = folioNuggetKey;
            lastAccessedDateTime = DateTime.Now;
        }
        public DisplayFolio(bool isLocalFolio,
            string folioPath,
            string folioDisplayPath,
            string folioName,
            string folioDescription,
            string folioNuggetKey,
            string thumbnailPath)
        {
            this.IsLocalFolio = isLocalFolio;
            this.folioPath = folioPath;
            this.folioDisplayPath = folioDisplayPath;
            this.folioName = folioName;
            this.folioDescription = folioDescription;
            this.folioNuggetKey = folioNuggetKey;
            this.folioThumbnailPath = thumbnailPath;
            lastAccessedDateTime = DateTime.Now;
        }

        /// <summary>
        /// Accessor of isLocalFolio
        /// </summary>
        public bool IsLocalFolio
        {
            get { return isLocalFolio; }
            set { isLocalFolio = value; }
        }

        /// <summary>
        /// Accessor of folioPath
        /// </summary>
        public string FolioPath
        {
            get { return folioPath; }
            set { folioPath = value; }
        }

        /// <summary>
        /// Accessor of folioDisplayPath
        /// </summary>
        public string FolioDisplayPath
        {
            get { return folioDisplayPath; }
            set { folioDisplayPath = value; }
        }

        /// <summary>
        /// Accessor of folioName
        /// </summary>
        public string FolioName
        {
            get { return folioName; }
            set { folioName = value; }
        }

        /// <summary>
        /// Accessor of folioDescription
        /// </summary>
        public string FolioDescription
        {
            get { return folioDescription; }
            set { folioDescription = value; }
        }

        /// <summary>
        /// Accessor of folioThumbnailPath
        /// </summary>
        public string FolioThumbnailPath
        {
            get { return folioThumbnailPath; }
            set { folioThumbnailPath = value; }
        }

        /// <summary>
        /// Accessor of folioNuggetKey
        /// </summary>
        public string FolioNuggetKey
        {
            get { return folioNuggetKey; }
            set { folioNuggetKey = value; }
        }

        /// <summary>
        /// Accessor of lastAccessedDateTime
        /// </summary>
        public DateTime LastAccessedDateTime
        {
            get { return lastAccessedDateTime; }
            set { lastAccessedDateTime = value; }
        }

        /// <summary>
        /// Sets the access time to the current local time so the Book moves to the front when the
        /// list is next sorted.
        /// </summary>
        public void UpdateLastAccessDatTime()
        {
            this.lastAccessedDateTime = DateTime.Now;
        }

        /// <summary>
        /// Builds a short display form of a path: when the path has at least two backslashes, only
        /// the part before the first one is kept, followed by \...\; otherwise the path is kept
        /// whole. A trailing backslash is then added when missing. For example
        /// C:\Books\Year\Plan.xlsx becomes C:\...\, and C:\Books becomes C:\Books\. A null path
        /// throws at the Contains call.
        /// </summary>
        public void ConvertToDisplayPath(string pathToConvert)
        {
            
            string convertedPath = pathToConvert;

            if (pathToConvert.Contains("\\"))   // keeps from throwing exception on Substring
            {
                string beforePath = string.Empty;
                int beforePathIndex = pathToConvert.IndexOf('\\');
                int afterPathIndex = pathToConvert.LastIndexOf('\\');

                // Equal indexes mean a single backslash, where there is no middle part to hide.
                if (beforePathIndex < afterPathIndex)
                {
                    beforePath = pathToConvert.Substring(0, beforePathIndex);
                    convertedPath = beforePath + "\\...\\";
                }
            }

            if (!convertedPath.EndsWith("\\"))      // to keep from errors in Excel Path functions
            {
                convertedPath += "\\";
            }

            this.FolioDisplayPath = convertedPath;
        }

        /// <summary>
        /// Multi-line dump of every field between dashed rules; the access time uses the invariant
        /// culture so the text does not vary with the user's locale.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-------------------------------------").Append(Environment.NewLine);
            sb.Append("Book Name:").Append(this.folioName).Append(Environment.NewLine);
            sb.Append("Book Description:").Append(this.folioDescription).Append(Environment.NewLine);
            sb.Append("Book Path:").Append(this.folioPath).Append(Environment.NewLine);
            sb.Append("Book Display Path:").Append(this.folioDisplayPath).Append(Environment.NewLine);
            sb.Append("Thumbnail Path:").Append(this.folioThumbnailPath).Append(Environment.NewLine);
            sb.Append("This is a local Book?").Append(this.IsLocalFolio.ToString()).Append(Environment.NewLine);
            sb.Append("Book Nugget Key:").Append(this.folioNuggetKey).Append(Environment.NewLine);
            sb.Append("Last Accessed:").Append(this.lastAccessedDateTime.ToString(CultureInfo.InvariantCulture)).Append(Environment.NewLine);
            sb.Append("-------------------------------------").Append(Environment.NewLine);
            return sb.ToString();
        }

        #region IComparable Members

        /// <summary>
        /// Compares the other Book's time to this one's, reversing the usual order so the more
        /// recent one sorts first; e.g. this accessed today and obj yesterday gives a negative
        /// result. A non-DisplayFolio makes the cast throw, and null throws on the field access.
        /// </summary>
        public int CompareTo(object obj)
        {
            // objCast is greater than this if earlier than this
            DisplayFolio objCast = (DisplayFolio)obj;
            return objCast.lastAccessedDateTime.CompareTo(this.lastAccessedDateTime);
        }

        #endregion
    }
}
