/// <summary>
/// Input for GenericSearchPopup: prompt, placeholder, and search restored on close.
/// </summary>
public class GenericSearchPopupData 
{
	public string CallToAction;
	public string PlaceHolderSearchText = string.Empty;
	public string PreviousSearchString = string.Empty;
}
