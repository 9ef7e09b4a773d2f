namespace Core.Reflection
{
    /// <summary>
    /// Reads a value from an object, for example one of its properties.
    /// </summary>
    public interface IPropertyAccessor
    {
        object Get(object obj);
    }
}
