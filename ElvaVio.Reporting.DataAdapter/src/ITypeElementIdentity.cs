namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Marks the identity of an element that stands for its whole element type.
    /// </summary>
    public interface ITypeElementIdentity
    {
    }
}
