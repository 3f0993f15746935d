// Stand-in for the game's Marrow SDK: the components that the mod reads, as plain state.
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Il2CppSLZ.Marrow;

public sealed class MarrowEntity : Component
{
    public bool IsDestroyed, IsDespawned;
    public Il2CppArrayBase<MarrowBody>? Bodies;
}

public sealed class MarrowBody : Component
{
    public Rigidbody _rigidbody = null!;
}

public sealed class Grip : Component
{
    public List<Hand> attachedHands = new();
}

public sealed class Seat : Component
{
}

public sealed class Hand : Component
{
    public BaseController Controller = new();
}

/// <summary>The host presses and lets go of the button.</summary>
public class BaseController
{
    public bool BButton;

    public bool GetBButton() => BButton;
}
