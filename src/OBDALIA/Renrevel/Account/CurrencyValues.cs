/*
 * Holds the account's currency amounts: a single Common integer that reads 0 until set.
 */
using JsonFx.Json;

namespace OBDALIA.Renrevel.Account
{
    public class CurrencyValues
    {
        public CurrencyValues()
        {
        }

        public int Common
        {
            get;
            protected set;
        }
    }
}
