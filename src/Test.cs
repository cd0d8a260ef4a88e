/*
 * Maps each tower mask to the player sprite collection with the same number, with None giving
 * Normal.
 */
using System;
using ObveRio.LinkedMask.Test;

namespace ObveRio.LinkedMask
{
	public static class TowerMaskExtension
	{
		public static PlayerSpriteCollection ToPlayerSpriteCollection(this TowerMask towerMask)
		{
			switch (towerMask)
			{
				case TowerMask.None:
					return PlayerSpriteCollection.Normal;
				case TowerMask.Mask1:
					return PlayerSpriteCollection.Mask1;
				case TowerMask.Mask2:
					return PlayerSpriteCollection.Mask2;
				case TowerMask.Mask3:
					return PlayerSpriteCollection.Mask3;
				case TowerMask.Mask4:
					return PlayerSpriteCollection.Mask4;
				case TowerMask.Mask5:
					return PlayerSpriteCollection.Mask5;
				case TowerMask.Mask6:
					return PlayerSpriteCollection.Mask6;
				default:
					// Any value outside the named members, such as an integer cast to TowerMask,
					// throws here.
					throw new ArgumentOutOfRangeException(nameof(towerMask), towerMask, null);
			}
		}
	}
}
