/*
 * Input for GenericPopup: texts, Yes/No or OK layout, optional deeplink target.
 */
using TMPro;

public class GenericPopupData
{
	public bool YesNo;
	public string TitleText;
	public string MessageText;

	public GenericPopup.DeeplinkOption Deeplink;

	public GenericPopupData() { }
}
