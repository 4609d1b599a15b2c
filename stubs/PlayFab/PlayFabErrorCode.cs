// Stand-in for PlayFab SDK's PlayFabErrorCode: the codes the game checks and the ones this stand-in's backend answers with.
namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		NotAuthenticated,
		AccountNotFound,
		AccountAlreadyLinked,
		LinkedAccountAlreadyClaimed,
		AccountNotLinked,
		UsernameNotAvailable,
		InsufficientFunds,
		FacebookAPIError
	}
}
