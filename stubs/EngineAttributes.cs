// Stand-in for the engine's editor attributes (namespace Engine): the editor reads them to show and
// extend entities' properties; there is no editor here, so they only carry their values.
using System;
using System.Drawing.Design;

namespace Engine
{
	[AttributeUsage( AttributeTargets.Class )]
	public class ExtendedFunctionalityDescriptorAttribute : Attribute
	{
		string typeName;

		public ExtendedFunctionalityDescriptorAttribute( string typeName )
		{
			this.typeName = typeName;
		}

		public string TypeName
		{
			get { return typeName; }
		}
	}

	[AttributeUsage( AttributeTargets.Property )]
	public class EditorLimitsRangeAttribute : Attribute
	{
		double minimum;
		double maximum;

		public EditorLimitsRangeAttribute( double minimum, double maximum )
		{
			this.minimum = minimum;
			this.maximum = maximum;
		}

		public double Minimum
		{
			get { return minimum; }
		}

		public double Maximum
		{
			get { return maximum; }
		}
	}

	/// <summary>
	/// The editor's slider for one number.
	/// </summary>
	public class SingleValueEditor : UITypeEditor
	{
	}
}
