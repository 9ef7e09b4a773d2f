using System;

namespace Core.Types
{
    /// <summary>
    /// Describes how a method's outputs depend on its inputs, such as "=>halt" for a method that
    /// never returns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        public ContractAnnotationAttribute(string contract)
        {
            Contract = contract;
        }

        public string Contract { get; private set; }
    }
}
