/*
 * Builds a help page for one character from heading and text strings held as alternating menu
 * entries: even indexes are headings and odd indexes are their texts. The constructor picks the
 * strings by character. LoadContent then loads the fonts and word-wraps each text in place to fit
 * the viewport, so it must run before Draw. Each Draw recomputes the positions from the transition
 * and renders headings right-aligned beside their wrapped texts. Input handling is reduced to
 * cancel, so the inherited selection never moves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// A page on how to play one character, left with cancel. The entries come in pairs: a
    /// heading on the left and what it says on the right.
    /// </summary>
    class HowToScreen : MenuScreen
    {
        /// <summary>
        /// Shown upper-cased in the large header font above the entries.
        /// </summary>
        string characterName;
        /// <summary>
        /// These stay null until LoadContent; WrapText, UpdateMenuEntryLocations and Draw all
        /// depend on them.
        /// </summary>
        private GraphicsDevice graphics = null;
        private SpriteBatch spriteBatch = null;
        private SpriteFont font = null;
        private SpriteFont headerfont = null;
        private SpriteFont tinyfont = null;

        // Headings end at headingRight; their texts start at textLeft.
        const float headingRight = 300;
        /// <summary>
        /// Leaves a 30-pixel gap after the right edge of the headings.
        /// </summary>
        const float textLeft = 330;
        /// <summary>
        /// Y of the first heading and text pair; the page header is drawn above it.
        /// </summary>
        const float top = 170;

        //---------------------
        //CONSTRUCTOR

        public HowToScreen(Characters character)
            : base("How To Be")
        {
            // Alternating heading and text, so keep the array even in length; the layout and
            // drawing loops pair index i with i + 1.
            string[] page;

            // Each case sets both characterName and page; a character without its own case, such
            // as SaccharineSaviors, falls to default and gets the Sinister Squirrel page.
            switch (character)
            {
                case Characters.Death:
                    characterName = "Death";
                    page = new string[]
                    {
                        "MOVE", "Push the left stick to walk. Hold either trigger to run.",
                        "JUMP", "Press A to jump. Push the left stick up to jump higher, or to one side to jump farther. Hold A to rise a little longer.",
                        "AIM", "While the right stick is pushed, it aims the jump instead of the left stick.",
                        "IN THE AIR", "Steer with the left stick.",
                        "WALLS", "Fall against a wall to slide down it. Press A to kick off; the left stick sets how high and how far.",
                        "RESTART", "Press Y to start again from the beginning of the level. It counts as a death.",
                        "PAUSE", "Press Start or Back, or Esc on the keyboard.",
                    };
                    break;

                case Characters.AllSeeingEye:
                    characterName = "All-Seeing Eye";
                    page = new string[]
                    {
                        "BOUNCE", "The eye never stops bouncing. Hold the left stick the way the next bounce should go; with the stick centred it bounces straight up from flat ground.",
                        "HOP", "When the eye has almost stopped, flick the left stick from down to up to hop.",
                        "DIVE", "Hold the right trigger while falling to dive.",
                        "BRAKE", "Hold the left trigger while falling fast to slow down.",
                        "RESTART", "Press Y to start again from the beginning of the level. It counts as a death.",
                        "PAUSE", "Press Start or Back, or Esc on the keyboard.",
                    };
                    break;

                case Characters.UndeadIcarus:
                    characterName = "Undead Icarus";
                    page = new string[]
                    {
                        "MOVE", "Push the left stick to walk. Hold either trigger to run.",
                        "JUMP", "Hold A to crouch and let go to leap: the longer the crouch, up to 0.4 seconds, the higher the leap. The left stick aims it. From a run, A leaps at once.",
                        "GLIDE", "In the air, press A again and hold it to glide. Push the left stick to choose the glide's direction; let go of A to drop.",
                        "IN THE AIR", "Without gliding, the left stick steers a little.",
                        "WALLS", "Fall against a wall to slide down it. Press A to kick off, aimed by the left stick.",
                        "RESTART", "Press Y to start again from the beginning of the level. It counts as a death.",
                        "PAUSE", "Press Start or Back, or Esc on the keyboard.",
                    };
                    break;

                case Characters.TheTraveler:
                    characterName = "The Traveler";
                    page = new string[]
                    {
                        "MOVE", "Push the left stick to walk. Hold either trigger to run.",
                        "JUMP", "Press A to jump, aimed by the left stick, or by the right stick while it is pushed. Hold A to rise a little longer.",
                        "IN THE AIR", "Steer with the left stick.",
                        "CLING", "Fall against a wall and the Traveler clings to it, drawn up it the longer it holds on.",
                        "WALL JUMP", "Press A to leap off the wall. The longer the cling, up to two seconds, the higher and farther the leap.",
                        "RESTART", "Press Y to start again from the beginning of the level. It counts as a death.",
                        "PAUSE", "Press Start or Back, or Esc on the keyboard.",
                    };
                    break;

                case Characters.CaptainBuzzkill:
                    characterName = "Captain Buzzkill";
                    page = new string[]
                    {
                        "MOVE", "Push the left stick to walk. Hold either trigger to run.",
                        "JUMP", "Press A to jump, aimed by the left stick, or by the right stick while it is pushed. Hold A to keep climbing for up to 0.7 seconds.",
                        "AGAIN", "Press A in the air for one more jump. Touching the ground or a wall gives it back.",
                        "WALLS", "Press A while sliding down a wall to kick off it.",
                        "NOTE", "The Captain always jumps with the A button, even when the controls are remapped.",
                        "RESTART", "Press Y to start again from the beginning of the level. It counts as a death.",
                        "PAUSE", "Press Start or Back, or Esc on the keyboard.",
                    };
                    break;

                case Characters.SinisterSquirrel:
                default:
                    characterName = "Sinister Squirrel";
                    page = new string[]
                    {
                        "NOT YET", "The Sinister Squirrel cannot be played yet.",
                    };
                    break;
            }

            // Create and add the menu entries
            for (int i = 0; i < page.Length; i++)
            {
                // Order is kept, so an entry's index parity still tells a heading from its text.
                MenuEntries.Add(new MenuEntry(page[i]));
            }
        }

        public override void LoadContent()
        {
            // Fonts come from the game's shared content manager, the same one used by the other
            // screens.
            ContentManager content = ScreenManager.Game.Content;
            graphics = ScreenManager.GraphicsDevice;
            spriteBatch = ScreenManager.SpriteBatch;
            font = content.Load<SpriteFont>("menufont");
            headerfont = content.Load<SpriteFont>("menuheaderfont");
            tinyfont = content.Load<SpriteFont>("menutinyfont");

            // Break each text into lines that fit between textLeft and the right margin.
            for (int i = 1; i < MenuEntries.Count; i += 2)
            {
                // Only the odd (text) entries are wrapped. The width is the viewport width minus
                // 330 minus a 60-pixel right margin: a 1280-pixel viewport gives 890 pixels.
                MenuEntries[i].Text = WrapText(MenuEntries[i].Text, graphics.Viewport.Width - textLeft - 60);
            }
        }

        /// <summary>
        /// Greedy wrap measured with tinyfont, the font Draw uses for the texts. Words are added to
        /// the current line until the next would make it wider than the width; that word then
        /// starts a new line.
        /// </summary>
        string WrapText(string text, float width)
        {
            string wrapped = string.Empty;
            string line = string.Empty;

            // Splitting on single spaces means two spaces in a row yield an empty word.
            foreach (string word in text.Split(' '))
            {
                // The length check keeps a single word that is wider than the width on its own
                // line instead of emitting an empty line before it.
                if (line.Length > 0 && tinyfont.MeasureString(line + " " + word).X > width)
                {
                    wrapped += line + "\n";
                    line = word;
                }
                else if (line.Length > 0)
                {
                    line += " " + word;
                }
                else
                {
                    line = word;
                }
            }

            // The last line gets no trailing newline; empty input returns an empty string.
            return wrapped + line;
        }

        /// <summary>
        /// Places each heading and its text side by side, one pair under another, sliding in from
        /// the left and out to the right.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            // Squaring eases the slide: a transition position of 0.5 gives 0.25, so while coming
            // on the entries sit 64 pixels left of their place.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            float slide;

            // Coming on, the entries slide in from up to 256 pixels left; in any other state they
            // move up to 512 pixels right, which is 0 once fully on.
            if (ScreenState == ScreenState.TransitionOn)
                slide = -transitionOffset * 256;
            else
                slide = transitionOffset * 512;

            float y = top;

            for (int i = 0; i + 1 < MenuEntries.Count; i += 2)
            {
                // Right-aligns the heading on headingRight: a heading 120 pixels wide starts at x
                // = 180.
                MenuEntries[i].Position = new Vector2(headingRight - font.MeasureString(MenuEntries[i].Text).X + slide, y);
                // The text sits 6 pixels lower than its heading, in the smaller font.
                MenuEntries[i + 1].Position = new Vector2(textLeft + slide, y + 6);

                // The row takes the greater of the heading's line spacing and the wrapped text's
                // height plus 6, then adds a 14-pixel gap. A text of several lines therefore
                // pushes the next heading below its last line.
                y += Math.Max(font.LineSpacing, tinyfont.MeasureString(MenuEntries[i + 1].Text).Y + 6) + 14;
            }
        }

        /// <summary>
        /// Only cancel does anything here: it leaves the page.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // This replaces MenuScreen.HandleInput entirely, so up, down and select have no effect
            // here.
            ExtendedPlayerIndex ePlayerIndex;

            if (input.IsMenuCancel(ControllingPlayer, out ePlayerIndex))
            {
                // The inherited OnCancel calls ExitScreen, so the page fades off over MenuScreen's
                // 0.5-second off time.
                OnCancel(ePlayerIndex);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Positions are recomputed every frame because they depend on TransitionPosition.
            UpdateMenuEntryLocations();
            spriteBatch.Begin();
            // SpriteBatch defers drawing until End, so this clear still happens before the page is
            // drawn, blacking out whatever screens lie beneath.
            this.ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

            // Fades with the transition: fully white when on, transparent when off.
            Color color = Color.White * TransitionAlpha;

            for (int i = 0; i + 1 < MenuEntries.Count; i += 2)
            {
                // Headings are always grey; selectedEntry plays no part in how this page is drawn.
                spriteBatch.DrawString(font, MenuEntries[i].Text, MenuEntries[i].Position, Color.Gray * TransitionAlpha);
                spriteBatch.DrawString(tinyfont, MenuEntries[i + 1].Text, MenuEntries[i + 1].Position, color);
            }

            // Draw the header, sliding up as the page goes off.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // Centred horizontally; once fully off, the header has moved up by 100 pixels.
            Vector2 headerposition = new Vector2(graphics.Viewport.Width / 2, 95);
            headerposition.Y -= transitionOffset * 100;

            // The origin is half the measured size, so the text is centred on its point 55 pixels
            // above the character name.
            spriteBatch.DrawString(font, "HOW TO BE", headerposition - Vector2.UnitY * 55, color, 0,
                font.MeasureString("HOW TO BE") / 2, 1f, SpriteEffects.None, 0);
            spriteBatch.DrawString(headerfont, characterName.ToUpper(), headerposition, color, 0,
                headerfont.MeasureString(characterName.ToUpper()) / 2, 1f, SpriteEffects.None, 0);

            // The batched strings are drawn here.
            spriteBatch.End();
        }
    }
}
