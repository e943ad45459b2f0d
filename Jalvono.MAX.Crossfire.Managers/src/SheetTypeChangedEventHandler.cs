using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Jalvono.MAX.Crossfire.Managers
{

    /// <summary>
    /// This delegate defines the arguments supplied in the event that
    /// occurs when the currently selected sheet changes type
    /// </summary>
    /// <param name="range">The template region whose sheet changed type.</param>
    public delegate void SheetTypeChangedEventHandler(TemplateRegion range);

}
