/// <summary>
/// Closes the generic server inbox interface over ServerMessage, needing no type argument.
/// </summary>
public interface IServerMessageInbox : IServerMessageInbox<ServerMessage>
{
}
