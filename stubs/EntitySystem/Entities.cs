// Stand-in for the engine's Entities (Engine.EntitySystem): makes entities from their types and
// finds them by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Engine.EntitySystem
{
	public sealed class Entities
	{
		static Entities instance = new Entities();

		internal List<Entity> list = new List<Entity>();

		public static Entities Instance
		{
			get { return instance; }
		}

		public Entity Create( string typeName, Entity parent )
		{
			EntityType type = EntityTypes.Instance.GetByName( typeName );
			if( type == null )
				Log.Fatal( "Entities: Create: The type \"{0}\" is not defined.", typeName );
			return Create( type, parent );
		}

		/// <summary>
		/// Makes the entity, fills its type fields, adds it to the parent's children, makes what its
		/// type says it carries (a map object's attached objects) and runs OnPreCreate. PostCreate is
		/// the caller's.
		/// </summary>
		public Entity Create( EntityType type, Entity parent )
		{
			if( type.UniqueEntityInstance && list.Exists( e => e.Type == type ) )
				Log.Fatal( "Entities: Create: Only one entity of the type \"{0}\" may exist.", type.Name );
			Entity entity = null;
			try
			{
				entity = (Entity)Activator.CreateInstance( type.entityClass, true );
			}
			catch( TargetInvocationException e )
			{
				ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
			}
			entity.InitFromType( type, parent );
			list.Add( entity );
			entity.OnCreateFromType();
			entity.CallPreCreate();
			return entity;
		}

		public Entity GetByName( string name )
		{
			foreach( Entity entity in list )
			{
				if( entity.Name == name && name != "" )
					return entity;
			}
			return null;
		}
	}
}
