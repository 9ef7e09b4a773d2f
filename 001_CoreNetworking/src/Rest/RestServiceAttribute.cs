/*
 * Attribute that marks an interface as a REST service with an optional Name; it may appear once
 * per interface and is not inherited.
 */
using System;
using Core.Tools;
using Core.Types;

namespace Core.Networking.Rest
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
    public class RestServiceAttribute : BaseRestAttribute
    {
        #region Properties

        public string Name { get; set; }

        #endregion

        public RestServiceAttribute()
        {
        }
    }
}
