// Stand-in for the engine's scene manager (namespace Engine.Renderer): keeps the static mesh objects
// made by the decorative object batches, and draws a frame for a camera by raising each object's
// AddToRenderQueue and keeping the objects that stay in the queue.
using System;
using System.Collections.Generic;
using Engine.MapSystem;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class StaticMeshObject
	{
		public delegate void AddToRenderQueueDelegate( StaticMeshObject obj, Camera camera, ref bool addToRenderQueue );

		Bounds bounds;
		VertexData vertexData;
		IndexData indexData;
		bool castShadows;
		object userData;

		internal StaticMeshObject( Bounds bounds, VertexData vertexData, IndexData indexData, bool castShadows )
		{
			this.bounds = bounds;
			this.vertexData = vertexData;
			this.indexData = indexData;
			this.castShadows = castShadows;
		}

		/// <summary>
		/// Raised for each camera that draws a frame; the handler may take the object out.
		/// </summary>
		public event AddToRenderQueueDelegate AddToRenderQueue;

		public Bounds Bounds
		{
			get { return bounds; }
		}

		public VertexData VertexData
		{
			get { return vertexData; }
		}

		public IndexData IndexData
		{
			get { return indexData; }
		}

		public bool CastShadows
		{
			get { return castShadows; }
			set { castShadows = value; }
		}

		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		public void SetVertexIndexData( VertexData vertexData, IndexData indexData )
		{
			this.vertexData = vertexData;
			this.indexData = indexData;
		}

		public void Dispose()
		{
			SceneManager.Instance.staticMeshObjects.Remove( this );
		}

		internal bool RaiseAddToRenderQueue( Camera camera )
		{
			bool add = true;
			if( AddToRenderQueue != null )
				AddToRenderQueue( this, camera, ref add );
			return add;
		}
	}

	public class SceneManager
	{
		static SceneManager instance = new SceneManager();

		internal List<StaticMeshObject> staticMeshObjects = new List<StaticMeshObject>();
		Camera currentUpdatingCamera;

		public static SceneManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The camera of the frame being drawn.
		/// </summary>
		public Camera CurrentUpdatingCamera
		{
			get { return currentUpdatingCamera; }
		}

		/// <summary>
		/// The position, rotation, scale and material are not kept: the batches pass their vertices
		/// in world space with no transform, and nothing here reads the material.
		/// </summary>
		public StaticMeshObject CreateStaticMeshObject( Bounds bounds, Vec3 position, Quat rotation, Vec3 scale,
			Material material, VertexData vertexData, IndexData indexData, bool castShadows )
		{
			StaticMeshObject obj = new StaticMeshObject( bounds, vertexData, indexData, castShadows );
			staticMeshObjects.Add( obj );
			return obj;
		}

		/// <summary>
		/// Draws a frame for the camera: the map's objects get OnRender, then each object is offered
		/// to the render queue (a shadow map camera takes only the objects that cast shadows), and
		/// the objects that are queued with vertex data are returned.
		/// </summary>
		public List<StaticMeshObject> RenderFrame( Camera camera )
		{
			List<StaticMeshObject> queue = new List<StaticMeshObject>();
			currentUpdatingCamera = camera;
			if( Map.Instance != null )
				Map.Instance.Render( camera );
			foreach( StaticMeshObject obj in staticMeshObjects.ToArray() )
			{
				if( camera.Purpose == Camera.Purposes.ShadowMap && !obj.CastShadows )
					continue;
				if( obj.RaiseAddToRenderQueue( camera ) && obj.VertexData != null )
					queue.Add( obj );
			}
			currentUpdatingCamera = null;
			return queue;
		}
	}
}
