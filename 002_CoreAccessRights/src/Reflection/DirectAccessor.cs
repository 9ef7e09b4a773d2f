namespace Core.Reflection
{
    /// <summary>
    /// Gives back the constant it holds, whatever object it is asked about.
    /// </summary>
    public class DirectAccessor : IPropertyAccessor
    {
        private readonly object value;

        public DirectAccessor(object value)
        {
            this.value = value;
        }

        public object Get(object obj)
        {
            return value;
        }

        public override string ToString()
        {
            return value == null ? "null" : value.ToString();
        }
    }
}
