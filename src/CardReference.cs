/*
 * Concrete card reference adding nothing to BaseCardReference.
 */
using OBDALIA.Renrevel.Card;

public class CardReference : BaseCardReference
{
    public CardReference()
    {

    }
}
