/*
 * Marker attribute usable once on most kinds of type and member, excluded from code coverage,
 * carrying two flags and no behaviour of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evvitor.Service.Core.ConfigStore.SqlServer.RefitInternalGenerated
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Plain public fields, so they can be set as named arguments where the attribute is
        /// applied.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
