/*
 * Contract for settings that are filled property by property and then validated as a whole.
 */
using System.Reflection;

namespace Evvitor.Service.Evrolix.EvvitorConnection
{
	public abstract class CustomSettingsBase
	{
		public abstract bool IsValid { get; }

		public abstract bool OnAfterPropertyInitialization();

		public abstract bool OnInitializeProperty(PropertyInfo info, string value);
	}
}
