using System;

namespace Core.Networking.Rest
{
    /// <summary>
    /// Base of the attributes that describe a REST service and its methods.
    /// </summary>
    public abstract class BaseRestAttribute : Attribute
    {
    }
}
