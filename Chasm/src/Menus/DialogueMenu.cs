/*
 * Runs an in-world speech bubble for an NPC conversation or a single stored string. The bubble
 * eases open near the speaker and text is revealed one character at a time. Button presses skip
 * the reveal, advance lines, answer yes/no prompts or follow forward links into other
 * conversations. Both public Initialize overloads set the line list and speaker position, then the
 * private Initialize resets reveal state and formats the first line. FormatNextLine places each
 * line's bubble, Update drives reveal, talk animations, input and easing, and Draw renders through
 * the static DrawMessage helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welsalor.common;
using welsalor.common.Graphics;
using welsalor.common.Tween;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;


namespace Chasm.Menus;

public class DialogueMenu : MenuScreen
{
    private static Dictionary<string, List<StringStore>> _legacyStore = new();
    /// <summary>
    /// Extra bubble height for the yes/no buttons; FormatNextLine adds promptSize - 3 = 9 pixels.
    /// </summary>
    private const  int                                   promptSize = 12;

    /// The elapsed time of the animation
    private float elapsedBubbleSize;

    /// Current size of the talk bubble
    private Rectangle currentBubbleSize;

    /// List of line strings
    private List<StringStore> dialogueLines;

    /// Area on the screen where dialogue is printed
    private Rectangle dialogueRectangle = new Rectangle(70, 40, 160, 55);

    /// Current message string
    private StringStore _message;

    /// <summary>Screen position of the current and the previous message</summary>
    private Vector2 messagePosition, oldmessagePosition;

    /// Amount of space around written dialogue
    private Point padding = new Point(5, 5);

    /// Speaker's position in the world
    private Vector2 speakerPosition;

    /// Size of the talk bubble when its animation started
    private Rectangle startBubbleSize;

    /// Font used to print the text
    private SpriteFont renderFont;

    /// Size to expand the talk bubble to
    private Rectangle targetBubbleSize;

    private NPC           npc;
    private Conversation  _conversation;

    /// Index of the current line of dialogue
    private int currentLineIndex;

    /// <summary>
    /// Number of characters of the current line shown so far; reaching revealLength means the line
    /// is fully printed.
    /// </summary>
    private int revealPos;
    private int revealLength;
    private float nextReveal;
    /// <summary>
    /// Recomputed each Update; true while a yes/no answer is awaited, which blocks the normal
    /// advance and makes Draw show the buttons.
    /// </summary>
    private bool ShowYesNo;

    public bool DrawCovered => true;

    public bool PausesWorld => false;

    public bool Active { get; set; }

    public DialogueMenu()
    {
        renderFont = GlobalShare.Font_Regular;
    }

    public void Initialize(NPC n, Vector2 position, bool isIntialize)
    {
        npc = n;
        // Looks up the conversation for the NPC's dialogue key, passing isIntialize through; its
        // Message becomes the line list.
        _conversation = GlobalShare.World.ConversationSystem.GetConversation(npc.DialogueKey, isIntialize);
        dialogueLines = _conversation.Message;

        speakerPosition = position;

        Initialize();
    }

    public void Initialize(Action scriptCallback, String stringKey, Vector2 speakerPosition)
    {
        // Clearing npc and _conversation makes later steps skip NPC animations, pre and post
        // actions, yes/no prompts and forward links, so the text just closes after its one line.
        npc = null;
        _conversation = null;

        // When the key is absent, dialogueLines keeps whatever list it held before.
        if (Database.StringStores.ContainsKey(stringKey))
            dialogueLines = new List<StringStore>{ Database.StringStores[stringKey] };

        this.speakerPosition = speakerPosition;

        Initialize();
    }

    private void Initialize()
    {
        GlobalShare.LocalPlayer.ResetInput();

        // This runs on every call, including after yes, no or forward jumps, which all come back
        // through here.
        if (npc != null && _conversation != null && _conversation.PreAction != SpecialAction.None)
        {
            npc.PerformAction(_conversation.PreAction);
        }

        revealPos = 0;
        nextReveal = 0;

        currentLineIndex = 0;

        SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);

        // Empty tells FormatNextLine to grow the bubble from a small square; on later lines the
        // previous size is kept, so the bubble reshapes from its old size.
        currentBubbleSize = Rectangle.Empty;

        FormatNextLine(dialogueLines[currentLineIndex]);
    }

    private void FormatNextLine(StringStore store)
    {
        _message = store;
        revealLength = _message.Length;

        oldmessagePosition = messagePosition;

        var renderDimensions = new Vector2(_message.Width, _message.Height);

        // If we are the last line, and the player can answer yes or no, add extra space before and below the line
        if (currentLineIndex == dialogueLines.Count - 1 &&
            _conversation != null)
            if (!string.IsNullOrEmpty(_conversation.YesCommand) ||
                !string.IsNullOrEmpty(_conversation.NoCommand))
            {
                // Only the final line gets the extra 9 pixels, since prompts are shown only there.
                renderDimensions = renderDimensions.Add(0, promptSize - 3);
            }

        var textOffset = (int)renderDimensions.X / 4;

        var truePos = speakerPosition;

        // Example for width 80: textOffset is 20 and pos.X is speaker.X + 20; the bubble's top
        // sits 34 pixels plus its height above the speaker.
        var pos = new Vector2(truePos.X + renderDimensions.X / 2 - textOffset, truePos.Y - 34 - renderDimensions.Y);

        // When the player stands to the right, the offset flips to the other side: a width of 80
        // gives speaker.X - 20, so the bubble leans toward the player.
        if (GlobalShare.LocalPlayer.Position.X > speakerPosition.X)
            pos.X += -renderDimensions.X + textOffset * 2;

        messagePosition = GlobalShare.Camera.WorldToScreen(pos);

        messagePosition.X = (int)messagePosition.X;
        messagePosition.Y = (int)messagePosition.Y;

        targetBubbleSize = new Rectangle((int)messagePosition.X - (int)renderDimensions.X / 2, (int)messagePosition.Y,
            (int)renderDimensions.X, (int)renderDimensions.Y);

        // Screen-space left and top edges of the safe zone; only those two edges are clamped, so a
        // bubble may still extend past the right or bottom.
        var xSafe = (int)GlobalShare.Camera.WorldToScreen(
            new Vector2(GlobalShare.Camera.ViewPort.X + GlobalShare.Safezone.X, 0)).X;
        var ySafe = (int)GlobalShare.Camera.WorldToScreen(
            new Vector2(0, GlobalShare.Camera.ViewPort.Y + GlobalShare.Safezone.Y)).Y;

        if (targetBubbleSize.X < xSafe) targetBubbleSize.X = xSafe;

        if (targetBubbleSize.Y < ySafe) targetBubbleSize.Y = ySafe;

        if (currentBubbleSize == Rectangle.Empty)
            currentBubbleSize = new Rectangle(targetBubbleSize.Center.X - 4, targetBubbleSize.Center.Y - 4, 8, 8);

        startBubbleSize = currentBubbleSize;
        // Restarts the 0.3-second easing from startBubbleSize to targetBubbleSize in Update.
        elapsedBubbleSize = 0;

        if (npc != null && npc is not MineManager)
        {
            if (npc.TalkStartAnimation != null)
                npc.PlayAnimation(npc.TalkStartAnimation);
            else if (npc.CurrentAnimation != npc.IdleAnimation) npc.PlayAnimation(npc.IdleAnimation);
        }
    }

    public void Update(float elapsedTime, bool focused)
    {
        ShowYesNo = false;

        // Process Printing
        if (revealPos < revealLength)
        {
            nextReveal += elapsedTime;

            // At most one character per call, every 0.035 seconds (about 28 per second); resetting
            // to 0 drops leftover time.
            if (nextReveal >= 0.035F)
            {
                nextReveal = 0;
                revealPos++;
                SoundHelper.Play(SoundNames.NPC_DIALOGUE_REVEAL, 0.3F, 0.1F);
            }
        }

        // Update the animation
        if (npc != null && npc.CurrentAnimation != npc.IdleAnimation)
        {
            // Talk animation sequence: start plays through, then loop (or idle if there is no
            // loop), then stop once the text is fully shown; any other finished non-idle
            // animation, including stop, returns to idle.
            if (npc.CurrentAnimation == npc.TalkStartAnimation && npc.CurrentAnimation.IsFinished)
            {
                if (npc.TalkLoopAnimation == null)
                    npc.PlayAnimation(npc.IdleAnimation);
                else
                    npc.PlayAnimation(npc.TalkLoopAnimation);
            }
            else if (npc.CurrentAnimation == npc.TalkLoopAnimation && revealPos >= revealLength)
            {
                if (npc.TalkLoopAnimation == null)
                    npc.PlayAnimation(npc.IdleAnimation);
                else
                    npc.PlayAnimation(npc.TalkStopAnimation);
            }
            else
            {
                if (npc.CurrentAnimation.IsFinished) npc.PlayAnimation(npc.IdleAnimation);
            }
        }

        // Check if we are waiting for input for a yes or no response
        if (currentLineIndex == dialogueLines.Count - 1 && _conversation != null &&
            revealPos == revealLength)
            if (!string.IsNullOrEmpty(_conversation.YesCommand) ||
                !string.IsNullOrEmpty(_conversation.NoCommand))
            {
                // A prompt applies only on the last line of a conversation, once that line is
                // fully revealed and the conversation has a yes or no command.
                ShowYesNo = true;


                // Accept the command
                if (GlobalShare.InputState.MenuSelect)
                {
                    Console.WriteLine("Yes Selected");

                    // If the local player has the command for yes, send it off, move to the next lines
                    if (!string.IsNullOrEmpty(_conversation.YesCommand))
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Select);

                        // If we are transferring to another conversation, finish  the, one we are talking to
                        if (_conversation.YesCommand != _conversation.Name && _conversation != null)
                        {
                            // A command naming the current conversation reopens it without
                            // finishing it first.
                            _conversation.Finish(npc, true);

                            Console.WriteLine(" _conversation.Finish");
                        }

                        _conversation = GlobalShare.World.ConversationSystem.GetConversation(npc.DialogueKey,
                            _conversation.YesCommand);
                        dialogueLines = _conversation.Message;

                        // Restarts at the new conversation's first line; input is then reset and
                        // the method returns so this press does not also advance the text.
                        Initialize();

                        GlobalShare.InputState.Reset();
                        GlobalShare.LocalPlayer.ResetInput();
                        return;
                    }

                    Console.WriteLine(" _conversation.Missing!!!");

                    // With no yes command, clearing the flag lets this same press fall through to
                    // the advance logic below, which can close the dialogue.
                    ShowYesNo = false;
                }

                if (GlobalShare.InputState.MenuCancel)
                {
                    if (!string.IsNullOrEmpty(_conversation.NoCommand))
                    {
                        SoundHelper.Play(SoundHelper.SoundEffectType.Menu_Cancel);

                        if (_conversation.NoCommand != _conversation.Name && _conversation != null)
                        {
                            _conversation.Finish(npc, true);
                        }

                        _conversation =
                            GlobalShare.World.ConversationSystem.GetConversation(npc.DialogueKey, _conversation.NoCommand);
                        dialogueLines = _conversation.Message;

                        Initialize();

                        GlobalShare.InputState.Reset();
                        GlobalShare.LocalPlayer.ResetInput();
                        return;
                    }

                    ShowYesNo = false;
                }
            }

        // Check if the player pressed something to get to the next line
        if (!ShowYesNo && GlobalShare.InputState.PressedAnyButton)
            if (revealPos < revealLength)
            {
                // The first press completes the current line instantly; only a press on a fully
                // shown line advances.
                revealPos = revealLength;
                SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);
            }
            else if (currentLineIndex < dialogueLines.Count - 1)
            {
                // Next line of dialogue
                currentLineIndex++;
                FormatNextLine(dialogueLines[currentLineIndex]);

                SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Dialogue);

                revealPos = 0;
            }
            else
            {
                // Move to the next conversation
                if (_conversation != null && !Extensions.IsNullOrEmpty(_conversation.ForwardCommand))
                {
                    if (npc != null && _conversation.PostAction != SpecialAction.None)
                    {
                        npc.FinishedTalking(_conversation.PostAction);
                    }

                    // Forwarding passes false as Finish's second argument, unlike the true used
                    // when answering or closing, then restarts with the linked conversation.
                    _conversation.Finish(npc, false);

                    _conversation = GlobalShare.World.ConversationSystem.GetConversation(npc.DialogueKey,
                        _conversation.ForwardCommand);
                    dialogueLines = _conversation.Message;

                    Initialize();

                    GlobalShare.InputState.Reset();
                    GlobalShare.LocalPlayer.ResetInput();
                    return;
                }

                // Disable this menu
                GlobalShare.InputState.Reset();
                GlobalShare.LocalPlayer.ResetInput();

                SoundHelper.Play(SoundHelper.SoundEffectType.NPC_Interact);

                Active = false;

                if (npc != null) npc.FinishedTalking(_conversation.PostAction);

                if (_conversation != null) _conversation.Finish(npc, true);
            }

        // Check if the bubble is ready to start showing text
        if (elapsedBubbleSize < 0.3F)
        {
            currentBubbleSize = startBubbleSize.Ease(targetBubbleSize, elapsedBubbleSize, 0.3F, Quadratic.EaseOut);
            elapsedBubbleSize += elapsedTime;
        }
        else
        {
            currentBubbleSize = targetBubbleSize;
        }
    }

    /// <summary>
    /// Draws a whole message inside the rectangle and returns the height used, 11 pixels per line.
    /// Each line is centered using its last inline's offset plus measured width as the line width;
    /// example: a width of 100 and a line width of 60 give a 20-pixel indent. A shadow copy is
    /// drawn one pixel below the text.
    /// </summary>
    public static int DrawMessage(SpriteBatch sb, Rectangle targetBubbleSize, StringStore store, float alpha)
    {
        int offSet = 0;
        var font = store.CustomInfo.Font;

        foreach (var item in store.StringLines)
        {
            var last = item.Inlines.Last();

            var length = last.Offset;
            var rightSide = length + (int)store.CustomInfo.Font.MeasureString(last.Text).X;

            var measure = (int)(targetBubbleSize.Width / 2f - rightSide / 2f);

            for (var j = 0; j < item.Inlines.Count; j++)
            {
                var inline = item.Inlines[j];
                sb.DrawString(font, inline.Text,
                    new Vector2(targetBubbleSize.X + measure + inline.Offset, targetBubbleSize.Y + 4 + offSet),
                    StringStore.ParseColor("Shadow Color", store) * alpha);
                sb.DrawString(font, inline.Text,
                    new Vector2(targetBubbleSize.X + measure + inline.Offset, targetBubbleSize.Y + 3 + offSet),
                    inline.Color * alpha);
            }

            offSet += 11;
        }

        return offSet;
    }

    /// <summary>
    /// Like the overload above, but draws only the first revealIndex characters, counting across
    /// inlines and lines, and stops at the inline where the count runs out. Example: inlines "Hello
    /// " and "world" with revealIndex 7 draw "Hello " in full, then "w", then stop. The returned
    /// height covers only the lines reached.
    /// </summary>
    public static int DrawMessage(SpriteBatch sb, Rectangle targetBubbleSize, StringStore store, float alpha,
        int revealIndex)
    {
        int offSet = 0;
        var font = store.CustomInfo.Font;

        var charCount = 0;

        var broke = false;

        foreach (var item in store.StringLines)
        {
            var last = item.Inlines.Last();

            var length = last.Offset;
            var rightSide = length + (int)store.CustomInfo.Font.MeasureString(last.Text).X;

            var measure = (int)(targetBubbleSize.Width / 2f - rightSide / 2f);

            for (var j = 0; j < item.Inlines.Count; j++)
            {
                var inline = item.Inlines[j];

                // The shared Utility.Stringbuilder is cleared for each inline, so each draw holds
                // only that inline's visible text.
                Utility.ClearStringbuilder();

                // Using > means an inline that ends exactly at revealIndex is drawn whole, and the
                // next inline then breaks with zero characters.
                if (inline.Text.Length + charCount > revealIndex)
                {
                    broke = true;
                    var count = revealIndex - charCount;
                    charCount += count;

                    Utility.Stringbuilder.Append(inline.Text.Substring(0, count));
                }
                else
                {
                    Utility.Stringbuilder.Append(inline.Text);
                    charCount += inline.Text.Length;
                }



                sb.DrawString(font, Utility.Stringbuilder,
                    new Vector2(targetBubbleSize.X + measure + inline.Offset, targetBubbleSize.Y + 5 + offSet),
                    inline.Color * alpha, StringStore.ParseColor("Shadow Color", store) * alpha);

                if (broke) break;
            }

            offSet += 11;

            if (broke) break;
        }

        return offSet;
    }

    public void Draw(SpriteBatch sb, float opacity)
    {
        // While the bubble grows, its opacity rises with easing progress and no text is drawn;
        // example: 0.15 seconds in gives 0.93 * 0.5.
        if (elapsedBubbleSize < 0.3F)
        {
            var idlePercent = elapsedBubbleSize / 0.3F;

            MenuManager.DrawBubble(sb, currentBubbleSize, speakerPosition, 0, 0.93F * idlePercent,
                npc == null ? string.Empty : npc.Name);
        }
        else
        {
            MenuManager.DrawBubble(sb, currentBubbleSize, speakerPosition, 0, 0.93F, npc == null ? string.Empty : npc.Name);

            DrawMessage(sb, targetBubbleSize, _message, 1, revealPos);

            if (ShowYesNo)
                if (revealLength == revealPos)
                {
                    // The yes button starts 27 pixels left of the bubble's center and 11 pixels
                    // above its bottom, inside the extra height FormatNextLine reserved.
                    var posX = targetBubbleSize.X + targetBubbleSize.Width / 2 - 27;
                    var posY = targetBubbleSize.Bottom - 11;

                    var offset = ButtonHelper.DrawButton(sb, new Vector2(posX, posY),
                        InputAction.Jump, GlobalShare.Font_Regular, Color.Black, Database.GetString("label_yes"));
                    ButtonHelper.DrawButton(sb, new Vector2(posX + offset + 1, posY),
                        InputAction.RightHand, GlobalShare.Font_Regular, Color.Black, Database.GetString("label_no"));
                }
        }
    }
}
