/*
 * Drives the login screen as a sequence. It fades in the logo and background, injects registry
 * services, then waits for network status, static data and sign-in, in that order. On success it
 * loads NextScene. An offline network or a failed login stops the sequence and hands an error
 * message to the error handler's Restart.
 */
using DG.Tweening;
using System.Collections;
using OBDALIA.ObjectRegistry;
using OBDALIA.Reachability;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/*-----------------------------------------------------------------*/ /**
* LoginController is terrible holder for now.
*------------------------------------------------------------------*/
public class LoginController : MonoBehaviour, IObjectRegistryClient
{

	public RawImage GameLogo;
	public RawImage ActionCardMosaic;
	public TextMeshProUGUI Message;
	public string NextScene;

	[ObjectRegistryDependency]
	protected IReachability _reachability;

	[ObjectRegistryDependency]
	protected IAuthenticationService _authService;

	[ObjectRegistryDependency]
	protected IStaticDataService _staticData;

	[ObjectRegistryDependency]
	protected ErrorHandler _errorHandler;

	public void Awake()
	{
		Analytics.TrackAppLaunched();
	}

	public IEnumerator Start()
	{
		Color opaque = new Color(1,1,1,1);
		DOTween.To(() => GameLogo.color, color => GameLogo.color = color, opaque, 0.25f);
		// Only the longer 0.30 s background tween is awaited, which also covers the 0.25 s logo
		// fade.
		Tweener bgTween = DOTween.To(() => ActionCardMosaic.color, color => ActionCardMosaic.color = color, opaque, 0.30f);

		yield return bgTween.WaitForCompletion();

		// Injection has to come before the status loops below, which read the injected fields.
		this.InjectObjectRegistryDependencies();

		Message.text = "CHECKING NETWORK STATUS";

		// Wait on connection confirmation
		while (_reachability.Status == NetworkStatus.UNKNOWN)
		{
			yield return null;
		}

		// Any status other than UNKNOWN or OFFLINE lets loading continue.
		if (_reachability.Status == NetworkStatus.OFFLINE)
		{
			_errorHandler.Restart("Network Failure",
					 "An internet connection is required. Check your network settings and restart.");
			yield break;
		}

		Message.text = "LOADING DATA";

		// Polls once per frame, with no timeout, until static data leaves UNAVAILABLE.
		while (_staticData.Status == StaticDataStatus.UNAVAILABLE)
		{
			yield return null;
		}

		Message.text = "LOGGING IN";

		// Sign-in is awaited only after static data is available; any status other than NONE or
		// AUTH_FAIL counts as success.
		while (_authService.AuthStatus == AuthenticationStatus.NONE)
		{
			yield return null;
		}

		if (_authService.AuthStatus == AuthenticationStatus.AUTH_FAIL)
		{
			_errorHandler.Restart("Login Failure", "Unable to login to the server. Please restart and try again.");
			yield break;
		}

		Message.text = string.Empty;

		SceneTransition.LoadSceneWithText(NextScene, string.Empty, true, true);
	}
}
