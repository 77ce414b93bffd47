/*
 * Extends the generic account service with tutorial-progress tracking and a team choice kept in
 * the account profile. Awake can wipe the account and all PlayerPrefs when an admin setting is
 * present. Tutorial steps are first recorded in Account.Data, and then the whole data object is
 * sent through UpdateData.
 */
using System.Linq;
using UnityEngine;
using TC.Data;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using TC.AppConfig;
using CoreExtensions;

public class AccountService : AccountService<ServerMessage, Account, Peer>, OBDALIA.Renrevel.Account.IAccountService<Account, Peer>, IAccountService
{
    #region fields

    #endregion

    #region methods

    public override void Awake()
    {
        base.Awake ();

        // Reset account on load (AdminSetting)
        if (AdminSettings.IsSet ("reset_account"))
        {
            ResetAccount();
            PlayerPrefs.DeleteAll ();
            // Save writes the deletion to disk right away instead of at application quit.
            PlayerPrefs.Save();
        }
    }

    public bool CheckTutorialStep (string step)
    {
        return Account.Data.HasCompletedTutorialStep (step);
    }

    public OBDALIA.NBAEngine.Models.Team GetTeam ()
    {
        // TeamId is compared with each cached team's Abbreviation, so an unset or unknown id gives
        // null.
        var teamName = Account.Profile.TeamId;

        var allTeams = DataCache.Find<OBDALIA.NBAEngine.Models.Team>().ToList();

        foreach (var team in allTeams)
        {
            if (team.Abbreviation == teamName)
            {
                return team;
            }
        }

        return null;
    }

    public System.Collections.IEnumerator SaveTeamId(OBDALIA.NBAEngine.Models.Team team)
    {
        var currentProfile = Account.Instance.Profile;

        // Name and picture are copied over, and only the team abbreviation changes.
        var newProfile = new AccountProfile ( currentProfile.Name, currentProfile.Picture, team.Abbreviation);

        yield return this.WaitFor (
            UpdateProfile(newProfile));
    }

    public IAsyncAPICall<AccountResponse<Account>> TrackTutorialStep(string step)
    {
        return TrackTutorialSteps(new string[]{ step });
    }

    public IAsyncAPICall<AccountResponse<Account>> TrackTutorialSteps(string[] steps)
    {
        foreach (var step in steps)
        {
            // Steps are marked locally first, so CheckTutorialStep reports them before the update
            // call completes.
            Account.Data.AddCompletedTutorialStep(step);
        }

        return UpdateData(Account.Data);
    }

    #endregion
}
