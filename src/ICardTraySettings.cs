/// <summary>
/// Marks the settings a card tray is set up with.
/// </summary>
public interface ICardTraySettings
{
}
