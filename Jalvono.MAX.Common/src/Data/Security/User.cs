using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvono.MAX.Common.Data.Security.CrossAppSecurity;
using System.IdentityModel.Claims;

namespace Jalvono.MAX.Common.Data.Security
{
    /// <summary>
    /// Custom identity principal for the user. 
    /// </summary>
    [Serializable]
    public class User : BriterelClaimsPrincipal
    {
        #region constants
        /// <summary>
        /// Role claims are stored under this type; BriterelClaimsIdentity uses the same string to
        /// allow several role values.
        /// </summary>
        private const string Role = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
        private const string RootUri = "http://www.identity-claims.example/identity/claims";
        /// <summary>
        /// Claim type under which the user id is kept as a string.
        /// </summary>
        private static readonly string UserIdString = string.Format("{0}/userid", RootUri);
        #endregion

        #region properties
        /// <summary>
        /// Not serialized as its own element; the value lives in the claims.
        /// </summary>
        [XmlIgnore ()]
        public Guid UserId
        {
            get
            {
                // Throws when no user id claim exists, because an empty string is not a valid
                // Guid.
                return new Guid(ClaimsIdentity.GetClaimValue(UserIdString));
            }

            set
            {
                // Non-role claim, so AddClaim replaces any earlier id instead of adding a second.
                ClaimsIdentity.AddClaim(new BriterelClaim(UserIdString, value.ToString()));
            }
        }

        [XmlIgnore()]
        public string UserName
        {
            get
            {
                return ClaimsIdentity.Name;
            }

            set
            {
                ClaimsIdentity.Name = value;
            }
        }

        [XmlIgnore()]
        public string EmailAddress
        {
            get
            {
                // Missing claim yields empty string; null never leaves this getter.
                var email = ClaimsIdentity.GetClaimValue(ClaimTypes.Email);
                if(String.IsNullOrEmpty(email))
                {
                    return String.Empty;
                }

                return email;
            }

            set
            {                
                // Add a new claim that contains user information
                if (String.IsNullOrEmpty(value) == false)
                {
                    ClaimsIdentity.AddClaim(new BriterelClaim(ClaimTypes.Email, value));
                }
            }
        }
        #endregion

        /// <summary>
        /// default constructor
        /// </summary>
        public User(Guid userId, string userName, string emailAddress)
        {
            // The id claim is added first; a null or empty userName still adds a name claim
            // through the Name setter.
            this.UserId = userId;
            this.UserName = userName;
            this.EmailAddress = emailAddress;
        }

        /// <summary>
        /// Constructor for users with roles
        /// Will add the roles as claims
        /// </summary>
        public User(Guid userId, string userName, string emailAddress, string[] roleNames):this(userId, userName, emailAddress)
        {
            // Chcek to make sure roleNames is not null
            if( roleNames == null)
            {
                // Checked after the base constructor runs, so the id, name and e-mail claims
                // already exist when this throws.
                throw new ArgumentNullException("roleNames");
            }

            // Add all of the role names as claims
            foreach( var role in roleNames )
            {
                // Duplicate role names are collapsed by AddClaim; a null or empty name throws
                // ArgumentException.
                this.ClaimsIdentity.AddClaim(new BriterelClaim(Role, role));
            }

        }
    }
}
