/*
 * Sets up the star hint, which takes its count from the fixed key cata_star_target. It lists ten
 * slots, one of them made of two rectangles, and picks displayValue distinct slots once
 * base.Initialize has read the count. ElementsOffset is left unset, so the stars sit at their
 * plain sheet-relative offsets from Position.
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
	public class ComboLockHintStar : ComboLockHint
	{
		public override string DisplayValueKey
		{
			get
			{
				return "cata_star_target";
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			BGSourceRect = new Rectangle(736, 512, 288, 112);
			ElementsSourcePos = new Vector2(736, 864);

			SourceRects = new Rectangle[10][];

			SourceRects[0] = new[]{
				new Rectangle(752, 864,32,32),

			};

			SourceRects[1] = new[]{
				
				
				new Rectangle(800, 864, 16,32),
			};

			// This slot has two rectangles, so choosing it draws both pieces together.
			SourceRects[2] = new[]{
				
				new Rectangle(800, 896, 16,16),
				
				new Rectangle(816, 880, 16,32),
                
			};

			SourceRects[3] = new[]{
				
				
				new Rectangle(832, 864,16,32),
				
				
				
			};

			SourceRects[4] = new[]{
		
					new Rectangle(864, 864, 16,16),

			};

			SourceRects[5] = new[]{
				new Rectangle(912, 864, 16, 16),
			};

			SourceRects[6] = new[]{
				
				new Rectangle(928, 880,16,32),
				
			};

			SourceRects[7] = new[]{
				new Rectangle(944, 880,16,16),
			};

			SourceRects[8] = new[]{
				new Rectangle(976, 864, 16, 16),
			};

			SourceRects[9] = new[]{
				
				new Rectangle(976, 880,16,32),
				
			};

			// Each pick removes its slot, so a count of 10 uses every star slot exactly once.
			List<int> i = new List<int>() { 0,1,2,3,4,5,6,7,8,9 };

			for (int k = 0; k < displayValue; k++)
			{
				int rand = Utility.RandomBetween(0, i.Count);

				SelectedIndicies.Add(i[rand]);

				i.RemoveAt(rand);
			}
		}
	}
}
