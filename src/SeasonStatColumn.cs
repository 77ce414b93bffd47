/*
 * Title and count labels for one season stat, set through write-only properties.
 */
using UnityEngine;
using TMPro;

public class SeasonStatColumn : MonoBehaviour {
	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI CountText;

	public string Title { set { TitleText.text = value; } }
	public int Count { set { CountText.text = value.ToString(); } }
}
