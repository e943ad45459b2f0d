  /*
   * Identifies an application environment by a tenant GUID plus an environment string. It gives
   * value equality over both fields, so instances can be compared or used as hash keys.
   */
  using System;
  using ElvaVio.Common;

namespace Jalvono.MAX.Crossfire.Data.ClientContracts
{
    public class ApplicationEnvironmentInfo
    {
        public Guid TenantId = Guid.Empty;
        public string EnvironmentIdentifier = string.Empty;

        /// <summary>
        /// Two instances are equal only when both the tenant GUID and the environment string match.
        /// The string comparison is ordinal and case-sensitive, so "Prod" and "prod" differ. A null
        /// argument or an object of another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = obj as ApplicationEnvironmentInfo;

            if (result == null)
            {
                return false;
            }

            if (!(this.TenantId.Equals(result.TenantId)))
            {
                return false;
            }

            if (!(this.EnvironmentIdentifier.Equals(result.EnvironmentIdentifier)))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Based on tenant and environment identifier, so equal instances give equal hashes.
            return GeneralUtility.CombineHashCodes(this.TenantId, this.EnvironmentIdentifier);
        }
    }
}
