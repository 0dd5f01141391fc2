/*
 * Runs a list of boss patterns one after another and reports when the sequence is done. On its
 * first call, Update starts the first ready pattern, then keeps updating the current one. When
 * that pattern reports completion, Update exits it and hands off to its FinishedCallBack, to a
 * queued NextPattern, or to the next ready pattern in list order. A currentIndex of -1 means
 * nothing has started. The index returns to -1, and Update returns true, when the list runs out or
 * the local player is dead. Initialize resets the index and every pattern before a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Chasm.Gameplay
{
   public class PatternCombo
   {
      public BossPattern CurrentPattern;
      public BossPattern NextPattern;
      public List<BossPattern> Patterns;

      public void CleanUp()
      {
         for (int i = 0; i < Patterns.Count; i++)
         {
            var item = Patterns[i];

            item.CleanUp();
         }
      }


      /// <summary>
      /// The list is kept by reference, not copied.
      /// </summary>
      public PatternCombo(List<BossPattern> p)
      {
         Patterns = p;
      }

      /// <summary>
      /// At -1, the next Update starts from the list's first ready pattern, and Draw draws nothing.
      /// </summary>
      public int currentIndex = -1;
      public void Initialize()
      {
         currentIndex = -1;
         foreach (var item in Patterns)
         {
            item.Initialize();
         }
      }

      /// <summary>
      /// Exits the current pattern and, if one is queued, switches to it and enters it; before the
      /// first Update there is nothing to exit.
      /// </summary>
      public void Exit()
      {
         if (CurrentPattern == null)
            return;

         CurrentPattern.Exit();

         if (NextPattern != null)
         {
            CurrentPattern = NextPattern;
            NextPattern = null;
            CurrentPattern.Enter();
         }
      }

      BossPattern GetNewPattern()
      {
         // Picks a pattern by a random index drawn from RandomBetween over 0 and the list count.
         int index = welsalor.common.Utility.RandomBetween(0, Patterns.Count);
         return Patterns[index];
      }

      public bool Update(float elapsed)
      {
         if (currentIndex == -1)
         {
            currentIndex = 0; //set the first pattern
            // Falls back to index 0 when no pattern is ready, so some pattern always starts.
            for (int i = 0; i < Patterns.Count; i++)
            {
               if (Patterns[i].PatternReady())
               {
                  currentIndex = i;
                  break;
               }
            }

            CurrentPattern = Patterns[currentIndex];
            CurrentPattern.Enter();
            CurrentPattern.ElapsedPatternTime = 0;
         }
            

         //updates the current one.
         if (CurrentPattern.Update(elapsed))
         {
            CurrentPattern.Exit();

            // With a callback, the combo neither enters another pattern nor moves currentIndex;
            // the callback decides what follows.
            if (CurrentPattern.FinishedCallBack != null)
            {
               CurrentPattern.FinishedCallBack();
            }
            else
            {

               // A queued pattern skips the PatternReady check and leaves currentIndex where it
               // was.
               if (NextPattern != null)
               {
                  CurrentPattern = NextPattern;
                  NextPattern = null;
               }
               else
               {

                  // Skips patterns that are not ready. With patterns A, B, C where B is not ready,
                  // finishing A moves the index to 1, then 2, and C starts. Finishing C moves it
                  // to 3, past the end, so the combo resets and returns true.
                  do
                  {
                     currentIndex++;
                     if (currentIndex >= Patterns.Count || !GlobalShare.LocalPlayer.IsAlive)
                     {
                        currentIndex = -1; // set back to the first pattern
                        return true; //everything is done.
                     }

                     //if it is ready then set that as the current pattern.
                     CurrentPattern = Patterns[currentIndex];

                  } while (!CurrentPattern.PatternReady());
               }

               CurrentPattern.Enter();
               CurrentPattern.ElapsedPatternTime = 0;
            }
         }

         return false;
      }

      public void Draw(SpriteBatch sb)
      {
         if (currentIndex == -1)
            return;

         //draws the current one.
         BossPattern pattern = CurrentPattern;
         pattern.Draw(sb);
      }
   }
}
