// Stand-in for Unity's UnityEngine.SocialPlatforms.ILocalUser: the player of this device on a game
// service, who signs in when asked.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}
}
