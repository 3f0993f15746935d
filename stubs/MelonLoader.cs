// Stand-in for the MelonLoader mod loader: the base class that it drives and the attributes that it reads.
using System;

namespace MelonLoader;

public abstract class MelonMod
{
    public virtual void OnInitializeMelon() { }

    public virtual void OnUpdate() { }

    public virtual void OnFixedUpdate() { }

    public virtual void OnDeinitializeMelon() { }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public MelonInfoAttribute(Type type, string name, string version, string author) => SystemType = type;

    /// <summary>The mod class that the loader creates.</summary>
    public Type SystemType { get; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonGameAttribute : Attribute
{
    public MelonGameAttribute(string developer, string name)
    {
    }
}
