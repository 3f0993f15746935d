/*
 * Serializes a cast as nine pipe-separated fields (id, P or F flag, center xyz, direction xyz,
 * level) with invariant culture, and parses them back under strict checks. VortexEffects, in the
 * same file, lazily builds a root object holding three line-renderer ribbons and a VortexAudio.
 * Each draw call then shapes the ribbons either into a tightening spiral during charge or into
 * rings that expand and fly along the direction on release. Hide deactivates the root and stops
 * the sound, and Dispose destroys what was created.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace VortexCannon;

/// <summary>Versioned marker message shared by the projectile and spherical-field modes.</summary>
internal readonly record struct VortexCast(
    Guid Id, bool Fired, Vector3 Center, Vector3 Direction, string Level)
{
    /// <summary>
    /// The R format writes floats that parse back to the same value, and the level is written last
    /// without escaping.
    /// </summary>
    public string Encode() => FormattableString.Invariant(
        $"{Id:N}|{(Fired ? "F" : "P")}|{Center.x:R}|{Center.y:R}|{Center.z:R}|{Direction.x:R}|{Direction.y:R}|{Direction.z:R}|{Level}");

    public static bool TryDecode(string? value, out VortexCast cast)
    {
        cast = default;
        // Overlong input is rejected before any splitting work.
        if (string.IsNullOrEmpty(value) || value.Length > 512)
        {
            return false;
        }

        // A limit of 9 keeps any further pipes inside the level field.
        var parts = value.Split('|', 9);
        // The id must be 32 hex digits and not empty, the center must lie within 100000 units, and
        // the direction must have a length of roughly 0.95 to 1.05.
        if (parts.Length != 9
            || !Guid.TryParseExact(parts[0], "N", out var id) || id == Guid.Empty
            || parts[1] is not ("P" or "F") || string.IsNullOrWhiteSpace(parts[8])
            || !ReadVector(parts, 2, out var center) || !ReadVector(parts, 5, out var direction)
            || center.sqrMagnitude > 1e10f || direction.sqrMagnitude is < 0.9f or > 1.1f)
        {
            return false;
        }

        cast = new VortexCast(id, parts[1] == "F", center, direction, parts[8]);
        return true;
    }

    private static bool ReadVector(string[] parts, int first, out Vector3 vector)
    {
        vector = default;
        if (!ReadFloat(parts[first], out var x) || !ReadFloat(parts[first + 1], out var y)
            || !ReadFloat(parts[first + 2], out var z))
        {
            return false;
        }

        vector = new Vector3(x, y, z);
        return true;
    }

    private static bool ReadFloat(string text, out float value) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && float.IsFinite(value);
}

/// <summary>Owns disposable rendered rings and their sound; missing shader support disables the effect.</summary>
internal sealed class VortexEffects : IDisposable
{
    private static readonly Color Violet = new(0.43f, 0.23f, 1f);
    private static readonly Color Cyan = new(0.1f, 0.95f, 1f);
    /// <summary>
    /// Each ribbon holds this many points, set through positionCount.
    /// </summary>
    private const int Samples = 34;
    private GameObject? _root;
    private Material? _material;
    private LineRenderer[]? _rings;
    private VortexAudio? _audio;
    /// <summary>
    /// Once set, EnsureRings stops retrying the shader lookup and every draw becomes a no-op.
    /// </summary>
    private bool _shaderMissing;

    public void DrawCharge(Vector3 center, float age)
    {
        if (!EnsureRings())
        {
            return;
        }

        // The ribbons use local positions, so moving the root moves all three.
        _root!.transform.position = center;
        _root.SetActive(true);
        _audio!.Charge(age);
        for (var ring = 0; ring < _rings!.Length; ring++)
        {
            var line = _rings[ring];
            // The outer, wide end of the spiral starts fully transparent and fades into the
            // colored inner end.
            line.startColor = new Color(0.32f, 0.24f, 0.9f, 0f);
            line.endColor = ring == 1 ? Violet : Cyan;
            line.startWidth = 0.022f;
            line.endWidth = 0.095f;
            for (var point = 0; point < Samples; point++)
            {
                var fraction = (float)point / (Samples - 1);
                // The spiral shrinks from 1.62 to 0.08 along its length, and the whole shape grows
                // from 35% at age 0 to full size at an age of about 0.27.
                var radius = Mathf.Lerp(1.62f, 0.08f, fraction) * Mathf.Min(1f, 0.35f + age * 2.4f);
                // Each ribbon spans about 1.15 turns and spins at 5.7 plus 0.35 per ring index,
                // and the three ribbons are spaced a third of a turn apart.
                var angle = fraction * 7.2f - age * (5.7f + ring * 0.35f) + ring * 2.0944f;
                // Heights span -0.825 to 0.825, and ring 1 is inverted so it climbs the opposite
                // way.
                var height = (fraction - 0.5f) * (ring == 1 ? -1.65f : 1.65f);
                line.SetPosition(point, new Vector3(Mathf.Cos(angle) * radius, height,
                    Mathf.Sin(angle) * radius));
            }
        }
    }

    public void DrawRelease(Vector3 center, Vector3 direction, float age)
    {
        if (!EnsureRings())
        {
            return;
        }

        _root!.transform.position = center;
        _root.SetActive(true);
        _audio!.Release();
        // Crossing with right when the direction is near vertical avoids a near-zero cross
        // product.
        var basis = Vector3.Cross(direction, Mathf.Abs(direction.y) > 0.9f ? Vector3.right : Vector3.up).normalized;
        var up = Vector3.Cross(direction, basis);
        // Everything fades linearly to nothing at an age of 0.7.
        var fade = Mathf.Clamp01(1f - age / 0.7f);
        for (var ring = 0; ring < _rings!.Length; ring++)
        {
            var line = _rings[ring];
            var color = ring == 1 ? Violet : Cyan;
            // Alpha scales to 1, 0.83 and 0.66 for rings 0, 1 and 2.
            color.a = fade * (1f - ring * 0.17f);
            line.startColor = color;
            line.endColor = color;
            line.startWidth = 0.12f * fade;
            line.endWidth = line.startWidth;
            // At age 0.5, ring 0 has a radius of 3.96 and has flown 4.75 units, while ring 2 grows
            // and travels more slowly.
            var radius = 0.26f + age * (7.4f - ring * 1.4f);
            var flight = direction * (age * (9.5f - ring * 2.3f));
            for (var point = 0; point < Samples; point++)
            {
                // The last point lands at a full turn, which closes the circle onto the first
                // point.
                var angle = point / (float)(Samples - 1) * Mathf.PI * 2f;
                line.SetPosition(point, flight + (basis * Mathf.Cos(angle) + up * Mathf.Sin(angle)) * radius);
            }
        }
    }

    private bool EnsureRings()
    {
        if (_root != null)
        {
            return true;
        }
        if (_shaderMissing)
        {
            return false;
        }

        // Clears any audio left from an earlier root before a new root is built.
        _audio?.Dispose();
        _audio = null;
        // The material survives root rebuilds and is created only once.
        if (_material == null)
        {
            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                _shaderMissing = true;
                return false;
            }
            _material = new Material(shader);
        }

        _root = new GameObject("Vortex Cannon effect");
        _audio = new VortexAudio(_root);
        _rings = new LineRenderer[3];
        for (var ring = 0; ring < _rings.Length; ring++)
        {
            var child = new GameObject("Vortex ribbon");
            child.transform.SetParent(_root.transform, false);
            var line = child.AddComponent<LineRenderer>();
            line.useWorldSpace = false;
            line.sharedMaterial = _material;
            line.positionCount = Samples;
            line.numCornerVertices = 2;
            _rings[ring] = line;
        }
        return true;
    }

    public void Hide()
    {
        // Resetting the audio phase lets the next draw restart its sound.
        _audio?.Reset();
        if (_root != null)
        {
            _root.SetActive(false);
        }
    }

    public void Dispose()
    {
        _audio?.Dispose();
        if (_root != null)
        {
            UnityEngine.Object.Destroy(_root);
        }
        if (_material != null)
        {
            UnityEngine.Object.Destroy(_material);
        }
    }
}
