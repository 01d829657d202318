using System;

namespace NeonGeometry.Core
{
    /// <summary>
    /// Audio-driven timing oracle. Converts song position (seconds) into beat/bar phase
    /// and exposes anything a scene might want to pulse to the track.
    ///
    /// All other systems should be driven by `songSeconds` from the player, not by
    /// elapsed real time — this is what keeps the video and audio locked together.
    /// </summary>
    public class Timing
    {
        public float Bpm { get; }
        public float BeatsPerSecond { get; }

        public float SongPosition { get; private set; }
        public float BeatPosition { get; private set; }
        public int   BeatNumber   { get; private set; }
        public float BeatFraction { get; private set; }   // 0..1 within current beat
        public int   BarNumber    { get; private set; }
        public float BarFraction  { get; private set; }   // 0..1 within current bar (4/4)

        public Timing(float bpm)
        {
            Bpm = bpm;
            // Beats per second is BPM over 60, so 120 BPM gives 2 beats a second and one beat
            // lasts 0.5 s.
            BeatsPerSecond = bpm / 60f;
        }

        /// <summary>Called once per frame with the current song position.</summary>
        public void Update(float songSeconds)
        {
            SongPosition = songSeconds;
            // Every phase value below is derived from this one product; at 120 BPM and 3.25 s it
            // is 6.5 beats, so beat 6 and half a beat in.
            BeatPosition = songSeconds * BeatsPerSecond;
            // The int cast truncates toward zero, so a negative song position gives a negative
            // BeatFraction rather than a wrapped one.
            BeatNumber   = (int)BeatPosition;
            BeatFraction = BeatPosition - BeatNumber;
            BarNumber    = BeatNumber / 4;
            // This assumes four beats per bar; at 6.5 beats BarFraction is 2.5 / 4 = 0.625.
            BarFraction  = (BeatPosition % 4f) / 4f;
        }

        /// <summary>
        /// Generic pulse: 1 at beat start, decaying to 0 by mid-beat.
        /// sharpness controls how fast it decays (higher = tighter flash).
        /// </summary>
        public float Pulse(float sharpness = 8f)
        {
            // Exp keeps the pulse above 0 and never reaches it; with sharpness 8 it is about 0.018
            // at mid-beat and about 0.0003 at the beat's end.
            return MathF.Exp(-sharpness * BeatFraction);
        }

        /// <summary>Pulse that fires only on specific beats within the bar (0=first beat).</summary>
        public float PulseOn(float sharpness, params int[] beats)
        {
            // Beat indices are 0..3; any value in beats outside that range never matches.
            int beatInBar = BeatNumber % 4;
            foreach (var b in beats)
                if (beatInBar == b) return Pulse(sharpness);
            return 0f;
        }

        /// <summary>Standard kick on beats 0 and 2 — use for sharp downbeat flashes.</summary>
        public float Kick(float sharpness = 10f) => PulseOn(sharpness, 0, 2);

        /// <summary>Snare on beats 1 and 3.</summary>
        public float Snare(float sharpness = 12f) => PulseOn(sharpness, 1, 3);

        /// <summary>
        /// Smooth oscillation locked to the beat — use for continuous motion (rotation, drift).
        /// freqMultiplier > 1 = faster, < 1 = slower.
        /// </summary>
        public float Sway(float freqMultiplier = 1f)
            => MathF.Sin(BeatPosition * freqMultiplier * MathF.PI * 2f);

        /// <summary>Cycles 0..1 each beat — useful for strobing color indices without discontinuities.</summary>
        public float Phase(float beatDivisor = 4f)
            => (BeatPosition % beatDivisor) / beatDivisor;
    }
}
