// Stand-in for the engine's particle system (namespace Engine.Renderer): the particles are effects
// art and are not simulated; a particle system knows its name and how fast it runs.
namespace Engine.Renderer
{
	public class ParticleSystem
	{
		string name;

		internal ParticleSystem( string name )
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// 1 runs the particles at normal speed, 0 stops them.
		/// </summary>
		public float SpeedFactor { get; set; } = 1;
	}
}
