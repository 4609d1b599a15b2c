// Stand-in for the Facebook SDK's callback types (Facebook.Unity): init done, overlay shown/hidden,
// and the answer to a request.
namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
