using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using EasyStorage;
using Xunit;

namespace Afterdeath.Tests
{
    /// <summary>
    /// One AfterdeathGame for the whole run, kept on a thread of its own because its GL context
    /// belongs to the thread that made it. Tests hand it work through Invoke, step it frame by
    /// frame at 60 a second, and press keys through MonoGame's own keyboard state.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        public static readonly string SaveRoot = Path.Combine(Path.GetTempPath(), "afterdeath-tests-" + Guid.NewGuid().ToString("N"));

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        readonly List<Keys> keysDown;
        TimeSpan total;

        public AfterdeathGame Game { get; private set; }
        public ScreenManager Screens { get; private set; }

        public GameHost()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveRoot);
            thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            thread.Start();
            Invoke(() =>
            {
                Game = new AfterdeathGame();
                Game.RunOneFrame();
                Screens = Game.Components.OfType<ScreenManager>().Single();
            });
            keysDown = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Runs the action on the game's thread and hands back its exception.</summary>
        public void Invoke(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("On the game thread: " + error.Message, error);
        }

        /// <summary>
        /// Updates the game's components and draws the screens for the given number of 1/60 s
        /// frames. Long waits may leave the drawing out: drawing a level in software GL is what
        /// makes a frame slow.
        /// </summary>
        public void Frames(int count, bool draw = true)
        {
            Invoke(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    TimeSpan step = TimeSpan.FromSeconds(1.0 / 60);
                    total += step;
                    GameTime time = new GameTime(total, step);
                    // The game's components in its own order: the screens, then the save devices.
                    foreach (IUpdateable component in Game.Components.OfType<IUpdateable>().ToArray())
                        component.Update(time);
                    if (!draw)
                        continue;
                    Game.GraphicsDevice.Clear(Color.Black);
                    Screens.Draw(time);
                }
            });
        }

        /// <summary>Holds the keys down for one frame, then lets them go for another.</summary>
        public void Press(params Keys[] keys)
        {
            Invoke(() => keysDown.AddRange(keys));
            Frames(1);
            Invoke(() => keysDown.RemoveAll(k => keys.Contains(k)));
            Frames(1);
        }

        /// <summary>Holds the keys down until Release.</summary>
        public void Hold(params Keys[] keys)
        {
            Invoke(() => keysDown.AddRange(keys));
        }

        public void Release(params Keys[] keys)
        {
            Invoke(() => keysDown.RemoveAll(k => keys.Contains(k)));
        }

        /// <summary>
        /// Empties the save folder and chooses a save device for the game, as "Press Start" does.
        /// </summary>
        public void FreshSaves()
        {
            if (Directory.Exists(SaveRoot))
                Directory.Delete(SaveRoot, true);
            Invoke(() =>
            {
                SharedSaveDevice device = new SharedSaveDevice();
                device.PromptForDevice();
                device.Update(new GameTime());
                Global.SaveDevice = device;
            });
        }

        /// <summary>A file of the game's save container, or null where it isn't.</summary>
        public string[] SavedLines(string fileName)
        {
            string path = Path.Combine(SaveRoot, Global.containerName, fileName);
            return File.Exists(path) ? File.ReadAllLines(path) : null;
        }

        /// <summary>Takes every screen off and puts the given ones on.</summary>
        public void Show(params GameScreen[] screens)
        {
            Invoke(() =>
            {
                foreach (GameScreen screen in Screens.GetScreens())
                    Screens.RemoveScreen(screen);
                foreach (GameScreen screen in screens)
                    Screens.AddScreen(screen, null);
            });
        }

        /// <summary>
        /// A private field of a game object, looked up from its own class down to its bases.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public GameScreen Top
        {
            get { return Screens.GetScreens().Last(); }
        }

        public void Dispose()
        {
            Invoke(() => Game.Dispose());
            work.CompleteAdding();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameHost>
    {
    }
}
