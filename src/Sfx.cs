/*
 * Builds every sound effect in code as a mono 44.1 kHz clip when constructed, and plays them
 * through one AudioSource added to the host object. Tone and Noise each give a sample function of
 * time, which Make evaluates for every sample and halves. Play does nothing while Enabled is
 * false, which is its default.
 */
using System;
using UnityEngine;

namespace Minesweeper3000
{
    /// <summary>The game's sounds, synthesised at start as Theme paints its textures.</summary>
    public class Sfx
    {
        const int Rate = 44100;

        public bool Enabled;
        public AudioClip Click, Cascade, Flag, Unflag, Bad, Boom, Win, Tick;

        readonly AudioSource source;

        public Sfx(GameObject host)
        {
            source = host.AddComponent<AudioSource>();
            // Tones sweep from one pitch to another and die away at the given rate per second.
            Click = Tone("Click", 0.06f, 1100f, 900f, 50f);
            Cascade = Tone("Cascade", 0.3f, 400f, 1400f, 9f);
            Flag = Tone("Flag", 0.1f, 660f, 990f, 25f);
            Unflag = Tone("Unflag", 0.1f, 990f, 660f, 25f);
            Bad = Tone("Bad", 0.22f, 160f, 120f, 12f);
            Boom = Noise("Boom", 0.9f, 5f);
            Win = Tone("Win", 0.7f, 523f, 1047f, 3f);
            Tick = Tone("Tick", 0.03f, 2200f, 2200f, 120f);
        }

        public void Play(AudioClip clip, float volume)
        {
            if (!Enabled || clip == null) return;
            source.PlayOneShot(clip, volume);
        }

        static AudioClip Tone(string name, float seconds, float from, float to, float decay)
        {
            double phase = 0;
            return Make(name, seconds, t =>
            {
                // The phase is summed sample by sample because the frequency changes over time; a
                // sine of frequency × t would jump during a sweep. For Cascade at t = 0.15 s the
                // step uses 400 + 1000 × 0.5 = 900 Hz.
                phase += 2 * Math.PI * (from + (to - from) * t / seconds) / Rate;
                // Amplitude falls as e^(−decay·t): Tick (120 per second) is down to about 0.027 at
                // its end, 0.03 s in.
                return (float)Math.Sin(phase) * (float)Math.Exp(-decay * t);
            });
        }

        static AudioClip Noise(string name, float seconds, float decay)
        {
            // The fixed seed makes Boom the same noise on every run.
            var rng = new System.Random(3000);
            return Make(name, seconds, t => (float)(rng.NextDouble() * 2 - 1) * (float)Math.Exp(-decay * t));
        }

        static AudioClip Make(string name, float seconds, Func<float, float> wave)
        {
            // The length is truncated to whole samples: Click gets 0.06 × 44100 = 2646.
            var data = new float[(int)(seconds * Rate)];
            // The halving keeps every peak at half of full scale.
            for (int i = 0; i < data.Length; i++) data[i] = 0.5f * wave((float)i / Rate);
            AudioClip clip = AudioClip.Create(name, data.Length, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
