/*
 * Extension helpers for token credentials. One rebuilds a credential from an XML element whose
 * local name picks the financials or planning type. The other checks that a credential's type fits
 * a connection's type.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    internal static class SerializationExtensions
    {
        public static TokenCredential ToTokenCredential(this XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            TokenCredential tokenCredential = null;
            // Only the local name is compared, so a namespace on the element does not matter; any
            // other name returns null rather than throwing.
            switch (element.Name.LocalName)
            {
                case "financialsTokenCredential":
                    tokenCredential = new FinancialsTokenCredential();
                    break;
                case "planningTokenCredential":
                    tokenCredential = new PlanningTokenCredential();
                    break;
            }

            if (tokenCredential == null)
            {
                return null;
            }

            tokenCredential.FromXmlElement(element);

            return tokenCredential;
        }

        public static bool IsValid(this TokenCredential tokenCredential, ConnectionInfo info)
        {
            if (tokenCredential == null)
            {
                throw new ArgumentNullException(nameof(tokenCredential));
            }

            // Connection types other than Financials and Planning accept any credential, while for
            // example a planning credential on a Financials connection returns false.
            var type = info.GetConnectionType();
            if ((type == ConnectionType.Financials) && !(tokenCredential is FinancialsTokenCredential))
            {
                return false;
            }

            if ((type == ConnectionType.Planning) && !(tokenCredential is PlanningTokenCredential))
            {
                return false;
            }

            return true;
        }
    }
}
