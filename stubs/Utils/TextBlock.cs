// Stand-in for the engine's text block (namespace Engine.Utils): an in-memory tree of named blocks,
// each with string attributes and child blocks, as entities save into and load from.
using System.Collections.Generic;

namespace Engine.Utils
{
	public class TextBlock
	{
		public class Attribute
		{
			public string Name;
			public string Value;
		}

		string name;
		List<TextBlock> children = new List<TextBlock>();
		List<Attribute> attributes = new List<Attribute>();

		public TextBlock( string name = "", string data = "" )
		{
			this.name = name;
		}

		public IList<TextBlock> Children
		{
			get { return children.AsReadOnly(); }
		}

		public TextBlock AddChild( string name, string data = "" )
		{
			TextBlock child = new TextBlock( name, data );
			children.Add( child );
			return child;
		}

		//the first child of that name, or null
		public TextBlock FindChild( string name )
		{
			foreach( TextBlock child in children )
			{
				if( child.name == name )
					return child;
			}
			return null;
		}

		public bool IsAttributeExist( string name )
		{
			return FindAttribute( name ) != null;
		}

		//the value, or an empty string when there is no such attribute
		public string GetAttribute( string name )
		{
			Attribute attribute = FindAttribute( name );
			return attribute != null ? attribute.Value : "";
		}

		public void SetAttribute( string name, string value )
		{
			Attribute attribute = FindAttribute( name );
			if( attribute == null )
			{
				attribute = new Attribute();
				attribute.Name = name;
				attributes.Add( attribute );
			}
			attribute.Value = value;
		}

		Attribute FindAttribute( string name )
		{
			foreach( Attribute attribute in attributes )
			{
				if( attribute.Name == name )
					return attribute;
			}
			return null;
		}
	}
}
