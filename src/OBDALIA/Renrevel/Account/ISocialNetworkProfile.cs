/*
 * Social profile contracts: a uid-and-name base, extended with image URL and email for users, or
 * an async image fetch for friends.
 */
using UnityEngine;

namespace OBDALIA.Renrevel.Account
{
	public interface ISocialNetworkProfile
	{
		string Uid { get; }
		string Name { get; }
	}

	public interface ISocialNetworkUserProfile : ISocialNetworkProfile
	{
		// public information
		string ImageUrl { get; }
		string Email { get; }
	}

	public interface ISocialNetworkFriendProfile : ISocialNetworkProfile
	{
		IAsyncRoutine<Texture2D> GetImage();
	}
}
