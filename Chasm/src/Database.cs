/*
 * Two enumerations: the kinds of enemy, which an enemy sets as its Type, and the kinds of room,
 * whose values fit in one byte.
 */
using Chasm.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Chasm
{
	public enum EnemyType
	{
		Rat,
		RatsNest,
		Catepillar,
		GlowWorm,
		DireRat,
		Bat,
        Eyeball,
        Slime,
        KoboldKnife,
        KoboldSpear,
        CaveTroll,
        Skeleton,
        Wendigo
    }

    public enum RoomType : byte
    {
        Normal,
        DungeonStairsUp,
        DungeonStairsDown,
        Surface,
        Blacksmith,
        Tavern,
        MiningCompany,
        Bedroom,
        Boss
        
    }
}
