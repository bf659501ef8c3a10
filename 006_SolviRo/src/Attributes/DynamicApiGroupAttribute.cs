/*
 * Attribute for classes or methods that carries one group name, set only through the constructor.
 */
using System;

namespace SolviRo.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class DynamicApiGroupAttribute : Attribute
    {
        public string GroupName { get; }

        public DynamicApiGroupAttribute(string groupName)
        {
            GroupName = groupName;
        }
    }
}
