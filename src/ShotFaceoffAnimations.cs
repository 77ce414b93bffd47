/// <summary>
/// Name behind FaceoffManager's "Animations" alias; inside FaceoffManager that name is its
/// BallAnimations field, which plays the shot animations.
/// </summary>
public static class ShotFaceoffAnimations
{
}
