/*
 * Each frame, OnUpdate turns the local player's B button into a cast written under MetadataKey,
 * then reads every listed player's value, local included, and hands that player's Caster the
 * decoded cast, or null if it fails to decode or names another level. A Caster, kept per SmallId,
 * times the charge from when it first saw the cast's Id, launches its PropField once when it first
 * sees the cast fired, and draws the release until ReleaseSeconds pass. OnFixedUpdate pulls props
 * toward whatever charging cast Show last recorded, and OnDeinitializeMelon disposes every
 * Caster's effects.
 */
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using LabFusion.Data;
using LabFusion.Player;
using LabFusion.Scene;
using MelonLoader;
using UnityEngine;
using VortexCannon;

[assembly: MelonInfo(typeof(VortexCannonMod), "Vortex Cannon", "1.0.0", "VortexCannon")]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]

namespace VortexCannon;

/// <summary>Charges and fires the local player's cast, and draws and applies every player's cast.</summary>
public sealed class VortexCannonMod : MelonMod
{
    public const string MetadataKey = "VortexCannon.Cast";
    /// <summary>
    /// A Caster is created on a player's first frame and never removed.
    /// </summary>
    private readonly Dictionary<byte, Caster> _casters = new();
    private VortexCast? _local;
    /// <summary>
    /// While charging, the center tracks the hand, so this only saves writes while the hand holds
    /// still or once the cast is fired.
    /// </summary>
    private string? _published;

    public override void OnUpdate()
    {
        if (RigData.Refs.RightHand is { } hand)
        {
            UpdateLocal(hand);
        }

        // The local cast is read back from metadata too, so it takes the same path as a remote one.
        foreach (var player in PlayerIdManager.PlayerIds)
        {
            if (!_casters.TryGetValue(player.SmallId, out var caster))
            {
                _casters[player.SmallId] = caster = new Caster();
            }

            player.Metadata.TryGetMetadata(MetadataKey, out var value);
            caster.Show(VortexCast.TryDecode(value, out var cast) && cast.Level == FusionSceneManager.Barcode
                ? cast : null, Time.timeAsDouble);
        }
    }

    // The pull adds 9.81 up on each call to cancel gravity, so it belongs on the physics step.
    public override void OnFixedUpdate()
    {
        foreach (var player in PlayerIdManager.PlayerIds)
        {
            if (_casters.TryGetValue(player.SmallId, out var caster))
            {
                caster.Pull(Time.timeAsDouble);
            }
        }
    }

    public override void OnDeinitializeMelon()
    {
        foreach (var caster in _casters.Values)
        {
            caster.Effects.Dispose();
        }
    }

    private void UpdateLocal(Hand hand)
    {
        if (hand.Controller.GetBButton())
        {
            // Each press is a new cast; while it charges, the center follows the hand.
            var transform = hand.transform;
            // Holding keeps the charging cast's Id; the first press, or a press after a fired
            // cast, takes a new Guid, which the Caster treats as a fresh cast.
            _local = new VortexCast(_local is { Fired: false } charging ? charging.Id : Guid.NewGuid(), false,
                transform.position + transform.forward * 2f, transform.forward, FusionSceneManager.Barcode);
        }
        else if (_local is { Fired: false } charged)
        {
            _local = charged with { Fired = true };
        }
        else
        {
            // With no charge nothing is written, so the fired value stays in metadata and its
            // Caster hides it once 0.7 s pass.
            return;
        }

        var encoded = _local.Value.Encode();
        if (encoded != _published)
        {
            LocalPlayer.Metadata.TrySetMetadata(MetadataKey, encoded);
            _published = encoded;
        }
    }

    private sealed class Caster
    {
        // The rings of a fired cast fade out over 0.7 s in VortexEffects.DrawRelease.
        private const double ReleaseSeconds = 0.7d;
        public readonly VortexEffects Effects = new();
        private readonly PropField _field = new();
        private VortexCast? _charging;
        private Guid _id;
        private double _seen;
        private double? _fired;

        public void Show(VortexCast? shown, double now)
        {
            // Cleared on release or on a bad value, so Pull stops on that same frame.
            _charging = shown is { Fired: false } ? shown : null;
            if (shown is not { } cast)
            {
                Effects.Hide();
                _field.Reset();
                return;
            }

            if (cast.Id != _id)
            {
                _id = cast.Id;
                _seen = now;
                _fired = null;
            }

            if (!cast.Fired)
            {
                Effects.DrawCharge(cast.Center, (float)(now - _seen));
                return;
            }

            // Set once per Id, so a fired cast seen again on later frames does not launch again.
            if (_fired == null)
            {
                _fired = now;
                _field.Launch(cast.Center, cast.Direction);
            }

            var age = now - _fired.Value;
            // Fired at 1.00 s, the release is drawn through 1.68 s and hidden from 1.70 s.
            if (age < ReleaseSeconds)
            {
                Effects.DrawRelease(cast.Center, cast.Direction, (float)age);
            }
            else
            {
                Effects.Hide();
            }
        }

        public void Pull(double now)
        {
            if (_charging is { } cast)
            {
                _field.Pull(cast.Center, now);
            }
        }
    }
}
