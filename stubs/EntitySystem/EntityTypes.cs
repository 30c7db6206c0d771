// Stand-in for the engine's EntityTypes (Engine.EntitySystem): the registry of entity types by name.
// The engine reads types from data files; here they are defined in code with ManualCreateType.
using System;
using System.Collections.Generic;

namespace Engine.EntitySystem
{
	public sealed class EntityTypes
	{
		static EntityTypes instance = new EntityTypes();

		Dictionary<string, EntityType> types = new Dictionary<string, EntityType>();

		public static EntityTypes Instance
		{
			get { return instance; }
		}

		public EntityType GetByName( string name )
		{
			EntityType type;
			types.TryGetValue( name, out type );
			return type;
		}

		/// <summary>
		/// Defines a type named typeName for the entity class; the type object is of the class whose
		/// full name is the entity class's full name + "Type". A repeat gives the defined type.
		/// </summary>
		public EntityType ManualCreateType( string typeName, Type entityClass )
		{
			EntityType type;
			if( types.TryGetValue( typeName, out type ) )
			{
				// Defining the same type again gives the one type object.
				if( type.entityClass != entityClass )
					Log.Fatal( "EntityTypes: The type \"{0}\" is already defined for another class.", typeName );
				return type;
			}
			Type typeClass = entityClass.Assembly.GetType( entityClass.FullName + "Type" );
			if( typeClass == null || !typeof( EntityType ).IsAssignableFrom( typeClass ) )
				Log.Fatal( "EntityTypes: No type class \"{0}Type\".", entityClass.FullName );
			type = (EntityType)Activator.CreateInstance( typeClass, true );
			type.name = typeName;
			type.entityClass = entityClass;
			types.Add( typeName, type );
			return type;
		}
	}
}
