// Stand-in for Unity's UnityEngine.CanvasRenderer: holds the colour and alpha a UI element is tinted with when drawn.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		Color color = Color.white;

		public void SetColor(Color color) { this.color = color; }

		public Color GetColor() { return color; }

		public void SetAlpha(float alpha) { color.a = alpha; }

		public float GetAlpha() { return color.a; }
	}
}
