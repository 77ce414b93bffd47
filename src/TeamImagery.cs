/*
 * Defines image size tiers, including an uncached size, and image categories.
 */
using UnityEngine;
using TC.Assets;

public enum ImageSize
{
	SMALL_256,
	MEDIUM_512,
	LARGE_1024,
	UNCACHED
}

public enum ImageType
{
	PLAYERS,
	ACTIONS,
	PACKS
}
