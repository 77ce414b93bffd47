using OBDALIA.NBAEngine.Models;

namespace OBDALIA.NBAEngine.Services
{
    /// <summary>
    /// The card service through which card instances resolve their cards.
    /// </summary>
    public static class Services
    {
        public static BaseCardService CardService { get; private set; }

        public static void Initialize(BaseCardService cardService)
        {
            CardService = cardService;
        }
    }
}
