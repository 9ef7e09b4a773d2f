using System;

namespace Core.Types
{
    /// <summary>
    /// Marks a method whose return value must be used.
    /// </summary>
    public sealed class MustUseReturnValueAttribute : Attribute
    {
    }
}
