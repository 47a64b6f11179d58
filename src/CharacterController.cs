/*
 * Records one player's per-frame gamepad input and position while capturing, or replays a recorded
 * input script to drive a CaptainBuzzkill character. In capture mode, Update appends the frame's
 * time, input states and position to parallel lists, and WriteInputToFile saves them. In playback
 * mode, InitiateCharacter creates the character and ReadInputFromFile fills the same lists. Update
 * then walks those lists with an index cursor and feeds the stored gamepad state to the character
 * through a private InputState. Reset rewinds the clock and cursor but clears the lists only when
 * capturing, so a loaded script can be replayed from the start.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;
using System.IO;
using FarseerPhysics.Dynamics;

namespace Afterdeath
{
    class CharacterController
    {
        World world;
        private GameplayScreen gameplayScreen;

        /// <summary>
        /// Seconds since the last Reset, summed from frame times; during playback it is compared
        /// against the recorded times.
        /// </summary>
        private float levelTime = 0.0f;
        Nuclex.Input.ExtendedPlayerIndex extendedPlayerIndex;
        public CaptainBuzzkill buzzkill;
        

        /// <summary>
        /// Fixes the mode for the object's lifetime: true records input on each Update, false
        /// replays the loaded script.
        /// </summary>
        bool captureInput;
        /// <summary>
        /// Becomes true once InitiateCharacter has run and is exposed through Enabled.
        /// </summary>
        bool enabled = false;

        Vector2 cameraBoundMin;
        Vector2 cameraBoundMax;
        Texture2D textureSheet;
        List<Rectangle> textureList;
        List<SoundEffect> soundEffectList;
        Dictionary<string, Rectangle> textureLookup;

        #region FileHandling
        /// <summary>
        /// Input handed to the replayed character. Only gamepad slot 0 is ever set, which matches
        /// the player index One passed to the character's Update.
        /// </summary>
        InputState scriptInput = new InputState();
        /// <summary>
        /// Character names added through InitiateCharacter, in order; playback loops over these
        /// names.
        /// </summary>
        private List<string> characterList = new List<string>();
        private List<Vector2> characterPositionList = new List<Vector2>();

        private int selectedWorld;
        private int selectedLevel;

        /// <summary>
        /// Parallel lists: entry i of the time, position and gamepad lists describes the same
        /// recorded frame, whether it came from capture or from ReadInputFromFile.
        /// </summary>
        private List<float> levelTimeList = new List<float>();
        private List<Vector2> positionList = new List<Vector2>();
        private List<GamePadState> gamePadStateList = new List<GamePadState>();
        private List<KeyboardState> keyboardStateList = new List<KeyboardState>();

        /// <summary>
        /// Text of the last written record's input fields. lastdata keeps its value across
        /// WriteInputToFile calls, so a later save continues the duplicate check where the previous
        /// one stopped.
        /// </summary>
        private string data = "";
        private string lastdata = "";
        private string[] filedata;
        private string[] linedata;
        /// <summary>
        /// Playback cursor into the parallel lists; it only moves forward until Reset.
        /// </summary>
        private int index = 0;
        #endregion

        public CharacterController(World world, GameplayScreen gameplayScreen, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Nuclex.Input.ExtendedPlayerIndex playerIndex, Dictionary<string, Rectangle> textureLookup, int selectedWorld, int selectedLevel, bool captureInput)
        {
            this.world = world;
            this.gameplayScreen = gameplayScreen;
            this.captureInput = captureInput;
            this.cameraBoundMin = cameraBoundMin;
            this.cameraBoundMax = cameraBoundMax;
            this.textureLookup = textureLookup;
            this.extendedPlayerIndex = playerIndex;
            this.selectedWorld = selectedWorld;
            this.selectedLevel = selectedLevel;
        }

        /// <summary>
        /// Only the name "CaptainBuzzkill" creates a character and loads its script. Any other name
        /// is still added to the lists and still sets enabled, but gets no behaviour in Update.
        /// </summary>
        public void InitiateCharacter(string character, Vector2 position, Texture2D textureSheet, List<Rectangle> textureList, List<SoundEffect> soundEffectList)
        {
            this.characterList.Add(character);
            this.characterPositionList.Add(position);
            this.enabled = true;

            switch (character)
            {
                case "CaptainBuzzkill":
                    buzzkill = new CaptainBuzzkill(world, gameplayScreen, cameraBoundMin, cameraBoundMax, position, textureSheet, textureList, soundEffectList, textureLookup, true);
                    // The script is loaded right after the character is created, so the playback
                    // lists are filled before the first Update.
                    ReadInputFromFile(character);
                    break;
            }
        }

        /// <summary>
        /// When capturing, ControllingPlayer must have a value, because it is cast to an index into
        /// the input state arrays.
        /// </summary>
        public void Update(InputState inputState, GameTime gameTime, Nuclex.Input.ExtendedPlayerIndex? ControllingPlayer, Vector2 characterPosition, Vector2 cameraPosition)
        {
            levelTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            #region InputCapture
            // ***** records each input into a  array
            if (captureInput)
            {
                levelTimeList.Add(levelTime);
                keyboardStateList.Add(inputState.CurrentKeyboardStates[(int)ControllingPlayer]);
                gamePadStateList.Add(inputState.CurrentGamePadStates[(int)ControllingPlayer]);
                positionList.Add(characterPosition);
            }
            #endregion
            else
            {
                #region Input Playback
                // ***** plays recorded inputs 
                for (int i = 0; i < characterList.Count; i++)
                {
                    switch (this.characterList[i])
                    {
                        case "CaptainBuzzkill":

                            // Advances one record when the clock has reached the record's time
                            // (allowing 0.017 s early) and the character is within 64 units of the
                            // recorded position on both axes. The last record is never consumed,
                            // because the cursor must stay below Count - 1.
                            if (this.index < levelTimeList.Count - 1 && levelTime >= levelTimeList[index] - 0.017 && this.buzzkill.Position.X >= this.positionList[index].X - 64 && this.buzzkill.Position.X <= this.positionList[index].X + 64 && this.buzzkill.Position.Y >= this.positionList[index].Y - 64 && this.buzzkill.Position.Y <= this.positionList[index].Y + 64)
                            {
                                scriptInput.setCurrentGamePadStates(gamePadStateList[index], 0);
                                index++;
                            }

                            else if ((index < levelTimeList.Count - 1) && (levelTime >= levelTimeList[index + 1]))
                            {
                                // Reached when the first test fails but the clock has already
                                // passed the following record. It finds the first record at index
                                // + j whose time is later than the clock, applies the record
                                // before it and snaps the character to that record's position.
                                // Example: times 0, 0.5, 1.0, 1.5, 2.0, index 0, clock 1.2. j = 2
                                // fails (1.2 is not below 1.0), j = 3 matches, so record 2 is
                                // applied and index becomes 3. If no later record is found,
                                // nothing changes this frame.
                                for (int j = 2; j < levelTimeList.Count - index - 1; j++)
                                {
                                    if (levelTime < levelTimeList[index + j])
                                    {
                                        scriptInput.setCurrentGamePadStates(gamePadStateList[index + j - 1], 0);
                                        buzzkill.Position = Vector2.UnitX * positionList[index + j - 1].X + Vector2.UnitY * positionList[index + j - 1].Y;

                                        index = index + j;
                                        break;
                                    }
                                }
                            }
                            // Runs every frame whether or not a new record was applied, so the
                            // last applied gamepad state stays held until the next one.
                            buzzkill.Update(this.scriptInput, gameTime, Nuclex.Input.ExtendedPlayerIndex.One);
                            break;
                    }
                } // end loop through characters
                #endregion
            } // end playscripted input
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Requires buzzkill to exist, that is, InitiateCharacter was called with
            // "CaptainBuzzkill".
            buzzkill.Draw(spriteBatch);
        }

        /// <summary>
        /// Appends to Content/Levels/&lt;world&gt;/&lt;level&gt;.txt beside the game assembly, with
        /// backslashes converted to the platform separator. Each line holds time, X, Y, A, left
        /// trigger, right trigger, stick X and stick Y, separated by spaces.
        /// </summary>
        public void WriteInputToFile()
        {
            // write the information into a file checking lastdata to make
            // sure it wont write the same parameters in a row
            StreamWriter objWriter = new StreamWriter(Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location) + "\\Content\\Levels\\" + this.selectedWorld + "\\" + this.selectedLevel + ".txt").Replace('\\', Path.DirectorySeparatorChar), true);
            try
            {
                for (int i=0; i < this.gamePadStateList.Count; i++)
                {
                    // Frames whose gamepad state equals the previous frame's are skipped; the
                    // first frame is always considered.
                    if (i == 0 || !gamePadStateList[i].Equals(gamePadStateList[i - 1]))
                    {
                        // Only these five input values are saved. The trailing "\n" plus WriteLine
                        // leaves a blank line after each record, which ReadInputFromFile skips.
                        data = gamePadStateList[i].IsButtonDown(Buttons.A) + " " + gamePadStateList[i].IsButtonDown(Buttons.LeftTrigger) + " " + gamePadStateList[i].IsButtonDown(Buttons.RightTrigger) + " " + gamePadStateList[i].ThumbSticks.Left.X + " " + gamePadStateList[i].ThumbSticks.Left.Y + "\n";
                        // Different raw states can give the same text, for example when only an
                        // unsaved button changed, so this second check drops records whose saved
                        // fields are unchanged.
                        if (!data.Equals(lastdata))
                        {
                            objWriter.WriteLine(levelTimeList[i] + " " + positionList[i].X + " " + positionList[i].Y + " " + data);
                            // When A goes from released to pressed, the record is written twice,
                            // so the press occupies two consecutive script entries. On the first
                            // call of a new object, lastdata is empty, so no doubling happens.
                            if (gamePadStateList[i].IsButtonDown(Buttons.A) && lastdata.StartsWith("False"))
                            {
                                objWriter.WriteLine(levelTimeList[i] + " " + positionList[i].X + " " + positionList[i].Y + " " + data);
                            }
                            lastdata = data; 
                        } // end check for duplicate input
                    } // end check for equal or first record submission condition
                } // end for loop
            }
            finally
            {
                if (objWriter != null)
                {
                    objWriter.Dispose();
                }
            }

        }

        /// <summary>
        /// Looks for &lt;level&gt;&lt;character&gt;.txt in the world's folder. If the file is
        /// absent, the lists stay empty and playback applies nothing.
        /// </summary>
        public void ReadInputFromFile(string character)
        {
            // read the input into arrays of gamepad state
            if (System.IO.File.Exists(Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location) + "\\Content\\Levels\\" + this.selectedWorld + "\\" + this.selectedLevel + character.ToString() + ".txt").Replace('\\', Path.DirectorySeparatorChar)))
            {
                filedata = System.IO.File.ReadAllLines(Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location) + "\\Content\\Levels\\" + this.selectedWorld + "\\" + this.selectedLevel + character.ToString() + ".txt").Replace('\\', Path.DirectorySeparatorChar));

                // The final line is not parsed; for files written by WriteInputToFile, that final
                // element is the blank line after the last record.
                for (int i = 0; i < (filedata.Length - 1); ++i)
                {
                    if (filedata[i] != "")
                    {
                        linedata = filedata[i].Split(' ');
                        levelTimeList.Add(float.Parse(linedata[0]));
                        positionList.Add(Vector2.UnitX * float.Parse(linedata[1]) + Vector2.UnitY * float.Parse(linedata[2]));
                        // Fields 6 and 7 rebuild the left stick, and fields 4 and 5 become full or
                        // zero trigger pressure. Field 3 selects A held, otherwise B held; the
                        // right stick is zero.
                        gamePadStateList.Add(new GamePadState(Vector2.UnitX * float.Parse(linedata[6]) + Vector2.UnitY * float.Parse(linedata[7]), Vector2.Zero, bool.Parse(linedata[4]) ? 1.0f : 0.0f, bool.Parse(linedata[5]) ? 1.0f : 0.0f, bool.Parse(linedata[3]) ? Buttons.A : Buttons.B));
                    } // end if not blank
                } // end for 
            } // end if data exists for script
        }

        /// <summary>
        /// Scripts loaded from file are kept, so replay restarts from record 0, while capture lists
        /// are emptied for a fresh recording.
        /// </summary>
        public void Reset()
        {
            levelTime = 0.0f;
            index = 0;
            
            #region InputCaptureReset
            if (captureInput)
            {
                levelTimeList.Clear();
                positionList.Clear();
                gamePadStateList.Clear();
                keyboardStateList.Clear();
            }
            #endregion
        }

        public bool Enabled
        {
            get { return enabled; }
        }
    }
}
