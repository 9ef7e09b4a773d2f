/*
 * Grants a right when a comparison between two values read from the right holds. CompareType
 * selects either an ordering comparison through IComparable or a string comparison. A false
 * comparison, a null value, and errors from reading, casting or comparing the values all end as
 * SecurityException. The read, cast and compare errors are also logged as warnings.
 */
using System;
using System.Collections.Generic;
using Core.AccessRights.Tools;
using Core.Reflection;
using Core.Resources;
using Core.Tools;
using Core.Types;

namespace Core.AccessRights.Verifiers
{
    internal class SimpleVerifier : IAccessVerifier
    {
        /// <summary>
        /// Accessors for the left and right operands, in the order they are compared.
        /// </summary>
        private IPropertyAccessor param1;
        private IPropertyAccessor param2;
        private CompareType compareType;

        internal SimpleVerifier(IPropertyAccessor param1, IPropertyAccessor param2, CompareType compareType)
        {
            this.param1 = param1;
            this.param2 = param2;
            this.compareType = compareType;
        }

        private IComparable CastToComparable(IPropertyAccessor accessor, IAccessRight right)
        {
            try
            {
                object o = accessor.Get(right);

                // Decimal2, Decimal3 and Decimal4 values are explicitly converted to decimal, so
                // both operands compare as decimal.
                if (o is Decimal2)
                    return (Decimal) (Decimal2) o;
                if (o is Decimal3)
                    return (Decimal) (Decimal3) o;
                if (o is Decimal4)
                    return (Decimal) (Decimal4) o;
                // Other values must implement IComparable. A value that does not raises
                // InvalidCastException, which is rethrown as ArgumentException carrying the
                // accessor's text.
                return (IComparable)accessor.Get(right);
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException(accessor.ToString());
            }
        }

        private bool TryToGetValuesAndCompare(IAccessRight right)
        {
            if (compareType.IsSimpleComparation)
            {
                IComparable cmp1 = CastToComparable(param1, right);
                IComparable cmp2 = CastToComparable(param2, right);
                // A null first operand throws NullReferenceException here, which Verify reports as
                // ConditionNotMet. Operands of different types, such as int and long, make the
                // built-in CompareTo throw ArgumentException, which is reported as
                // PropertyAccessError.
                int result = cmp1.CompareTo(cmp2);

                // Values 5 and 3 give a positive result, and SimpleCompare decides what that
                // result means for this compare type.
                return compareType.SimpleCompare(result);
            }

            // String comparisons cast both values to string. A non-string value throws
            // InvalidCastException, which Verify turns into a refusal.
            return compareType.StringCompare((string) param1.Get(right), (string) param2.Get(right));
        }

        public void Verify(IAccessRight right)
        {
            Verify(right, null);
        }

        public void Verify(IAccessRight right, IDictionary<string, object> additionalParams)
        {
            // An incomplete definition denies without reading any property.
            if (param1 == null || param2 == null || compareType == null)
            {
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.RightDefinitionIncomplete"));
            }
            try
            {
                if (!TryToGetValuesAndCompare(right))
                {
                    throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.ConditionNotMet", ToString()));
                }
            }
            catch (NullReferenceException)
            {
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.ConditionNotMet", ToString()));
            }
            catch (Exception ae) when (ae is ArgumentException || ae is InvalidCastException)
            {
                Log.Instance.LogWarning("AccessRights verification definition error: {0}", ae.Message);
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.PropertyAccessError", ae.Message));
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // Uses the inner exception, when there is one, so the message names the actual
                // error.
                Exception iex = ex;
                if (ex.InnerException != null)
                    iex = ex.InnerException;

                Log.Instance.LogWarning("AccessRights verification definition error: {0}", iex.Message);
                throw new SecurityException(right, EnglishResources.GetString("Core.AccessRights.Verifiers.PropertyAccessError", iex.Message));
            }
        }

        /// <summary>
        /// Appears in denial messages as "param1 compareType param2"; an incomplete definition
        /// shows the incomplete-definition text instead.
        /// </summary>
        public override string ToString()
        {
            if (param1 == null || param2 == null || compareType == null)
                return EnglishResources.GetString("Core.AccessRights.Verifiers.RightDefinitionIncomplete");

            return string.Format("{0} {1} {2}", param1, compareType, param2);
        }
    }
}
