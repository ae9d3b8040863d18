using System;

namespace DummyAdvancedInspectorAttributes
{
	/// <summary>
	/// Marks a member the inspector shows; it has no effect at run time.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class InspectAttribute : Attribute
	{
		public InspectAttribute() { }

		public InspectAttribute(string condition) { }
	}
}
