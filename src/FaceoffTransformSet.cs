/*
 * Transforms for one faceoff participant at each phase. Prep and Action use ActionPhase, and Shot
 * and End use ShotPhase. With Offset set, Prep moves the world x to -16 and End moves it to 16.
 */
using System;
using TC;
using UnityEngine;

[Serializable]
public class FaceoffTransformSet
{
	public Transform ActionPhase;
	public Transform ShotPhase;
	public Transform ShotPhaseB; // for two player anims
	public Transform AnimatedContainer; // for two player anims
	public bool Offset;

	public TransformData GetTransformDataForFaceoffPhase(FaceoffConfig.FaceoffPhase phase)
	{
		// A phase outside the four cases returns this default TransformData.
		var data = new TransformData();
		switch (phase)
		{
			case FaceoffConfig.FaceoffPhase.Prep:
				data = new TransformData(this.ActionPhase);
				if (Offset)
				{
					data.WorldPosition = data.WorldPosition.SetX(-16f);
				}
				break;
			case FaceoffConfig.FaceoffPhase.Action:
				data = new TransformData(this.ActionPhase);
				break;
			case FaceoffConfig.FaceoffPhase.Shot:
				data = new TransformData(this.ShotPhase);
				break;
			case FaceoffConfig.FaceoffPhase.End:
				data = new TransformData(this.ShotPhase);
				if (Offset)
				{
					data.WorldPosition = data.WorldPosition.SetX(16f);
				}
				break;
		}

		return data;
	}

	/// <summary>
	/// Only the Shot phase has an animated container; every other phase returns null.
	/// </summary>
	public Transform GetAnimatedContainerForPhase(FaceoffConfig.FaceoffPhase phase)
	{
		if (phase == FaceoffConfig.FaceoffPhase.Shot)
		{
			return this.AnimatedContainer;
		}
		return null;
	}
}
