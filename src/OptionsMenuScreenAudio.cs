using System;
using System.IO;
using Microsoft.Xna.Framework;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// Sets the music and effects volumes with left and right on their entries. Music changes
    /// are heard at once; the options file is saved on Back.
    /// </summary>
    class OptionsMenuScreenAudio : MenuScreen
    {
        MenuEntry musicMenuEntry;
        MenuEntry effectsMenuEntry;

        // Each left or right press moves a volume by this much, within 0 to 1.
        const float volumeStep = 0.1f;

        public OptionsMenuScreenAudio()
            : base("Audio Options")
        {
            musicMenuEntry = new MenuEntry(string.Empty);
            effectsMenuEntry = new MenuEntry(string.Empty);

            MenuEntry backMenuEntry = new MenuEntry("Back");

            backMenuEntry.Selected += OnCancel;

            MenuEntries.Add(musicMenuEntry);
            MenuEntries.Add(effectsMenuEntry);
            MenuEntries.Add(backMenuEntry);

            SetMenuEntryText();
        }

        void SetMenuEntryText()
        {
            musicMenuEntry.Text = "Music Volume: " + (int)Math.Round(Global.musicVolume * 100) + "%";
            effectsMenuEntry.Text = "Effects Volume: " + (int)Math.Round(Global.effectsVolume * 100) + "%";
        }

        /// <summary>
        /// Left and right change the volume of the selected entry; the rest is the menu's own.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input.IsMenuLeft(ControllingPlayer))
                ChangeVolume(-volumeStep);
            else if (input.IsMenuRight(ControllingPlayer))
                ChangeVolume(volumeStep);

            base.HandleInput(input, gameTime);
        }

        void ChangeVolume(float change)
        {
            if (MenuEntries[selectedEntry] == musicMenuEntry)
            {
                Global.setMusicVolume(MathHelper.Clamp((float)Math.Round(Global.musicVolume + change, 1), 0f, 1f));
                // The player plays music at half the music volume.
                Global.musicPlayer.setVolume(Global.musicVolume * 0.5f);
            }
            else if (MenuEntries[selectedEntry] == effectsMenuEntry)
            {
                Global.setEffectsVolume(MathHelper.Clamp((float)Math.Round(Global.effectsVolume + change, 1), 0f, 1f));
            }

            SetMenuEntryText();
        }

        protected override void OnCancel(ExtendedPlayerIndex playerIndex)
        {
            if (Global.SaveDevice.IsReady)
            {
                Global.SaveDevice.SaveAsync(Global.containerName, Global.fileName_options, delegate(Stream stream)
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        //game options
                        writer.WriteLine(Global.musicVolume);
                        writer.WriteLine(Global.effectsVolume);
                        writer.WriteLine(Global.displayTimer);
                        writer.WriteLine(Global.displayGuide);
                        writer.WriteLine(Global.displayThumbstick);
                        writer.WriteLine(Global.fullscreen);

                    }

                });
            }
            base.OnCancel(playerIndex);
        }
    }
}
