/*
 * Plays Ogg music through one OggSong at a time, at half of Global.musicVolume. PlayOgg and
 * LoopOgg act only when MediaPlayer reports Stopped; they stop and dispose any current track
 * before opening the new file, and LoopOgg does nothing when asked for the file it already loops.
 */
using System;
using Krypton;
using Krypton.Lights;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;

namespace Afterdeath
{
    #region XIX Player
    public class XIXPlayer
    {
        OggSong musicTrack;
        String filename;

        public XIXPlayer()
        {

        }

        // Dispose
        public void Dispose(Boolean disposing)
        {
            if (musicTrack != null)
            {
                musicTrack.Dispose();
            }
        }

        public void PlayOgg(String filename)
        {
            if (MediaPlayer.State == MediaState.Stopped)
            {
                // The volume loop runs entirely inside this call in small steps until it drops
                // below zero, with no frames passing, before the old track is stopped and
                // disposed.
                if (musicTrack != null)
                {
                    // FadeOut
                    while (musicTrack.Volume >= 0)
                    {
                        musicTrack.Volume -= 0.0001f;
                    }
                    musicTrack.Stop();
                    musicTrack.Dispose();
                }

                // PlayOgg leaves this.filename unchanged, so the same-file check in LoopOgg
                // compares against the last looped name.
                musicTrack = new OggSong(filename);
                musicTrack.IsLooped = false;
                musicTrack.Volume = Global.musicVolume * 0.5f;
                musicTrack.Play();
            }
        }

        public void LoopOgg(String filename)
        {
            if (MediaPlayer.State == MediaState.Stopped)
            {

                if (musicTrack != null)
                {
                    // A different file while a track exists: lower to 0.05 rather than zero, stop
                    // and dispose the old track, then loop the new one; the same file changes
                    // nothing.
                    if (this.filename != filename)
                    {
                        // FadeOut
                        while (musicTrack.Volume >= 0.05f)
                        {
                            musicTrack.Volume -= 0.00005f;
                        }
                        musicTrack.Stop();
                        musicTrack.Dispose();

                        this.filename = filename;
                        musicTrack = new OggSong(filename);
                        musicTrack.IsLooped = true;
                        musicTrack.Volume = Global.musicVolume * 0.5f;
                        musicTrack.Play();
                    }
                }
                else
                {
                    this.filename = filename;
                    musicTrack = new OggSong(filename);
                    musicTrack.IsLooped = true;
                    musicTrack.Volume = Global.musicVolume * 0.5f;
                    musicTrack.Play();
                }
            }
        }

        public void Update()
        {

        }

        public void Stop()
        {
            // Stop and setVolume use musicTrack directly, so they need an earlier PlayOgg or
            // LoopOgg; Stop leaves the track undisposed.
            while (musicTrack.Volume > 0)
            {
                musicTrack.Volume -= 0.0001f;
            }
            musicTrack.Stop();
        }

        public void setVolume(float volume)
        {
            musicTrack.Volume = volume;
        }

    }
    #endregion
}
