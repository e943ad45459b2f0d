/*
 * Identifies a user by name. The parameterless constructor uses the process's environment user
 * name, which is read once and cached in a static for all later instances. Equality uses a
 * culture-sensitive string comparison, and the hash code uses the current culture's string hashing
 * so that it matches Equals.
 */
using System;
using System.Xml.Serialization;

#nullable disable

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    [XmlRoot("UK")]
    public class UserKey : ICloneable
    {
        #region Properties

        /// <summary>
        /// Null means the environment user name has not been read yet.
        /// </summary>
        private static string envUserName = null;

        private static string EnvUserName
        {
            get
            {
                if (envUserName == null)
                {
                    envUserName = Environment.UserName;
                }
                return envUserName;
            }
        }

        private string userName;

        [XmlElement("UN")]
        public string UserName
        {
            get => userName;
            set => userName = value;
        }
        #endregion
        #region Constructors

        public UserKey()
        {
            userName = EnvUserName;
        }

        public UserKey(string userName)
        {
            this.userName = userName;
        }

        /// <summary>
        /// The copy shares the name string, which is immutable.
        /// </summary>
        public UserKey(UserKey copy) : this(copy.userName)
        {
        }

        public object Clone()
        {
            return new UserKey(this);
        }
        #endregion

        #region Comparison Members

        public override bool Equals(object obj)
        {
            // Null and other types are never equal. string.Compare here is culture-sensitive and
            // treats two null names as equal.
            UserKey o = obj as UserKey;
            if (o == null)
            {
                return false;
            }
            if ((string.Compare(userName, o.userName)) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the current culture's hashing to match the culture-sensitive comparison in Equals;
        /// a null name hashes to 0.
        /// </summary>
        public override int GetHashCode() => userName == null ? 0 : StringComparer.CurrentCulture.GetHashCode(userName);
        #endregion
    }
}
