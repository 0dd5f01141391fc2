/*
 * Shows a message sign as a UI panel that slides down from above the screen to its vertical
 * centre, draws the message's lines centred across the screen, and closes on any button press.
 * Show must run before Update or Draw, because it sets the message, size, position, tween state
 * and arrow animations that they use. For messages that need translating, Show builds a scrambled
 * copy of each line from a fixed symbol set. Once a save flag allows it, Update advances a reveal
 * index, and Draw uses it to swap scrambled characters for real ones one at a time. Draw also
 * decides which scroll arrows are visible, and Update reads those flags on the next frame to limit
 * scrolling.
 */
namespace Chasm.Menus.UI
{
    #region Directives
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Text;
    using Graphics;
    using welsalor.common.Graphics;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;
    using System.Linq;
    #endregion
    #endregion

    public class MessageSign : UIComponent
    {
        #region Constructors
        public MessageSign() {
        }
        #endregion

        #region Constants
        /// <summary>
        /// Delay in seconds between repeated scroll steps while up or down is held; it is also
        /// restarted after each fresh press.
        /// </summary>
        private const float keypressHoldTimeoutMax = 0.2f;
        #endregion


        #region Fields



        /// <summary>
        /// Message being shown; Show and Draw take its lines, inlines, font and background from
        /// here.
        /// </summary>
        private StringStore _message;
        /// <summary>
        /// _tween is true while the slide-in runs, _elapsedTween counts its seconds, _startY is the
        /// off-screen start, and _tweenOffset is the distance to travel to the centred Y.
        /// </summary>
        private bool _tween;
        private float _elapsedTween;
        private float _startY;
        private float _tweenOffset;
        /// <summary>
        /// When true, Draw builds each inline in _builder, mixing real and scrambled characters.
        /// </summary>
        private bool _needsTranslated;
        /// <summary>
        /// Read from a save flag in Show; the reveal index only advances while this is true, so
        /// without it the text stays fully scrambled.
        /// </summary>
        private bool _canTranslate;

        /// <summary>
        /// Seven symbols that replace every non-space character of a message needing translation;
        /// Show picks from them by index 0 to 6.
        /// </summary>
        private readonly char[] _ladoriCharacters = new char[] {
            '±','¦','Þ','§','º','¹','°'
        };


        /// <summary>
        /// One scrambled line per message line, as long as that line's inline texts combined, so
        /// Draw can index it with a per-line character count.
        /// </summary>
        private List<string> _ladoriLines;
        /// <summary>
        /// Number of characters, counted across all drawn lines in order, that Draw shows as real
        /// text; the rest come from _ladoriLines.
        /// </summary>
        private int _translationIndex;
        /// <summary>
        /// Seconds until the next reveal step: 0.3 before the first step, then 0.01 between steps.
        /// </summary>
        private float _nextTranslation;

        /// <summary>
        /// Height limit in pixels for clipping and scrolling; 0 means no limit.
        /// </summary>
        private int _maxHeight;
        /// <summary>
        /// Index of the first loop entry drawn; the header, when present, counts as entry 0.
        /// </summary>
        private int _scrollOffset;

        /// <summary>
        /// Both arrow flags are recomputed by every Draw and read by the next Update to allow
        /// scrolling up or down.
        /// </summary>
        public bool ShowUpArrow;
        public bool ShowDownArrow;

        /// <summary>
        /// Chosen in Show: document-style arrows for paper and missing-person signs, sign-style
        /// arrows otherwise.
        /// </summary>
        private Animation2D _mapArrowDown;
        private Animation2D _mapArrowUp;

        /// <summary>
        /// Reused for each translated inline; it is cleared before filling and passed straight to
        /// DrawString.
        /// </summary>
        private StringBuilder _builder;
        /// <summary>
        /// Title text looked up from titleKey; null when no key is given, which drops the header
        /// slot in Draw.
        /// </summary>
        private string _header;

        #endregion


        // exposed methods
        public void Show(StringStore message, bool needsTranslated, SignType signType, string titleKey, int offset)
        {
            _signType = signType;
            _message = message;

            _needsTranslated = needsTranslated;

            // Zero means no size is set yet; a MissingPerson sign sets a fixed 300x171, and
            // otherwise the size of the message background's source rectangle is used below.
            _size = Point.Zero;
            bool paper = false;


            switch (_signType)
            {
                case SignType.MissingPerson:
                    _size = new Point(300, 171);
                    customBGTexture = Gameplay.Database.GetAtlasTexture("UI/ui_sign_missinglist");
                    // Refreshes the crossed-out flags from the save state each time the list is
                    // shown.
                    InitializeMissingPersions();
                    paper = true;
                    break;

                case SignType.None:
                   
                    break;

            }

            _header = null;
            if (!string.IsNullOrEmpty(titleKey))
            {
                _header = Gameplay.Database.GetString(titleKey);
            }

            customOffset = offset;

            if (_needsTranslated)
            {
                if (_builder == null)
                {
                    _builder = new StringBuilder();
                }

                // Only with this save flag set does Update advance the reveal.
                _canTranslate = GlobalShare.WorldSaveState.GetBoolValue("pu_translationbook");
                _translationIndex = 0;
                _nextTranslation = 0.3f;
                _ladoriLines = new List<string>();
                // Seeded with the message's hash code, so the scramble follows from that value.
                // Spaces are kept and every other character gets a symbol, so word gaps stay in
                // place and the scrambled line matches the length of the real text.
                welsalor.common.FastRandom rnd = new welsalor.common.FastRandom(_message.GetHashCode());
                for (int j = 0; j < _message.StringLines.Count; j++)
                {
                    string line = string.Empty;
                    for (int k = 0; k < _message.StringLines[j].Inlines.Count; k++)
                    {
                        for (int l = 0; l < _message.StringLines[j].Inlines[k].Text.Length; l++)
                        {
                            if (_message.StringLines[j].Inlines[k].Text[l] == ' ')
                            {
                                line += " ";
                            }
                            else
                            {
                                line += _ladoriCharacters[rnd.Next(0, 7)];
                            }
                           
                        }
                    }

                    _ladoriLines.Add(line);
                }
            }

            // 9 pixels of padding per side; text starts this far below the panel top, and
            // _maxHeight removes the padding at both ends.
            _padding = new Point(9, 9);

            if (_size == Point.Zero)
            {
                _size = _message.CustomInfo.Texture.SrcRect.Dimensions();
            }

            RelativePosition = new Vector2(73, 49);

            // Centres the panel horizontally and puts its top at minus its height, fully above the
            // screen; for a 171-high panel the start Y is -171.
            RelativePosition = new Vector2(GlobalShare.NativeResolution.X / 2 - _size.X / 2, -_size.Y);

            // Target Y that centres the panel vertically, turned into a distance below. _size.Y /
            // 2 uses integer division, so a height of 171 gives half the screen height minus 85,
            // and subtracting the start Y then adds 171.
            _tweenOffset = (GlobalShare.NativeResolution.Y / 2 - _size.Y / 2);

            _startY = RelativePosition.Y;
            _tweenOffset -= RelativePosition.Y;
            // Starts the slide-in from zero time and resets scrolling to the first entry.
            _tween = true;
            Active = true;
            _elapsedTween = 0f;
            Enabled = true;
            _scrollOffset = 0;


            // Only panels with a loaded background texture clip; for example, a 100-high panel
            // with 9 padding gives 100 - 18 = 82.
            if (_message.CustomInfo != null && _message.CustomInfo.Texture.Wrap != null)
            {
                _maxHeight = _size.Y - _padding.Y * 2;

            }
            else
            {
                _maxHeight = 0;
            }


            // Paper backgrounds use the same document-style arrows as the missing-person list.
            if(message.CustomInfo.AtlasKey == "UI/ui_sign_paper") paper = true;

            if (paper)
            {
                _mapArrowUp = Gameplay.Database.GetAnimationPooled("ui_document_arrowup", true);
                _mapArrowDown = Gameplay.Database.GetAnimationPooled("ui_document_arrowdown", true);
            }
            else
            {

                _mapArrowUp = Gameplay.Database.GetAnimationPooled("ui_sign_arrowup", true);
                _mapArrowDown = Gameplay.Database.GetAnimationPooled("ui_sign_arrowdown", true);
            }
            
          


        }

        /// <summary>
        /// Maps a Draw loop index, which counts the header slot, to whether that entry gets a line
        /// through it.
        /// </summary>
        private Dictionary<int, bool> _crossedNames = new Dictionary<int, bool>();

        /// <summary>
        /// Fills keys 6 to 17 (offset 5 plus 1 to 12) from twelve save flags. The Clear comes first
        /// because Dictionary.Add throws on a key that is already present, and Show may run more
        /// than once.
        /// </summary>
        private void InitializeMissingPersions()
        {
            int indexOffset = (7-2);

            _crossedNames.Clear();

            _crossedNames.Add(indexOffset+1, GlobalShare.WorldSaveState.GetBoolValue("mm_narina") );
            _crossedNames.Add(indexOffset+2, GlobalShare.WorldSaveState.GetBoolValue("mm_dom") );
            _crossedNames.Add(indexOffset+3, GlobalShare.WorldSaveState.GetBoolValue("mm_ash") );
            _crossedNames.Add(indexOffset+4, GlobalShare.WorldSaveState.GetBoolValue("mm_princess") );
            _crossedNames.Add(indexOffset+5, GlobalShare.WorldSaveState.GetBoolValue("mm_ethel") );
            _crossedNames.Add(indexOffset+6, GlobalShare.WorldSaveState.GetBoolValue("mm_wynn") );
            _crossedNames.Add(indexOffset+7, GlobalShare.WorldSaveState.GetBoolValue("mm_rupert") );
            _crossedNames.Add(indexOffset+8, GlobalShare.WorldSaveState.GetBoolValue("mm_basden") );
            _crossedNames.Add(indexOffset+9, GlobalShare.WorldSaveState.GetBoolValue("mm_jinx") );
            _crossedNames.Add(indexOffset+10, GlobalShare.WorldSaveState.GetBoolValue("mm_kade") );
            _crossedNames.Add(indexOffset+11, GlobalShare.WorldSaveState.GetBoolValue("mm_duncan") );
            _crossedNames.Add(indexOffset+12, GlobalShare.WorldSaveState.GetBoolValue("mm_grant") );
        }

        // MUST OVERRIDE
        public override void Update(float elapsedTime, bool focused)
        {
            base.Update(elapsedTime, focused);

            if (Active)
            {
                if (_tween)
                {
                    // Quadratic ease-out from _startY over _tweenOffset in 0.5 seconds. The
                    // position uses the time before this frame's increment, and the tween ends
                    // once 0.5 seconds have passed.
                    RelativePosition =                        new Vector2(RelativePosition.X, welsalor.common.Tween.Quadratic.EaseOut(_elapsedTween, _startY, _tweenOffset, 0.5f));

                    _elapsedTween += elapsedTime;

                    if (_elapsedTween >= 0.5f)
                    {
                        _tween = false;
                    }
                }


                // The reveal waits 0.3 seconds, then adds at most one character per Update, each
                // at least 0.01 seconds apart.
                if (_needsTranslated && _canTranslate)
                {
                    //wipe down
                    _nextTranslation -= elapsedTime;

                    if (_nextTranslation <= 0.0f)
                    {
                        _nextTranslation = 0.01f;
                        _translationIndex++;
                    }
                }


                // Any button closes the sign by clearing Active, which skips all of this block on
                // later frames; the local player's input is reset after the press.
                if (Enabled && GlobalShare.InputState.PressedAnyButton)
                {
                            Active = false;
                            SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select, 0f);
                            GlobalShare.LocalPlayer.ResetInput();
                }

                // input processing
                if (ShowUpArrow && _scrollOffset > 0 && GlobalShare.InputState.MenuUp)
                {
                    // A fresh press moves one entry. Up works only while above entry 0, down only
                    // while the last Draw reported hidden lines below, and the repeat delay
                    // restarts.
                    _scrollOffset--;

                    keypressHoldTimeout = keypressHoldTimeoutMax;

                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);
                }
                else if (ShowDownArrow && GlobalShare.InputState.MenuDown)
                {
                    // No upper bound is checked here; the limit comes from Draw clearing
                    // ShowDownArrow once the last entry fits.
                    _scrollOffset++;

                    keypressHoldTimeout = keypressHoldTimeoutMax;

                    SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);
                }
                else if ((ShowUpArrow && _scrollOffset > 0) || ShowDownArrow)
                {
                    //check for held down keypress

                    if (GlobalShare.InputState.MenuDownHold || GlobalShare.InputState.MenuUpHold)
                    {
                        // While a direction is held, the repeat delay counts down. When it
                        // expires, the sign steps once in the held direction, preferring up, and
                        // restarts the 0.2-second delay even if no step was possible.
                        keypressHoldTimeout -= elapsedTime;
                        if (keypressHoldTimeout <= 0)
                        {
                            if (ShowUpArrow && _scrollOffset > 0 && GlobalShare.InputState.MenuUpHold)
                            {
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);
                                _scrollOffset--;
                            }
                            else if (ShowDownArrow && GlobalShare.InputState.MenuDownHold)
                            {
                                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move, 0);
                                _scrollOffset++;
                            }


                            keypressHoldTimeout = keypressHoldTimeoutMax;
                        }
                    }
                }

                // Arrow animations advance every active frame, whether or not they are drawn.
                _mapArrowUp.Update(elapsedTime);
                _mapArrowDown.Update(elapsedTime);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            base.Draw(spriteBatch, opacity);

            // Falls back to the regular font when the message has none.
            SpriteFont font = _message.CustomInfo.Font == null ? GlobalShare.Font_Regular : _message.CustomInfo.Font;

            // Rounded so the panel and text land on whole pixels while the tween passes through
            // fractional positions.
            Vector2 position = Vector2.Round(RelativePosition);
            Vector2 fudge = Vector2.Zero;


            if (_signType == SignType.MissingPerson)
            {
                // The missing-person list draws its own background 20 pixels right of the panel
                // position instead of the message's texture.
                spriteBatch.Draw(customBGTexture.Wrap.Texture, new Vector2((int)position.X + 20, (int)position.Y), customBGTexture.SrcRect, Color.White);
            }
            else
            {

                if (_message.CustomInfo != null && _message.CustomInfo.Texture.Wrap != null)
                {
                    // Per-background pixel nudge: the texture is drawn shifted up and left by this
                    // amount, and keys not listed keep zero.
                    switch (_message.CustomInfo.AtlasKey)
                    {
                        case "UI/ui_sign_stone":
                            fudge = new Vector2(1, 1);
                            break;
                        case "UI/ui_sign_wood":
                            fudge = new Vector2(1, 1);
                            break;
                        case "UI/ui_sign_brass":
                            fudge = new Vector2(1, 2);
                            break;
                        case "UI/ui_sign_paper":
                            fudge = new Vector2(1, 1);
                            break;
                    }

                    _message.CustomInfo.Texture.Draw(spriteBatch, position.Subtract(fudge), Color.White * opacity);
                    // Debug view: orange for the whole panel, yellow for the padded text area.
                    if (GlobalShare.Debug)
                    {
                        spriteBatch.DrawRectangleFill2(new Rectangle((int)position.X, (int)position.Y, _size.X, _size.Y), Color.Orange * 0.5f);
                        spriteBatch.DrawRectangleFill2(new Rectangle((int)position.X + _padding.X, (int)position.Y + _padding.Y, _size.X - _padding.X * 2, _size.Y - _padding.Y * 2), Color.Yellow * 0.5f);
                    }

                }


            }


            int offset = 0;
            // Light text with a brown border by default; paper swaps to dark text with a light
            // border.
            Color textColor = new Color(230, 220, 205);
            Color borderColor = new Color(130, 95, 55);


            if ((_message.CustomInfo != null) && (_message.CustomInfo.AtlasKey == "UI/ui_sign_paper"))
            {
                textColor = new Color(90, 55, 70);
                borderColor = new Color(200, 190, 180);
            }


            // Cleared each frame and set again by the loop below.
            ShowUpArrow = false;
            ShowDownArrow = false;

            int count = 0;
            int paddingY = 0;

            // A header takes loop entry 0 and shifts every message line up by one index, which is
            // why realIndex is i minus this value.
            if (_header != null)
            {
                paddingY = 1;
            }

            for (int i = 0; i < (_message.StringLines.Count + paddingY); i++ )
            {
                // Entries before the scroll offset are skipped without moving offset, and they
                // mark that there is content above.
                if (i >= _scrollOffset)
                {
                    if (i == 0 && paddingY != 0)
                    {
                        int length = (int)GlobalShare.Font_Large_Bold.MeasureString(_header).X;

                        // The header is centred on the screen width using the large bold font.
                        int x = (int)(GlobalShare.NativeResolution.X / 2f - length / 2f);

                        spriteBatch.DrawString(GlobalShare.Font_Large_Bold, _header,
                                new Vector2(x, position.Y + _padding.Y + customOffset).Truncate(),
                                textColor * opacity,  borderColor * opacity);

                        // Every entry, header or line, advances by a fixed 10 pixels.
                        offset += 10;
                    }
                    else
                    {
                        int realIndex = i - paddingY;

                        // auto offset wordwrapped text !!

                        StringLine sline = _message.StringLines[realIndex];

                        StringInline lastInline = sline.Inlines.Last();

                        int lastInlineStart = lastInline.Offset;

                        // Line width is the last inline's start offset plus its measured width.
                        // For example, an inline at offset 40 measuring 60 gives textEnd 100, so x
                        // is half the screen width minus 50, and each inline is drawn at x plus
                        // its own offset.
                        int textEnd = lastInlineStart + (int)font.MeasureString(lastInline.Text).X;

                        int x = (int)(GlobalShare.NativeResolution.X / 2f - textEnd / 2f);

                        int translationIndexCount = 0; // hack to know which letter to draw when we're doing rune translation stuff

                        // count runs across all drawn lines, while translationIndexCount restarts
                        // on each line to index that line's scrambled copy.
                        for (int j = 0; j < sline.Inlines.Count; j++)
                        {
                            if (_needsTranslated)
                            {
                                if (_builder != null)
                                {
                                    if (_builder.Length > 0)
                                    {
                                        _builder.Remove(0, _builder.Length);
                                    }
                                }
                                for (int k = 0; k < sline.Inlines[j].Text.Length; k++)
                                {
                                    // Characters whose running count is below _translationIndex
                                    // show real text, so the reveal moves through the visible
                                    // lines in reading order; with the index at 0, every character
                                    // is scrambled.
                                    if (_translationIndex > count)
                                    {
                                        _builder.Append(sline.Inlines[j].Text[k]);
                                    }
                                    else
                                    {
                                       _builder.Append(_ladoriLines[realIndex][translationIndexCount]);
                                    }
                                   
                                    count++;
                                    translationIndexCount++;
                                    
                                }
                                
                                spriteBatch.DrawString(font, _builder, new Vector2(x + sline.Inlines[j].Offset, position.Y + _padding.Y + offset - 2).Truncate(), textColor * opacity, borderColor * opacity);
                            }
                            else
                            {

                                spriteBatch.DrawString(font, sline.Inlines[j].Text,
                                    new Vector2(x + sline.Inlines[j].Offset, position.Y + _padding.Y + offset - 2 + customOffset).Truncate(),
                                textColor * opacity,
                                borderColor * opacity);
                            }
                            
                        }

                        // check crossout
                        if (_signType == SignType.MissingPerson && _crossedNames.ContainsKey(i) && _crossedNames[i])
                        {
                            // The strike line sits 4 pixels below the line's top and runs from 3
                            // pixels left of the text to 2 pixels past textEnd.
                            int yLine = (int)(position.Y + _padding.Y + offset) + 4;
                            spriteBatch.DrawPixelLine(new Point(x - 3, yLine), new Point(x + textEnd + 2, yLine), textColor, 0);
                        }

                        offset += 10;
                    }
                }
                else
                {
                    ShowUpArrow = true;
                }


                // The clipping check runs after the entry is drawn. With _maxHeight 82 and padding
                // 9, offset reaches 80 after eight visible entries; 89 exceeds 82, so drawing
                // stops there.
                if (_maxHeight != 0)
                {
                    // just stop parsing lines, my dude
                    if (offset + _padding.Y > _maxHeight)
                    {
                        // With or without a header, this bound equals the last loop index, so the
                        // down arrow only shows when at least one entry remains undrawn.
                        if (i < _message.StringLines.Count - (1 - paddingY))
                        {
                            ShowDownArrow = true;

                            break;
                        }
                    }
                }
            }


            if (_message.CustomInfo != null && _message.CustomInfo.Texture.Wrap != null)
            {
                // Arrows are centred on the screen, the up arrow near the panel top and the down
                // arrow just below the clipped height.
                int middle = GlobalShare.NativeResolution.X / 2;

                if (ShowUpArrow)
                {
                    // Full brightness while the matching direction is held, 70 percent otherwise.
                    _mapArrowUp.Draw(spriteBatch, new Vector2(middle, position.Y + 5), false, 0, Color.White * (GlobalShare.InputState.MenuUpHold ? 1.0f : 0.7f));
                }

                if (ShowDownArrow)
                {
                    _mapArrowDown.Draw(spriteBatch, new Vector2(middle, position.Y + _maxHeight + 12), false, 0, Color.White * (GlobalShare.InputState.MenuDownHold ? 1.0f : 0.7f));
                }
            }
        }

        #region Fields (along with Properties)

        /// <summary>
        /// Panel pixel size set in Show; _padding below is its inner margin on each side.
        /// </summary>
        private Point _size;
        private Point _padding;

        private SignType _signType;

        /// <summary>
        /// Background used only by missing-person signs.
        /// </summary>
        private AtlasTexture customBGTexture;
        /// <summary>
        /// Passed to Show and added to the Y of the header and of untranslated lines in Draw.
        /// </summary>
        private int customOffset;

        #endregion

        /// <summary>
        /// Counts down between repeated scroll steps and is refilled to keypressHoldTimeoutMax.
        /// </summary>
        private float keypressHoldTimeout;
    }
}
