/*
 * Declares a marker attribute with two flags, AllMembers and Conditional, that may be placed on
 * types and most kinds of members; it is excluded from code coverage, with warnings suppressed.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evvitor.Service.Evrolix.RefitInternalGenerated
{
	#pragma warning disable
	/// <summary>
	/// Attribute to preserve code
	/// </summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor |
		AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
		AttributeTargets.Interface | AttributeTargets.Delegate)]
	internal sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;

		public bool Conditional;
	}
}
