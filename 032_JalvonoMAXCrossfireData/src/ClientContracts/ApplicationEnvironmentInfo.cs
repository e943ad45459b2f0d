  using System;

namespace Jalvono.MAX.Crossfire.Data.ClientContracts
{
    /// <summary>
    /// Two instances are equal when tenant and environment identifier both match.
    /// </summary>
    public class ApplicationEnvironmentInfo
    {
        public Guid TenantId = Guid.Empty;
        public string EnvironmentIdentifier = string.Empty;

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

            // Throws when EnvironmentIdentifier is null on this instance.
            if (!(this.EnvironmentIdentifier.Equals(result.EnvironmentIdentifier)))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Based on reference identity, so two equal instances can give different hashes and
            // will not match reliably as dictionary keys.
            return base.GetHashCode();
        }
    }
}
