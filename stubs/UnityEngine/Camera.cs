// Stand-in for Unity's UnityEngine.Camera: an orthographic camera; Camera.main is the first enabled one,
// and a screen point maps to the world around the camera's position, orthographicSize world units per half screen height.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> enabledCameras = new List<Camera>();

		public float orthographicSize = 5f;

		public static Camera main
		{
			get { return enabledCameras.Count > 0 ? enabledCameras[0] : null; }
		}

		void OnEnable() { enabledCameras.Add(this); }

		void OnDisable() { enabledCameras.Remove(this); }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unitsPerPixel = 2f * orthographicSize / Screen.height;
			Vector3 origin = transform.position;
			return new Vector3(
				origin.x + (position.x - Screen.width / 2f) * unitsPerPixel,
				origin.y + (position.y - Screen.height / 2f) * unitsPerPixel,
				origin.z + position.z);
		}
	}
}
