/*
 * Lists tint binding kinds; Default aliases Rarity and shares its value, 0.
 */
using GPUG = OBDALIA.Renrevel.Util.GenericUtils;

public enum TintBindingType
{
	Rarity,
	PlayType,
	Offense,
	Defense,
	RarityWhiteGold,
	Default = Rarity
}
