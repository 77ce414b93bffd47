/*
 * Shows the ball and plays a named Animator state, then keeps Play suspended until BallScore or
 * BallMiss clears _waiting; after that the ball is hidden again.
 */
using System.Collections;
using UnityEngine;


public class BallAnimator : MonoBehaviour
{
    public Animator Animator;
	public GameObject Ball;

	private bool _waiting;


	public IEnumerator Play(string animName)
    {
		Ball.SetActive(true);
		_waiting = true;
        Animator.Play(animName);
		while (_waiting) {
			yield return null;
		}
		Ball.SetActive(false);
    }

    public void BallScore()
	{
		_waiting = false;
	}

	public void BallMiss()
	{
		_waiting = false;
	}


    protected void Start()
    {
		Ball.SetActive(false);
	}
}
