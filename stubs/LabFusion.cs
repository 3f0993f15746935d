// Stand-in for the multiplayer mod: its entities, players, metadata, local rig and level, in memory.
using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Marrow;
using LabFusion.SDK.Metadata;

namespace LabFusion.Entities
{
    public static class NetworkEntityManager
    {
        public static EntityIdManager IDManager { get; } = new();
    }

    public sealed class EntityIdManager
    {
        public EntityRegistry RegisteredEntities { get; } = new();
    }

    public sealed class EntityRegistry
    {
        public Dictionary<ushort, NetworkEntity> IDEntityLookup { get; } = new();
    }

    public enum EntitySource { Script }

    public sealed class NetworkEntity
    {
        internal readonly List<object> Extenders = new();
        public EntitySource Source;
        public bool IsRegistered, IsDestroyed, IsOwnerLocked, IsOwner;

        public T? GetExtender<T>() where T : class => Extenders.OfType<T>().FirstOrDefault();
    }

    public sealed class NetworkProp
    {
        public bool IsCulled;

        public NetworkProp(NetworkEntity entity, MarrowEntity marrowEntity)
        {
            MarrowEntity = marrowEntity;
            entity.Extenders.Add(this);
        }

        public MarrowEntity MarrowEntity { get; }
    }
}

namespace LabFusion.SDK.Metadata
{
    public sealed class NetworkMetadata
    {
        private readonly Dictionary<string, string> _values = new();

        public bool TrySetMetadata(string key, string value)
        {
            // Stores the value at once and always returns true; in Fusion, metadata reaches other
            // players through the server.
            _values[key] = value;
            return true;
        }

        public bool TryGetMetadata(string key, out string? value) => _values.TryGetValue(key, out value);
    }
}

namespace LabFusion.Player
{
    public sealed record PlayerId(byte SmallId, NetworkMetadata Metadata);

    public static class PlayerIdManager
    {
        public static List<PlayerId> PlayerIds { get; } = new();
    }

    /// <summary>
    /// The server copies what the local player sets to its PlayerId; here the host hands that
    /// PlayerId this same object.
    /// </summary>
    public static class LocalPlayer
    {
        public static NetworkMetadata Metadata = new();
    }
}

namespace LabFusion.Data
{
    public static class RigData
    {
        public static RigReferences Refs = new();
    }

    public sealed class RigReferences
    {
        public Hand? RightHand;
    }
}

namespace LabFusion.Scene
{
    public static class FusionSceneManager
    {
        public static string Barcode = "";
    }
}
