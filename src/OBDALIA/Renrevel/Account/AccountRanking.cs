/*
 * Player ranking figures: stars, rank, title, wins and losses. Protected setters leave assignment
 * to subclasses or reflection; unset integers read 0 and Title reads null.
 */
using JsonFx.Json;

namespace OBDALIA.Renrevel.Account
{
    public class AccountRanking
    {
        public AccountRanking()
        {
        }

        public int Stars
        {
            get;
            protected set;
        }

        public int Rank
        {
            get;
            protected set;
        }

        public string Title
        {
            get;
            protected set;
        }

        public int Wins
        {
            get;
            protected set;
        }

        public int Losses
        {
            get; 
            protected set;
        }
    }
}
