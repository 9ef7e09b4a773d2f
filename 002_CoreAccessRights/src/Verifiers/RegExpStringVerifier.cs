/*
 * Grants a right when a property read from the right, taken as a string, matches a regular
 * expression. The accessor and the regex come from RegExpStringVerifierCreator and may be null
 * when the definition was incomplete; in that case every check is denied.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core.Reflection;
using Core.Resources;

namespace Core.AccessRights.Verifiers
{
    internal class RegExpStringVerifier : IAccessVerifier
    {
        private IPropertyAccessor paramAccessor;
        private Regex regex;

        internal RegExpStringVerifier(IPropertyAccessor accessor, Regex regex)
        {
            paramAccessor = accessor;
            this.regex = regex;
        }

        public void Verify(IAccessRight right)
        {
            Verify(right, null);
        }

        public void Verify(IAccessRight right, IDictionary<string, object> additionalParams)
        {
            if (regex == null || paramAccessor == null)
            {
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.RightDefinitionIncomplete"));
            }
            else
            {
                // An ArgumentException or an InvalidCastException from a non-string value is
                // rewrapped as PropertyAccessError. The SecurityExceptions thrown inside are
                // neither type, so they pass through unchanged.
                try
                {
					// A null property value counts as a failed condition, not an access error.
					object accessObject = paramAccessor.Get(right);
					if (accessObject == null)
                        throw new SecurityException(right,
                                                    EnglishResources.GetString(
                                                        "Core.AccessRights.Verifiers.ConditionNotMet", ToString()));
					
					string arg = (string)accessObject;
					// IsMatch searches anywhere in the value unless the pattern is anchored: both
					// "^A" and "B" accept "ABC".
					if (!regex.IsMatch(arg))
                    {
                        throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.ConditionNotMet", ToString()));
                    }
                }
                catch (ArgumentException ae)
                {
                    throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.PropertyAccessError", ae.Message));
                }
                catch (InvalidCastException ice)
                {
                    throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.PropertyAccessError", ice.Message));
                }
            }
        }

        /// <summary>
        /// Appears in denial messages as the accessor and the regex joined by a tilde.
        /// </summary>
        public override string ToString()
        {
            return paramAccessor + " ~ " + regex;
        }
    }
}
