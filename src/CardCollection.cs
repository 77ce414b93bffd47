/*
 * Concrete card collection that fixes the base collection's generic arguments to
 * CardCollectionProps and CardReference, adding nothing.
 */
using TC.Analytics;
using TC.CCG;
using TC.CCG.Card;
using OBDALIA.Renrevel.Card;
using OBDALIA.Renrevel.Collection;
using OBDALIA.Renrevel.Player;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using UnityEngine.Assertions;

public class CardCollection : BaseCardCollection<CardCollectionProps, CardReference>
{
    public CardCollection()
    {

    }
}
