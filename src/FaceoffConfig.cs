/*
 * Serializable faceoff layout: transform sets for both players and the camera, a goal transform,
 * and phase names.
 */
using System;
using UnityEngine;

[Serializable]
public class FaceoffConfig
{
	public FaceoffTransformSet LocalPlayer;
	public FaceoffTransformSet RemotePlayer;
	public FaceoffTransformSet Camera;
	public Transform Goal; // wheel swings around this transform

	public enum FaceoffPhase
	{
		Prep,
		Action,
		Shot,
		End
	}
}
