// Stand-in for the engine's RenderSystem (namespace Engine.Renderer): there is no graphics device
// here, so it is never lost.
namespace Engine.Renderer
{
	public class RenderSystem
	{
		static RenderSystem instance = new RenderSystem();

		public static RenderSystem Instance
		{
			get { return instance; }
		}

		public bool IsDeviceLost()
		{
			return false;
		}
	}
}
