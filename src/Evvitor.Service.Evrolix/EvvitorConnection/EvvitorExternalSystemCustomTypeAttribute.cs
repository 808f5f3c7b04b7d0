using System;

namespace Evvitor.Service.Evrolix.EvvitorConnection
{
	/// <summary>
	/// Marks a custom settings property that takes the external system attribute named "custom" +
	/// the given name, or + the property name when no name is given.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class EvvitorExternalSystemCustomTypeAttribute : Attribute
	{
		public EvvitorExternalSystemCustomTypeAttribute(string name = null)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
