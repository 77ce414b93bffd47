/*
 * Previews a transition animation. If none is assigned, it loads the named prefab from Resources
 * under Prefabs/Transition and takes that prefab's BaseTransitionAnimation. It then initializes
 * the animation, plays it in, feeds loop progress for one second, and plays it out, with each step
 * waiting for the one before.
 */
using System.Collections;
using UnityEngine;

public class TransitionSandbox : MonoBehaviour
{
    public BaseTransitionAnimation AnimationScript;
    public string AnimationPrefab;
    public Canvas Canvas;

	private IEnumerator Start ()
    {
        if (null == AnimationScript)
        {
            var prefab = Resources.Load<GameObject>("Prefabs/Transition/" + AnimationPrefab);
            if (null != prefab)
            {
                var transInstance = Instantiate(prefab);
                AnimationScript = transInstance.GetComponent<BaseTransitionAnimation>();
            }
        }

        AnimationScript.Initialize();

		yield return StartCoroutine(AnimationScript.AnimateIn(true));
        yield return StartCoroutine(AnimateLoop());
		yield return StartCoroutine(AnimationScript.AnimateOut());
    }
	
	private IEnumerator AnimateLoop()
    {
        var timeStart = Time.realtimeSinceStartup;

        while (true)
        {
            AnimationScript.AnimateLoop(Time.realtimeSinceStartup - timeStart);

            // Elapsed real time is passed to AnimateLoop before this check, so the last call
            // receives 1 or slightly more.
            if (Time.realtimeSinceStartup - timeStart >= 1.0f)
            {
                break;
            }

            yield return null;
        }
    }
}
