// Stand-in for the MelonLoader mod loader, which no registry serves: what the mod and its host call.
using System;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }

        public virtual void OnUpdate() { }

        public virtual void OnDeinitializeMelon() { }
    }

    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author) => Type = type;

        public Type Type { get; }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
    }
}
