/*
 * Wraps one comparison relation parsed from a short keyword, and applies it either to a signed
 * comparison result or to a pair of strings. Codes below 10 are ordering relations handled by
 * SimpleCompare, and codes 11 to 16 are string relations handled by StringCompare.
 * IsSimpleComparation tells callers which of the two methods to call. Instances come from Parse or
 * from the implicit conversion from Code, and ToString yields an operator symbol only for the
 * ordering relations.
 */
using System;

namespace Core.AccessRights.Tools
{
  internal class CompareType
  {
    /// <summary>
    /// Ordering codes are all below 10 and string codes all above it, which the constructor's
    /// threshold relies on; a new code placed on the wrong side would be routed to the wrong
    /// compare method.
    /// </summary>
    public enum Code
    {
      EQUAL = 0, // '='
      NOT_EQUAL = 3, // '!='

      LESS = -1, // '<'
      NOT_LESS = 2, // '>='

      GREATER = 1, // '>'
      NOT_GREATER = -2, // '<='

      STRING_STARTS_WITH = 11, //"start"
      STRING_NOT_STARTS_WITH = 12, //"nstart"

      STRING_ENDS_WITH = 13, //"end"
      STRING_NOT_ENDS_WITH = 14, //"nend"

      STRING_CONTAINS = 15, //"con"
      STRING_NOT_CONTAINS = 16, //"ncon"
    } ;

    private readonly Code code;

    private CompareType(Code code)
    {
      this.code = code;
      // For example, NOT_GREATER (-2) counts as simple, while STRING_CONTAINS (15) does not.
      IsSimpleComparation = (int) code < 10;
    }

    public bool IsSimpleComparation { get; private set; }

    /// <summary>
    /// Matching is exact and case-sensitive, and any other keyword, including null, ends in the
    /// ArgumentException below.
    /// </summary>
    public static CompareType Parse(string stringValue)
    {
      switch (stringValue)
      {
        case "eq":
          return new CompareType(Code.EQUAL);
        case "lt":
          return new CompareType(Code.LESS);
        case "gt":
          return new CompareType(Code.GREATER);
        case "ng":
          return new CompareType(Code.NOT_GREATER);
        case "nl":
          return new CompareType(Code.NOT_LESS);
        case "ne":
          return new CompareType(Code.NOT_EQUAL);
        case "start":
          return new CompareType(Code.STRING_STARTS_WITH);
        case "nstart":
          return new CompareType(Code.STRING_NOT_STARTS_WITH);
        case "end":
          return new CompareType(Code.STRING_ENDS_WITH);
        case "nend":
          return new CompareType(Code.STRING_NOT_ENDS_WITH);
        case "con":
          return new CompareType(Code.STRING_CONTAINS);
        case "ncon":
          return new CompareType(Code.STRING_NOT_CONTAINS);
      }
      throw new ArgumentException("Wrong comparation code", "stringValue");
    }


    /// <summary>
    /// Expects a value whose sign carries the ordering, as CompareTo returns; for example, NOT_LESS
    /// gives true for 0 or 5 and false for -1. String codes fall through to false.
    /// </summary>
    public bool SimpleCompare(int compareResult)
    {
      switch (code)
      {
        case Code.EQUAL:
          return compareResult == 0;
        case Code.GREATER:
          return compareResult > 0;
        case Code.LESS:
          return compareResult < 0;
        case Code.NOT_LESS:
          return compareResult >= 0;
        case Code.NOT_GREATER:
          return compareResult <= 0;
        case Code.NOT_EQUAL:
          return compareResult != 0;
      }
      return false;
    }

    /// <summary>
    /// IndexOf, StartsWith and EndsWith compare using the current culture. Ordering codes reach the
    /// ArgumentException instead of a result.
    /// </summary>
    public bool StringCompare(string string1, string string2)
    {
      switch (code)
      {
        case Code.STRING_CONTAINS:
          return string1.IndexOf(string2) >= 0;
        case Code.STRING_NOT_CONTAINS:
          return string1.IndexOf(string2) < 0;

        case Code.STRING_STARTS_WITH:
          return string1.StartsWith(string2);
        case Code.STRING_NOT_STARTS_WITH:
          return !string1.StartsWith(string2);

        case Code.STRING_ENDS_WITH:
          return string1.EndsWith(string2);
        case Code.STRING_NOT_ENDS_WITH:
          return !string1.EndsWith(string2);
      }
      throw new ArgumentException(String.Format("Unexpected type code [{0}]",
                                                code));
    }

    public static implicit operator CompareType(Code type)
    {
      return new CompareType(type);
    }

    public override string ToString()
    {
      switch (code)
      {
        case Code.EQUAL:
          return "=";

        case Code.GREATER:
          return ">";

        case Code.NOT_LESS:
          return ">=";

        case Code.LESS:
          return "<";

        case Code.NOT_GREATER:
          return "<=";

        case Code.NOT_EQUAL:
          return "!=";
      }
      // String relations have no symbol, so they yield an empty string.
      return "";
    }
  }
}
