using TC.HTTPRequest;
using TC.Sports;
using TC.Data;

using Newtonsoft.Json;

using UnityEngine.UI;
using UnityEngine;

public class TeamImage : IIdReferenceable
{
	/**************************
	 * Public
	 **************************/

	public string Id { get; set; }
	public float Width { get; set; }
	public float Height { get; set; }

	/// <summary>
	/// Convenience method to assign a prefetched team png to an image,
	/// and correctly set its height, to avoid stretching
	/// </summary>
	/// <param name="image">The Image to set</param>
	/// <param name="teamAbbreviation">The team abbreviation to lookup</param>
	public static void AssignTeamLogoToImage(Image image, string teamAbbreviation)
	{
		bool isLog = false;
		// Loads from a Resources folder by abbreviation; a missing sprite leaves the Image's
		// current sprite untouched.
		Sprite img = Resources.Load<Sprite>("Textures/Teams/New/" + teamAbbreviation);
		if (img == null)
		{
			// No instance provided, the Image will simply be invisible, good.
			return;
		}
		image.sprite = img;
		// The DataCache contains ar rough estimate of the png Dimensions
		TeamImage teaminfo = DataCache.Find<TeamImage>(teamAbbreviation);
		if (teaminfo == null)
		{
			// No DataCache item for this teams logo (no width/height),
			// so assume it's a square image and keep the existing transform scale
			return;
		}
		// Set the non-relative transform X and Y based on the png aspect ratio
		float imgW = Mathf.Abs(image.rectTransform.rect.width);
		float imgH = Mathf.Abs(image.rectTransform.rect.height);
		// We get a rough ratio of the image propertions from DataCache:
		float imageRatio = teaminfo.Width / teaminfo.Height;
		// Absolute width of the image, if we set the height to it's max
		float width = imgW * imageRatio;
		// Absolute height of the image, if we set the width to it's max
		float height = imgH * imageRatio;
		// height scaling to correct the disproportional image height caused by the image ratio
		float widthScale = 1.0f;
		if (isLog == true)
		{
			Debug.Log(imgW + ", " + imgH + ", " + imageRatio + ", " + width + ", " + height);
		}
		// Scale is capped only when the ratio-scaled height exceeds the rect width; otherwise
		// widthScale stays 1.
		if (height > imgW)
		{
			// We need to make the image shorter.
			widthScale = imgW / height;
		}
		if (isLog == true)
		{
			Debug.Log(widthScale);
		}
		// the locale scale x calculation assumes the none-calculated height is always 100%.
		float localScaleX = width / imgW * widthScale;
		// Scale is set rather than size, so the rect itself keeps its layout dimensions.
		image.rectTransform.localScale = new Vector3(localScaleX, widthScale, 1.0f);
	}
}
