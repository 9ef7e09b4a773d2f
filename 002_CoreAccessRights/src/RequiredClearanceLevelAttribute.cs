/*
 * Marks an access-right class with the clearance level that grants it when no verifier is
 * configured for its id.
 */
using System;

namespace Core.AccessRights
{

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RequiredClearanceLevelAttribute : Attribute
    {
        public RequiredClearanceLevelAttribute(int clearanceLevel)
        {
            RequiredClearanceLevel = clearanceLevel;
        }

        public int RequiredClearanceLevel { get; private set; }
    }
}
