/*
 * Checks PropField on props from Host.AddProp around a center at (0, 1, 0): one Pull step
 * accelerates an eligible prop, each listed state keeps a prop still, and Launch sets the velocity
 * of props an earlier Pull gathered while a later Pull finds props added since.
 */
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using UnityEngine;
using Xunit;

namespace VortexCannon.Tests;

public class PropFieldTests : HostTests
{
    private static readonly Vector3 Center = new(0f, 1f, 0f);

    [Fact]
    public void PullAcceleratesALooseOwnedPropTowardTheCenter()
    {
        var body = Host.AddProp(1, new Vector3(2f, 1f, 0f));
        // Each acceleration is multiplied by the 0.02 s step: -40 × 0.02 = -0.8 on x, 9.81 × 0.02
        // = 0.1962 on y, and 12 × 0.02 = 0.24 on z, a swirl along +z for an offset along +x.
        new PropField().Pull(Center, 0d);
        // 40 inward, a swirl of 12 and 9.81 up, over one 0.02 s step.
        AssertNear(new Vector3(-0.8f, 0.1962f, 0.24f), body.velocity);
    }

    [Theory]
    [InlineData("held")]
    [InlineData("too heavy")]
    [InlineData("kinematic")]
    [InlineData("seated")]
    [InlineData("jointed")]
    [InlineData("culled")]
    [InlineData("not owned")]
    [InlineData("out of range")]
    public void PullSkipsAPropThatIs(string state)
    {
        // Every case but the last sits 5.4 m out and the last sits 5.6 m out, so each skip comes
        // from the state alone.
        var body = Host.AddProp(1, new Vector3(state == "out of range" ? 5.6f : 5.4f, 1f, 0f));
        var entity = NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup[1];
        var prop = entity.GetExtender<NetworkProp>()!;
        switch (state)
        {
            case "held": prop.MarrowEntity.GetComponentInChildren<Grip>(true)!.attachedHands.Add(Hand); break;
            case "too heavy": body.mass = 151f; break;
            case "kinematic": body.isKinematic = true; break;
            case "seated": prop.MarrowEntity.gameObject.AddComponent<Seat>(); break;
            case "jointed": body.gameObject.AddComponent<Joint>(); break;
            case "culled": prop.IsCulled = true; break;
            case "not owned": entity.IsOwner = false; break;
        }

        new PropField().Pull(Center, 0d);
        Assert.Equal(default, body.velocity);
    }

    [Fact]
    public void LaunchGivesThePulledPropsLaunchVelocityThenPullRescans()
    {
        var field = new PropField();
        var body = Host.AddProp(1, new Vector3(2f, 1f, 0f));
        field.Pull(Center, 0d);
        body.velocity = default;
        // The 2 m offset along x times 1.7 gives the 3.4; the velocity was zeroed first, so only
        // Launch shows.
        field.Launch(Center, Forward);
        // 15 forward, 3.5 up and the 2 m offset times 1.7 outward.
        AssertNear(new Vector3(3.4f, 3.5f, 15f), body.velocity);
        var late = Host.AddProp(2, new Vector3(0f, 1f, 2f));
        // The late prop did not exist at the first Pull, so its motion shows that Pull scans the
        // registry again.
        field.Pull(Center, 0.01d);
        Assert.NotEqual(default, late.velocity);
    }

    private static void AssertNear(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-4f, $"{expected} != {actual}");
}
