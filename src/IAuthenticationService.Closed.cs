/// <summary>
/// Closes the generic authentication service interface over Account, needing no type argument.
/// </summary>
public interface IAuthenticationService : IAuthenticationService<Account>
{
}
