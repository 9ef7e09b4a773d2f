using System;
using System.Reflection;

namespace Core.Reflection
{
    /// <summary>
    /// Reads a public property by name; a dotted path such as "Owner.Name" reads nested properties.
    /// An unknown name throws ArgumentException, and a getter that throws arrives wrapped in
    /// TargetInvocationException. A null on the way gives null.
    /// </summary>
    public class PropertyAccessor : IPropertyAccessor
    {
        private readonly string path;
        private readonly string[] names;

        public PropertyAccessor(string path)
        {
            this.path = path;
            names = path.Split('.');
        }

        public object Get(object obj)
        {
            foreach (string name in names)
            {
                if (obj == null)
                {
                    return null;
                }
                PropertyInfo property = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    throw new ArgumentException(string.Format("Property '{0}' not found on {1}", name, obj.GetType()));
                }
                obj = property.GetValue(obj, null);
            }
            return obj;
        }

        public override string ToString()
        {
            return path;
        }
    }
}
