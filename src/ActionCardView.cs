/*
 * Binds action card data to a card view, tinting play-type elements with the card's play type
 * colour and loading its art. LoadImage first sets a texture from Resources under MediaPath. It
 * then asks the asset bundle loader for a sized image. A returned image replaces the texture at
 * once; otherwise OnImageLoaded applies it later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using OBDALIA.CCGEngine.Messages;
using OBDALIA.CCGEngine.Web;
using OBDALIA.NBAEngine.Models;


public class ActionCardView : CardView<IActionCardData> {

	private const string RESOURCE_FOLDER = "Textures/Cards/Action/";
	public GameObject NewTextUI;

	protected override Color GetTintColor(TintBindingType bindingType)
	{
		if(bindingType == TintBindingType.PlayType)
		{
			return NBAUtil.GetPlayTypeColor(CardData.PlayType);
		}

		return base.GetTintColor(bindingType);
	}

	protected override ImageSize ImageSize
	{
		get { return global::ImageSize.MEDIUM_512; }
	}

	protected override void LoadImage()
	{
		if(CardImage == null)
			return;

		CardImage.material.mainTexture = Resources.Load<Texture>(string.Format("{0}/{1}", MediaPath, CardData.Media));
		if(ImageSize != ImageSize.UNCACHED)
		{
			Texture image = AssetBundles.Instance.GetActionImage(CardData.Media, ImageSize, OnImageLoaded, CardData.Media);
			if(image != null)
				CardImage.material.mainTexture = image;
		}
	}

	protected void OnImageLoaded(Texture image, object mediaId)
	{
		// The media id handed to the loader is checked against the card currently bound, so a late
		// callback does not overwrite art after the view is rebound.
		if(image != null && CardImage != null && CardData != null && CardData.Media == mediaId)
			CardImage.material.mainTexture = image;
	}

	public override string MediaPath
	{
		get { return RESOURCE_FOLDER + "Diamond"; }
	}
}
