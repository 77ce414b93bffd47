/// <summary>
/// Closes the generic arena service over Account, so no type argument is needed.
/// </summary>
public class ArenaService : ArenaService<Account>
{
}
