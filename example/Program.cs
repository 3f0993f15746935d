// The host's part: a level with the local and one remote player, the right hand and a few owned
// props, one out of reach; B held for the seconds given (default 1), then let go for one second.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Il2CppSLZ.Marrow;
using LabFusion.Data;
using LabFusion.Entities;
using LabFusion.Player;
using LabFusion.Scene;
using LabFusion.SDK.Metadata;
using MelonLoader;
using UnityEngine;
using VortexCannon;
using Object = UnityEngine.Object;

// Host.Start lists player 0, whose metadata is LocalPlayer.Metadata, and player 1, and puts the
// hand at (0, 1.2, 0) facing +z, so a cast's center falls at (0, 1.2, 2).
var (remote, hand) = Host.Start();
if (args.Length > 1)
{
    // The second argument is stored unchecked; the mod draws it only if it decodes and names
    // Example.Level.
    remote.Metadata.TrySetMetadata(VortexCannonMod.MetadataKey, args[1]);
}

// Prop 3 lies 10 m from the cast center, past the 5.6 m at which PropFieldTests sees a prop
// skipped; props 1 and 2 lie about 0.7 m and 2 m away.
var props = new[]
{
    Host.AddProp(1, new Vector3(0.5f, 1f, 2.5f)), Host.AddProp(2, new Vector3(-1.5f, 2f, 3f)),
    Host.AddProp(3, new Vector3(0f, 1f, 12f)),
};
var mod = Host.Load();
hand.Controller.BButton = true;
// The invariant culture makes "1.5" parse the same under any locale.
Run(args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 1d, "after the charge");
hand.Controller.BButton = false;
// One second exceeds the 0.7 s release, so the rings are hidden by this stage's print.
Run(1d, "after the launch");
mod.OnDeinitializeMelon();
Console.WriteLine($"OnDeinitializeMelon: {Object.FindObjectsOfType<AudioSource>().Length} effects left");

void Run(double seconds, string stage)
{
    // fixedDeltaTime is the float 0.02, slightly under 0.02 as a double, so fifty steps sum just
    // under 1 s; the 1e-6 slack stops a 51st frame.
    for (var end = Time.timeAsDouble + seconds - 1e-6; Time.timeAsDouble < end;)
    {
        Host.Frame(mod);
    }

    LocalPlayer.Metadata.TryGetMetadata(VortexCannonMod.MetadataKey, out var value);
    Console.WriteLine($"{stage}: published {value}");
    Console.WriteLine($"  prop velocities {string.Join(", ", props.Select(prop => prop.velocity))}");

    foreach (var source in Object.FindObjectsOfType<AudioSource>())
    {
        // The stub's FindObjectsOfType also returns inactive objects, so hidden effects are
        // listed, and includeInactive reaches their rings.
        Console.WriteLine($"  effect at {source.transform.position}: active {source.gameObject.activeSelf}, ring point "
            + $"{source.GetComponentInChildren<LineRenderer>(true)!.GetPosition(0)}, {source.clip?.name}, "
            + $"pitch {source.pitch:F2}, playing {source.isPlaying}");
    }
}

public static class Host
{
    public static (PlayerId Remote, Hand Hand) Start()
    {
        // The effects find this shader by name and draw nothing without it.
        _ = new Shader("Sprites/Default");
        FusionSceneManager.Barcode = "Example.Level";
        LocalPlayer.Metadata = new NetworkMetadata();
        var remote = new PlayerId(1, new NetworkMetadata());
        PlayerIdManager.PlayerIds.Clear();
        PlayerIdManager.PlayerIds.AddRange(new[] { new PlayerId(0, LocalPlayer.Metadata), remote });
        NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup.Clear();
        var hand = new GameObject("Right hand").AddComponent<Hand>();
        hand.transform.position = new Vector3(0f, 1.2f, 0f);
        RigData.Refs.RightHand = hand;
        return (remote, hand);
    }

    public static Rigidbody AddProp(ushort id, Vector3 centerOfMass)
    {
        var marrow = new GameObject("Prop").AddComponent<MarrowEntity>();
        var body = marrow.gameObject.AddComponent<MarrowBody>();
        body._rigidbody = marrow.gameObject.AddComponent<Rigidbody>();
        // The stub ties no position to the transform, so a prop is placed by its center of mass.
        body._rigidbody.worldCenterOfMass = centerOfMass;
        marrow.gameObject.AddComponent<Grip>();
        marrow.Bodies = new(new[] { body });
        var entity = new NetworkEntity { IsRegistered = true, IsOwner = true };
        _ = new NetworkProp(entity, marrow);
        NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup[id] = entity;
        return body._rigidbody;
    }

    // As the loader does, the class to create is the one that the assembly's MelonInfo names.
    public static MelonMod Load()
    {
        var mod = (MelonMod)Activator.CreateInstance(
            typeof(VortexCannonMod).Assembly.GetCustomAttribute<MelonInfoAttribute>()!.SystemType)!;
        mod.OnInitializeMelon();
        return mod;
    }

    // One frame and one physics step.
    public static void Frame(MelonMod mod)
    {
        // Time advances first, and OnUpdate runs before OnFixedUpdate, so a cast published this
        // frame is pulled in the same frame.
        Time.timeAsDouble += Time.fixedDeltaTime;
        mod.OnUpdate();
        mod.OnFixedUpdate();
    }
}
