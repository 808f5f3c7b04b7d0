/*
 * Marker attribute with two public flags, AllMembers and Conditional, and no behavior of its own;
 * it can be put on classes, members, interfaces, enums and delegates.
 */
using System;

namespace Evvitor.Service.EvrolixApi.RefitInternalGenerated {
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : System.Attribute {
        // Fields
        public bool AllMembers;
        public bool Conditional;
    }
}
