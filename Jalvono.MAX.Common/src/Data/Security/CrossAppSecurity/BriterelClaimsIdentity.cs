using System;
using System.Collections.Generic;
using System.Linq;
using System.IdentityModel.Claims;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Collections;

namespace Jalvono.MAX.Common.Data.Security.CrossAppSecurity
{
    /// <summary>
    /// Base core identity
    /// </summary>
    [Serializable]
    public class BriterelClaimsIdentity : IIdentity
    {
        private const string Role = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

        /// <summary>
        /// Settable and public, so callers can bypass the AddClaim rules by editing the list
        /// directly.
        /// </summary>
        public List<BriterelClaim> Claims { get; set; }
        /// <summary>
        /// Given the current implementation, we will always be using cross-app authentication.
        /// </summary>
        public string AuthenticationType
        {
            get
            {
                // Always reports "CrossAppAuthentication", whatever the claims hold.
                return AuthenticationMode.CrossAppAuthentication.ToString();
            }
        }

        /// <summary>
        /// A user is authenticated when it has a name
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                // Authenticated means only that a non-empty name claim exists.
                return string.IsNullOrEmpty( this.Name) == false;
            }
        }

        /// <summary>
        /// The name of the user
        /// </summary>
        [XmlIgnore()]
        public string Name
        {
            get
            {               
                // Throws if Claims was set to null.
                var c = Claims.Where(x => x.CliamType == ClaimTypes.Name).FirstOrDefault();
                if( c != null )
                {
                    return c.Value;
                }
                return string.Empty;
            }
            // Unlike AddClaim, this accepts a null or empty value and stores it.
            set
            {
                var c = Claims.Where(x => x.CliamType == ClaimTypes.Name).FirstOrDefault();
                if (c != null)
                {
                    c.Value = value;
                }
                else
                {
                    BriterelClaim claim = new BriterelClaim(ClaimTypes.Name, value);
                    Claims.Add(claim);
                }
            }
        }

        /// <summary>
        /// Defualt Constructor
        /// </summary>
        public BriterelClaimsIdentity()
        {            
            Claims = new List<BriterelClaim>();
        }

        /// Constructor
        public BriterelClaimsIdentity(IEnumerable<BriterelClaim> claims)
        {
            // Copies into a new list, so later changes to the source sequence are not seen; throws
            // on null.
            Claims = claims.ToList();
        }

        /// <summary>
        /// Adds a claim to this identity. Role claims may occur several times but only once per value;
        /// any other claim type replaces the existing value.
        /// </summary>
        /// <param name="claim">The claim to add</param>
        public void AddClaim(BriterelClaim claim)
        {
            if( claim == null)
            {
                // Null, empty type and empty value are all rejected with ArgumentException.
                throw new ArgumentException("Parameter is null", "claim");
            }

            if( string.IsNullOrEmpty(claim.CliamType))
            {
                throw new ArgumentException("Paramter property is null or empty", "claim.ClaimType");
            }

            if (string.IsNullOrEmpty(claim.Value))
            {
                throw new ArgumentException("Paramter property is null or empty", "claim.Value");
            }

            // If it is a role, then we allow multiple claims to be contained within this principal. 
            // but we only allow unique ones. Otherwise, I allow only one of these types of claims
            // on a principal at any given time.
            if (claim.CliamType == Role )
            {
                // A role claim is added only when the same role value is absent; for example
                // adding "Admin" twice keeps one claim.
                var query = from x in Claims where (x.CliamType == claim.CliamType 
                    && x.Value == claim.Value) select x;
                if( query.Any() == false)
                {
                    Claims.Add(claim);
                }             
            }
            else
            {
                // The first claim of the type has its value overwritten; the passed claim object
                // itself is not stored.
                var c = Claims.Where(x => x.CliamType == claim.CliamType).FirstOrDefault();
                if( c != null )
                {
                    // replace
                    c.Value = claim.Value;
                }
                else
                {
                    // new
                    Claims.Add(claim);
                }
            }            
        }

        /// <summary>
        /// Get the value for a claim of the type passed in as a paramater
        /// </summary>
        /// <param name="claimType">The claim type</param>
        /// <returns>The value of the claim, otherwise string.empty</returns>
        public string GetClaimValue(string claimType)
        {
            // Returns empty string, never null, when the type is absent.
            if ( string.IsNullOrEmpty(claimType) )
            {
                throw new ArgumentException("Parameter is null or empty", "claimType");
            }

            var query = from claim in Claims where (claim.CliamType == claimType) select claim;
            var claimOfValue = query.FirstOrDefault();
            if (claimOfValue != null)
            {
                return claimOfValue.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks to see if this ClaimsIdentity has a certain role
        /// </summary>
        /// <param name="role">The rolename to search for</param>
        /// <returns>true if it is in the role, false otherwise</returns>
        public bool HasRoleClaim(string role)
        {
            return HasClaim(new BriterelClaim(Role, role));
        }

        /// <summary>
        /// Checks to see if this ClaimsIdentity has a certain claim
        /// </summary>
        /// <param name="claim">The claim to search for</param>
        /// <returns>true if it has the claim, false otherwise</returns>
        public bool HasClaim(BriterelClaim claim)
        {
            // Throws NullReferenceException for a null claim.
            var query = Claims.Where(x => x.CliamType == claim.CliamType && x.Value == claim.Value);
            return query.Any();
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj)
        {
            BriterelClaimsIdentity identity = obj as BriterelClaimsIdentity;

            if (identity == null)
            {
                return false;
            }

            // Equality depends on Utilities.CheckEquals over the two claim lists.
            return Utilities.CheckEquals<BriterelClaim>(this.Claims, identity.Claims);
        }

        /// <summary>
        /// GET hash code function required to implement Equals method
        /// </summary>
        public override int GetHashCode()
        {
            // Reference-based hash, so equal identities can hash differently.
            return base.GetHashCode();
        }

        public enum AuthenticationMode
        {
            Unknown,            
            WindowsAuthentication,
            BriterelAuthentication,
            CrossAppAuthentication
        };  
    }
}
