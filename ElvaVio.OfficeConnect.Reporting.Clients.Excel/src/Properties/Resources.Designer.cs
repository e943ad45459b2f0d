namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElvaVio.OfficeConnect.Reporting.Clients.Excel.Properties.Resour" +
                            "ces", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AllElementTypesInUseAsParameters {
            get {
                return ResourceManager.GetString("AllElementTypesInUseAsParameters", resourceCulture);
            }
        }
        
        internal static string ExcelTaskPaneTitle {
            get {
                return ResourceManager.GetString("ExcelTaskPaneTitle", resourceCulture);
            }
        }
        
        internal static string FindReplaceTaskPaneName {
            get {
                return ResourceManager.GetString("FindReplaceTaskPaneName", resourceCulture);
            }
        }
        
        internal static string ManageGroupsTaskPaneName {
            get {
                return ResourceManager.GetString("ManageGroupsTaskPaneName", resourceCulture);
            }
        }
        
        internal static string WorksheetFiltersDescriptionText {
            get {
                return ResourceManager.GetString("WorksheetFiltersDescriptionText", resourceCulture);
            }
        }
    }
}
