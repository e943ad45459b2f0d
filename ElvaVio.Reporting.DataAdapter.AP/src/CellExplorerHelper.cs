/*
 * Builds a cell explorer URL request from the report elements of a selected cell, sends it through
 * a PlanningDataProvider and turns the reply into a CellExplorerResult. The constructor indexes
 * the elements by element type. CreateCellExplorerUri first runs ValidateParameters, which fills
 * the account, level, version and time fields that CreateCellExplorerUrlRequest reads, so
 * validation has to run before the request is built. Dimension and attribute elements become
 * string value ids in GetStringToRepresentAttributeOrDimension and are sorted into request lists
 * by entity type. When a registry debug setting is on, request and response are also written out
 * as XML files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using IO = ElvaVio.Planning.Client;
using System.Configuration;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// CellExpolorerHelper class is a tool to handle cell explore data for the adapter.
    /// </summary>
    internal class CellExplorerHelper
    {
        /// <summary>
        /// ToDictionary keys on ElementType, so each element type may occur only once; a second
        /// element of the same type makes the constructor throw ArgumentException.
        /// </summary>
        internal CellExplorerHelper(IEnumerable<ReportElement> elements)
        {
            typeToElement = elements.ToDictionary(e => e.Id.ElementType);
        }

        /// <summary>
        /// Creates the URI of the selected report cell to be used extraction a cell explorer report from AP.
        /// </summary>
        /// <param name="provider">The provider which handles the requests</param>
        /// <returns></returns>
        internal CellExplorerResult CreateCellExplorerUri(PlanningDataProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            // A non-null result means a required element is missing; it is returned as is and no
            // request is sent to the provider.
            CellExplorerResult validationResult = ValidateParameters();
            if (validationResult != null)
            {
                return validationResult;
            }

            CellExplorerUrlRequest request = CreateCellExplorerUrlRequest();
            // Writes nothing unless debug output is switched on in the registry (see OutputXml).
            OutputXml("Request", request);

            CellExplorerUrlResponse response = null;
            try
            {
                // Only a PlanningClientException keyed "Missing-argument" is caught; response then
                // stays null and CreateResult reports failure with no message, while any other
                // exception reaches the caller.
                response = provider.Submit<CellExplorerUrlResponse>(request);
                OutputXml("Response", response);
            }
            catch (PlanningClientException exception) when (exception.MessageKey == "Missing-argument")
            {
                Logger.WriteInformation("Couldn't create cell explorer URI: missing argument.");
            }

            return CreateResult(response);
        }


        /// <summary>
        /// Validates whether all needed parameters are there
        /// </summary>
        /// <returns>If validation failed, return a CellExplorerResult with appropriate info. Otherwise return null</returns>
        private CellExplorerResult ValidateParameters()
        {
            ReportElement element;
            // Each hit is cast to the class expected for that type, so an element of another class
            // under one of these types throws InvalidCastException.
            if (typeToElement.TryGetValue(PlanningElementType.AccountElementType, out element))
            {
                account = (AccountElement)element;
            }

            if (typeToElement.TryGetValue(PlanningElementType.LevelElementType, out element))
            {
                level = (LevelElement)element;
            }

            if (typeToElement.TryGetValue(PlanningElementType.VersionElementType, out element))
            {
                version = (VersionElement)element;
            }

            if (typeToElement.TryGetValue(PlanningElementType.TimeElementType, out element))
            {
                time = (ReportCalendarElement)element;
            }

            // All four elements are required because CreateCellExplorerUrlRequest dereferences
            // each of them without null checks.
            if (account == null || level == null || version == null || time == null)
            {
                return new CellExplorerResult { Success = false, Message = Strings.CellExplorerElementNotFound };
            }

            return null;
        }


        /// <summary>
        /// Create IO.CellExplorerResult from response
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static CellExplorerResult CreateResult(CellExplorerUrlResponse response)
        {
            CellExplorerResult cellExplorerResult = new CellExplorerResult();

            // A null response comes from the caught missing-argument exception in
            // CreateCellExplorerUri.
            if (response == null)
            {
                cellExplorerResult.Success = false;
                return cellExplorerResult;
            }

            cellExplorerResult.Success = response.Success;

            if (!response.Success)
            {
                // Only the first message is looked at; a failed response with no messages gives
                // Success false and a null Message.
                Message message = response.Messages.FirstOrDefault();
                if (message == null)
                {
                    return cellExplorerResult;
                }

                const string missingArgumentErrorMessageKey = "Missing-argument";
                // A missing argument maps to the user-facing element-not-found text; any other key
                // is only logged, and Message stays null.
                switch (message.Key)
                {
                    case missingArgumentErrorMessageKey:
                        cellExplorerResult.Message = Strings.CellExplorerElementNotFound;
                        break;

                    default:
                        {
                            string errorMessage = message.Key + " error was returned attempting to explore the cell: " + message.Text;
                            Logger.WriteError(errorMessage);
                        }
                        break;
                }

                return cellExplorerResult;
            }

            // Reached only on success; new Uri throws if Url is null or not a valid absolute URI.
            cellExplorerResult.Uri = new Uri(response.Output.Url);
            return cellExplorerResult;
        }
        #region XmlHelpers

        /// <summary>
        /// Serializes the instance object into an XML file according to the app.config parameters.
        /// </summary>
        /// <typeparam name="T">The type of the object to be serialized.</typeparam>
        /// <param name="prefix">The file name prefix.</param>
        /// <param name="data">The object to be serialized.</param>
        private static void OutputXml<T>(string prefix, T data)
        {
            // Both the app setting naming the registry key and its EnableDebugFeatures value must
            // be present; otherwise nothing is written.
            bool isEnabled = !string.IsNullOrEmpty(registryKeyPath)
                             && RegistryUtility.GetBooleanValue(registryKeyPath, "EnableDebugFeatures");
            if (!isEnabled)
            {
                return;
            }

            // The registry value name is read exactly as spelled here, so the registry entry must
            // use the same spelling.
            string folderPath = RegistryUtility.GetStringValue(registryKeyPath, "CellExplorerUrlOutuptPath");
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            // The name is the prefix plus a timestamp to the second, e.g.
            // Request_yyyy_MM_dd_HH_mm_ss.xml, so two writes with the same prefix in the same
            // second target the same path.
            folderPath = Path.Combine(folderPath, prefix + DateTime.Now.ToString("_yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) + ".xml");

            string directoryName = Path.GetDirectoryName(folderPath);
            // The folder is never created; if it does not exist the output is skipped silently.
            if (string.IsNullOrEmpty(directoryName) || !Directory.Exists(directoryName))
            {
                return;
            }

            GeneralUtility.SerializeData(folderPath, data);
        }
        #endregion

        #region Create Request
        /// <summary>
        /// Create IO.CellExplorerUrlRequest from selected report cell attributes
        /// </summary>
        /// <returns></returns>
        private CellExplorerUrlRequest CreateCellExplorerUrlRequest()
        {
            // Add common info
            CellExplorerUrlRequest request = new CellExplorerUrlRequest();
            request.Parameters = new CellExplorerUrlParameters();
            // Ids are written with the invariant culture so the request text does not depend on
            // the thread culture.
            request.Parameters.AccountId = ((PlanningElementIdentity)account.Id).Id.ToString(CultureInfo.InvariantCulture);

            // The level identity is kept because its IsUncategorized flag also sets IsLevelRollup
            // below.
            PlanningElementIdentity planningIndentity = (PlanningElementIdentity)level.Id;
            request.Parameters.LevelId = planningIndentity.Id.ToString(CultureInfo.InvariantCulture);

            request.Parameters.VersionId = ((PlanningElementIdentity)version.Id).Id.ToString(CultureInfo.InvariantCulture);
            request.Parameters.IsLevelRollup = planningIndentity.IsUncategorized ? YesNo.Yes : YesNo.No;

            InitializeTime(time, request.Parameters);

            // A cube account changes how dimension values are encoded in
            // InitializeAttributesAndDimensions.
            bool isCubeAccount = account.AccountClass == AccountElement.AccountClassType.Cube;

            // Initialize attributes and dimensions
            InitializeAttributesAndDimensions(request, isCubeAccount);

            return request;
        }

        /// <summary>
        /// Initialize time data for request
        /// </summary>
        /// <param name="time"></param>
        /// <param name="parameters"></param>
        private static void InitializeTime(ReportCalendarElement time, CellExplorerUrlParameters parameters)
        {
            // The calendar element's Id must be a PlanningCalendarElementIdentity, otherwise this
            // cast throws.
            PlanningCalendarElementIdentity identity = (PlanningCalendarElementIdentity)time.Id;
            parameters.TimeId = identity.Id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Initialize attributes and dimensions
        /// </summary>
        /// <param name="request"></param>
        /// <param name="isCubeAccount"></param>
        private void InitializeAttributesAndDimensions(CellExplorerUrlRequest request, bool isCubeAccount)
        {
            // Add attri data
            foreach (PlanningElement pElement in typeToElement.Select(t => t.Value).OfType<PlanningElement>()
                                                              .Where(e => e is DimensionElement || e is AttributeElement))
            {
                PlanningElementIdentity planningIndentity = (PlanningElementIdentity)pElement.Id;
                // The element's type identity supplies both the id sent in the request (EntityId)
                // and the list it goes to (EntityType).
                PlanningElementTypeIdentity typeIndentity = (PlanningElementTypeIdentity)planningIndentity.PlanningElementType.Id;

                int attId = typeIndentity.EntityId;
                bool isCubeAndDimension = pElement is DimensionElement && isCubeAccount;

                // Attributes never count as having children, so only a cube dimension can receive
                // the "R" header.
                bool dimensionHasChildren = (pElement as DimensionElement)?.HasChildren ?? false;

                string valueStr = GetStringToRepresentAttributeOrDimension(attId, planningIndentity.Id,
                                                                           pElement.PlanningElementIdentity.IsUncategorized,
                                                                           isCubeAndDimension, dimensionHasChildren);

                // An empty string comes only from a categorized element whose value id is 0.
                if (string.IsNullOrEmpty(valueStr))
                {
                    continue; // ignore the invalid attribute/dimension values
                }

                // Entity types other than these four are skipped without error.
                switch (typeIndentity.EntityType)
                {
                    case EntityType.AccountAttribute:
                        request.AccountAttributes.Add(new CellExplorerAttribute { AttributeId = attId.ToString(CultureInfo.InvariantCulture), AttributeValueId = valueStr });
                        break;
                    case EntityType.Dimension:
                        request.Dimensions.Add(new CellExplorerDimension { DimensionId = attId.ToString(CultureInfo.InvariantCulture), DimensionValueId = valueStr });
                        break;
                    case EntityType.DimensionAttribute:
                        request.DimensionAttributes.Add(new CellExplorerAttribute { AttributeId = attId.ToString(CultureInfo.InvariantCulture), AttributeValueId = valueStr });
                        break;
                    case EntityType.LevelAttribute:
                        request.LevelAttributes.Add(new CellExplorerAttribute { AttributeId = attId.ToString(CultureInfo.InvariantCulture), AttributeValueId = valueStr });
                        break;
                }
            }
        }

        /// <summary>
        /// Get the string to represent the dimension or attribute value
        /// </summary>
        /// <param name="id">The dimension/attribute Id</param>
        /// <param name="valueId">The dimension/attribute value Id</param>
        /// <param name="isUncategorized"></param>
        /// <param name="isCubeAndDimension"></param>
        /// <param name="dimensionHasChildren"></param>
        /// <returns></returns>
        public static string GetStringToRepresentAttributeOrDimension(int id, int valueId, bool isUncategorized, 
                                                                      bool isCubeAndDimension, bool dimensionHasChildren)
        {
            // Worked cases with id 12: uncategorized with value id 0 gives "P12" for a cube
            // dimension and "w12" otherwise; uncategorized with value id 7 gives "7" for a cube
            // dimension and "p7" otherwise; categorized with value id 0 gives ""; categorized with
            // value id 7 gives "R7" for a cube dimension with children and "7" otherwise.
            if (isUncategorized)
            {
                if (valueId == 0)
                {
                    string header = isCubeAndDimension ? "P" : "w";
                    return header + id.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    string header = isCubeAndDimension ? string.Empty : "p";
                    return header + valueId.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                if (valueId == 0)
                {
                    return string.Empty;
                }
                else
                {
                    var header = (isCubeAndDimension && dimensionHasChildren) ? "R" : string.Empty;
                    return header + valueId.ToString(CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion

        /// <summary>
        /// Filled once by the constructor and read by validation and by the attribute and dimension
        /// loop.
        /// </summary>
        private readonly Dictionary<ReportElementType, ReportElement> typeToElement;

        // Account,Level,Version,Time are required parameters
        private AccountElement account;

        /// <summary>
        /// This field and the ones next to it stay null until ValidateParameters finds matching
        /// elements.
        /// </summary>
        private LevelElement level;

        private VersionElement version;

        private ReportCalendarElement time;

        /// <summary>
        /// Read once when the type is initialized; if the app setting is absent the value is null
        /// and debug XML output is off.
        /// </summary>
        private static readonly string registryKeyPath = ConfigurationManager.AppSettings.Get("APAdapterKeyLocation");
    }
}
