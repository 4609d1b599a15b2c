// Stand-in for PlayFab SDK's PlayFabError: the error code and message handed to a call's error callback.
namespace PlayFab
{
	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;

		public PlayFabError(PlayFabErrorCode error, string errorMessage)
		{
			Error = error;
			ErrorMessage = errorMessage;
		}

		public override string ToString()
		{
			return "PlayFabError(" + Error + "): " + ErrorMessage;
		}
	}
}
