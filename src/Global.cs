/*
 * Holds process-wide static settings and shared objects: save file and container names, a save
 * device, level and music lookup lists, a music player, volume and display options, and a
 * controller remap table. Each setter only writes its matching field, without validating or saving
 * it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using Nuclex.Input;
using Microsoft.Xna.Framework.Media;
using EasyStorage;

namespace Afterdeath {
    public class Global {
        public static IAsyncSaveDevice SaveDevice;
        public static string fileName_options = "Afterdeath_Options.dat";
        public static string fileName_progress = "Afterdeath_Progress.dat";
        public static string fileName_controls = "Afterdeath_Controls.dat";
        public static string fileName_levels = "level_data.dat";
        public static string containerName = "Afterdeath_Save";

        public static List<int[]> mapPointers = new List<int[]>();
        public static List<int[]> mapMusic = new List<int[]>();
        public static XIXPlayer musicPlayer = new XIXPlayer();

        /// <summary>
        /// Both volumes start at zero. setMusicVolume and setEffectsVolume store any float as
        /// given, with no clamping.
        /// </summary>
        public static float musicVolume = 0;
        public static float effectsVolume = 0;

        public static bool displayTimer = false;
        public static bool displayGuide = false;
        public static bool displayThumbstick = false;
        public static bool fullscreen = false;

        /// <summary>
        /// Done is the last member and doubles as the count of remappable buttons.
        /// </summary>
        public enum RemapButtonsEnum {
            AButton, XButton, YButton, BButton,
            RTButton, LTButton,
            RBButton, LBButton,
            StartButton, Done
        }
        /// <summary>
        /// Sized by (int)Done, which is 9, so valid indexes are 0 through 8, one per member before
        /// Done. Any other index throws IndexOutOfRangeException in setRemapButtons.
        /// </summary>
        public static Buttons[] remapButtons = new Buttons[(int)RemapButtonsEnum.Done];
        public static bool remapControls = false;

        public static Progress playerProgress;

        /// <summary>
        /// Colours are looked up by position. Entries 1 and 3 are the same light grey.
        /// </summary>
        public static readonly List<Color> worldColors = new List<Color>() {
            new Color(110,80,100,255),
            new Color(235,235,235,255),
            Color.Black,
            new Color(235,235,235,255)
        };

        public static void setMusicVolume(float value) {
            musicVolume = value;
        }
        public static void setEffectsVolume(float value) {
            effectsVolume = value;
        }
        public static void setTimerVisibility(bool value) {
            displayTimer = value;
        }
        public static void setGuideVisibility(bool value) {
            displayGuide = value;
        }
        public static void setThumbstickVisibility(bool value) {
            displayThumbstick = value;
        }
        public static void setFullscreen(bool value) {
            fullscreen = value;
        }
        /// <summary>
        /// The index follows RemapButtonsEnum order. For example, (int)RemapButtonsEnum.YButton
        /// writes slot 2.
        /// </summary>
        public static void setRemapButtons(int index, Buttons value) {
            remapButtons[index] = value;
        }

    }
}
