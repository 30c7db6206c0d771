// Stand-in for the engine's EntityType (Engine.EntitySystem): one object per type name, shared by
// every entity of that type.
namespace Engine.EntitySystem
{
	public class EntityType
	{
		internal string name;
		internal System.Type entityClass;

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Entities.Create refuses a second live entity of such a type.
		/// </summary>
		public bool UniqueEntityInstance { get; set; }

		/// <summary>
		/// The editor's naming rule; kept as a value (there is no editor here).
		/// </summary>
		public bool AllowEmptyName { get; set; }

		/// <summary>
		/// The name starts at index 11.
		/// </summary>
		public override string ToString()
		{
			return "EntityType " + name;
		}
	}
}
