/*
 * Checks VortexEffects alone: DrawCharge builds a looping source with three rings at the center
 * and raises its pitch with charge time, DrawRelease switches to a one-shot discharge and fades
 * the rings by 0.7 s, Hide stops and deactivates, a destroyed root is rebuilt, and nothing is
 * built without the shader.
 */
using UnityEngine;
using Xunit;

namespace VortexCannon.Tests;

public class VortexEffectsTests : HostTests
{
    private static readonly Vector3 Center = new(0f, 1f, 2f);
    private readonly VortexEffects _effects = new();

    [Fact]
    public void DrawChargeLaysThreeRibbonsAndPlaysTheRisingHum()
    {
        _effects.DrawCharge(Center, 0.1f);
        var source = Effect();
        var rings = source.GetComponentsInChildren<LineRenderer>(true);
        Assert.Equal(3, rings.Length);
        Assert.All(rings, ring => Assert.Equal(34, ring.positionCount));
        Assert.Equal(Center, source.transform.position);
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal("Vortex charge", source.clip!.name);
        // 0.843 after 0.1 s; by 10 s the pitch is capped at 1.52.
        Assert.Equal(0.843f, source.pitch, 3);
        _effects.DrawCharge(Center, 10f);
        Assert.Equal(1.52f, source.pitch);
    }

    [Fact]
    public void DrawReleasePlaysTheBurstOnceAndFadesTheRingsBy07s()
    {
        _effects.DrawCharge(Center, 1f);
        _effects.DrawRelease(Center, Forward, 0f);
        var source = Effect();
        Assert.Equal("Vortex discharge", source.clip!.name);
        Assert.True(source.isPlaying);
        Assert.False(source.loop);
        Assert.Equal(1f, source.pitch);
        // Stopped by hand, so not playing after the next call shows the burst starts only once.
        source.Stop();
        _effects.DrawRelease(Center, Forward, 0.35f);
        Assert.False(source.isPlaying);
        var rings = source.GetComponentsInChildren<LineRenderer>(true);
        // Half of 0.7 s gives alpha 0.5.
        Assert.Equal(0.5f, rings[0].startColor.a, 4);
        _effects.DrawRelease(Center, Forward, 0.7f);
        // At 0.7 s, the sum of alpha and both widths is zero.
        Assert.All(rings, ring => Assert.Equal(0f, ring.startColor.a + ring.startWidth + ring.endWidth));
    }

    [Fact]
    public void HideStopsTheSoundAndADestroyedRootIsRebuilt()
    {
        _effects.DrawCharge(Center, 1f);
        var source = Effect();
        _effects.Hide();
        Assert.False(source.isPlaying);
        Assert.False(source.gameObject.activeSelf);
        // The stub destroys at once, so the next DrawCharge finds its root gone.
        Object.Destroy(source.gameObject);
        _effects.DrawCharge(Center, 1f);
        var rebuilt = Effect();
        Assert.NotSame(source, rebuilt);
        Assert.True(rebuilt.isPlaying && rebuilt.gameObject.activeSelf);
    }

    [Fact]
    public void WithoutTheShaderNothingIsDrawn()
    {
        // Find still returns the destroyed shader, which compares equal to null, so every call
        // must go through without building rings.
        Object.Destroy(Shader.Find("Sprites/Default")!);
        _effects.DrawCharge(Center, 1f);
        _effects.DrawRelease(Center, Forward, 0.1f);
        _effects.Hide();
        _effects.Dispose();
        Assert.Empty(Object.FindObjectsOfType<LineRenderer>());
    }
}
