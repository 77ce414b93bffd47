/// <summary>
/// Final scores for the two users shown by PlayByPlayView.
/// </summary>
public class PlayByPlayInput
{
	public int User1Score;
	public int User2Score;

	public PlayByPlayInput() { }
}
