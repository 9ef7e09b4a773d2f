using System;

namespace Core.Types
{
    /// <summary>
    /// Marks a type or member that is used from outside this code.
    /// </summary>
    public sealed class PublicAPIAttribute : Attribute
    {
    }
}
