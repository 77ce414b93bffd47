using UnityEngine.UI;

/// <summary>
/// The toggle group the game's hands use; it adds nothing to ToggleGroup yet.
/// </summary>
public class ToggleGroupEx : ToggleGroup
{
}
