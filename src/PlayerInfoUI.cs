/*
 * Fills a player card's name, position letter and play-type background colour, and shows or hides
 * the card through a CanvasGroupControl on the same object.
 */
using OBDALIA.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoUI : MonoBehaviour
{
	public TMPro.TextMeshProUGUI Name;
	public TMPro.TextMeshProUGUI Position;
	public Image Background;

	public void Load(RPlayerCardInstance player)
	{
		// Without a display name, the text becomes the first name's initial, a period and space,
		// then the last name.
		Name.text = !string.IsNullOrEmpty(player.DisplayName) ? player.DisplayName : string.Format("{0}. {1}", player.FirstName().Substring(0, 1), player.LastName());
		// Only the first character of the position's enum name is shown.
		Position.text = player.Position.ToString().Substring(0, 1);
		Background.color = NBAUtil.GetPlayTypeColor(StateHandler.Instance.GetPlayTypeForPlayer(player.Player));
	}

	public void Show(bool animate = true)
	{
		GetComponent<CanvasGroupControl>().Show(animate);
	}

	public void Hide(bool animate = true)
	{
		GetComponent<CanvasGroupControl>().Hide(animate);
	}
}
