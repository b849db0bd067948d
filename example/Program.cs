// Game stand-in: does the host's part, run in the game folder. Like MelonLoader it loads the mods
// from Mods/; like the game it builds the main menu and loads the "Menu" scene. Then it clicks each
// object that an argument names by its path, and prints the menu as a player would see it.
using System.Reflection;
using Il2CppScheduleOne.UI.MainMenu;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

Directory.CreateDirectory("UserData");
foreach (string path in Directory.CreateDirectory("Mods").GetFiles("*.dll").Select(f => f.FullName))
{
    MelonInfoAttribute info = Assembly.LoadFrom(path).GetCustomAttribute<MelonInfoAttribute>();
    if (info == null)
        continue;
    var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
    mod.Info = info;
    mod.MelonAssembly = new MelonAssembly { Location = path };
    MelonTypeBase<MelonMod>.RegisteredMelons.Add(mod);
}

GameObject mainMenu = Create("MainMenu", null);
GameObject credits = Create("Credits", mainMenu, typeof(MainMenuScreen));
credits.SetActive(false);
Create("Viewport", Create("Background", credits), typeof(Image));
Create("Title", credits, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Credits";
GameObject creditsButton = Create("Credits", Create("Bank", Create("Home", mainMenu)), typeof(Button));
Create("Text", Create("TextContainer", creditsButton), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Credits";
creditsButton.GetComponent<Button>().onClick.AddListener((Action)(() => credits.GetComponent<MainMenuScreen>().Open(true)));

foreach (MelonMod mod in MelonTypeBase<MelonMod>.RegisteredMelons)
    mod.OnSceneWasLoaded(1, "Menu");

foreach (string path in args)
{
    GameObject clicked = GameObject.Find(path);
    if (clicked == null)
        Console.WriteLine($"Nothing to click at {path}");
    else if (clicked.GetComponent<Toggle>() is Toggle toggle)
        toggle.isOn = !toggle.isOn;
    else
        clicked.GetComponent<Button>()?.onClick.Invoke();
}

Print(mainMenu.transform, "");

static GameObject Create(string name, GameObject parent, params Type[] components)
{
    var created = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
    created.transform.SetParent(parent?.transform);
    return created;
}

static void Print(Transform transform, string indent)
{
    GameObject shown = transform.gameObject;
    string line = indent + shown.name + (shown.activeSelf ? " active" : " inactive");
    if (shown.GetComponent<MainMenuScreen>()?.IsOpen == true)
        line += " open";
    if (shown.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI label)
        line += $" \"{label.text.Replace("\n", "\\n")}\" {label.color}";
    if (shown.GetComponent<Toggle>() is Toggle toggle)
        line += toggle.isOn ? " on" : " off";
    Console.WriteLine(line);
    for (int i = 0; i < transform.childCount; i++)
        Print(transform.GetChild(i), indent + "  ");
}
