/*
 * Resolves cards and abilities by id through the local DataCache, overriding the BaseCardService
 * lookups.
 */
using OBDALIA.Data;
using TC.Data;
using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;

namespace OBDALIA.MELTANIAEngine.Services
{
    public class ClientCardService : BaseCardService
    {
        public override TCardInheritor GetCard<TCardInheritor>(string cardId)
        {
            return DataCache.Find<TCardInheritor>(cardId);
        }

        public override Ability GetAbility(string id)
        {
            return DataCache.Find<Ability>(id);
        }
    }
}
