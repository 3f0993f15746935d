/*
 * Drives the mod frame by frame with one prop at (0.5, 1, 2.5) and checks the whole loop: the cast
 * published from the B button, the effect drawn at its center, the pull and single launch on the
 * prop, and that a remote cast acts only while it decodes for the current level.
 */
using System;
using LabFusion.Player;
using LabFusion.Scene;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace VortexCannon.Tests;

public class VortexCannonModTests : HostTests
{
    private readonly MelonLoader.MelonMod _mod;
    private readonly Rigidbody _body;

    public VortexCannonModTests()
    {
        _mod = Host.Load();
        _body = Host.AddProp(1, new Vector3(0.5f, 1f, 2.5f));
    }

    [Fact]
    public void HoldingBPublishesAChargingCastThatIsDrawnAndPulls()
    {
        Hand.Controller.BButton = true;
        Host.Frame(_mod);
        var cast = Published();
        Assert.False(cast.Fired);
        // Two metres along +z from a hand at (0, 1.2, 0).
        Assert.Equal(new Vector3(0f, 1.2f, 2f), cast.Center);
        Assert.Equal(Forward, cast.Direction);
        Assert.Equal(FusionSceneManager.Barcode, cast.Level);
        var effect = Effect();
        Assert.True(effect.isPlaying && effect.gameObject.activeSelf);
        Assert.Equal(cast.Center, effect.transform.position);
        Assert.NotEqual(default, _body.velocity);
        _mod.OnDeinitializeMelon();
        // Deinitializing destroys the effect, and the stub's FindObjectsOfType leaves destroyed
        // objects out.
        Assert.Empty(Object.FindObjectsOfType<AudioSource>());
    }

    [Fact]
    public void LettingGoPublishesTheFiredCastLaunchesOnceAndHidesAfter07s()
    {
        Hand.Controller.BButton = true;
        Host.Frame(_mod);
        var charge = Published();
        Hand.Controller.BButton = false;
        Host.Frame(_mod);
        // Release keeps the Id, center, direction and level and only flips Fired.
        Assert.Equal(charge with { Fired = true }, Published());
        var launched = _body.velocity;
        Assert.True(launched.z > 14f);
        Host.Frame(_mod);
        // No second launch and no pull, since Show cleared the charging cast.
        Assert.Equal(launched, _body.velocity);
        var effect = Effect();
        Assert.True(effect.isPlaying && effect.gameObject.activeSelf);
        Assert.Equal("Vortex discharge", effect.clip!.name);
        // After the previous frame's 0.02 s, 35 more bring the age to 0.72 s, past 0.7 s even if
        // the float sums land slightly under.
        for (var frame = 0; frame < 35; frame++)
        {
            Host.Frame(_mod);
        }

        Assert.False(effect.isPlaying || effect.gameObject.activeSelf);
    }

    [Fact]
    public void ARemoteCastIsDrawnAndPullsOnlyWhenItDecodesForThisLevel()
    {
        // Each round first shows a good cast for this level, then replaces it with an undecodable
        // value or one for Other.Level.
        foreach (var value in new[] { "not a cast", RemoteCast("Other.Level").Encode() })
        {
            var cast = RemoteCast(FusionSceneManager.Barcode);
            Remote.Metadata.TrySetMetadata(VortexCannonMod.MetadataKey, cast.Encode());
            Host.Frame(_mod);
            Assert.Equal(cast.Center, Effect().transform.position);
            Assert.True(Effect().isPlaying);
            Assert.NotEqual(default, _body.velocity);
            Remote.Metadata.TrySetMetadata(VortexCannonMod.MetadataKey, value);
            // Zeroed so the check sees only what the bad frame did.
            _body.velocity = default;
            Host.Frame(_mod);
            Assert.False(Effect().isPlaying || Effect().gameObject.activeSelf);
            Assert.Equal(default, _body.velocity);
        }
    }

    private static VortexCast Published()
    {
        Assert.True(LocalPlayer.Metadata.TryGetMetadata(VortexCannonMod.MetadataKey, out var value));
        Assert.True(VortexCast.TryDecode(value, out var cast));
        return cast;
    }

    private static VortexCast RemoteCast(string level) =>
        new(Guid.NewGuid(), false, new Vector3(0f, 1f, 3f), Forward, level);
}
