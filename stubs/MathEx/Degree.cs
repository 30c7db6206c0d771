// Stand-in for the engine's math library (Engine.MathEx): angles as float wrappers, Degree and
// Radian, each converting to and from float. Degree also reads from text (as in
// [DefaultValue( typeof( Degree ), "30.0f" )]) through DegreeConverter.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Engine.MathEx
{
	[TypeConverter( typeof( DegreeConverter ) )]
	public struct Degree
	{
		float value;

		public Degree( float value )
		{
			this.value = value;
		}

		public static implicit operator Degree( float value )
		{
			return new Degree( value );
		}

		public static implicit operator float( Degree degree )
		{
			return degree.value;
		}

		public Radian InRadians()
		{
			return new Radian( value * ( MathFunctions.PI / 180.0f ) );
		}

		// Reads "30", "30.0" or "30.0f".
		public static Degree Parse( string text )
		{
			text = text.Trim();
			if( text.EndsWith( "f" ) || text.EndsWith( "F" ) )
				text = text.Substring( 0, text.Length - 1 );
			return new Degree( float.Parse( text, CultureInfo.InvariantCulture ) );
		}
	}

	public struct Radian
	{
		float value;

		public Radian( float value )
		{
			this.value = value;
		}

		public static implicit operator float( Radian radian )
		{
			return radian.value;
		}

		public Degree InDegrees()
		{
			return new Degree( value * ( 180.0f / MathFunctions.PI ) );
		}
	}

	public class DegreeConverter : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string ) || base.CanConvertFrom( context, sourceType );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			string text = value as string;
			if( text != null )
				return Degree.Parse( text );
			return base.ConvertFrom( context, culture, value );
		}
	}
}
