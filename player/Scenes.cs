// The scene registry: each scene the code names is one method marked [Scene(...)] that creates the objects
// its scripts need and sets their inspector fields, as the scene file would. [Persistent] methods create the
// objects of the first scene that live on (DontDestroyOnLoad).
using System;

namespace GamePlayer
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SceneAttribute : Attribute
    {
        public readonly string[] Names;
        public SceneAttribute(params string[] names) { Names = names; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PersistentAttribute : Attribute
    {
        public readonly int Order;
        public PersistentAttribute(int order) { Order = order; }
    }

    // A typed command beyond the engine's own (e.g. `location`), handled by the method marked with it.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public readonly string Name;
        public CommandAttribute(string name) { Name = name; }
    }
}
