using System;

namespace Core.Types
{
    /// <summary>
    /// Marks a value that is never null.
    /// </summary>
    public sealed class NotNullAttribute : Attribute
    {
    }
}
