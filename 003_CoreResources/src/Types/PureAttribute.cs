using System;

namespace Core.Types
{
    /// <summary>
    /// Marks a method that changes no visible state.
    /// </summary>
    public sealed class PureAttribute : Attribute
    {
    }
}
