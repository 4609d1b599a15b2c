// Stand-in for Unity's UnityEngine.TextureFormat: pixel layouts a texture can be made with.
namespace UnityEngine
{
	public enum TextureFormat
	{
		BGRA32 = 14
	}
}
