using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Reporting.DataAdapter.AP;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
	/// <summary>
	/// Class that maps legacy element keys and node ids to element identities of a <see cref="ReportElementResult"/>
	/// </summary>
	internal class DataMapper
	{
		/// <summary>
		/// Offset for the Ids of the Uncategorized Dimension nodes
		/// </summary>
		internal const int FirstUncategorizedLevelId = 25001;

		/// <summary>
		/// Suffix to denote uncategorized items in key code.
		/// </summary>
		private const string UncatSuffix = " (Uncategorized)";

		/// <summary>
		/// Lookup keys are "Account"+id, "Version"+id, and either "Level"+id or the element name
		/// for uncategorized levels. Dimension keys are the type name followed by "Dimension"+id or
		/// by the element name. For example, type "Region" with element id 7 gives the key
		/// "RegionDimension7".
		/// </summary>
		private readonly ReportElementResult result;
		private readonly Dictionary<string, PlanningElementIdentity> accounts = new Dictionary<string, PlanningElementIdentity>();
		private readonly Dictionary<int, PlanningElementType> dimensionIdToElementType = new Dictionary<int, PlanningElementType>();
		private readonly Dictionary<string, PlanningElementType> dimensionNames = new Dictionary<string, PlanningElementType>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, PlanningElementIdentity> dimensions = new Dictionary<string, PlanningElementIdentity>();
		private readonly Dictionary<string, PlanningElementIdentity> levels = new Dictionary<string, PlanningElementIdentity>();
		private readonly Dictionary<int, PlanningElementIdentity> nodeIds = new Dictionary<int, PlanningElementIdentity>();
		private readonly Dictionary<string, PlanningElementIdentity> versions = new Dictionary<string, PlanningElementIdentity>();
		/// <summary>
		/// Uncategorized levels get synthetic node ids counting up from 25001, in tree order.
		/// </summary>
		private int nextUncategorizedLevelId = FirstUncategorizedLevelId;

		/// <summary>
		/// Creates an instance of DataMapper
		/// </summary>
		/// <param name="dataSession">DataSession object which contains <see cref="ReportElementResult"/></param>
		internal DataMapper(DataSession dataSession)
		{
			if (dataSession == null)
			{
				throw new ArgumentNullException(nameof(dataSession));
			}

			result = dataSession.GetElements(GetElementsOption.MostCurrent);
			InitializeLookupTables();
		}

		/// <summary>
		/// Method that returns <see cref="EntityIdentity"/> for nodeId
		/// </summary>
		/// <param name="nodeId">key for getting result</param>
		/// <returns><see cref="EntityIdentity"/> for nodeId</returns>
		internal PlanningElementIdentity GetElementIdentityForNodeId(int nodeId)
		{
			// Returns null when the node id is unknown.
			this.nodeIds.TryGetValue(nodeId, out PlanningElementIdentity reportElementIdentity);
			return reportElementIdentity; // Can be null for some cases
		}

		/// <summary>
		/// Method that returns <see cref="EntityIdentity"/> for keyTypeId, keyCode, key
		/// </summary>
		/// <param name="keyTypeId">KeyTypeId for retrieving <see cref="EntityIdentity"/></param>
		/// <param name="keyCode">KeyCode for retrieving <see cref="EntityIdentity"/></param>
		/// <param name="key">Key for retrieving <see cref="EntityIdentity"/></param>
		/// <param name="result">Result object for capturing any warning message if element is not present</param>
		/// <returns><see cref="EntityIdentity"/> for keyTypeId, keyCode, key</returns>
		internal PlanningElementIdentity GetElementIdentityFor(ushort keyTypeId, string keyCode, string key,
			UpgradeResult result)
		{
			// keyCode must be non-null. Types 50, 65 and 66 use the accounts, levels and versions
			// tables. Any other type below 67 gives null, and 67 and above look up dimensions.
			GeneralUtility.CheckNotNull(keyCode, nameof(keyCode));
			switch (keyTypeId)
			{
				case 50:
					return GetElementIdentity(accounts, keyTypeId, keyCode, key, result);
				case 65:
					return GetElementIdentity(levels, keyTypeId, keyCode, key, result);
				case 66:
					return GetElementIdentity(versions, keyTypeId, keyCode, key, result);
				default:
					return keyTypeId < 67
						? null
						: GetElementIdentity(dimensions, keyTypeId, keyCode, key, result);
			}
		}

		/// <summary>
		/// Method that returns <see cref="PlanningElementType"/> for keyTypeId, name
		/// </summary>
		/// <param name="keyTypeId">KeyTypeId for retrieving <see cref="PlanningElementType"/></param>
		/// <param name="name">Name for retrieving <see cref="PlanningElementType"/></param>
		/// <param name="result">Result object for capturing any warning message if element is not present</param>
		/// <returns><see cref="PlanningElementType"/> for keyTypeId, name</returns>
		internal PlanningElementType GetElementTypeFor(ushort keyTypeId, string name, UpgradeResult result)
		{
			switch (keyTypeId)
			{
				case 50:
					return PlanningElementType.AccountElementType;
				case 65:
					return PlanningElementType.LevelElementType;
				case 66:
					return PlanningElementType.VersionElementType;
				default:
					if (keyTypeId < 67)
					{
						return null;
					}

					PlanningElementType elementType;
					// Names are matched ignoring case. An unknown name adds a warning and returns
					// null.
					if (!this.dimensionNames.TryGetValue(name, out elementType))
					{
						result.Add(string.Format(CultureInfo.CurrentCulture, Strings.DimensionNotFound, name), ElvaVio.Common.ResultMessageType.Warning);
					}

					return elementType;
			}
		}

		/// <summary>
		/// Method that returns <see cref="EntityIdentity"/> from ids
		/// </summary>
		/// <param name="ids">Dictionary that contains key values <see cref="EntityIdentity"/></param>
		/// <param name="keyTypeId">KeyTypeId for retrieving <see cref="EntityIdentity"/></param>
		/// <param name="keyCode">KeyCode for retrieving <see cref="EntityIdentity"/></param>
		/// <param name="key">Key for retrieving <see cref="EntityIdentity"/></param>
		/// <param name="result">Result object for capturing any warning message if element is not present</param>
		/// <returns><see cref="EntityIdentity"/> for ids</returns>
		private PlanningElementIdentity GetElementIdentity(Dictionary<string, PlanningElementIdentity> ids,
																ushort keyTypeId, string keyCode, string key, UpgradeResult result)
		{
			PlanningElementIdentity elementIdentity;
			// Key types below 67 use keyCode alone. Dimensions use key+keyCode, which matches the
			// keys built in InitializeDimensionInformation.
			string elementKey = keyTypeId < 67
				? keyCode
				: GetUniqueName(key, keyCode);
			if (!ids.TryGetValue(elementKey, out elementIdentity))
			{
				// On a miss, a warning is added and a fallback identity is built from the digits
				// after the prefix in keyCode. For a dimension whose name is unknown,
				// GetElementTypeFor adds a second warning.
				result.Add(string.Format(CultureInfo.CurrentCulture, Strings.IdentityNotFound, keyCode, key),
					ElvaVio.Common.ResultMessageType.Warning);
				int id;
				PlanningElementType elementType = GetElementTypeFor(keyTypeId, key, result);
				switch (keyTypeId)
				{
					case 50:
						id = GetIdFromKeyCode(keyCode, "Account");
						break;
					case 65:
						id = GetIdFromKeyCode(keyCode, "Level");
						break;
					case 66:
						id = GetIdFromKeyCode(keyCode, "Version");
						break;
					default:
						if (elementType == null)
						{
							// If this is a dimension we need an ElementType.
							var typeIdentity = new PlanningElementTypeIdentity(EntityType.Dimension, 0);
							elementType = new PlanningElementType(typeIdentity, Strings.UndefinedName);
						}

						id = GetIdFromKeyCode(keyCode, "Dimension");
						break;
				}

				if (elementType != null)
				{
					// The uncategorized flag is taken from keyCode ending with " (Uncategorized)".
					elementIdentity = new PlanningElementIdentity(id, elementType, keyCode.EndsWith(UncatSuffix, StringComparison.CurrentCulture));
				}
			}

			return elementIdentity;
		}

		/// <summary>
		/// Generates a user meaningful name from the type and keyCode name.
		/// </summary>
		/// <param name="key">Type attribute of element.</param>
		/// <param name="keyCode">keyCode attribute of element.</param>
		/// <returns>String representing the type name and keyCode.</returns>
		private static string GetUniqueName(string key, string keyCode)
		{
			return key + keyCode;
		}

		/// <summary>
		/// Method that returns Id for keyCode and prefix
		/// </summary>
		/// <param name="keyCode">KeyCode for retrieving Id</param>
		/// <param name="prefix">Prefix string in keyCode</param>
		/// <returns>Id for keyCode and prefix</returns>
		private static int GetIdFromKeyCode(string keyCode, string prefix)
		{
			int id;
			// Only the prefix length is used, and those characters are skipped without being
			// compared. For example, ("Account42", "Account") gives 42. A keyCode no longer than
			// the prefix, or one whose rest is not a number, gives 0.
			return keyCode.Length > prefix.Length && int.TryParse(keyCode.Substring(prefix.Length), NumberStyles.Any, CultureInfo.CurrentCulture, out id)
				? id
				: 0;
		}

		/// <summary>
		/// Method that initializes Dictionaries
		/// </summary>
		private void InitializeLookupTables()
		{
			// Every descendant of every tree is visited. Only planning element identities are
			// used, and other entity types are ignored. Dictionary.Add throws on a duplicate key,
			// so two elements that map to the same key make construction fail.
			foreach (IReportElement<EntityIdentity> element in this.result.ElementTrees.SelectMany(tree => tree.Descendants.Select(node => node.Value)))
			{
				if (element.Id is PlanningElementIdentity elementIdentity)
				{
					PlanningElementType elementType = (PlanningElementType)elementIdentity.ElementType;
					var identityType = (PlanningElementTypeIdentity)elementType.Id;
					switch (identityType.EntityType)
					{
						case EntityType.Account:
							this.accounts.Add("Account" + elementIdentity.Id.ToString(CultureInfo.CurrentCulture), elementIdentity);
							break;
						case EntityType.Dimension:
							this.InitializeDimensionInformation(identityType, elementIdentity, element);
							break;
						case EntityType.Time:
							this.InitializeLevelInformation(elementIdentity, element);
							break;
						case EntityType.Version:
							this.versions.Add("Version" + elementIdentity.Id.ToString(CultureInfo.CurrentCulture), elementIdentity);
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Method that Initializes Level related Dictionaries
		/// </summary>
		/// <param name="elementIdentity">Identity for retrieving Level information</param>
		/// <param name="element">Name that is used to get the Level information</param>
		private void InitializeLevelInformation(PlanningElementIdentity elementIdentity, IReportElement<EntityIdentity> element)
		{
			if (elementIdentity.IsUncategorized)
			{
				this.levels.Add(element.Name, elementIdentity);

				// An id already claimed by an earlier real level is left alone. The counter still
				// advances, so every uncategorized level uses up one id.
				if (!this.nodeIds.ContainsKey(this.nextUncategorizedLevelId))
				{
					this.nodeIds.Add(this.nextUncategorizedLevelId, elementIdentity);
				}

				this.nextUncategorizedLevelId++;
			}
			else
			{
				this.levels.Add("Level" + elementIdentity.Id.ToString(CultureInfo.CurrentCulture), elementIdentity);
				// The indexer lets a later real level replace an existing entry, including a
				// synthetic one, without throwing.
				this.nodeIds[elementIdentity.Id] = elementIdentity;
			}
		}

		/// <summary>
		/// Method that Initializes Dimension related Dictionaries
		/// </summary>
		/// <param name="identityType">Type Identity for keying Dictionaries</param>
		/// <param name="elementIdentity">Identity for retrieving Dimension information</param>
		/// <param name="element">Name that is used to get the Dimension information</param>
		private void InitializeDimensionInformation(PlanningElementTypeIdentity identityType,
				PlanningElementIdentity elementIdentity, IReportElement<EntityIdentity> element)
		{
			int entityId = identityType.EntityId;
			// The element type is registered once per dimension entity id. Type names must be
			// unique ignoring case, or Add throws.
			if (!this.dimensionIdToElementType.ContainsKey(entityId))
			{
				PlanningElementType dimensionType = (PlanningElementType)elementIdentity.ElementType;
				this.dimensionIdToElementType.Add(entityId, dimensionType);
				this.dimensionNames.Add(elementIdentity.PlanningElementType.Name, elementIdentity.PlanningElementType);
			}

			// Attributes are named by the weird dimension+id method.
			string elementName = elementIdentity.IsUncategorized ? element.Name : "Dimension" + elementIdentity.Id.ToString(CultureInfo.CurrentCulture);
			this.dimensions.Add(GetUniqueName(elementIdentity.PlanningElementType.Name, elementName), elementIdentity);
		}
	}
}
