// Stand-in for Unity's UnityEngine.Shader: a named shader asset; nothing is drawn.
namespace UnityEngine
{
	public class Shader : Object
	{
	}
}
