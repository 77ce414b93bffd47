/*
 * Keeps the signed-in local account, its auth token, its profile picture and its friend lists for
 * a Unity scene object, and sends every account request through the injected account client.
 * Responses that carry the local account are written back through the Account setter, which copies
 * the account's token into AuthToken. That setter pushes the token to the server connection as its
 * session id and saves it to shared preferences, so a later Awake can restore it. Dependencies are
 * injected in Awake, so every member that touches _accountClient or _connection needs Awake to
 * have run first. Friend responses replace the per-provider map, which is handed out only as
 * copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using UnityEngine;
using UnityEngine.UI;

using OBDALIA.ObjectRegistry;
using TC.Serialization;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using static OBDALIA.Utils.Logger;

public class AccountService<TServerMessage, TLocalAccount, TRemoteAccount>
	: MonoBehaviour, IObjectRegistryClient, OBDALIA.Renrevel.Account.IAccountService<TLocalAccount, TRemoteAccount>
	where TServerMessage : class
	where TLocalAccount : BaseLocalAccount, new()
	where TRemoteAccount : BaseRemoteAccount
{
	/// <summary>
	/// Key under which the token is stored; a cleared token is stored as an empty string, not
	/// deleted.
	/// </summary>
	private const string AUTH_TOKEN_PREFS_KEY = "authToken";

	public event Action<TLocalAccount> AccountUpdated;
	public event Action<Dictionary<ProviderType, TRemoteAccount[]>> FriendAccountsUpdated;

	[ObjectRegistryDependency("JsonFx")]
	protected ISerializer _serializer;

	[ObjectRegistryDependency]
	protected IAccountClient<TLocalAccount, TRemoteAccount> _accountClient;

	[ObjectRegistryDependency]
	protected IServerConnection<TServerMessage> _connection;

	protected TLocalAccount _account;
	protected string _authToken;
	protected Texture2D _accountPicture;
	
	/// <summary>
	/// Starts as an empty map so that ResetAccount and the FriendAccounts copy work before any
	/// friend response has arrived.
	/// </summary>
	protected Dictionary<ProviderType, TRemoteAccount[]> _friendsByProvider = new Dictionary<ProviderType, TRemoteAccount[]>();

	public virtual void Awake()
	{
		// Must come before the token restore below, because setting AuthToken writes to
		// _connection.SessionId.
		this.InjectObjectRegistryDependencies();

		// An empty stored string counts as no token, which matches what SaveLocalAuthToken writes
		// when the token is cleared.
		if (!String.IsNullOrEmpty(SharedPrefs.GetString(AUTH_TOKEN_PREFS_KEY)))
		{
			AuthToken = SharedPrefs.GetString(AUTH_TOKEN_PREFS_KEY);
		}
	}

	public TLocalAccount Account
	{
		get
		{
			return _account;
		}
		protected set
		{
			// Only a different account triggers the token update and the event, so assigning the
			// current account again does nothing.
			if (_account != value)
			{
				// The token follows the account, so a null account clears both the session id and
				// the stored token.
				AuthToken = (value != null) ? value.AuthToken : null;

				// Handlers run before _account is assigned, so a handler that reads Account still
				// sees the previous account; only the argument holds the new one.
				if (AccountUpdated != null)
				{
					AccountUpdated(value);
				}

				_account = value;
			}
		}
	}

	public string AuthToken
	{
		get
		{
			return _authToken;
		}
		protected set
		{
			// Unchanged values are skipped, so if Awake restored a token and authentication
			// returns the same token, nothing is written again.
			if (value != _authToken)
			{
				_authToken = value;

				_connection.SessionId = _authToken;

				SaveLocalAuthToken(_authToken);
			}
		}
	}

	public Texture2D AccountPicture
	{
		get
		{
			// The first read loads the default texture and starts the download. Until the
			// coroutine finishes, callers get the default, and later reads return whatever was
			// assigned last.
			if (_accountPicture == null)
			{
				InitAccountPicture();
				LoadAccountPicture();
			}

			return _accountPicture;
		}
	}

	protected void InitAccountPicture()
	{
		_accountPicture = (Texture2D)Resources.Load("Textures/DefaultProfilePic");
	}

	protected void LoadAccountPicture()
	{
		// Account.Profile is dereferenced without a null check; a download starts only when the
		// picture URL is non-empty.
		if (this.Account != null && !String.IsNullOrEmpty(Account.Profile.Picture))
		{
			StartCoroutine(LoadPictureCoroutine(Account.Profile.Picture));
		}
	}

	/// <summary>
	/// Unlike the getter, this reloads even when a picture already exists, so a changed URL is
	/// fetched while the old texture stays visible.
	/// </summary>
	protected void RefreshAccountPicture()
	{
		if (_accountPicture == null)
		{
			InitAccountPicture();
		}

		LoadAccountPicture();
	}

	protected IEnumerator LoadPictureCoroutine(string url)
	{
		using (WWW www = new WWW(url))
		{
			yield return www;

			// If the download fails, the previous texture, default or older, is kept.
			if (String.IsNullOrEmpty(www.error))
			{
				_accountPicture = www.texture;
			}
		}
	}

	public Dictionary<ProviderType, TRemoteAccount[]> FriendAccounts
	{
		get
		{
			// This is a shallow copy: callers can add or remove providers without affecting the
			// service, but the arrays are shared.
			return new Dictionary<ProviderType, TRemoteAccount[]>(_friendsByProvider);
		}
		protected set
		{
			// Stores the given dictionary itself, while listeners each receive a separate copy.
			_friendsByProvider = value;

			if (FriendAccountsUpdated != null)
			{
				FriendAccountsUpdated(new Dictionary<ProviderType, TRemoteAccount[]>(_friendsByProvider));
			}
		}
	}

	protected void SaveLocalAuthToken(string authToken)
	{
		// Null and empty tokens are both stored as an empty string, which Awake treats as absent.
		if (String.IsNullOrEmpty(authToken))
		{
			SharedPrefs.SetString(AUTH_TOKEN_PREFS_KEY, string.Empty);
		}
		else
		{
			SharedPrefs.SetString(AUTH_TOKEN_PREFS_KEY, authToken);
		}

		// Flushes PlayerPrefs to disk right after each token change.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// On success, Account is replaced, which updates and saves the token. Failure only logs and
	/// leaves the account and token as they were. The returned call lets the caller attach its own
	/// handling.
	/// </summary>
	public IAsyncAPICall<AccountResponse<TLocalAccount>> Authenticate(ProviderAuthData[] providerEntries, bool upsert = false)
	{
		var call = _accountClient.Authenticate(upsert, providerEntries,
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Authentication successful");
				Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Authentication failure: " + error);
			});

		return call;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> RefreshAccount()
	{
		var call = _accountClient.GetAccount(
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Refresh account successful");
				Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Refresh account failed: " + error);
			});

		return call;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> AddProvider(ProviderAuthData providerData)
	{
		// Account.Id is read before the request is made, so calling this with no account signed in
		// throws instead of sending anything.
		var create = _accountClient.UpdateProviders(new ProviderOperation[] { new AddProviderOperation(providerData) }, Account.Id, 
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Add Provider success");
				Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Add Provider failed: " + error);
			});

		return create;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> RemoveProvider(ProviderType provider)
	{
		var create = _accountClient.UpdateProviders(new ProviderOperation[] { new RemoveProviderOperation(provider) }, Account.Id, 
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Remove Provider success");
				Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Remove Provider failed: " + error);
			});

		return create;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateProvider(ProviderAuthData providerData)
	{
		// A replacement is sent as one request: the provider is removed first, then added again
		// with the new data.
		var create = _accountClient.UpdateProviders(new ProviderOperation[] {
				new RemoveProviderOperation(providerData.Provider),
				new AddProviderOperation(providerData)
			}, Account.Id,
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Update Provider success");
				Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Update Provider failed: " + error);
			});

		return create;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> AddDeviceId(DeviceIdType deviceType, string deviceId)
	{
		var create = _accountClient.AddDeviceId(deviceType, deviceId, Account.Id, 
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Add device id successful");
				Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Add device id failed: " + error);
			});

		return create;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> RemoveDeviceId(DeviceIdType deviceType, string deviceId)
	{
		var create = _accountClient.RemoveDeviceId(deviceType, deviceId, Account.Id, 
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Remove device id successful");
				Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Remove device id failed: " + error);
			});

		return create;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateProfile(AccountProfile profile)
	{
		var create = _accountClient.UpdateProfile(profile, Account.Id, 
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Update profile successful");
				Account = response.Account;
				// Runs after Account is replaced so that LoadAccountPicture reads the new
				// profile's URL.
				RefreshAccountPicture();
			},
			(APIError error) =>
			{
				Log("Update profile failed: " + error);
			});

		return create;
	}

	public IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateData(AccountData data)
	{
		var create = _accountClient.UpdateData(data, Account.Id, 
			(AccountResponse<TLocalAccount> response) =>
			{
				Log("Update data successful");
				this.Account = response.Account;
			},
			(APIError error) =>
			{
				Log("Update data failed: " + error);
			});

		return create;
	}

	/// <summary>
	/// Fetches another account; the result is not stored, so callers get it only from the returned
	/// call.
	/// </summary>
	public IAsyncAPICall<AccountResponse<TRemoteAccount>> GetAccount(string id)
	{
		var call = _accountClient.GetAccount(id,
			(AccountResponse<TRemoteAccount> response) =>
			{
				Log("Get account successful");
			},
			(APIError error) =>
			{
				Log("Get account failed: " + error);
			});

		return call;
	}

	public IAsyncAPICall<FriendsResponse<TRemoteAccount>> RefreshFriendAccounts()
	{
		return _accountClient.GetFriends(Account.Id,
			(FriendsResponse<TRemoteAccount> response) =>
			{
				Log("GetFriends success");
				// Replaces the whole friend map and fires FriendAccountsUpdated.
				FriendAccounts = response.Friends;
			},
			(APIError error) =>
			{
				LogError("GetFriends error: " + error.Message);
			});
	}

	public IAsyncAPICall<FriendsResponse<TRemoteAccount>> UpdateFriendProfiles(ProviderType providerType, ISocialNetworkFriendProfile[] friends)
	{
		// Sends one provider's friends, yet the response replaces the map for every provider.
		return _accountClient.SyncFriends(Account.Id, providerType, friends,
			(FriendsResponse<TRemoteAccount> response) =>
			{
				Log("Update Friends Success!");
				FriendAccounts = response.Friends;
			},
			(APIError error) =>
			{
				LogError("Update Friends Error: " + error.Message);
			});
	}

	public IAsyncAPICall<FriendsResponse<TRemoteAccount>> UpdateFriendProfiles(Dictionary<ProviderType, ISocialNetworkFriendProfile[]> friends)
	{
		return _accountClient.SyncFriends(Account.Id, friends,
			(FriendsResponse<TRemoteAccount> response) =>
			{
				Log("Update Friends Success!");
				FriendAccounts = response.Friends;
			},
			(APIError error) =>
			{
				LogError("Update Friends Error: " + error.Message);
			});
	}

	/// <summary>
	/// Friends are cleared without firing FriendAccountsUpdated. Setting Account to null fires
	/// AccountUpdated(null) and clears the token. The explicit AuthToken reset also covers a token
	/// restored in Awake while Account was already null.
	/// </summary>
	public void ResetAccount()
	{
		_friendsByProvider.Clear();
		Account = null;
		AuthToken = null;
		UnityEngine.Object.DestroyImmediate(_accountPicture);
		// Nulling the field makes the next AccountPicture read reload the default texture.
		_accountPicture = null;
	}

}
