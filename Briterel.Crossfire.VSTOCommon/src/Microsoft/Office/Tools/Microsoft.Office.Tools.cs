/*
 * COM interface declarations for custom task panes, matched to the host's types by GUID through
 * TypeIdentifier.
 */
namespace Microsoft.Office.Tools;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using System.Windows.Forms;

[ComImport]
[Guid("881b42fd-484d-4494-8500-779de4e4aac1")]
[TypeIdentifier]
public interface CustomTaskPane : IDisposable
{
    event EventHandler VisibleChanged;
    Microsoft.Office.Core.MsoCTPDockPosition DockPosition { get; set; }
    int Width { get; set; }
    bool Visible { get; set; }
    UserControl Control { get; }
}

/// <summary>
/// DefaultMember names Item as the indexer for late-bound callers, and Add takes the hosted
/// control, the pane title and a window object.
/// </summary>
[ComImport]
[Guid("C3A84BF1-E95B-4d23-952D-59E35673958E")]
[DefaultMember("Item")]
[TypeIdentifier]
public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IEnumerable, IDisposable
{
    CustomTaskPane Add(UserControl control, string title, object window);
    bool Remove(CustomTaskPane customTaskPane);
}
