using System;
using System.Linq;
using System.Security.Principal;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data.Security.CrossAppSecurity
{
    /// <summary>
    /// Base Briterel claims principals
    /// </summary>
    [Serializable]
    public class BriterelClaimsPrincipal : IPrincipal
    {
        /// <summary>
        /// Property to lookup the claims associated with this principal (cross app)
        /// NOTE: we need this divergence from User's property to accomodate
        /// people who just need generic claims (shouldn't be Users) in order to make 
        /// cross-app usable.
        /// </summary>
        public BriterelClaimsIdentity ClaimsIdentity { get; set; } = new BriterelClaimsIdentity();

        //---- Base Standard Properties which all principals must support [BEGIN] ----//
        public IIdentity Identity { get { return ClaimsIdentity; } }

        /// <summary>
        /// Role check is an exact, case-sensitive match on the role claim value.
        /// </summary>
        public bool IsInRole(string role)
        {
            return ClaimsIdentity.HasRoleClaim(role);
        }

        /// <summary>
        /// Two principals are equal when their identities hold the same claims.
        /// </summary>
        public override bool Equals(object obj)
        {
            BriterelClaimsPrincipal principal = obj as BriterelClaimsPrincipal;

            if (principal == null)
            {
                return false;
            }

            return this.Identity.Equals(principal.Identity);
        }

        public override int GetHashCode()
        {
            // Reference-based hash, so equal principals can give different hashes and should not
            // be used as dictionary keys.
            return base.GetHashCode();
        }
        //---- Base Standard Properties which all principals must support [END] ----//       
    }

    /// <summary>
    /// Common claims that cross applications use
    /// </summary>
    [Serializable()]
    public class BriterelClaim
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public BriterelClaim()
        { }

        /// <summary>
        /// Constructor with known claim type and value
        /// </summary>
        /// <param name="claimType">The claim type</param>
        /// <param name="value">The value associated with the claim type</param>
        public BriterelClaim(string claimType, string value)
        {
            // The property is spelled CliamType; serialized data and callers use that name.
            CliamType = claimType;
            Value = value;
        }

        /// <summary>
        /// The claim type
        /// </summary>
        public string CliamType { get; set; }

        /// <summary>
        /// The value of the claim
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Claims compare by type and value with ordinal string equality; null never equals a
        /// claim.
        /// </summary>
        public override bool Equals(object obj)
        {
            BriterelClaim claim = obj as BriterelClaim;

            if (claim == null)
            {
                return false;
            }

            if (CliamType != claim.CliamType)
            {
                return false;
            }

            if (Value != claim.Value)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Same fields as Equals, so equal claims hash alike; for example type "a" and value
            // "b" hash the string "a:b".
            string hashable = string.Format("{0}:{1}", CliamType, Value);
            return hashable.GetHashCode();
        }
    

    }
}
