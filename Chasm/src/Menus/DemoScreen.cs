/*
 * Shows the end-of-demo overlay before quitting to the main menu: a game-over animation after
 * death, or play time and exploration percentage after a win, followed by a closing line. Update
 * runs a chain of fades, each stepped by a fixed 0.01 per call rather than by elapsed time, and
 * Draw scales every element by its fade value. The chain is background fade-in, then on death the
 * game-over animation's fade in, hold and fade out, then text fade-in, a timed hold, and a text
 * fade-out that quits.
 */
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Tween;
using Chasm.Gameplay;
using Chasm.Graphics;
using Chasm.Menus.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace Chasm.Menus;

public class DemoScreen : MenuScreen
{
    private readonly Animation2D _animation;


    /// <summary>
    /// Opacity of the full-screen dark overlay, from 0 to 1; the rest of the sequence waits until
    /// it passes 0.6.
    /// </summary>
    private float _bckTransparency;

    private float _diedElapsed;
    private bool _diedScreen;
    private float _diedTran;

    private float _elapsedTime;

    private bool _exiting;
    private float _preorderTran;

    private string _roomsExplored;
    private bool _wonDemo;

    private float totalSeconds;

    public bool Active { get; set; }

    public bool DrawCovered => true;

    public bool PausesWorld => true;

    public DemoScreen(bool deathScreen)
    {
        if (deathScreen)
        {
            _wonDemo = false;
            _diedScreen = true;
            _animation = Database.GetAnimation("ui_gameover");
            _animation.Play();
            GlobalShare.MusicPlayer.QueueSong("loading", 0.5F);
        }
        else
        {
            _wonDemo = true;
            totalSeconds = GlobalShare.PlayTime;

            // Starts at -1, so the denominator is one less than the summed area of the
            // non-transition rooms.
            var explorationTotal = -1;


            foreach (var instance in GlobalShare.World.OverWorldManager.RoomInstances.Values)
            {
                if (instance.IsRoomTransition) continue;

                // Each room contributes its template's Height times Width, so a 3x2 room adds 6.
                explorationTotal += instance.Template.Height * instance.Template.Width;
            }

            // Example: a cell total of 200 with 50 explored screens gives 0.25, shown as 25%; the
            // int cast truncates, so 0.259 also shows 25%.
            var percent = GlobalShare.WorldSaveState.ScreensExplored.Count / (float)explorationTotal;

            _roomsExplored = $"{(int)(percent * 100)}%";
        }
    }

    public void Update(float elapsedTime, bool focused)
    {
        // Do the fadeout
        if (_exiting)
        {
            // Set only while text opacity is still above 0 at this call; once a call finds it at
            // 0, the screen quits to the menu and deactivates.
            var ready = false;

            if (_bckTransparency < 1)
            {
                _bckTransparency += 0.01F;

                if (_bckTransparency > 1) _bckTransparency = 1;
            }

            if (_preorderTran > 0)
            {
                ready = true;
                _preorderTran -= 0.01F;

                if (_preorderTran < 0) _preorderTran = 0;
            }

            if (!ready)
            {
                GlobalShare.Game.QuitToMenu();
                Active = false;
            }
        }
        else
        {
            if (_bckTransparency < 1)
            {
                _bckTransparency += 0.01F;

                if (_bckTransparency >= 1) _bckTransparency = 1.0F;
            }

            // Nothing but the overlay advances until its opacity exceeds 0.6, roughly 60 calls
            // after the screen opens.
            if (_bckTransparency > 0.6f)
                if (_diedScreen)
                {
                    _animation.Update(elapsedTime);

                    // Fade-in runs only while no hold time has accumulated; once opacity reaches 1
                    // the else branch takes over, and because _diedElapsed then becomes nonzero
                    // this branch is never re-entered.
                    if (_diedTran < 1 && _diedElapsed == 0)
                    {
                        _diedTran += 0.01F;
                        if (_diedTran > 1)
                        {
                            _diedTran = 1;
                        }
                    }
                    else
                    {
                        // Holds the fully visible animation for one second of real elapsed time
                        // before fading it out.
                        if (_diedElapsed < 1f)
                        {
                            _diedElapsed += elapsedTime;
                        }
                        else
                        {
                            if (_diedTran > 0f)
                            {
                                _diedTran -= 0.01F;

                                if (_diedTran < 0) _diedTran = 0;
                            }
                            else
                            {
                                // Ending the death phase lets later calls fall through to the text
                                // phase, which on a death screen shows only the closing line.
                                _diedScreen = false;
                            }
                        }
                    }
                }
                else
                {
                    if (_preorderTran < 1)
                    {
                        _preorderTran += 0.01F;

                        if (_preorderTran > 1) _preorderTran = 1;
                    }
                    else
                    {
                        // Hold length once text is fully shown: 5 seconds after a win, 2 after a
                        // death.
                        int time = _wonDemo ? 5 : 2;

                        if (_elapsedTime > time && !_exiting)
                        {
                            GlobalShare.MusicPlayer.FadeOut(1.5f);
                            _exiting = true;
                            // Returning here skips adding this frame's time; the exiting branch
                            // takes over from the next call.
                            return;
                        }

                        _elapsedTime += elapsedTime;
                    }
                }
        }
    }

    public void Draw(SpriteBatch sb, float opacity)
    {
        sb.Draw(GlobalShare.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), ColorPalette.UIBlack * _bckTransparency);

        if (_diedScreen) _animation.Draw(sb, new Vector2(GlobalShare.NativeResolution.X / 2f, 90), false, 0, Color.White * _diedTran);

        if (_wonDemo)
        {
            const string demoText = "COMING SUMMER 2018!";

            // Centers the heading horizontally: half the native width minus half the measured text
            // width.
            var demoPtr = GlobalShare.NativeResolution.X / 2 - GlobalShare.Font_Large_Bold.MeasureString(demoText).X * 1f / 2f;

            sb.DrawString(GlobalShare.Font_Large_Bold, demoText, new Vector2(demoPtr, 62), Color.White * _preorderTran, Color.Black * _preorderTran);

            var timeStartX = 144;
            var timeStartY = 90;
            var yDist = 13;

            // Right edge for the value column, 95 pixels past the labels' x of 144, so values end
            // at x 239.
            var endOfScores = timeStartX + 95;
            sb.DrawString(GlobalShare.Font_Regular, Database.GetString("pausemenu_time"), new Vector2(timeStartX, timeStartY),
                ColorPalette.UIPinkText * _preorderTran, ColorPalette.UIBlack * _preorderTran);
            DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, Utility.ConvertSecondstoDisplay(totalSeconds),
                new Vector2(endOfScores, timeStartY + 1), Color.White * _preorderTran, ColorPalette.UIBlack * _preorderTran,
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 1);

            timeStartY += yDist;

            sb.DrawString(GlobalShare.Font_Regular, Database.GetString("saveload_explored"), new Vector2(timeStartX, timeStartY),
                ColorPalette.UIPinkText * _preorderTran, ColorPalette.UIBlack * _preorderTran);
            DrawStringHelper.DrawRightAligned(sb, GlobalShare.Font_Regular, _roomsExplored,
                new Vector2(endOfScores, timeStartY), Color.White * _preorderTran, ColorPalette.UIBlack * _preorderTran,
                0.0f, Vector2.Zero, 1, SpriteEffects.None, 1);
        }

        // After a win the closing line moves 40 pixels down so it sits below the stats rows at y
        // 90 and 103.
        var adjustY = _wonDemo ? 40 : 0;

        const string text = "officialsite.example";
        var change = GlobalShare.NativeResolution.X / 2 - (int)(GlobalShare.Font_Large_Bold.MeasureString(text).X / 2);
        sb.DrawString(GlobalShare.Font_Large_Bold, text, new Vector2(change, 90 + adjustY), Color.White * _preorderTran, Color.Black * _preorderTran);
    }
}
