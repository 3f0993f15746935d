// Stand-in for the game's Unity engine as seen through Il2CppInterop: plain state with no physics,
// rendering or sound output, so that the mod's code runs and a caller can read what it did.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 right => new(1f, 0f, 0f);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    // As in the engine, a length under 1e-5 normalizes to zero.
    public Vector3 normalized => magnitude > 1e-5f ? new(x / magnitude, y / magnitude, z / magnitude) : default;

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 ClampMagnitude(Vector3 v, float max) => v.sqrMagnitude > max * max ? v.normalized * max : v;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Abs(float f) => MathF.Abs(f);
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Exp(float f) => MathF.Exp(f);
    public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
}

#pragma warning disable CS0660, CS0661 // equality is the engine's: a destroyed object equals null
public class Object
{
    private static readonly List<Object> All = new();
    private bool _destroyed;
    public string name = "";

    public Object() => All.Add(this);

    internal virtual bool Alive => !_destroyed;

    /// <summary>
    /// Marks the object destroyed at once, where Unity destroys at the end of the frame, so here it
    /// drops out of FindObjectsOfType and equals null immediately.
    /// </summary>
    public static void Destroy(Object obj) => obj._destroyed = true;

    // Inactive objects are found too.
    public static T[] FindObjectsOfType<T>() where T : Object => All.OfType<T>().Where(found => found.Alive).ToArray();

    public static bool operator ==(Object? a, Object? b) => a?.Alive == true ? ReferenceEquals(a, b) : b?.Alive != true;
    public static bool operator !=(Object? a, Object? b) => !(a == b);
}
#pragma warning restore CS0660, CS0661

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    // A child of a destroyed object is destroyed with it.
    internal override bool Alive => base.Alive && transform.parent?.gameObject.Alive != false;

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        Components.Add(component);
        return component;
    }

    internal IEnumerable<GameObject> Tree() =>
        transform.Children.SelectMany(child => child.gameObject.Tree()).Prepend(this);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    internal override bool Alive => base.Alive && gameObject.Alive;

    public T? GetComponent<T>() => gameObject.Components.OfType<T>().FirstOrDefault();

    public T? GetComponentInChildren<T>(bool includeInactive) =>
        GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) => new(gameObject.Tree()
        .Where(found => includeInactive || found.activeSelf)
        .SelectMany(found => found.Components.OfType<T>()).ToArray());
}

public sealed class Transform
{
    internal readonly List<Transform> Children = new();

    internal Transform(GameObject gameObject) => this.gameObject = gameObject;

    public GameObject gameObject { get; }
    public Transform? parent { get; private set; }
    public Vector3 position;
    /// <summary>
    /// A plain field here; Unity's forward follows the rotation.
    /// </summary>
    public Vector3 forward = new(0f, 0f, 1f);

    /// <summary>
    /// Ignores worldPositionStays and never leaves an old parent's list, where Unity recomputes the
    /// local transform and moves the child.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays) => (this.parent = parent).Children.Add(this);
}

// The host makes a shader by name; until then Find answers null.
public sealed class Shader : Object
{
    private static readonly Dictionary<string, Shader> Made = new();

    public Shader(string name) => Made[name] = this;

    public static Shader? Find(string name) => Made.GetValueOrDefault(name);
}

public sealed class Material : Object
{
    public Material(Shader shader)
    {
    }
}

public sealed class LineRenderer : Component
{
    private Vector3[] _positions = Array.Empty<Vector3>();
    public Color startColor, endColor;
    public float startWidth, endWidth;
    public bool useWorldSpace = true;
    public Material? sharedMaterial;
    public int numCornerVertices;

    public int positionCount
    {
        get => _positions.Length;
        set => Array.Resize(ref _positions, value);
    }

    public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    public Vector3 GetPosition(int index) => _positions[index];
}

public sealed class AudioSource : Component
{
    public bool playOnAwake, loop;
    public float spatialBlend, dopplerLevel, minDistance, maxDistance, volume, pitch = 1f;
    public AudioClip? clip;

    public bool isPlaying { get; private set; }

    /// <summary>
    /// isPlaying stays true until Stop even for a clip that does not loop; Unity clears it when the
    /// clip ends.
    /// </summary>
    public void Play() => isPlaying = clip != null;
    public void Stop() => isPlaying = false;
}

public sealed class AudioClip : Object
{
    private float[] _data = Array.Empty<float>();

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, _data = new float[lengthSamples * channels] };

    public bool SetData(Il2CppStructArray<float> data, int offsetSamples)
    {
        data.ToArray().CopyTo(_data, offsetSamples);
        return true;
    }
}

public sealed class Rigidbody : Component
{
    public float mass = 1f;
    public bool isKinematic;
    public Vector3 velocity, worldCenterOfMass;

    /// <summary>
    /// Changes velocity at once; Unity applies added forces on the next physics step.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode) =>
        velocity += mode == ForceMode.VelocityChange ? force : force * Time.fixedDeltaTime;
}

public enum ForceMode { Acceleration, VelocityChange }

public class Joint : Component
{
}

public static class Time
{
    public static double timeAsDouble;
    public static float fixedDeltaTime = 0.02f;
}
