/*
 * Shows one player card's image, name, position initial and either its defense or its offense
 * value, with buffed values in yellow. Change flips the card edge-on, rebinds it to a new
 * controller while it is hidden, and flips it back into view.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using OBDALIA.NBAEngine.Runtime;
using DG.Tweening;

public class StrategySelectionPlayerCard : MonoBehaviour
{
	public RawImage PlayerImage;
	public TextMeshProUGUI PlayerName;
	public TextMeshProUGUI Position;
	public TextMeshProUGUI Value;

	[System.NonSerialized]
	public RPlayerCardInstanceUIController PlayerCard;

	public float FirstRotationAngle;

	public void Bind(RPlayerCardInstanceUIController playerCardUIController)
	{
		PlayerCard = playerCardUIController;
		RPlayerCardInstance cardData = playerCardUIController.CardData;
		PlayerImage.texture = PlayerTexture(cardData.Media, cardData.TeamId.ToLower());
		// A non-empty display name is used as is; otherwise the first and last names go on two
		// uppercased lines, with the last name in bold.
		PlayerName.text = !string.IsNullOrEmpty(cardData.DisplayName) ? cardData.DisplayName : string.Format("{0}\n<b>{1}</b>", cardData.FirstName().ToUpper(), cardData.LastName().ToUpper());
		Position.text = cardData.Position.ToString().Substring(0, 1).ToUpper();
		int cardValue = 0;
		bool isCardBuffed = false;
		if (playerCardUIController.IsDefense())
		{
			cardValue = cardData.Defense;
			isCardBuffed = cardData.IsDefenseBuffed;
		}
		else
		{
			cardValue = cardData.Offense;
			isCardBuffed = cardData.IsOffenseBuffed;
		}

		// The colour left by the previous bind shows whether the buff state changed. Going from
		// white to buffed punches the scale up, going from yellow to unbuffed punches it down, and
		// an unchanged state gets no punch.
		if (isCardBuffed && Value.color == Color.white)
		{
			Value.transform.DOPunchScale(Vector3.one * .25f, .25f, 1, 1);
		}
		else if(!isCardBuffed && Value.color == Color.yellow)
		{
			Value.transform.DOPunchScale(Vector3.one * -.25f, .25f, 1, 1);
		}

		Value.text = cardValue.ToString();
		Value.color = isCardBuffed ? Color.yellow : Color.white;
	}

	public void Rebind()
	{
		Bind(PlayerCard);
	}

	public IEnumerator Change(RPlayerCardInstanceUIController newPlayerCardUIController)
	{
		RectTransform rectTransform = this.gameObject.GetComponent<RectTransform>();
		yield return rectTransform.DOBlendableLocalRotateBy(new Vector3(FirstRotationAngle, 0f, 0f), .2f, RotateMode.LocalAxisAdd).SetEase(Ease.InQuint).WaitForCompletion();
		Bind(newPlayerCardUIController);
		// Jumping to FirstRotationAngle - 180 makes the second turn end at -360, which faces the
		// same way as 0. For an angle of 90, the card restarts at -90 and then turns by -270.
		rectTransform.eulerAngles = new Vector3(FirstRotationAngle - 180f, 0f, 0f);
		yield return rectTransform.DOBlendableLocalRotateBy(new Vector3(-(FirstRotationAngle + 180f), 0f, 0f), .2f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuint).WaitForCompletion();
	}

	protected Texture PlayerTexture(string picturePath, string teamId)
    {
		Texture texture = Resources.Load<Texture>("Textures/Cards/Player/Diamond/" + picturePath);
		// When a portrait texture is missing, a team logo is loaded by the lowercased team id
		// instead.
		return texture == null ? GetTeamLogo(teamId) : texture;
    }

	private Texture GetTeamLogo(string teamId)
	{
		string path = "Textures/Cards/Player/Diamond/temp_" + teamId.ToLower();
		return Resources.Load<Texture>(path);
	}
}
