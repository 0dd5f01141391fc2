/*
 * A single card of the matching minigame, run as a small state machine on State. Load resets the
 * card to Back and fetches its textures and two pooled animations. Flip and Unflip enter Flipping
 * and play the flip animation forward or in reverse, and SetMatched starts a half-second
 * countdown. Update advances the flip and, when it finishes, settles on Front or Back according to
 * the play direction; in Matched it counts down and then starts the match effect. Draw chooses
 * what to show from the same State, so the owner calls Update and Draw every frame, after Load.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using welsalor.common;
using welsalor.common.Graphics;

using Chasm.Graphics;
using Chasm.Gameplay;

namespace Chasm.Menus
{
    public class MatchingCard
    {
        /// <summary>
        /// Pair identifier: two cards built with the same value form a pair, and it also selects
        /// the front texture, e.g. 3 loads "UI/ui_matchgame_card3".
        /// </summary>
        public int Index =0;
        public CardState State = CardState.Back;

        private AtlasTexture cardBackTexture;
        private AtlasTexture cardFrontTexture;

        private Animation2D cardFlipAnimation;
        private Animation2D matchFXAnimation;

        /// <summary>
        /// Seconds left before the match effect starts; while it is above zero a matched card still
        /// shows its front.
        /// </summary>
        private float matchTime = 0f;

        public Vector2 DrawPosition;

        public enum CardState
        {
            Back,
            Flipping,
            Front,
            Matched
        }

        public MatchingCard(int index)
        {
            this.Index = index;
        }

        public void Load()
        {
            matchTime = 0;
            State = CardState.Back;
            cardBackTexture = Database.TextureAtlas["UI/ui_matchgame_cardback"];
            cardFrontTexture = Database.TextureAtlas["UI/ui_matchgame_card" + Index];
            // Animations are fetched again on every Load, and Flip, Update and Draw use them
            // directly, so Load must run before any of them.
            cardFlipAnimation = Database.GetAnimationPooled("ui_matchgame_cardflip", false);
            matchFXAnimation = Database.GetAnimationPooled("ui_matchgame_matchcard", false);
        }

        public void Flip()
        {
            State = CardState.Flipping;
            cardFlipAnimation.Play();
        }

        public void Unflip()
        {
            State = CardState.Flipping;
            // The reverse flag set here is what Update later reads through IsReverse to settle on
            // Back instead of Front.
            cardFlipAnimation.Play(true);
        }

        public void SetMatched()
        {
            matchTime = 0.5f;
            State = CardState.Matched;
        }

        public void Update(float elapsedTime)
        {
            // The match effect is advanced regardless of State, so it keeps running once it has
            // started.
            if (matchFXAnimation.IsPlaying)
            {
                matchFXAnimation.Update(elapsedTime);
            }
            switch (State)
            {
                case CardState.Flipping:
                    cardFlipAnimation.Update(elapsedTime);
                    if (cardFlipAnimation.IsFinished)
                    {
                        // A reversed flip (from Unflip) rests on Back, and a forward flip (from
                        // Flip) rests on Front.
                        State = cardFlipAnimation.IsReverse ? CardState.Back : CardState.Front;
                    }
                    break;
                case CardState.Matched:
                    {
                        if (matchTime > 0)
                        {
                            // With 0.5 left and frames of 1/60 s, the effect starts about 30
                            // frames after SetMatched; the outer check keeps it from restarting
                            // once matchTime is at or below zero.
                            matchTime -= elapsedTime;
                            if (matchTime <= 0f)
                            {
                                matchFXAnimation.Play();
                            }
                        }
                    }
                    break;
            }
        }

        public void Draw(SpriteBatch sb)
        {
            switch (State)
            {
                case CardState.Back:
                    sb.Draw(cardBackTexture.Wrap.Texture, DrawPosition,
                        cardBackTexture.SrcRect, Color.White);
                    break;
                case CardState.Flipping:
                    cardFlipAnimation.Draw(sb, DrawPosition.Subtract(1f, 3f));
                    break;
                case CardState.Front:
                    sb.Draw(cardFrontTexture.Wrap.Texture, DrawPosition,
                        cardFrontTexture.SrcRect, Color.White);
                    break;
                case CardState.Matched:
                    // A matched card shows its front only during the countdown; afterwards only
                    // the match effect is drawn, and only while it plays, so the card leaves the
                    // board.
                    if (matchTime > 0)
                    {
                        sb.Draw(cardFrontTexture.Wrap.Texture, DrawPosition,
                            cardFrontTexture.SrcRect, Color.White);
                    }

                    if (matchFXAnimation.IsPlaying)
                    {
                        matchFXAnimation.Draw(sb, DrawPosition.Subtract(1f, 2f));
                    }

                    break;
            }
        }
    }
}
