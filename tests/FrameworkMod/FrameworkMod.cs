[assembly: MelonLoader.MelonInfo(typeof(FrameworkMod.Mod), "Test Framework", "2.0", "Tester")]

namespace FrameworkMod
{
    /// <summary>
    /// An empty mod; the attribute supplies the name, version and author the page shows.
    /// </summary>
    public class Mod : MelonLoader.MelonMod { }
}
