using UnityEngine;

/// <summary>
/// Interface for the blank slot objects.
/// </summary>
public interface IBlankSlot
{
    /// <summary> gets the view transform for the blank slot </summary>
    Transform ViewTransform { get; }

    /// <summary> sets the text on the blank slot </summary>
    /// 
    /// <param name="text"> the text to set on the blank slot </param>
    void SetText(string text);

    /// <summary> the pressed event for the blank slot </summary>
    void OnSlotPressed();

    /// <summary> shows or hides the plus sign in the blank slot </summary>
    /// 
    /// <param name="value"> should the plus sign be shown </param>
    void ShowPlusSign(bool value);
}
