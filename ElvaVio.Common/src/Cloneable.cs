namespace ElvaVio.Common
{
    /// <summary>
    /// An object that makes a copy of itself and of everything it holds.
    /// </summary>
    public interface IDeepCloneable<out T>
    {
        T DeepClone();
    }

    /// <summary>
    /// An object that makes a copy of itself sharing what it holds.
    /// </summary>
    public interface IShallowCloneable<out T>
    {
        T ShallowClone();
    }
}
