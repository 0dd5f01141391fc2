/*
 * Shows a prompt with a wrapped message and one or two buttons, accept and an optional cancel, and
 * runs the matching callback when the player chooses. A Show overload sets the text, callbacks and
 * vertical position and activates the box. Update then reads menu input each frame while the box
 * is active. Draw wraps and measures the text only after MessageText has changed, and caches the
 * layout values it uses for the box and the button row. The static DrawModel, DrawModelLarge,
 * DrawOutlineMenu and DrawBand helpers draw stretched frames from texture atlas regions and can be
 * called without an instance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using welsalor.common;
using welsalor.common.Graphics;
using Chasm.Gameplay;

namespace Chasm.Menus.UI
{
    public class MessageBox : UIComponent
    {
        #region Variables
        /// <summary>
        /// Run by MenuSelect and MenuCancel; when a callback is null, that choice does nothing, and
        /// the box is not closed either.
        /// </summary>
        private Action _acceptCallback;
        private Action _cancelCallback;
        /// <summary>
        /// Both Show overloads reset this to true; setting it to false after Show lets accept run
        /// its callback while the box stays active.
        /// </summary>
        public bool CloseOnAccept;

        private string _acceptText;
        private string _cancelText;

        private string _messageText;
        public string MessageText
        {
            get
            {
                return _messageText;
            }

            set
            {
                // Flags the text for re-measuring on the next Draw; until then the wrapped text
                // and button layout from the last measurement are reused.
                _messageText = value;
                _measureString = true;
            }
        }

        /// <summary>
        /// Results of the last measurement in Draw: the wrapped message and its height, which sets
        /// the drawn box height.
        /// </summary>
        private string _wrappedString;
        private float _wrappedHeight;
        private bool _measureString = false;

        /// <summary>
        /// 0 selects the accept button and 1 the cancel button; each Show resets it to 0.
        /// </summary>
        private int _selectedIndex;
        public SpriteFont Font;

        private bool _isImportant;
        public bool ShowBackGround = false;

        /// <summary>
        /// if this is not null, this function is called each update cycle the box is active to
        /// determine when it should/should not be active.
        /// </summary>
        public Action UpdateLogic;

        public bool ShowButtons = true;
        #endregion

        /// <summary>
        /// The width is used for wrapping and centring; this height only places the box vertically
        /// in Show, because Draw recomputes the drawn height from the text.
        /// </summary>
        private int _width = 150;
        private int _height = 40;

        /// <summary>
        /// Computed along with the text measurement as the total width of the button row, and used
        /// to centre that row in the box.
        /// </summary>
        private int _buttonMenuWidth;
        private int _textXPosition;

        public MessageBox()
        {
            // Starting position; Show keeps X and replaces Y.
            RelativePosition = new Vector2( 115, 66);
        }

        public void Show(string messageText, string acceptText, string cancelText, Action accept,
            Action cancel, bool isImportant = false)
        {
            CloseOnAccept = true;
            _isImportant = isImportant;
            Font = GlobalShare.Font_Large;
            _acceptCallback = accept;
            _cancelCallback = cancel;

            // Assigning only when the text changes avoids re-measuring, so new button texts shown
            // with an unchanged message keep the earlier button row width.
            if (messageText != null && MessageText != messageText)
            {
                MessageText = messageText;
            }

            _acceptText = acceptText;
            _cancelText = cancelText;

            Active = true;

            // Puts the top of the box _height pixels above the screen's middle; for example, with
            // a native height of 180, Y = 90 - 40 = 50.
            RelativePosition = new Vector2(RelativePosition.X, GlobalShare.NativeResolution.Y / 2f - _height);
            ShowButtons = true;
            // Clears any UpdateLogic left from an earlier use, so a caller that needs it must set
            // it after Show.
            UpdateLogic = null;
            _selectedIndex = 0;
        }

        public void Show(string messageText, bool isImportant = false, Action a = null)
        {
            CloseOnAccept = true;
            _isImportant = isImportant;
            Font = GlobalShare.Font_Large;
            if (a == null)
            {
                // An empty action keeps accept working, because MenuSelect does nothing when the
                // callback is null.
                _acceptCallback = () => { };
            } else {
                _acceptCallback = a; 
            }
            
            // With no cancel callback, the cancel input cannot close this box; only accept can.
            _cancelCallback = null;

            if (messageText != null && MessageText != messageText)
            {
                MessageText = messageText;
            }

            _acceptText = Database.GetString("label_ok");
            // Blank cancel text turns off left/right toggling in Update and makes Draw lay out a
            // single button.
            _cancelText = string.Empty;

            Active = true;

            RelativePosition = new Vector2(RelativePosition.X, GlobalShare.NativeResolution.Y / 2f - _height);
            ShowButtons = true;
            UpdateLogic = null;
            _selectedIndex = 0;
        }

        private float arrowMovement;

        public override void Update(float elapsedTime, bool focused)
        {
            // The base update runs even while the box is inactive; only the box's own logic and
            // input are skipped.
            base.Update(elapsedTime, focused);

            if (!Active)
            {
                return;
            }

            if (UpdateLogic != null)
            {
                // UpdateLogic runs before input is read, so it can hide the box or change
                // ShowButtons for this frame.
                UpdateLogic();
            }

            // Sine of ten times the game time, ranging from -1 to 1; Draw doubles it, so the
            // selection arrow sways by up to 2 pixels.
            arrowMovement = (float)Math.Sin(ChasmGame.GameTime.TotalGameTime.TotalSeconds * 10);
            
            if (ShowButtons)
            {
                highlightAction1 = false;
    

                #region KeyboardInput
                if (!string.IsNullOrWhiteSpace(_cancelText))
                {
                    
                    if (GlobalShare.InputState.MenuLeft ||
                        GlobalShare.InputState.MenuRight)
                    {
                        // With two buttons, either left or right simply flips the selection
                        // between 0 and 1.
                        _selectedIndex = _selectedIndex == 0 ? 1 : 0;
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Move);
                    }
                }


                // Select runs the highlighted button; the cancel input always goes to MenuCancel,
                // even when accept is highlighted.
                if (GlobalShare.InputState.MenuSelect)
                {
                    if (_selectedIndex == 0)
                    {
                        MenuSelect();
                    }
                    else
                    {
                        MenuCancel();
                    }
                } else if (GlobalShare.InputState.MenuCancel) {
                    MenuCancel();
                }
                #endregion
            }
        }

        #region Menu Selection Functions
        private void MenuCancel()
        {
            if (_cancelCallback != null)
            {
                // The box is deactivated and input reset before the callback runs, so a callback
                // that calls Show again leaves the box active.
                Active = false;
                GlobalShare.InputState.Reset();
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);
                _cancelCallback();
            }
        }

        private void MenuSelect()
        {
            if (_acceptCallback != null)
            {
                // Unlike cancel, accept closes the box only when CloseOnAccept is set.
                if (CloseOnAccept)
                    Active = false;
                GlobalShare.InputState.Reset();
                SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);
                _acceptCallback();
            }
        }
        #endregion

        #region Draw Models

        //draws the small old school dialog box
        public static void DrawModel(SpriteBatch spriteBatch, Point menuPos, Point menuSize, 
            bool isImportant = false, float currentOpacity = 1f, bool drawLeftSide = true, bool usetransparent = false)
        {
            // Nine-slice frame: four fixed corners of 4x5 source pixels, four edges stretched from
            // 1-pixel strips, and a centre stretched from the single pixel at offset (5,6).
            AtlasTexture atlasTex = Database.TextureAtlas[@"UI/ui_dialoguebox"];
            if (usetransparent)
            {
                atlasTex = Database.TextureAtlas[@"UI/ui_dialoguebox_trans"];
            }
            Color color = Color.White * currentOpacity;

            // With drawLeftSide false, the left corners and left edge are skipped, so the frame is
            // open on its left side.
            if (drawLeftSide)
            {
                spriteBatch.Draw(atlasTex.Wrap.Texture, menuPos.ToVector2(),
                                             new Rectangle(atlasTex.SrcRect.X, atlasTex.SrcRect.Y, 4, 5), color);
            }
            // Example: a 150x60 box at (115,50) puts the right corners at x = 261, stretches the
            // top edge to 142 pixels and makes the centre 142x50.
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Vector2(menuPos.X + menuSize.X - 4, menuPos.Y),
                                new Rectangle(atlasTex.SrcRect.X + 7, atlasTex.SrcRect.Y, 4, 5), color);
            if (drawLeftSide)
            {
                spriteBatch.Draw(atlasTex.Wrap.Texture, new Vector2(menuPos.X, menuPos.Y + menuSize.Y - 5),
                                 new Rectangle(atlasTex.SrcRect.X, atlasTex.SrcRect.Y + 8, 4, 5), color);
            }
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Vector2(menuPos.X + menuSize.X - 4, menuPos.Y + menuSize.Y - 5),
                                  new Rectangle(atlasTex.SrcRect.X + 7, atlasTex.SrcRect.Y + 8, 4, 5), color);

            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + 4, menuPos.Y, menuSize.X - 8, 5),
                                 new Rectangle(atlasTex.SrcRect.X + 5, atlasTex.SrcRect.Y, 1, 5), color);
            if (drawLeftSide)
            {
                spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X, menuPos.Y + 5, 4, menuSize.Y - 10),
                                 new Rectangle(atlasTex.SrcRect.X, atlasTex.SrcRect.Y + 6, 4, 1), color);
            }

            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + 4, menuPos.Y + menuSize.Y - 5, menuSize.X - 8, 5),
                                 new Rectangle(atlasTex.SrcRect.X + 5, atlasTex.SrcRect.Y + 8, 1, 5), color);
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + menuSize.X - 4, menuPos.Y + 5, 4, menuSize.Y - 10),
                                 new Rectangle(atlasTex.SrcRect.X + 7, atlasTex.SrcRect.Y + 6, 4, 1), color);
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + 4, menuPos.Y + 5, menuSize.X - 8, menuSize.Y - 10),
                                 new Rectangle(atlasTex.SrcRect.X + 5, atlasTex.SrcRect.Y + 6, 1, 1), color);
        }

        public static void DrawOutlineMenu(SpriteBatch spriteBatch, Point menuPos, Point menuSize, Color color)
        {
            // Same nine-slice approach with 3x3 corners and 1-pixel-thick edges; the fill is inset
            // 3 px from the left and 5 from the top and is drawn 8 and 10 pixels smaller than the
            // box.
            AtlasTexture atlasTex = Database.TextureAtlas[@"UI/ui_pause_table"];
            spriteBatch.Draw(atlasTex.Wrap.Texture, menuPos.ToVector2(),
                                new Rectangle(atlasTex.SrcRect.X, atlasTex.SrcRect.Y, 3, 3), color);
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Vector2(menuPos.X + menuSize.X - 3, menuPos.Y),
                                  new Rectangle(atlasTex.SrcRect.X + 6, atlasTex.SrcRect.Y, 3, 3), color);
            spriteBatch.Draw(atlasTex.Wrap.Texture, menuPos.ToVector2() + new Vector2(0, menuSize.Y - 3),
                                  new Rectangle(atlasTex.SrcRect.X, atlasTex.SrcRect.Y + 6, 3, 3), color);
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Vector2(menuPos.X + menuSize.X - 3, menuPos.Y + menuSize.Y - 3),
                                  new Rectangle(atlasTex.SrcRect.X + 6, atlasTex.SrcRect.Y + 6, 3, 3), color);

            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + 3, menuPos.Y, menuSize.X - 6, 1),
                                 new Rectangle(atlasTex.SrcRect.X + 4, atlasTex.SrcRect.Y, 1, 1), color);
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X, menuPos.Y + 3, 1, menuSize.Y - 6),
                                 new Rectangle(atlasTex.SrcRect.X, atlasTex.SrcRect.Y + 4, 1, 1), color);

            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + 3, menuPos.Y + menuSize.Y - 1, menuSize.X - 6, 1),
                                 new Rectangle(atlasTex.SrcRect.X + 4, atlasTex.SrcRect.Y + 8, 1, 1), color);
            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + menuSize.X - 1, menuPos.Y + 3, 1, menuSize.Y - 6),
                                 new Rectangle(atlasTex.SrcRect.X + 8, atlasTex.SrcRect.Y + 4, 1, 1), color);

            spriteBatch.Draw(atlasTex.Wrap.Texture, new Rectangle(menuPos.X + 3, menuPos.Y + 5, menuSize.X - 8, menuSize.Y - 10),
                                 new Rectangle(atlasTex.SrcRect.X + 5, atlasTex.SrcRect.Y + 6, 1, 1), color);
        }


        //draws the large, new looking dialog box
        public static void DrawModelLarge(SpriteBatch spriteBatch, Point menuPos, Point menuSize,
            bool isImportant, float currentOpacity = 1f, bool usetransparent = false)
        {
            // Larger frame: 5x5 top corners and 5x6 bottom corners, so the side edges and the
            // centre are menuSize.Y - 11 pixels tall.
            var atlas = Database.TextureAtlas[@"UI/ui_menu"];
            if (usetransparent)
                atlas = Database.TextureAtlas[@"UI/ui_menu_trans"];
            spriteBatch.Draw(atlas.Wrap.Texture, menuPos.ToVector2(),
                                             new Rectangle(atlas.SrcRect.X, atlas.SrcRect.Y, 5, 5), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, new Vector2(menuPos.X + menuSize.X - 5, menuPos.Y),
                                new Rectangle(atlas.SrcRect.X + 8, atlas.SrcRect.Y, 5, 5), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, menuPos.ToVector2() + new Vector2(0, menuSize.Y - 6),
                                 new Rectangle(atlas.SrcRect.X, atlas.SrcRect.Y + 8, 5, 6), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, new Vector2(menuPos.X + menuSize.X - 5, menuPos.Y + menuSize.Y - 6),
                                  new Rectangle(atlas.SrcRect.X + 8, atlas.SrcRect.Y + 8, 5, 6), Color.White * currentOpacity);

            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(menuPos.X + 5, menuPos.Y, menuSize.X - 10, 5),
                                 new Rectangle(atlas.SrcRect.X + 6, atlas.SrcRect.Y, 1, 5), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(menuPos.X, menuPos.Y + 5, 5, menuSize.Y - 11),
                                 new Rectangle(atlas.SrcRect.X, atlas.SrcRect.Y + 6, 5, 1), Color.White * currentOpacity);

            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(menuPos.X + 5, menuPos.Y + menuSize.Y - 6, menuSize.X - 10, 6),
                                 new Rectangle(atlas.SrcRect.X + 6, atlas.SrcRect.Y + 8, 1, 6), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(menuPos.X + menuSize.X - 5, menuPos.Y + 5, 5, menuSize.Y - 11),
                                 new Rectangle(atlas.SrcRect.X + 8, atlas.SrcRect.Y + 6, 5, 1), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(menuPos.X + 5, menuPos.Y + 5, menuSize.X - 10, menuSize.Y - 11),
                                 new Rectangle(atlas.SrcRect.X + 6, atlas.SrcRect.Y + 6, 1, 1), Color.White * currentOpacity);
        }

        public static void DrawBand(SpriteBatch spriteBatch, Point menuPos, Point menuSize, bool isImportant, float currentOpacity)
        {
            // Draws a strip across the full native screen width and ignores menuPos.X and
            // menuSize.X: a body menuSize.Y rows tall, plus 3-pixel borders just above and just
            // below it.
            AtlasTexture atlas = Database.TextureAtlas[@"UI/ui_prompt"];

            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(0, menuPos.Y, GlobalShare.NativeResolution.X, menuSize.Y),
                                             new Rectangle(atlas.SrcRect.X, atlas.SrcRect.Y + 4, 1, 1), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(0, menuPos.Y - 3, GlobalShare.NativeResolution.X, 3),
                                 new Rectangle(atlas.SrcRect.X, atlas.SrcRect.Y, 1, 3), Color.White * currentOpacity);
            spriteBatch.Draw(atlas.Wrap.Texture, new Rectangle(0, menuPos.Y + menuSize.Y, GlobalShare.NativeResolution.X, 3),
                                 new Rectangle(atlas.SrcRect.X, atlas.SrcRect.Y + 6, 1, 3), Color.White * currentOpacity);
        }
        #endregion
        private bool highlightAction1;

        public override void Draw(SpriteBatch spriteBatch, float opacity)
        {
            var fadeOpacity = opacity;
            // fadeOpacity equals opacity, so the dimming scales with its square: at opacity 0.5
            // the black overlay's alpha is 0.5 * 0.5 * 0.65, about 0.16.
            if (ShowBackGround)
                spriteBatch.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black * opacity * fadeOpacity * .65f);

            var msgPos = RelativePosition.ToPoint();
            var msgBoxSize = new Point(_width, _height);

            #region Measure Text
            if (_measureString)
            {
                _measureString = false;
                // Wraps to 10 px less than the box width, then centres the text block; for
                // example, text 100 pixels wide gets 150/2 - 50 = 25.
                _wrappedString = _messageText.WrapText(Font, msgBoxSize.X - 10);
                var textSize = Font.MeasureString(_wrappedString);
                _wrappedHeight = textSize.Y;
                _textXPosition = (int)(_width / 2 - textSize.X / 2f);

                // Button row width is 16 plus the accept text width, plus 33 and the cancel text
                // width when there is one, otherwise 8 less; with widths 20 and 30 that gives 99,
                // and with accept alone 28.
                _buttonMenuWidth = 16 + (int)GlobalShare.Font_Regular.MeasureString(_acceptText).X;
                if (!string.IsNullOrWhiteSpace(_cancelText))
                {
                    _buttonMenuWidth += 33 + (int)GlobalShare.Font_Regular.MeasureString(_cancelText).X;
                }
                else
                {
                    _buttonMenuWidth -= 8;
                }
            }
            #endregion
            

            var wrappedStringPosition = new Vector2(msgPos.X + _textXPosition, msgPos.Y + 8);
            // The box grows with the text: 34 px for the frame and buttons plus the wrapped
            // height, so a wrapped height of 24 gives 58.
            msgBoxSize.Y = (int)(34.0f + _wrappedHeight);
            DrawModel(spriteBatch, msgPos, msgBoxSize, _isImportant, fadeOpacity);
            Color c = Color.White * fadeOpacity;

            spriteBatch.DrawString(GlobalShare.Font_Large, _wrappedString, wrappedStringPosition, c);

            // Centres the row using integer halves; a row width of 99 gives an offset of 75 - 49 =
            // 26.
            int menuX = msgPos.X + (_width / 2 - _buttonMenuWidth / 2);
            
            // The buttons sit 20 px above the bottom of the box.
            int menuY = msgPos.Y + msgBoxSize.Y - 20;

            if (highlightAction1)
                c = Util.GraphicUtil.ColorPulse(ColorPalette.UIPinkText, ColorPalette.UIRed2, 5);

            if (ShowButtons)
            {
                // The arrow goes 8 px left of the accept text, or 8 px left of the cancel text,
                // which is drawn 55 px to the right of accept.
                var x = menuX + (_selectedIndex == 0 ? -8 : 47);

                x += (int)(arrowMovement * 2);
                spriteBatch.Draw(Database.TextureAtlas["UI/ui_arrowright"].Wrap.Texture, new Vector2(x, menuY+2), 
                    Database.TextureAtlas["UI/ui_arrowright"].SrcRect, ColorPalette.UIPinkText*fadeOpacity,
                    0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                // Each label is drawn twice: first 1 px lower in half-opacity black as a shadow,
                // then in place, with the selected label in pink.
                spriteBatch.DrawString(GlobalShare.Font_Regular_Bold, _acceptText,
                new Vector2(menuX, menuY + 1), ColorPalette.UIBlack * fadeOpacity * 0.5f);

                spriteBatch.DrawString(GlobalShare.Font_Regular_Bold, _acceptText,
                    new Vector2(menuX, menuY), (_selectedIndex == 0? ColorPalette.UIPinkText : Color.White )* fadeOpacity);

                // A non-null empty cancel text, as set by the single-button Show, passes this
                // check but draws nothing visible.
                if (_cancelText != null)
                {
                    spriteBatch.DrawString(GlobalShare.Font_Regular_Bold, _cancelText,
                new Vector2(menuX + 55, menuY + 1), ColorPalette.UIBlack * fadeOpacity * 0.5f);

                    spriteBatch.DrawString(GlobalShare.Font_Regular_Bold, _cancelText,
                        new Vector2(menuX + 55, menuY), (_selectedIndex == 1? ColorPalette.UIPinkText : Color.White )* fadeOpacity);
                }
            }
            base.Draw(spriteBatch, opacity);
        }

        public void Hide()
        {
            // Only deactivates the box; no callback runs and input is not reset.
            Active = false;
        }
    }
}
