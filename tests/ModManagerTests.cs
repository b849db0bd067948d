using System.Diagnostics;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the game stand-in in a new game folder whose Mods/ holds the built manager, and reads what
/// it prints and what it leaves in Mods/.
/// </summary>
public class ModManagerTests : IDisposable
{
    /// <summary>
    /// These are the record ToString of the stub Color, the form in which Print writes a label's
    /// colour.
    /// </summary>
    const string White = "Color { r = 1, g = 1, b = 1, a = 1 }";
    const string Cyan = "Color { r = 0, g = 1, b = 1, a = 1 }";
    const string ModList = "MainMenu/ModManager/Background/Viewport/Content/";
    const string Buttons = "MainMenu/ModManager/ModButtonContainer/";

    /// <summary>
    /// xUnit creates a fresh instance for every test, so each test gets its own folder, which
    /// Dispose deletes with everything in it.
    /// </summary>
    readonly string game = Directory.CreateTempSubdirectory().FullName;

    string Mods => Path.Combine(game, "Mods");

    public ModManagerTests()
    {
        Directory.CreateDirectory(Mods);
        Copy("ModManager.dll");
    }

    public void Dispose() => Directory.Delete(game, true);

    void Copy(string file, string name = null) =>
        File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(Mods, name ?? file));

    /// <summary>
    /// Sorted by ordinal order, so Assert.Equal can compare against a fixed sequence whatever order
    /// the directory listing gives.
    /// </summary>
    IEnumerable<string> ModFiles() => Directory.GetFiles(Mods).Select(Path.GetFileName).Order();

    (string Output, int ExitCode) Run(params string[] clicks)
    {
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Example"), clicks)
        {
            WorkingDirectory = game,
            RedirectStandardOutput = true,
        };
        // Putting the test output folder first on the ':'-separated PATH means a program the child
        // starts by name, such as explorer, is looked up there before anywhere else.
        start.Environment["PATH"] = AppContext.BaseDirectory + ":" + start.Environment["PATH"];
        using Process process = Process.Start(start);
        // Reading all output before waiting keeps the child from blocking on a full pipe, which
        // would leave WaitForExit stuck.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, process.ExitCode);
    }

    [Fact]
    public void MenuGetsModManagerButtonAndPage()
    {
        string menu = Run().Output;

        Assert.Contains($"""
                  Credits active
                    TextContainer active
                      Text active "Credits" {White}
                  ModManager active
                    TextContainer active
                      Text active "Mod Manager" {White}
            """, menu);
        Assert.Contains("""
              ModManager active
                Background active
                  Viewport active
                    Content active
            """, menu);
        Assert.Contains("""
                ModButtonContainer active
                  WarningLabel active "Restart the game to apply changes"
            """, menu);
        Assert.Contains("      OpenModsFolderButton active\n", menu);
        Assert.Contains("      RestartGameButton active\n", menu);

        // A menu without the Credits button gets nothing, and its Credits screen stays switched off.
        var mainMenu = new GameObject("MainMenu");
        var credits = new GameObject("Credits");
        credits.transform.SetParent(mainMenu.transform);
        credits.SetActive(false);
        // This runs the manager inside the test process against the stub engine, on a menu that
        // has no Home/Bank/Credits button to copy.
        new VeldaNex.ModManager.Core().OnSceneWasLoaded(1, "Menu");
        Assert.False(credits.activeSelf);
        Assert.Equal(1, mainMenu.transform.childCount);
    }

    [Fact]
    public void ButtonOpensPageAndNotCredits()
    {
        string menu = Run("MainMenu/Home/Bank/ModManager").Output;

        // Two spaces of indent mean a direct child of MainMenu: the new page is open and the
        // Credits screen was not opened by the copied button.
        Assert.Contains("\n  ModManager active open\n", menu);
        Assert.Contains("\n  Credits inactive\n", menu);
    }

    [Fact]
    public void PageListsLoadedAndDisabledMods()
    {
        Copy("FrameworkMod.dll");
        File.WriteAllText(Path.Combine(Mods, "X.dll.disabled"), "");

        string menu = Run().Output;

        // The manager lists itself too, with no toggle, which is why only two ModToggle lines
        // appear below.
        Assert.Contains($"Mod_VeldaNex's Mod Manager active \"VeldaNex's Mod Manager  V1.0.0\\n<color=#A9A9A9>Author: VeldaNex</color>\" {White}\n", menu);
        Assert.Contains($"Mod_Test Framework active \"Test Framework  V2.0\\n<color=#A9A9A9>Author: Tester</color>\" {Cyan}\n            ModToggle active on\n", menu);
        // A disabled file that is not loaded has only its file name to show, so the version is "?"
        // and the author is "Unknown".
        Assert.Contains($"Mod_X active \"X  V?\\n<color=#A9A9A9>Author: Unknown</color>\" {White}\n            ModToggle active off\n", menu);
        Assert.Equal(2, Regex.Count(menu, "ModToggle"));
    }

    [Fact]
    public void SwitchRenamesModFile()
    {
        Copy("FrameworkMod.dll");
        File.WriteAllText(Path.Combine(Mods, "X.dll.disabled"), "");

        // Each click flips one toggle, and the manager renames that file by adding or removing
        // ".disabled".
        Run(ModList + "Mod_Test Framework/ModToggle", ModList + "Mod_X/ModToggle");

        Assert.Equal(["FrameworkMod.dll.disabled", "ModManager.dll", "X.dll"], ModFiles());
    }

    [Fact]
    public void OpenModsFolderRunsExplorerOnModsFolder()
    {
        string output = Run(Buttons + "OpenModsFolderButton").Output;

        // The folder is built as UserData plus "..", and UserData lies under the working
        // directory, so the game folder appears in the path.
        Assert.Contains($"explorer: {game}/UserData/../Mods\n", output);
        Assert.Contains("\nModManager.dll\n", output);
    }

    [Fact]
    public void RestartGameStartsNewInstanceAndEndsOldOne()
    {
        (string output, int exitCode) = Run(Buttons + "RestartGameButton");

        // Only the new instance, started with no clicks, prints the menu; the old one is killed.
        Assert.Single(Regex.Matches(output, "^MainMenu active$", RegexOptions.Multiline));
        Assert.Contains("Mod_VeldaNex's Mod Manager active", output);
        // 137 is 128 plus signal 9, the status of a process ended by SIGKILL.
        Assert.Equal(137, exitCode);
    }

    [Fact]
    public void LoadedModWithDisabledCopyIsListedOnceAndSwitchingItOffFails()
    {
        Copy("FrameworkMod.dll");
        Copy("FrameworkMod.dll", "FrameworkMod.dll.disabled");

        string output = Run(ModList + "Mod_Test Framework/ModToggle").Output;

        Assert.DoesNotContain("Mod_FrameworkMod", output);
        // Switching off would rename onto the existing .disabled copy; that fails, is logged, and
        // leaves both files as they were.
        Assert.Contains("Error: Error modifying FrameworkMod.dll: ", output);
        Assert.Equal(["FrameworkMod.dll", "FrameworkMod.dll.disabled", "ModManager.dll"], ModFiles());
    }
}
