/*
 * Reads connection settings from XML config files and turns them into temporary Registry table
 * rows, so the installer writes them as registry values. ProcessConnectionConfig walks the
 * ProcessConnectionConfig table and resolves each row's config path. It asks
 * GetConnectionDefinitions for the connections whose required elements are all present, then
 * inserts one Registry row per collected value under the row's key and component. Comma-separated
 * lists of 'element' or 'element=registryName' entries map config elements to registry value
 * names. The action fails unless at least one connection across all rows yields a value, and any
 * exception is turned into Failure by TryCustomAction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class ConnectionActions
    {
        /// <summary>
        /// One connection element: its name, taken from the attribute or generated, and the
        /// registry value names mapped to their element text.
        /// </summary>
        private class ConnectionDefinition
        {
            public string Name { get; }
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

            public ConnectionDefinition(string name)
            {
                Name = name;
            }
        }

        [CustomAction]
        public static ActionResult ProcessConnectionConfig(Session session)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }

            session.Log("Starting {0} action...", nameof(ProcessConnectionConfig));

            return Utility.TryCustomAction(session, () =>
            {
                // Shared across all table rows. An empty table, or rows whose connections all
                // carry no values, leave it false and fail the action.
                bool validConnectionFound = false;

                using (var view = session.Database.OpenView("select `ConfigPath`, `RegistryKeyPath`, `ComponentName`, `RequiredValueNames`, `OptionalValueNames`, `IsCommonConfig` from `ProcessConnectionConfig`"))
                {
                    if (view == null)
                    {
                        session.Log("Unable to open a view for the ProcessConnectionConfig table.");
                        return ActionResult.Failure;
                    }

                    view.Execute();

                    Record record;
                    while ((record = view.Fetch()) != null)
                    {
                        // Only ConfigPath goes through session.Format, so [Property] references
                        // resolve here but not in the registry key path.
                        var configPath = session.Format(record.GetString(1));
                        if (!File.Exists(configPath))
                        {
                            session.Log("The specified config file path is not valid. Path: {0}", configPath);
                            return ActionResult.Failure;
                        }

                        var requiredValueNames = record.GetString(4);
                        var optionalValueNames = record.GetString(5);
                        var registryKeyPath = record.GetString(2);

                        var connectionDefinitions = GetConnectionDefinitions(configPath, requiredValueNames, optionalValueNames, registryKeyPath, session);
                        // null comes only from XML that fails to parse or a wrong root element; an
                        // empty list passes this check and simply adds no rows.
                        if (connectionDefinitions == null)
                        {
                            session.Log("No valid connections were found in the specified config file: " + configPath);
                            return ActionResult.Failure;
                        }

                        var componentName = record.GetString(3);
                        // Boolean.Parse accepts 'True' or 'False' in any case; other text throws
                        // FormatException, which TryCustomAction reports as Failure.
                        var isCommonConfig = Boolean.Parse(record.GetString(6));

                        using (var registryView = session.Database.OpenView("select * from `Registry`"))
                        {
                            registryView.Execute();

                            foreach (var connectionDefinition in connectionDefinitions)
                            {
                                if (connectionDefinition.Values.Count > 0)
                                {
                                    validConnectionFound = true;
                                }

                                // A common config writes every connection's values into one key;
                                // otherwise each connection gets a subkey, e.g. key 'Software\App'
                                // and connection 'default' give 'Software\App\default'.
                                var regKey = isCommonConfig ? registryKeyPath : Path.Combine(registryKeyPath, connectionDefinition.Name);

                                foreach (var kvp in connectionDefinition.Values)
                                {
                                    // Fields follow the Registry table columns: a fresh 32-digit
                                    // hex key from the GUID, root -1 (resolved by Windows
                                    // Installer from whether the install is per-user or
                                    // per-machine), key, value name, value and component.
                                    // InsertTemporary adds the row for this session only, without
                                    // saving it to the package.
                                    using (var registryEntry = new Record(Guid.NewGuid().ToString("N"), -1, regKey, kvp.Key, kvp.Value, componentName))
                                    {
                                        registryView.Modify(ViewModifyMode.InsertTemporary, registryEntry);
                                    }
                                }
                            }
                        }
                    }
                }

                if (!validConnectionFound)
                {
                    session.Log("No valid connections were found in the specified config file.");
                    return ActionResult.Failure;
                }

                return ActionResult.Success;
            });
        }

        /// <summary>
        /// Returns the connections that pass the required-value check, or null when the file is not
        /// well-formed XML or its root is not 'connections'. For example, 'Server=DbServer' reads
        /// the Server child and stores its text as value DbServer, while 'Timeout' is stored under
        /// the name Timeout.
        /// </summary>
        private static IEnumerable<ConnectionDefinition> GetConnectionDefinitions(string filePath, string requiredValueNames, string optionalValueNames, string registryKey, Session session)
        {
            var connectionDefinitions = new List<ConnectionDefinition>();

            // A null list becomes empty, so no names of that kind are checked.
            var requiredValueNamesArray = requiredValueNames?.Split(',') ?? new string[] { };
            var optionalValueNamesArray = optionalValueNames?.Split(',') ?? new string[] { };

            XDocument doc;
            try
            {
                // Only XmlException is caught here; other load errors, such as a locked file,
                // reach TryCustomAction.
                doc = XDocument.Load(filePath);
            }
            catch(System.Xml.XmlException ex)
            {
                session.Log("An error occurred while reading the config file \"{0}\". Details: {1}", filePath, ex.Message);
                return null;
            }

            if (string.CompareOrdinal(doc.Root.Name.LocalName, "connections") != 0)
            {
                session.Log("Config file root element is incorrect.");
                return null;
            }

            int connectionIndex = 0;

            session.Log("Required Value Names: " + String.Join(", ", requiredValueNames));
            session.Log("Optional Value Names: " + String.Join(", ", optionalValueNames));
            session.Log("Registry Key Path: {0}", registryKey);

            foreach (var connectionNode in doc.Root.Elements("connection"))
            {
                var name = connectionNode.Attribute("name")?.Value;

                ++connectionIndex;
                if (String.IsNullOrEmpty(name))
                {
                    // connectionIndex counts every connection element, named or not. With a named
                    // first element followed by two unnamed ones, the names are the given name,
                    // 'connection2' and 'connection3'; only an unnamed first element becomes
                    // 'default'.
                    name = connectionIndex == 1 ? "default" : "connection" + connectionIndex.ToString(CultureInfo.CurrentCulture);
                }
                var connectionDefinition = new ConnectionDefinition(name);
                bool requiredMissing = false;

                session.Log("Attempting to use the \"{0}\" connection", name);

                foreach (var requiredValue in requiredValueNamesArray)
                {
                    if (!string.IsNullOrWhiteSpace(requiredValue))
                    {
                        var parts = requiredValue.Split('=');
                        // SingleOrDefault throws if a connection has two children with that name,
                        // which fails the whole action.
                        var element = connectionNode.Elements(parts[0]).SingleOrDefault();
                        var registryName = parts.Length == 2 ? parts[1] : parts[0];
                        if (element == null || string.IsNullOrWhiteSpace(element?.Value))
                        {
                            session.Log("Required element \"{0}\" for connection \"{1}\" was not found, or its value is null, empty or whitespace.", registryName, name);
                            // A missing required value stops the remaining required names for this
                            // connection, and the connection is not used.
                            requiredMissing = true;
                            break;
                        }

                        session.Log("Adding required element \"{0}\" with value \"{1}\" for connection \"{2}\".", registryName, element.Value, name);

                        // Dictionary.Add throws on a registry name already added for this
                        // connection, for example one listed as both required and optional, and
                        // the action then fails.
                        connectionDefinition.Values.Add(registryName, element.Value);
                    }
                }

                foreach (var optionalValue in optionalValueNamesArray)
                {
                    if (!string.IsNullOrWhiteSpace(optionalValue))
                    {
                        var parts = optionalValue.Split('=');
                        var element = connectionNode.Elements(parts[0]).SingleOrDefault();
                        var registryName = parts.Length == 2 ? parts[1] : parts[0];
                        if (element == null || element.Value == null)
                        {
                            session.Log("Optional element \"{0}\" for connection \"{1}\" was not found, or its value is null, empty or whitespace.", registryName, name);
                        }
                        else
                        {
                            session.Log("Adding optional element \"{0}\" with value \"{1}\" for connection \"{2}\".", registryName, element.Value, name);

                            connectionDefinition.Values.Add(registryName, element.Value);
                        }
                    }

                }
                // Every required value must be present, and the count of all values must reach
                // the number of required names.
                if (!requiredMissing && connectionDefinition.Values.Count >= requiredValueNamesArray.Length)
                {
                    connectionDefinitions.Add(connectionDefinition);
                }
            }

            return connectionDefinitions;
        }
    }
}
