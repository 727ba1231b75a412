/*
 * Synthesizes every clip once, in the constructor, by summing oscillator and noise voices into
 * float buffers and turning them into mono AudioClips at Rate samples per second. Each Draw method
 * creates a Mix, places instrument voices (Roneat, Gong, Skor, Ching) at times given in seconds,
 * and calls ToClip, which scales the buffer so its loudest sample equals the requested peak. A
 * single seeded System.Random is passed from clip to clip in a fixed order, so output repeats
 * across runs, but reordering the calls changes the noise in later clips. Only the music buffer
 * wraps, so its sustained tails fold back to the start for looping.
 */
using System;
using UnityEngine;

namespace KhmerAdventure.Audio
{
    /// <summary>
    /// Procedurally synthesized soundtrack for the village prototype. All audio is drawn
    /// from math (sine, triangle and noise oscillators) when the factory is created.
    /// The tune is a short loopable melody in a pentatonic scale, layered over the low
    /// pulse of a gong and a skor marker.
    /// </summary>
    public sealed class SoundFactory
    {
        const int Rate = 44100;
        const float Bpm = 104f;
        /// <summary>
        /// Semitone offsets within one octave; Freq treats index 5 and above as the next octave.
        /// </summary>
        static readonly int[] Pentatonic = { 0, 2, 4, 7, 9 };

        // Durations are in eighth notes. -1 is a rest; degrees are steps of the Pentatonic scale.
        static readonly (int degree, int eighths)[] Melody =
        {
            (4, 2), (5, 2), (4, 1), (3, 1), (2, 2), (3, 2), (4, 1), (3, 1), (2, 4),
            (1, 2), (2, 2), (3, 1), (4, 1), (5, 2), (4, 6),
            (3, 2), (5, 2), (6, 2), (7, 1), (6, 1), (5, 2), (4, 2), (5, 1), (4, 1), (3, 4),
            (2, 2), (3, 1), (2, 1), (1, 2), (2, 2), (0, 6), (-1, 2),
        };

        public AudioClip VillageMusic { get; }
        public AudioClip Pickup { get; }
        public AudioClip QuestStart { get; }
        public AudioClip QuestComplete { get; }
        public AudioClip UiOpen { get; }
        public AudioClip UiClose { get; }
        /// <summary>
        /// Three triangle blips at 560, 620 and 690 Hz; the two step variants differ only in their
        /// noise filter coefficient.
        /// </summary>
        public AudioClip[] Blips { get; }
        public AudioClip[] Steps { get; }

        public SoundFactory()
        {
            var rng = new System.Random(11);
            VillageMusic = DrawVillageMusic(rng);
            Pickup = DrawPickup(rng);
            QuestStart = DrawQuestStart(rng);
            QuestComplete = DrawQuestComplete(rng);
            // Open glides up from 880 to 1320 Hz and close glides back down over the same span.
            UiOpen = DrawUiTick("ui_open", 880, 1320);
            UiClose = DrawUiTick("ui_close", 1320, 880);
            Blips = new[] { DrawBlip(560), DrawBlip(620), DrawBlip(690) };
            Steps = new[] { DrawStep(rng, 0), DrawStep(rng, 1) };
        }

        static AudioClip DrawVillageMusic(System.Random rng)
        {
            float beat = 60f / Bpm;
            // An eighth note: 60 / 104 ≈ 0.577 s per beat, so eighth ≈ 0.288 s.
            float eighth = beat / 2f;
            int total = 0;
            foreach (var note in Melody) total += note.eighths;

            // Length is 64 × 0.288 ≈ 18.5 s; wrap makes tails that run past the end land on the
            // first samples, so the clip loops without a cut.
            var mix = new Mix(total * eighth, wrap: true);

            float at = 0f;
            foreach (var note in Melody)
            {
                // Rests (degree -1) only advance time, which also keeps negative steps out of
                // Freq.
                if (note.degree >= 0)
                {
                    float frequency = Freq(72, note.degree);
                    float end = at + note.eighths * eighth;
                    // Notes of four eighths or more become a tremolo struck every quarter eighth
                    // (about 0.072 s); shorter notes get one strike covering their whole length.
                    float strike = note.eighths >= 4 ? eighth / 4f : note.eighths * eighth;
                    // The 0.01 s margin stops a strike landing on the note's end; a four-eighth
                    // note of about 1.154 s gets 16 strikes.
                    for (float t = at; t < end - 0.01f; t += strike)
                    {
                        // The first strike is accented at 0.32 and later ones play at 0.16; each
                        // strike also sounds an octave lower at half that level.
                        float level = t == at ? 0.32f : 0.16f;
                        Roneat(mix, rng, t, frequency, level);
                        Roneat(mix, rng, t, frequency / 2f, level * 0.5f);
                    }
                }

                at += note.eighths * eighth;
            }

            int bars = total / 8;
            for (int bar = 0; bar < bars; bar++)
            {
                // Each bar spans eight eighths: gong and skor on eighths 0 and 4 (gong at MIDI 48,
                // then 43), an extra soft skor on eighth 7 of odd bars, and a ching every two
                // eighths alternating closed and open.
                float t = bar * 8 * eighth;
                Gong(mix, t, Midi(48), 0.22f);
                Gong(mix, t + 4f * eighth, Midi(43), 0.15f);
                Skor(mix, t, 0.45f);
                Skor(mix, t + 4f * eighth, 0.32f);
                if (bar % 2 == 1) Skor(mix, t + 7f * eighth, 0.22f);
                for (int slot = 0; slot < 4; slot++)
                    Ching(mix, rng, t + slot * 2 * eighth, slot % 2 == 1, slot % 2 == 1 ? 0.07f : 0.05f);
            }

            return mix.ToClip("village_music", 0.85f);
        }

        static AudioClip DrawPickup(System.Random rng)
        {
            // Without wrap, samples past 0.7 s are dropped by Mix.Add, so the 0.9 s Roneat decay
            // is cut short.
            var mix = new Mix(0.7f);
            // Scale steps 2 and 4 above MIDI 72, a rising pair 80 ms apart.
            Roneat(mix, rng, 0f, Freq(72, 2), 0.5f);
            Roneat(mix, rng, 0.08f, Freq(72, 4), 0.5f);
            Ching(mix, rng, 0.08f, open: true, 0.08f);
            return mix.ToClip("sfx_pickup", 0.7f);
        }

        static AudioClip DrawQuestStart(System.Random rng)
        {
            var mix = new Mix(1.6f);
            // The 3 s gong is truncated at the 1.6 s buffer end.
            Gong(mix, 0f, Midi(48), 0.35f);
            int[] notes = { 0, 2, 3 };
            for (int i = 0; i < notes.Length; i++)
                Roneat(mix, rng, 0.05f + i * 0.11f, Freq(72, notes[i]), 0.45f);
            return mix.ToClip("sfx_quest_start", 0.8f);
        }

        static AudioClip DrawQuestComplete(System.Random rng)
        {
            var mix = new Mix(2.6f);
            Gong(mix, 0f, Midi(48), 0.4f);
            Skor(mix, 0f, 0.5f);
            // A run from step 0 up to step 5, which Freq lifts to MIDI 84, followed by a tremolo
            // on that top note every 60 ms until about 1.1 s.
            for (int degree = 0; degree <= 5; degree++)
                Roneat(mix, rng, 0.04f + degree * 0.08f, Freq(72, degree), 0.4f);
            for (float t = 0.52f; t < 1.1f; t += 0.06f)
                Roneat(mix, rng, t, Freq(72, 5), 0.18f);
            Ching(mix, rng, 0.52f, open: true, 0.12f);
            Ching(mix, rng, 0.84f, open: true, 0.1f);
            return mix.ToClip("sfx_quest_complete", 0.85f);
        }

        /// <summary>UI pop; frequency glides linearly from one tone to the other as it decays.</summary>
        static AudioClip DrawUiTick(string name, float from, float to)
        {
            var mix = new Mix(0.09f);
            float phase = 0f;
            for (int i = 0; i < mix.Length; i++)
            {
                float t = i / (float)Rate;
                // t / 0.09 runs from 0 to about 1 across the clip, so the glide reaches the target
                // frequency as the clip ends.
                float frequency = Mathf.Lerp(from, to, t / 0.09f);
                // Phase accumulates per sample instead of using frequency × t, so the changing
                // pitch has no phase jumps.
                phase += frequency / Rate;
                mix.Add(i, Triangle(phase) * Mathf.Exp(-t * 40f) * 0.5f);
            }
            return mix.ToClip(name, 0.45f);
        }

        static AudioClip DrawBlip(float freq)
        {
            var mix = new Mix(0.045f);
            for (int i = 0; i < mix.Length; i++)
            {
                float t = i / (float)Rate;
                // A 4 ms linear fade-in avoids a click before the steep exponential decay.
                float envelope = Mathf.Min(1f, t / 0.004f) * Mathf.Exp(-t * 60f);
                mix.Add(i, Triangle(freq * t) * envelope);
            }
            return mix.ToClip("sfx_blip_" + freq, 0.3f);
        }

        static AudioClip DrawStep(System.Random rng, int variant)
        {
            var mix = new Mix(0.08f);
            float lowpass = 0f;
            float cutoff = variant == 0 ? 0.12f : 0.18f;
            for (int i = 0; i < mix.Length; i++)
            {
                float t = i / (float)Rate;
                // One-pole low-pass on white noise; variant 1's larger coefficient passes more
                // high frequencies, giving a brighter step.
                lowpass += cutoff * (Noise(rng) - lowpass);
                // A 110 Hz sine adds a low thump under the filtered noise.
                float sample = lowpass * 2.5f + Mathf.Sin(2 * Mathf.PI * 110 * t) * 0.4f;
                mix.Add(i, sample * Mathf.Exp(-t * 55f));
            }
            return mix.ToClip("sfx_step_" + variant, 0.22f);
        }

        /// <summary>
        /// ronéat, the struck melody bar: a fast-attacking sine plus a softer
        /// overtone and a brief noise tick.
        /// </summary>
        static void Roneat(Mix mix, System.Random rng, float at, float freq, float vol)
        {
            int start = mix.Index(at);
            // Every strike writes 0.9 s of samples whatever the note length, so overlapping
            // strikes sum in the buffer.
            int length = (int)(0.9f * Rate);
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)Rate;
                float attack = Mathf.Min(1f, t / 0.002f);
                float body = Mathf.Sin(2 * Mathf.PI * freq * t) * Mathf.Exp(-t * 5f)
                           + 0.3f * Mathf.Sin(2 * Mathf.PI * freq * 3.93f * t) * Mathf.Exp(-t * 18f)
                           + (t < 0.004f ? Noise(rng) * 0.4f : 0f);
                mix.Add(start + i, body * attack * vol);
            }
        }

        /// <summary>gong, the low pulse that carries the strong beat.</summary>
        static void Gong(Mix mix, float at, float freq, float vol)
        {
            int start = mix.Index(at);
            int length = (int)(3f * Rate);
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)Rate;
                // A 4 Hz, ±0.4% wobble scales only the fundamental; the partials at 2.76 and 5.4
                // times decay faster than it.
                float wobble = 1f + 0.004f * Mathf.Sin(2 * Mathf.PI * 4f * t);
                float body = Mathf.Sin(2 * Mathf.PI * freq * wobble * t)
                           + 0.4f * Mathf.Sin(2 * Mathf.PI * freq * 2.76f * t) * Mathf.Exp(-t * 2f)
                           + 0.2f * Mathf.Sin(2 * Mathf.PI * freq * 5.4f * t) * Mathf.Exp(-t * 4f);
                // 10 ms attack, then decay at rate 1.3, so after 3 s the level is about e^-3.9 ≈
                // 2% of peak.
                float envelope = Mathf.Min(1f, t / 0.01f) * Mathf.Exp(-t * 1.3f);
                mix.Add(start + i, body * envelope * vol);
            }
        }

        /// <summary>skor, the low drum beat anchoring every bar.</summary>
        static void Skor(Mix mix, float at, float vol)
        {
            int start = mix.Index(at);
            int length = (int)(0.4f * Rate);
            float phase = 0f;
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)Rate;
                // Frequency sweeps from 125 Hz at the hit down toward 55 Hz; accumulating phase
                // keeps the sweep continuous.
                phase += (55f + 70f * Mathf.Exp(-t * 25f)) / Rate;
                mix.Add(start + i, Mathf.Sin(2 * Mathf.PI * phase) * Mathf.Exp(-t * 9f) * vol);
            }
        }

        /// <summary>ching, inharmonic cymbal metal; open rings out, closed damps to a tick.</summary>
        static void Ching(Mix mix, System.Random rng, float at, bool open, float vol)
        {
            float[] partials = { 2960, 4140, 5310, 6720, 8150 };
            var offsets = new float[partials.Length];
            // Five random phase offsets, in cycles, per call make each ching slightly different
            // and consume the shared generator.
            for (int i = 0; i < offsets.Length; i++) offsets[i] = (float)rng.NextDouble();
            float damping = open ? 4f : 35f;

            int start = mix.Index(at);
            int length = (int)((open ? 1.2f : 0.15f) * Rate);
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)Rate;
                float sum = 0f;
                for (int p = 0; p < partials.Length; p++)
                    sum += Mathf.Sin(2 * Mathf.PI * (partials[p] * t + offsets[p]));
                // Averaging the five partials keeps the sum within ±1, before a 10 ms noise burst
                // is added.
                sum = sum / partials.Length + (t < 0.01f ? Noise(rng) * 0.5f : 0f);
                mix.Add(start + i, sum * Mathf.Exp(-t * damping) * vol);
            }
        }

        /// <summary>
        /// Equal-temperament conversion: note 69 is 440 Hz, and note 72 gives about 523.25 Hz.
        /// </summary>
        static float Midi(int note) => 440f * Mathf.Pow(2f, (note - 69) / 12f);

        static float Freq(int baseNote, int step)
        {
            // Splits a step into octave and degree; step 7 gives octave 1, degree 2, so MIDI 72 +
            // 12 + 4 = 88. Steps must be nonnegative.
            int octave = Math.DivRem(step, Pentatonic.Length, out int degree);
            return Midi(baseNote + 12 * octave + Pentatonic[degree]);
        }

        /// <summary>
        /// Maps phase in cycles to a triangle wave: −1 at whole cycles, +1 at half cycles.
        /// </summary>
        static float Triangle(float phase) => 4f * Mathf.Abs(phase - Mathf.Floor(phase + 0.5f)) - 1f;

        static float Noise(System.Random rng) => (float)rng.NextDouble() * 2f - 1f;

        /// <summary>
        /// Sample buffer for one clip at Rate samples per second; voices add into it and ToClip
        /// normalizes it.
        /// </summary>
        sealed class Mix
        {
            readonly float[] data;
            readonly bool wrap;

            public Mix(float seconds, bool wrap = false)
            {
                // Ceiling gives a fractional last sample its own slot.
                data = new float[Mathf.CeilToInt(seconds * Rate)];
                this.wrap = wrap;
            }

            public int Length => data.Length;

            public int Index(float seconds) => Mathf.RoundToInt(seconds * Rate);

            public void Add(int i, float value)
            {
                // With wrap, indices past the end fold back by modulo onto the start; without it
                // they are dropped. Indices are assumed nonnegative.
                if (wrap) i %= data.Length;
                else if (i >= data.Length) return;
                data[i] += value;
            }

            public AudioClip ToClip(string name, float peak)
            {
                float max = 0f;
                foreach (float v in data) max = Mathf.Max(max, Mathf.Abs(v));
                // A silent buffer is left unscaled, avoiding a division by zero.
                if (max > 0f)
                    for (int i = 0; i < data.Length; i++) data[i] *= peak / max;

                // One channel at Rate and not streamed; SetData fills the clip with the normalized
                // samples.
                var clip = AudioClip.Create(name, data.Length, 1, Rate, false);
                clip.SetData(data, 0);
                return clip;
            }
        }
    }

    public enum Sfx
    {
        Pickup,
        QuestStart,
        QuestComplete,
        UiOpen,
        UiClose,
        Blip,
        Step,
    }
}
