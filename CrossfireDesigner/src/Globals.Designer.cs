namespace CrossfireDesigner
{
    using System;
    
    
    /// <summary>
    /// Provides access to the add-in, its application factory and its ribbons.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    internal sealed partial class Globals
    {
        
        private static Microsoft.Office.Tools.Excel.ApplicationFactory _factory;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Globals"/> class.
        /// </summary>
        private Globals()
        {
        }
        
        /// <summary>
        /// Gets or sets the add-in.
        /// </summary>
        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            set
            {
                if ((_ThisAddIn == null))
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the application-level factory that creates VSTO Add-ins from add-in extensions.
        /// </summary>
        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if ((_factory == null))
                {
                    _factory = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if ((_ThisRibbonCollection == null))
                {
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
    }
}
