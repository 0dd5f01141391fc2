/*
 * Sets up the sword hint, which takes its count from the fixed key cata_sword_target. It lists
 * eight 48-pixel-tall sword slots and picks displayValue distinct slots at random once
 * base.Initialize has read the count.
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
	public class ComboLockHintSword : ComboLockHint
	{
		public override string DisplayValueKey
		{
			get
			{
				return "cata_sword_target";
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			BGSourceRect = new Rectangle(736, 736, 288, 112);
			// The sword rectangles start at y 960, which is 30 above this origin. Adding the
			// 32-pixel ElementsOffset puts each sword at Position.Y + 2.
			ElementsSourcePos = new Vector2(736, 990);

			ElementsOffset = new Vector2(0, 32);

			SourceRects = new Rectangle[8][];

			SourceRects[0] = new[]{
				new Rectangle(768, 960,16,48),
			};

			SourceRects[1] = new[]{
				new Rectangle(784, 960,32,48),
			};

			SourceRects[2] = new[]{
				new Rectangle(816, 960,16,48),

			};

			SourceRects[3] = new[]{
				new Rectangle(832, 960,32,48),
			};

			SourceRects[4] = new[]{
		
					new Rectangle(896, 960, 32,48),

			};

			SourceRects[5] = new[]{
				new Rectangle(928, 960,16,48),
			};

			SourceRects[6] = new[]{

				new Rectangle(944, 960, 30, 48),

			};

			SourceRects[7] = new[]{
				new Rectangle(974, 960,18,48),
			};


			// Each pick removes its slot, so no sword repeats.
			List<int> i = new List<int>() { 0,1,2,3,4,5,6,7 };

			for (int k = 0; k < displayValue; k++)
			{
				int rand = Utility.RandomBetween(0, i.Count);

				SelectedIndicies.Add(i[rand]);

				i.RemoveAt(rand);
			}
		}
	}
}
