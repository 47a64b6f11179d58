// Stands in for the Ogg streaming class the game used, which no package registry serves; a
// stand-in written from the game's calls to it, decoding with NVorbis.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NVorbis;

namespace Afterdeath
{
    #region OggSong
    /// <summary>
    /// Streams an Ogg Vorbis file into a DynamicSoundEffectInstance, decoding a buffer whenever
    /// the instance needs one. Without audio hardware the song keeps its settings and plays
    /// nothing.
    /// </summary>
    public class OggSong : IDisposable
    {
        #region Fields
        /// <summary>
        /// Buffers kept queued ahead of the one playing.
        /// </summary>
        const int QueuedBuffers = 3;

        /// <summary>
        /// Frames (one sample per channel) in each buffer.
        /// </summary>
        const int BufferFrames = 4096;

        VorbisReader reader;
        DynamicSoundEffectInstance instance;
        float[] samples;
        byte[] pcm;
        float volume = 1f;
        bool playing;
        #endregion

        #region Properties
        public bool IsLooped { get; set; }

        /// <summary>
        /// The volume as it was set, even outside 0 to 1; the sound gets it clamped to that range.
        /// </summary>
        public float Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                if (instance != null)
                    instance.Volume = MathHelper.Clamp(value, 0f, 1f);
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Opens the file at path for streaming.
        /// </summary>
        public OggSong(string path)
        {
            reader = new VorbisReader(path);
            samples = new float[BufferFrames * reader.Channels];
            pcm = new byte[samples.Length * 2];
            try
            {
                instance = new DynamicSoundEffectInstance(reader.SampleRate, reader.Channels == 1 ? AudioChannels.Mono : AudioChannels.Stereo);
            }
            catch (NoAudioHardwareException)
            {
                // No audio device: the song stays silent.
                return;
            }
            instance.BufferNeeded += OnBufferNeeded;
        }
        #endregion

        #region Playback
        /// <summary>
        /// Queues the first buffers and starts playing.
        /// </summary>
        public void Play()
        {
            playing = true;
            if (instance == null)
                return;

            instance.Volume = MathHelper.Clamp(volume, 0f, 1f);
            FillQueue();
            instance.Play();
        }

        /// <summary>
        /// Ends the stream: the queued buffers are dropped and no more are decoded.
        /// </summary>
        public void Stop()
        {
            playing = false;
            if (instance != null)
                instance.Stop();
        }

        void OnBufferNeeded(object sender, EventArgs e)
        {
            FillQueue();
        }

        /// <summary>
        /// Decodes buffers until enough are queued, going back to the start at the end of the
        /// file when looped.
        /// </summary>
        void FillQueue()
        {
            while (playing && instance.PendingBufferCount < QueuedBuffers)
            {
                int count = reader.ReadSamples(samples, 0, samples.Length);
                if (count == 0)
                {
                    if (!IsLooped)
                        return;
                    reader.SamplePosition = 0;
                    count = reader.ReadSamples(samples, 0, samples.Length);
                    if (count == 0)
                        return;
                }

                for (int i = 0; i < count; i++)
                {
                    short value = (short)(MathHelper.Clamp(samples[i], -1f, 1f) * short.MaxValue);
                    pcm[i * 2] = (byte)value;
                    pcm[i * 2 + 1] = (byte)(value >> 8);
                }
                instance.SubmitBuffer(pcm, 0, count * 2);
            }
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Ends the stream and frees the sound and the file.
        /// </summary>
        public void Dispose()
        {
            Stop();
            if (instance != null)
                instance.Dispose();
            reader.Dispose();
        }
        #endregion
    }
    #endregion
}
