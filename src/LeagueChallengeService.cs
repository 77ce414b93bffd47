/*
 * Gives LeagueChallengeService a non-generic form bound to the Account type, whose parameterless
 * constructor only calls the base constructor.
 */
using OBDALIA.ObjectRegistry;
using Pathfinding.Serialization.JsonFx;
using TC.Data.Serialization;
using TC.Command;
using TC.Common;
using TC.Data;
using OBDALIA.Renrevel.Goals;
using TC.Helpers;
using TC.MetaGame;

public class LeagueChallengeService : LeagueChallengeService<Account>
{
  public LeagueChallengeService() : base()
  {
  }
}
