using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/*-----------------------------------------------------------------*/ /**
* LoadingSceneController is a simple scene loading controller used 
* to display a loading screen before the main scene is shown.
*------------------------------------------------------------------*/
public class LoadingSceneController : MonoBehaviour
{
	public Canvas LoadingCanvas;

	public void Start()
	{
		StartCoroutine(ShowLoading());
	}

	private IEnumerator ShowLoading()
	{
		// The canvas is kept across the scene load so the loading screen stays visible while
		// "Main" comes up; it is hidden two seconds after the load is requested.
		DontDestroyOnLoad(LoadingCanvas);
		DontDestroyOnLoad(gameObject);

		yield return new WaitForSeconds(3f);

		SceneManager.LoadScene("Main");

		yield return new WaitForSeconds(2f);

		LoadingCanvas.gameObject.SetActive(false);

		Destroy(gameObject);
	}
}
