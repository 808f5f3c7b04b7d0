/*
 * Extension testing whether a string equals any candidate, compared ordinally and
 * case-sensitively.
 */
using System.Linq;

namespace Evvitor.Service.Evrolix
{
	public static class StringUtility
	{
		public static bool EqualsToOneOf(this string source, params string[] candidates)
		{
			return candidates.Any(x => string.Equals(source, x));
		}
	}
}
