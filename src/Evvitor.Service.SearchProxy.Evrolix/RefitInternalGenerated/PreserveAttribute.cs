/*
 * Declares an internal sealed marker attribute excluded from code coverage. It can be placed on
 * types, constructors, methods, properties, fields, events, interfaces and delegates, and carries
 * two public boolean fields.
 */
namespace Evvitor.Service.SearchProxy.Evrolix.RefitInternalGenerated {
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsage (global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute {
        // Fields
        public bool AllMembers;
        public bool Conditional;
    }
    
}
