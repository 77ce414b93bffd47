/*
 * Plays shot-result animator states named by side, result and a random variant, cross-fading over
 * 0.1s unless told otherwise.
 */
using UnityEngine;

public class ShotDiamondRig : MonoBehaviour
{
	private Animator _animator;

	public void ShootAndScore()
	{
		this.PlayAnimation(GetStateName("Score", 2));
	}

	public void ShootBlocked()
	{
		this.PlayAnimation(GetStateName("Block", 2));
	}

	public void ShootAndMiss()
	{
		this.PlayAnimation(GetStateName("Miss", 2));
	}

	public void AnimationComplete()
	{
	}

	protected void Awake()
	{
		this._animator = this.GetComponent<Animator>();
	}

	private string GetStateName(string baseName, int animSetCount = 0)
	{
		// With "Score" and 2, this gives O_Score_01 or O_Score_02. Range excludes its upper bound,
		// so the +1 admits the count, and a count of 0 always gives _01.
		return string.Format("{0}_{1}_{2:00}", "O", baseName, animSetCount == 0 ? 1 : UnityEngine.Random.Range(1, animSetCount + 1));
	}

	public void PlayAnimation(string stateName, bool crossFade = true)
	{
		if (crossFade)
		{
			this._animator.CrossFade(stateName, 0.1f, -1, 0f);
		}
		else
		{
			this._animator.Play(stateName, -1, 0f);
		}
	}
}
