// Stand-in for the PowerPoint interop types (Microsoft.Office.Interop.PowerPoint): plain interfaces with
// only the members the add-ins' PowerPoint helpers call. No PowerPoint stand-in runs them.
namespace Microsoft.Office.Interop.PowerPoint
{
    using System.Collections;
    using Microsoft.Office.Core;

    public interface Application
    {
        Presentations Presentations { get; }

        DocumentWindow ActiveWindow { get; }

        int HWND { get; }
    }

    /// <summary>
    /// The real interop collections also index items through Item; this one, like Slides and
    /// Shapes, offers only Count and enumeration.
    /// </summary>
    public interface Presentations : IEnumerable
    {
        int Count { get; }
    }

    public interface DocumentWindow
    {
        int HWND { get; }
    }

    public interface Presentation
    {
        Slides Slides { get; }
    }

    public interface Slides : IEnumerable
    {
        int Count { get; }
    }

    public interface Slide
    {
        Shapes Shapes { get; }
    }

    public interface Shapes : IEnumerable
    {
        int Count { get; }
    }

    public interface Shape
    {
        MsoShapeType Type { get; }

        OLEFormat OLEFormat { get; }

        LinkFormat LinkFormat { get; }
    }

    public interface OLEFormat
    {
        string ProgID { get; }
    }

    public interface LinkFormat
    {
        string SourceFullName { get; set; }

        void Update();
    }
}
