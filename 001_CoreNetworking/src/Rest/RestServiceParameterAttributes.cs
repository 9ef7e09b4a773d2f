/*
 * Parameter attributes for REST methods: a query parameter with a name, options for defaults and a
 * default value, plus two marker attributes for fixed-route and body parameters that carry no
 * data. Each may be placed once per parameter and is not inherited. A new query attribute starts
 * with the server-default option on and the value-type default option off.
 */
using System;
using Core.Tools;

namespace Core.Networking.Rest
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
    public class RestQueryParamAttribute : Attribute
    {
        #region Properties

        public string Name { get; set; }

        public bool UseDefaultParameterValueOnServerIfAvailable { get; set; }

        public bool UseTypeDefaultForValueTypeIfNotExists { get; set; }

        public string DefaultValue { get; set; }

        #endregion

        public RestQueryParamAttribute()
        {
            UseTypeDefaultForValueTypeIfNotExists = false;
            UseDefaultParameterValueOnServerIfAvailable = true;
        }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
    public class RestRouteFixedParamAttribute : Attribute
    {
        public RestRouteFixedParamAttribute()
        {

        }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
    public class RestBodyParamAttribute : Attribute
    {
        public RestBodyParamAttribute()
        {

        }
    }
}
