// Stand-in for MelonLoader, the mod loader: what a mod sees of it. The loading itself is done by
// the game stand-in in example/.
namespace MelonLoader
{
    public abstract class MelonTypeBase<T> where T : MelonTypeBase<T>
    {
        public MelonInfoAttribute Info;
        public MelonAssembly MelonAssembly;

        /// <summary>The melons the loader has loaded, in the order it loaded them.</summary>
        public static readonly List<T> RegisteredMelons = new();
    }

    public abstract class MelonMod : MelonTypeBase<MelonMod>
    {
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
    }

    public class MelonAssembly
    {
        public string Location;
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;
        public readonly string Name, Version, Author;

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine("Warning: " + text);
        public static void Error(string text) => Console.WriteLine("Error: " + text);
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>The UserData folder of the game folder, which is the current directory.</summary>
        public static string UserDataDirectory => Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
