/// <summary>
/// Camera settings of the faceoff view.
/// </summary>
public static class GameCameraLocalSet
{
    public const float FACEOFF_UNITS_PER_DEGREE = GameCameraRig.FACEOFF_SENSITIVITY;
}
