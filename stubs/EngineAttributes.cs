// Stand-in for the engine's editor attributes (namespace Engine): the editor reads them to show and
// extend entities' properties; there is no editor here, so they carry nothing.
using System;
using System.Drawing.Design;

namespace Engine
{
	[AttributeUsage( AttributeTargets.Class )]
	public class ExtendedFunctionalityDescriptorAttribute : Attribute
	{
		public ExtendedFunctionalityDescriptorAttribute( string typeName )
		{
		}
	}

	[AttributeUsage( AttributeTargets.Property )]
	public class EditorLimitsRangeAttribute : Attribute
	{
		public EditorLimitsRangeAttribute( double minimum, double maximum )
		{
		}
	}

	/// <summary>
	/// The editor's slider for one number.
	/// </summary>
	public class SingleValueEditor : UITypeEditor
	{
	}
}
