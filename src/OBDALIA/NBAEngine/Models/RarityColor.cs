/*
 * A serializable data model holding a rarity's main and glow colours as 0-255 integer channels,
 * exposed as opaque Color32 values.
 */
using System;
using UnityEngine;

using OBDALIA.CCGEngine.Models;

namespace OBDALIA.NBAEngine.Models
{
	[System.Serializable]
	public class RarityColor : DataModel
	{
		public int red = 0;
		public int green = 0;
		public int blue = 0;
		public int glow_red = 0;
		public int glow_green = 0;
		public int glow_blue = 0;

		public Color32 Color
		{
			// The byte cast keeps only the low 8 bits, so a channel of 256 becomes 0.
			get { return new Color32((byte)red, (byte)green, (byte)blue, 255); }
		}

		public Color32 GlowColor
		{
			get { return new Color32((byte)glow_red, (byte)glow_green, (byte)glow_blue, 255); }
		}
	}
}
