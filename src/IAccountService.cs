using System.Collections;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.NBAEngine.Models;

/// <summary>
/// Interface for accessing account data.
/// </summary>
public interface IAccountService : IAccountService<Account, Peer>
{
    /// <summary>
    /// Tracks an a tutorial step as completed.
    /// If the step is already complete, then this will do nothing.
    /// </summary>
    /// <param name="step">The tutorial step.</param>
    /// <returns>The response from the server.</returns>
    IAsyncAPICall<AccountResponse<Account>> TrackTutorialStep(string step);

    /// <summary>
    /// Tracks a set of tutorial steps as completed.
    /// </summary>
    /// <param name="steps">The tutorial steps.</param>
    /// <returns>The response from the server.</returns>
    IAsyncAPICall<AccountResponse<Account>> TrackTutorialSteps(string[] steps);

    /// <summary>
    /// Determines if the tutorial step has been completed or not.
    /// </summary>
    /// <param name="step">The tutorial step.</param>
    /// <returns>True if the step is complete, false otherwise.</returns>
    bool CheckTutorialStep(string step);

    /// <summary>
    /// Gets the team.
    /// </summary>
    /// <returns>The team.</returns>
    Team GetTeam();

    /// <summary>
    /// Saves the id of the given team.
    /// </summary>
    /// <param name="team">The team.</param>
    /// <returns>The save routine.</returns>
    IEnumerator SaveTeamId(Team team);
}
