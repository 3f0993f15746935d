/*
 * Keeps a short list of nearby props this client owns and pushes them: a swirling pull on each
 * Pull call, then one launch along a direction. Pull rescans the networked entity table at most
 * once per RefreshSeconds of the caller's clock and reuses the cached list in between, rechecking
 * each prop with CanMove before pushing it. Launch pushes the cached list once and then calls
 * Reset, so the next Pull rescans at once. A prop qualifies only if its entity is script-sourced
 * and locally owned, and it has exactly one movable body in range, no seat or joint, and at least
 * one grip that no hand holds.
 */
using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using UnityEngine;

namespace VortexCannon;

/// <summary>Pulls loose, locally-owned props using their synchronized center of mass.</summary>
internal sealed class PropField
{
    private const float Radius = 5.5f;
    private const int MaximumBodies = 20;
    /// <summary>
    /// Measured in the same units as the now argument of Pull.
    /// </summary>
    private const double RefreshSeconds = 0.14d;
    private readonly List<Prop> _nearby = new(MaximumBodies);
    /// <summary>
    /// Zero makes the next Pull rescan immediately.
    /// </summary>
    private double _nextRefresh;

    public void Pull(Vector3 center, double now)
    {
        if (now >= _nextRefresh)
        {
            _nextRefresh = now + RefreshSeconds;
            FindProps(center);
        }

        foreach (var prop in _nearby)
        {
            if (CanMove(prop, center))
            {
                // The inward vector runs from the body's center of mass to the field center, and
                // Acceleration mode ignores the body's mass.
                prop.Body.AddForce(PullAcceleration(center - prop.Body.worldCenterOfMass,
                    prop.Body.velocity), ForceMode.Acceleration);
            }
        }
    }

    public void Launch(Vector3 center, Vector3 direction)
    {
        foreach (var prop in _nearby)
        {
            if (CanMove(prop, center))
            {
                // VelocityChange adds the velocity directly, so light and heavy props leave at the
                // same speed.
                prop.Body.AddForce(LaunchVelocity(center, prop.Body.worldCenterOfMass, direction),
                    ForceMode.VelocityChange);
            }
        }

        Reset();
    }

    public void Reset()
    {
        _nearby.Clear();
        _nextRefresh = 0d;
    }

    private void FindProps(Vector3 center)
    {
        _nearby.Clear();
        foreach (var entity in NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup.Values)
        {
            if (!OwnsProp(entity)
                || entity.GetExtender<NetworkProp>() is not { IsCulled: false, MarrowEntity: { } marrow }
                || marrow == null
                || marrow.IsDestroyed
                || marrow.IsDespawned
                || marrow.Bodies is not { Length: 1 } bodies
                || bodies[0] == null)
            {
                continue;
            }

            var body = bodies[0]._rigidbody;
            if (!BodyInRange(body, center)
                || marrow.GetComponentInChildren<Seat>(true) != null
                || body.GetComponent<Joint>() != null)
            {
                continue;
            }

            var grips = marrow.GetComponentsInChildren<Grip>(true);
            // The candidate is built first so FindProps and later frames share one grip-and-range
            // check.
            if (grips.Length > 0 && new Prop(entity, body, grips) is { } candidate && CanMove(candidate, center))
            {
                _nearby.Add(candidate);
                // Scanning stops at 20 entries, and any remaining entities wait for the next
                // refresh.
                if (_nearby.Count == MaximumBodies)
                {
                    return;
                }
            }
        }
    }

    private static bool OwnsProp(NetworkEntity entity) =>
        entity.Source == EntitySource.Script && entity.IsRegistered && !entity.IsDestroyed
        && !entity.IsOwnerLocked && entity.IsOwner;

    private static bool BodyInRange(Rigidbody? body, Vector3 center) =>
        body != null && !body.isKinematic && body.mass <= 150f
        && (body.worldCenterOfMass - center).sqrMagnitude <= Radius * Radius;

    private static bool CanMove(Prop prop, Vector3 center)
    {
        if (!OwnsProp(prop.Entity) || !BodyInRange(prop.Body, center))
        {
            return false;
        }

        // Null grips count as free, so only a grip with at least one attached hand blocks
        // movement.
        return prop.Grips.All(grip => grip == null || grip.attachedHands is not { Count: > 0 });
    }

    internal static Vector3 PullAcceleration(Vector3 inward, Vector3 velocity)
    {
        // The swirl is perpendicular to both up and inward and reaches its 12 cap at 0.67 units.
        // Example: inward (3,0,0) at rest gives a spring of 60, a swirl of (0,0,-12) and a lift of
        // 9.81, for a total of about 62, under the 68 cap.
        var swirl = Vector3.Cross(Vector3.up, inward).normalized
            * Mathf.Min(inward.magnitude * 18f, 12f);
        return Vector3.ClampMagnitude(Vector3.ClampMagnitude(inward * 20f, 62f)
            + swirl - velocity * 4.4f + Vector3.up * 9.81f, 68f);
    }

    internal static Vector3 LaunchVelocity(Vector3 center, Vector3 position, Vector3 direction) =>
        direction * 15f + Vector3.up * 3.5f + Vector3.ClampMagnitude(position - center, 2.5f) * 1.7f;

    private sealed record Prop(NetworkEntity Entity, Rigidbody Body, Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase<Grip> Grips);
}
