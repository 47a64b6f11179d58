/*
 * Display options menu with three toggle entries seeded from Global's timer, guide and thumbstick
 * flags, plus a fullscreen toggle and Back. Toggle changes reach Global through updateEntryValue
 * as they happen, and the fullscreen entry switches the graphics mode at once. On cancel, all
 * three toggles are written back to Global and the options file is saved asynchronously before the
 * base cancel handling runs.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;
using Microsoft.Xna.Framework.Input;
using Nuclex.Input;

namespace Afterdeath
{
    class OptionsMenuScreenDisplay : MenuScreen
    {
        MenuEntry timerMenuEntry;
        MenuEntry guideMenuEntry;
        MenuEntry demoMenuEntry;
        MenuEntry toggleFullscreenEntry;

        #region Save Storage Methods


        
        static FileAction fileActionSaveOptions;
        #endregion
        

        public OptionsMenuScreenDisplay()
            : base("Display Options")
        {
            

            // Toggle entries are created with empty text and the current Global value as their
            // starting state; SetMenuEntryText fills in the labels afterwards.
            timerMenuEntry = new MenuEntry(string.Empty, Global.displayTimer);
            guideMenuEntry = new MenuEntry(string.Empty, Global.displayGuide);
            demoMenuEntry = new MenuEntry(string.Empty, Global.displayThumbstick);
            toggleFullscreenEntry = new MenuEntry("Toggle Fullscreen");

            MenuEntry backMenuEntry = new MenuEntry("Back");

            toggleFullscreenEntry.Selected += ToggleFullscreenEntrySelected;
            backMenuEntry.Selected += OnCancel;

            MenuEntries.Add(timerMenuEntry);
            MenuEntries.Add(guideMenuEntry);
            MenuEntries.Add(demoMenuEntry);
            MenuEntries.Add(toggleFullscreenEntry);
            MenuEntries.Add(backMenuEntry);

            // Labels must be set before updateEntryValue can match entries by text.
            SetMenuEntryText();
            
        }
        void SetMenuEntryText()
        {
            timerMenuEntry.Text = "Level Timer";
            guideMenuEntry.Text = "Angle Indicator";
            demoMenuEntry.Text = "Demonstration Mode";
            // The fullscreen label names the mode a press would switch to, so it reads "Toggle
            // Windowed" while in fullscreen.
            if(Global.fullscreen)
                toggleFullscreenEntry.Text = "Toggle Windowed";
            else
                toggleFullscreenEntry.Text = "Toggle Fullscreen";
            
        }
        /// <summary>
        /// Called with an entry's label and its new value, and matches entries by text, so the
        /// labels must stay distinct. The demonstration entry is not matched here and reaches
        /// Global only in OnCancel.
        /// </summary>
        protected override void updateEntryValue(string entryText, bool entryValue)
        {
            if (entryText == timerMenuEntry.Text)
            {
                
                Global.setTimerVisibility(entryValue);
            }
            else if (entryText == guideMenuEntry.Text)
            {
                Global.setGuideVisibility(guideMenuEntry.EntryBool);
            }
        }

        void ToggleFullscreenEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The GraphicsDeviceManager created in AfterdeathGame registers itself as the
            // IGraphicsDeviceService, so this cast gets the same manager.
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)ScreenManager.Game.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDeviceManager graphicsDeviceManager = (GraphicsDeviceManager)graphicsService;
            // Only the preference is flipped here; ApplyChanges at the end performs the switch,
            // after Global and the label have been updated.
            graphicsDeviceManager.IsFullScreen = !graphicsDeviceManager.IsFullScreen;
            if (graphicsDeviceManager.IsFullScreen == true)                
            {
                Global.setFullscreen(true);
                toggleFullscreenEntry.Text = "Toggle Windowed";
            }
            else
            {
                Global.setFullscreen(false);
                toggleFullscreenEntry.Text = "Toggle Fullscreen";
            }
            graphicsDeviceManager.ApplyChanges();
        }
        protected override void OnCancel(ExtendedPlayerIndex playerIndex)
        {
            //load changed entries

            Global.setTimerVisibility(timerMenuEntry.EntryBool);
            Global.setGuideVisibility(guideMenuEntry.EntryBool);
            Global.setThumbstickVisibility(demoMenuEntry.EntryBool);



            // Saving is skipped when no storage device is ready, but the Global values set above
            // still apply for the current session.
            if (Global.SaveDevice.IsReady)
            {
                // Values are written one per line in a fixed order: music volume, effects volume,
                // timer, guide, thumbstick, fullscreen. Any code that reads this file must read
                // them in the same order.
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
            // The base cancel handling runs last, after Global has been updated and the save has
            // been requested.
            base.OnCancel(playerIndex);
        }

    }
    
}
