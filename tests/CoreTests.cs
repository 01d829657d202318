/*
 * Checks Timing and CameraPath with plain numbers. Timing turns elapsed seconds into beat, bar and
 * kick/snare values, and CameraPath blends keyed views by time.
 */
using NeonGeometry.Core;
using OpenTK.Mathematics;
using Xunit;

namespace NeonGeometry.Tests;

public class TimingTests
{
    [Fact]
    public void Update_GivesBeatAndBarPositionAtTheBpm()
    {
        var timing = new Timing(120f);
        // At 120 bpm, 3.25 s is 6.5 beats, and 6.5 / 4 puts it in bar 1, 0.625 of the way through.
        timing.Update(3.25f);
        Assert.Equal(6.5f, timing.BeatPosition, 4);
        Assert.Equal(6, timing.BeatNumber);
        Assert.Equal(0.5f, timing.BeatFraction, 4);
        Assert.Equal(1, timing.BarNumber);
        Assert.Equal(0.625f, timing.BarFraction, 4);
        Assert.Equal(0.625f, timing.Phase(), 4);
        Assert.Equal(0f, timing.Sway(), 4);
    }

    [Fact]
    public void KickAndSnare_FireOnTheirOwnBeatsOnly()
    {
        var timing = new Timing(60f);
        // At 60 bpm each second is one beat, so updating with the beat index lands on the start of
        // each beat.
        for (int beat = 0; beat < 8; beat++)
        {
            timing.Update(beat);
            bool kickBeat = beat % 2 == 0;
            Assert.Equal(kickBeat ? 1f : 0f, timing.Kick(), 4);
            Assert.Equal(kickBeat ? 0f : 1f, timing.Snare(), 4);
        }
        timing.Update(0.5f);
        Assert.True(timing.Kick() < 0.01f, "the kick has decayed by mid-beat");
    }
}

public class CameraPathTests
{
    [Fact]
    public void Evaluate_WithNoKeys_GivesTheDefaultView()
    {
        var (position, target, fov) = new CameraPath().Evaluate(3f);
        Assert.Equal((0f, 2f, 5f), (position.X, position.Y, position.Z));
        Assert.Equal(Vector3.Zero, target);
        Assert.Equal(60f, fov);
    }

    [Fact]
    public void Evaluate_ClampsToTheEndKeysAndEasesBetweenKeysAddedOutOfOrder()
    {
        // The key at time 4 goes in before the key at time 0, so Evaluate has to order keys by
        // time itself.
        var path = new CameraPath()
            .Add(4f, new Vector3(4f, 0f, 0f), new Vector3(4f, 0f, 0f), 90f)
            .Add(0f, Vector3.Zero, Vector3.Zero, 50f);

        // Before the first key and after the last, the nearest key is held.
        Assert.Equal(50f, path.Evaluate(-1f).fov);
        Assert.Equal(4f, path.Evaluate(9f).position.X);

        // A quarter of the way, smoothstep gives t = 0.15625: target and fov blend linearly over it,
        // and the Catmull-Rom position with clamped ends is 2t + 6t^2 - 4t^3.
        var (position, target, fov) = path.Evaluate(1f);
        // Target X is 4 × 0.15625 = 0.625, fov is 50 + 40 × 0.15625 = 56.25, and the position
        // formula gives about 0.4437.
        Assert.Equal(0.625f, target.X, 4);
        Assert.Equal(56.25f, fov, 3);
        Assert.Equal(0.4437f, position.X, 3);
    }
}
