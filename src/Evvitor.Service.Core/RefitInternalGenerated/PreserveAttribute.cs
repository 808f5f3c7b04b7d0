// ReSharper disable All

using System;
using System.Diagnostics.CodeAnalysis;

namespace Evvitor.Service.Core.RefitInternalGenerated
{
    /// <summary>
    /// Holds no logic. It can mark constructors, types, fields, events, methods and properties, and
    /// carries two public flags, AllMembers and Conditional, for callers to set. As a top-level
    /// class with no access modifier, it is internal.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [AttributeUsage(
        AttributeTargets.Constructor   | 
        AttributeTargets.Class         | 
        AttributeTargets.Delegate      |
        AttributeTargets.Enum          | 
        AttributeTargets.Field         | 
        AttributeTargets.Event         |
        AttributeTargets.Interface     | 
        AttributeTargets.Method        | 
        AttributeTargets.Property      | 
        AttributeTargets.Struct)]
    sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
