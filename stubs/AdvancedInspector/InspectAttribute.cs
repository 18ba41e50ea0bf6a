// Stand-in for Advanced Inspector (AdvancedInspector.InspectAttribute), an editor extension no
// registry serves: marks members the editor's inspector shows (methods as buttons). Nothing reads it
// here; the tests call such methods directly.
using System;

namespace AdvancedInspector
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property)]
	public class InspectAttribute : Attribute
	{
	}
}
