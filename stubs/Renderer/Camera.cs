// Stand-in for the engine's Camera and RendererWorld (Engine.Renderer): a camera with a position,
// a view direction and a far distance, recording its debug geometry; the renderer holds the main
// camera.
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class Camera
	{
		public enum Purposes
		{
			MainCamera,
			ShadowMap,
		}

		DebugGeometry debugGeometry = new DebugGeometry();

		public Camera( Purposes purpose )
		{
			Purpose = purpose;
		}

		public Purposes Purpose { get; set; }

		public Vec3 Position { get; set; }

		public Vec3 Direction { get; set; } = new Vec3( 1, 0, 0 );

		public float FarClipDistance { get; set; } = 1000;

		public DebugGeometry DebugGeometry
		{
			get { return debugGeometry; }
		}

		/// <summary>
		/// Cameras here live as long as their owners: none is disposed.
		/// </summary>
		public bool _IsDisposed()
		{
			return false;
		}

		/// <summary>
		/// A quick view test: the bounds hold the camera, or lie partly in front of it and nearer
		/// than the far distance.
		/// </summary>
		public bool IsIntersectsFast( Bounds bounds )
		{
			if( bounds.IsContainsPoint( Position ) )
				return true;
			if( bounds.GetPointDistance( Position ) > FarClipDistance )
				return false;
			for( int n = 0; n < 8; n++ )
			{
				Vec3 corner = new Vec3( ( n & 1 ) != 0 ? bounds.Maximum.X : bounds.Minimum.X,
					( n & 2 ) != 0 ? bounds.Maximum.Y : bounds.Minimum.Y, ( n & 4 ) != 0 ? bounds.Maximum.Z : bounds.Minimum.Z );
				if( Vec3.Dot( corner - Position, Direction ) > 0 )
					return true;
			}
			return false;
		}
	}

	public sealed class RendererWorld
	{
		static RendererWorld instance = new RendererWorld();

		Camera defaultCamera = new Camera( Camera.Purposes.MainCamera );
		Viewport defaultViewport = new Viewport();

		public static RendererWorld Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The main camera.
		/// </summary>
		public Camera DefaultCamera
		{
			get { return defaultCamera; }
		}

		/// <summary>
		/// The viewport that the main camera draws into.
		/// </summary>
		public Viewport DefaultViewport
		{
			get { return defaultViewport; }
		}

		/// <summary>
		/// The time, in seconds, of the frame being drawn; whoever draws the frames sets it.
		/// </summary>
		public float FrameRenderTime { get; set; }
	}
}
