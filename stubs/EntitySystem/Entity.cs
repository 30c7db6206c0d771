// Stand-in for the engine's Entity (Engine.EntitySystem): the base of every game object, with its
// shared type, parent and children, create/post-create/destroy steps and counted tick timers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Engine.EntitySystem
{
	public class Entity
	{
		/// <summary>
		/// Marks a field that Entities.Create fills with the entity's type, like the fields named _type.
		/// </summary>
		[AttributeUsage( AttributeTargets.Field )]
		public class TypeFieldAttribute : Attribute
		{
		}

		/// <summary>
		/// One world tick lasts 1/30 s.
		/// </summary>
		public const float TickDelta = 1.0f / 30.0f;

		EntityType type;
		Entity parent;
		List<Entity> children = new List<Entity>();
		ReadOnlyCollection<Entity> childrenReadOnly;
		string name = "";
		int timerCount;
		internal bool postCreated;
		internal bool deleted;
		internal bool shouldDelete;

		public Entity()
		{
			childrenReadOnly = children.AsReadOnly();
		}

		public EntityType Type
		{
			get { return type; }
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		public Entity Parent
		{
			get { return parent; }
		}

		public IList<Entity> Children
		{
			get { return childrenReadOnly; }
		}

		internal void InitFromType( EntityType type, Entity parent )
		{
			this.type = type;
			// Every _type field of the class chain and every [TypeField] field gets the shared type.
			for( System.Type t = GetType(); t != typeof( Entity ); t = t.BaseType )
			{
				foreach( var field in t.GetFields( System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
					System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly ) )
				{
					if( field.Name != "_type" && !field.IsDefined( typeof( TypeFieldAttribute ), false ) )
						continue;
					if( !field.FieldType.IsInstanceOfType( type ) )
						Log.Fatal( "Entity: The type \"{0}\" does not fit the field {1}.{2}.", type.Name, t.Name, field.Name );
					field.SetValue( this, type );
				}
			}
			this.parent = parent;
			if( parent != null )
				parent.children.Add( this );
		}

		/// <summary>
		/// Called by Entities.Create after the type fields are filled, before OnPreCreate.
		/// </summary>
		internal virtual void OnCreateFromType()
		{
		}

		internal void CallPreCreate()
		{
			OnPreCreate();
		}

		/// <summary>
		/// Runs OnPostCreate( false ) then OnPostCreate2( false ).
		/// </summary>
		public void PostCreate()
		{
			OnPostCreate( false );
			OnPostCreate2( false );
			postCreated = true;
			OnAfterPostCreate();
		}

		internal virtual void OnAfterPostCreate()
		{
		}

		internal virtual void OnWorldTickStart()
		{
		}

		internal virtual void OnPhysicsStepDone()
		{
		}

		protected virtual void OnPreCreate()
		{
		}

		protected virtual void OnPostCreate( bool loaded )
		{
		}

		protected virtual void OnPostCreate2( bool loaded )
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnTick()
		{
		}

		/// <summary>
		/// Reads the entity's part of a map file before it is post-created; false when it is broken.
		/// </summary>
		public bool Load( Engine.Utils.TextBlock block )
		{
			return OnLoad( block );
		}

		/// <summary>
		/// Writes the entity's part of a map file.
		/// </summary>
		public void Save( Engine.Utils.TextBlock block )
		{
			OnSave( block );
		}

		protected virtual bool OnLoad( Engine.Utils.TextBlock block )
		{
			return true;
		}

		protected virtual void OnSave( Engine.Utils.TextBlock block )
		{
		}

		protected virtual void OnPreloadResources()
		{
		}

		/// <summary>
		/// Timers count: OnTick runs each world tick while more timers are added than removed.
		/// </summary>
		public void AddTimer()
		{
			if( deleted )
				return;
			timerCount++;
			if( timerCount == 1 )
				EntitySystemWorld.Instance.timerEntities.Add( this );
		}

		public void RemoveTimer()
		{
			if( timerCount == 0 )
				return;
			timerCount--;
			if( timerCount == 0 )
				EntitySystemWorld.Instance.timerEntities.Remove( this );
		}

		internal bool HasTimer
		{
			get { return timerCount != 0; }
		}

		internal void CallTick()
		{
			OnTick();
		}

		/// <summary>
		/// Removes the entity and its children at once: no more ticks, OnDestroy runs.
		/// </summary>
		public void SetDeleted()
		{
			if( deleted )
				return;
			deleted = true;
			for( int n = children.Count - 1; n >= 0; n-- )
				children[ n ].SetDeleted();
			if( timerCount != 0 )
			{
				timerCount = 0;
				EntitySystemWorld.Instance.timerEntities.Remove( this );
			}
			OnDestroy();
			if( parent != null )
				parent.children.Remove( this );
			Entities.Instance.list.Remove( this );
		}

		/// <summary>
		/// Removes the entity at the end of the current world tick.
		/// </summary>
		public void SetShouldDelete()
		{
			shouldDelete = true;
		}

		public override string ToString()
		{
			return string.Format( "{0} ({1})", name, type != null ? type.Name : GetType().Name );
		}
	}
}
