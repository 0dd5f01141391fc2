/*
 * Sets up the cup hint, which takes its count from the fixed key cata_cup_target. Because
 * DisplayValueKey is overridden, base.Initialize reads the count from this key. The method then
 * sets the background and seven single-tile cup slots, and picks displayValue distinct slots at
 * random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welsalor.common;
using welsalor.common.Debug;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Chasm.Graphics;
using Chasm.Gameplay.OverWorld;

namespace Chasm.Gameplay.Props
{
		[Category("Special")]
	public class ComboLockHintCup : ComboLockHint
	{
		public override string DisplayValueKey
		{
			get
			{
				return "cata_cup_target";
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			BGSourceRect = new Rectangle(736, 624, 288, 112);
			ElementsSourcePos = new Vector2(736, 928);

			// Moves every cup 64 pixels below its sheet-relative position.
			ElementsOffset = new Vector2(0, 64);

			SourceRects = new Rectangle[7][];

			SourceRects[0] = new[]{
				new Rectangle(800, 928,16,16),

			};

			SourceRects[1] = new[]{
				
				
				new Rectangle(832, 928, 16,16),
			};

			SourceRects[2] = new[]{
				
				new Rectangle(848, 928, 16,16),
                
			};

			SourceRects[3] = new[]{
				
				
				new Rectangle(880, 928,16,16),
				
				
				
			};

			SourceRects[4] = new[]{
		
				new Rectangle(896, 928, 16,16),

			};

			SourceRects[5] = new[]{
				new Rectangle(928, 928, 16, 16),
				
			};

			SourceRects[6] = new[]{
				
				new Rectangle(944, 928,16,16),
				
			};


			// Picks without replacement: each chosen slot leaves the pool, so a count of 3 shows
			// three different cups.
			List<int> i = new List<int>() { 0,1,2,3,4,5,6 };

			for (int k = 0; k < displayValue; k++)
			{
				int rand = Utility.RandomBetween(0, i.Count);

				SelectedIndicies.Add(i[rand]);

				i.RemoveAt(rand);
			}
		}
	}
}
