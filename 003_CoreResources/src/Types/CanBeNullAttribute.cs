using System;

namespace Core.Types
{
    /// <summary>
    /// Marks a value that may be null.
    /// </summary>
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
