/// <summary>
/// Full-card view input: click-blocker alpha, 0.8 unless set.
/// </summary>
public class SimpleFullCardViewInput : BaseFullCardViewInput
{
	public float AlphaOverride = 0.8f;
}
