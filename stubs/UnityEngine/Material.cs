// Stand-in for Unity's UnityEngine.Material: holds the shader it was made from; nothing is drawn.
namespace UnityEngine
{
	public class Material : Object
	{
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			if (shader != null)
				name = shader.name;
		}
	}
}
