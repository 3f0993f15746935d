using Il2CppSLZ.Marrow;
using LabFusion.Player;
using UnityEngine;
using Xunit;

// The host's state is static, as in the game, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VortexCannon.Tests;

// Each test starts in a new level.
public abstract class HostTests
{
    protected static readonly Vector3 Forward = new(0f, 0f, 1f);
    protected readonly PlayerId Remote;
    protected readonly Hand Hand;

    protected HostTests()
    {
        foreach (var gameObject in Object.FindObjectsOfType<GameObject>())
        {
            Object.Destroy(gameObject);
        }

        (Remote, Hand) = Host.Start();
    }

    protected static AudioSource Effect() => Assert.Single(Object.FindObjectsOfType<AudioSource>());
}
