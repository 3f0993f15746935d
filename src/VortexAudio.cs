/*
 * Synthesizes two mono clips once, in the constructor, and plays them on a 3D AudioSource added to
 * the given object: a looping hum while charging and a one-shot burst on release. The phase field
 * stops repeated Charge calls from restarting the loop and repeated Release calls from
 * retriggering the burst. Reset returns the phase to None, so the next call starts playback again.
 * Dispose destroys both clips but leaves the AudioSource on the root.
 */
using System;
using UnityEngine;

namespace VortexCannon;

/// <summary>Procedural charge and discharge sounds for the projectile or spherical field.</summary>
internal sealed class VortexAudio : IDisposable
{
    /// <summary>
    /// At this rate the hum is 24000 samples long and the burst is 15360.
    /// </summary>
    private const int SampleRate = 24000;
    private readonly AudioSource _source;
    private readonly AudioClip _hum;
    private readonly AudioClip _burst;
    private Phase _phase;

    public VortexAudio(GameObject root)
    {
        _source = root.AddComponent<AudioSource>();
        _source.playOnAwake = false;
        _source.spatialBlend = 1f; // part of the cast, not a music bed in the listener's ears
        _source.dopplerLevel = 0f;
        _source.minDistance = 1.6f;
        _source.maxDistance = 35f;
        _source.volume = 0.68f;

        // low harmonic hum with a slow pulse
        _hum = MakeClip("Vortex charge", 1f, time =>
            (0.72f + 0.28f * Wave(5f * time)) * (0.24f * Wave(66f * time)
            + 0.13f * Wave(99f * time) + 0.08f * Wave(165f * time)));

        // fixed-seed, filtered, frequency-sweeping release
        var noise = new System.Random(73461);
        // The lambda captures this value and updates it on every sample, which forms a one-pole
        // low-pass over white noise, so MakeClip must call the sampler in index order.
        var filtered = 0f;
        _burst = MakeClip("Vortex discharge", 0.64f, time =>
        {
            filtered = 0.89f * filtered + 0.11f * ((float)noise.NextDouble() * 2f - 1f);
            // The instantaneous frequency starts near 170 Hz (49 plus 11×11) and decays toward 49
            // Hz.
            var phase = 49f * time + 11f * (1f - Mathf.Exp(-11f * time));
            // Volume ramps up over the first 1/190 s, then decays to about 1% by the end at 0.64
            // s.
            return Mathf.Min(time * 190f, 1f) * Mathf.Exp(-7f * time)
                 * (0.52f * Wave(phase) + 0.75f * filtered);
        });
    }

    public void Charge(float age)
    {
        if (_source == null) return;
        if (_phase != Phase.Charge)
        {
            _phase = Phase.Charge;
            _source.clip = _hum;
            _source.loop = true;
            _source.Play();
        }
        // Pitch rises 0.23 per unit of age from 0.82 and reaches its 1.52 cap at an age of about
        // 3.04.
        _source.pitch = Mathf.Min(1.52f, 0.82f + age * 0.23f);
    }

    public void Release()
    {
        if (_source == null || _phase == Phase.Release) return;
        _phase = Phase.Release;
        _source.Stop(); // reset time/pitch before playing the one-shot, never overlap
        _source.loop = false;
        _source.pitch = 1f;
        _source.clip = _burst;
        _source.Play();
    }

    public void Reset()
    {
        _phase = Phase.None;
        if (_source != null) _source.Stop();
    }

    private static AudioClip MakeClip(string name, float duration, Func<float, float> sample)
    {
        // The sample count is truncated toward zero.
        var count = (int)(SampleRate * duration);
        var data = new float[count];
        for (var index = 0; index < count; index++)
        {
            data[index] = sample(index / (float)SampleRate);
        }

        var clip = AudioClip.Create(name, count, 1, SampleRate, false);
        clip.SetData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(data), 0);
        return clip;
    }

    /// <summary>
    /// One unit of cycles is one full sine period.
    /// </summary>
    private static float Wave(float cycles) => Mathf.Sin(cycles * 2f * Mathf.PI);

    public void Dispose()
    {
        Reset();
        UnityEngine.Object.Destroy(_hum);
        UnityEngine.Object.Destroy(_burst);
    }

    private enum Phase { None, Charge, Release }
}
