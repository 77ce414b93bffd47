/// <summary>
/// Closes the generic presence service interface over Peer, needing no type argument.
/// </summary>
public interface IPresenceService : IPresenceService<Peer>
{
}
