/*
 * When the scene named "Menu" loads, clones the game's Credits screen and its home menu button to
 * build a Mod Manager page and a menu entry that opens it. The page lists every registered
 * MelonMod, plus any "*.disabled" files in the Mods folder, each with a toggle that renames the
 * mod's file between its path and that path plus ".disabled". The changes take effect only after a
 * restart, so the page also has buttons to open the Mods folder and to relaunch the game.
 * ModifyMenu sets referenceText before it calls CreateListLayout and CreateModButtons, so all new
 * text can copy the font of the cloned label.
 */
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.UI.MainMenu;
using Il2CppTMPro;
using MelonLoader;
using MelonLoader.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Button = UnityEngine.UI.Button;
using Color = UnityEngine.Color;
using Vector2 = UnityEngine.Vector2;

[assembly: MelonInfo(typeof(VeldaNex.ModManager.Core), "VeldaNex's Mod Manager", "1.0.0", "VeldaNex")]

namespace VeldaNex.ModManager
{
    /// <summary>
    /// Main mod class for the Mod Manager.
    /// Lets you enable and disable mods from an in-game UI.
    /// </summary>
    public class Core : MelonMod
    {
        /// <summary>
        /// The label of the cloned menu button, whose font and shared material are copied onto
        /// every text object created later; it stays null if ModifyMenu returns early, and each use
        /// checks for that.
        /// </summary>
        private TextMeshProUGUI referenceText;

        /// <summary>
        /// Called when a scene is loaded. Injects the Mod Manager UI into the main menu.
        /// </summary>
        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            // Only the scene named "Menu" triggers the injection; loads of any other scene do
            // nothing here.
            if (sceneName == "Menu")
            {
                ModifyMenu();
            }
        }

        /// <summary>
        /// Hooks the Credits screen and clones it to use as the Mod Manager page.
        /// </summary>
        private void ModifyMenu()
        {
            GameObject mainMenu = GameObject.Find("MainMenu");
            if (mainMenu == null)
            {
                MelonLogger.Warning("MainMenu object not found!");
                return;
            }

            // This is the clickable Credits entry in the home menu's bank, not the screen; the
            // screen is looked up next as a direct child of MainMenu.
            Transform originalBankCredits = GameObject.Find("MainMenu/Home/Bank/Credits")?.transform;

            Transform originalCredits = mainMenu.transform.Find("Credits");

            if (originalCredits == null)
            {
                MelonLogger.Warning("Credits screen not found!");
                return;
            }

            // Instantiate copies the active state, so the Credits screen is switched on before
            // cloning and off again right after, leaving the clone active and the original hidden.
            // The early return below also switches it off again.
            originalCredits.gameObject.SetActive(true);

            if (originalBankCredits == null)
            {
                originalCredits.gameObject.SetActive(false);
                MelonLogger.Warning("Credits object not found!");
                return;
            }

            GameObject modScreen = UnityEngine.Object.Instantiate(originalCredits.gameObject);
            originalCredits.gameObject.SetActive(false); // disables original credits screen
            modScreen.name = "ModManager";
            modScreen.transform.SetParent(mainMenu.transform, false);

            // The clone's first child is taken as the panel that will hold the mod list; every
            // other child is removed below.
            RectTransform background = modScreen.transform.GetChild(0).GetComponent<RectTransform>();

            if (background == null)
            {
                MelonLogger.Warning("Background not found on ModManager screen!");
                return;
            }

            // destroy redundant gameobjects
            for (int i = modScreen.transform.childCount - 1; i >= 0; i--)
            {
                if (i != 0)
                {
                    UnityEngine.Object.DestroyImmediate(modScreen.transform.GetChild(i).gameObject);
                }
            }

            GameObject button = UnityEngine.Object.Instantiate(originalBankCredits.gameObject);

            if (button == null)
            {
                MelonLogger.Warning("Failed to clone Credits button!");
                return;
            }

            button.name = "ModManager";
            // Parented next to the original Credits entry so it picks up the same menu layout and
            // styling.
            button.transform.SetParent(originalBankCredits.parent, false);

            // This sets a fixed world position, not an offset relative to the original button.
            button.transform.position = new Vector3(150, 185.1f, 0);

            Button buttonComponent = button.GetComponent<Button>();

            if (buttonComponent == null)
            {
                MelonLogger.Warning("Button component not found on cloned Credits!");
                return;
            }

            // Instantiate copies the Credits button's click listeners, so a new empty event
            // replaces them before the Mod Manager action is attached.
            buttonComponent.onClick = new Button.ButtonClickedEvent();
            // DelegateSupport converts the managed Action into an IL2CPP UnityAction. The lambda
            // captures modScreen and opens it through the MainMenuScreen component it copied from
            // Credits.
            buttonComponent.onClick.AddListener(DelegateSupport.ConvertDelegate<UnityEngine.Events.UnityAction>(new Action(() =>
            {
                MainMenuScreen mainMenuScreen = modScreen.GetComponent<MainMenuScreen>();
                if (mainMenuScreen != null)
                {
                    mainMenuScreen.Open(true);
                }
                else
                {
                    MelonLogger.Warning("MainMenuScreen component not found on ModManager!");
                }
            })));

            Transform textContainer = button.transform.GetChild(0);
            if (textContainer == null)
            {
                MelonLogger.Warning("Text Container not found in cloned Credits!");
                return;
            }

            // The visible label sits on the first child of the text container.
            var text = textContainer.GetChild(0)?.GetComponent<TextMeshProUGUI>();

            if (text == null)
            {
                MelonLogger.Warning("Menu Label Text not found in TextContainer!");
                return;
            }

            text.text = "Mod Manager";

            // Must be stored before the two calls below, which copy its font onto the text they
            // create.
            referenceText = text;

            // The list layout is built first and fills the panel's viewport; the action buttons
            // are added afterwards.
            CreateListLayout(background);
            CreateModButtons(background);
        }

        /// <summary>
        /// Adds buttons for opening the mods folder and restarting the game.
        /// </summary>
        private void CreateModButtons(Transform parent)
        {
            // A container anchored to the bottom centre of the panel holds the warning label and
            // the two action buttons.
            GameObject buttonContainer = new GameObject("ModButtonContainer", Il2CppType.Of<RectTransform>());
            buttonContainer.transform.SetParent(parent, false);

            RectTransform containerRect = buttonContainer.GetComponent<RectTransform>();
            containerRect.anchorMin = new Vector2(0.5f, 0f);
            containerRect.anchorMax = new Vector2(0.5f, 0f);
            containerRect.pivot = new Vector2(0.5f, 0f);
            // A negative offset places the container 100 units below the panel's bottom edge.
            containerRect.anchoredPosition = new Vector2(0f, -100f);
            containerRect.sizeDelta = new Vector2(520f, 60f);

            // The label is created without a font and only gets the menu font when referenceText
            // is set.
            GameObject warningTextObj = new GameObject("WarningLabel", Il2CppType.Of<RectTransform>(), Il2CppType.Of<TextMeshProUGUI>());
            TextMeshProUGUI warningText = warningTextObj.GetComponent<TextMeshProUGUI>();
            RectTransform warningRect = warningTextObj.GetComponent<RectTransform>();
            warningRect.sizeDelta = new Vector2(600f, 50f);

            if (referenceText != null)
            {
                warningText.font = referenceText.font;
                warningText.fontSharedMaterial = referenceText.fontSharedMaterial;
            }

            warningText.text = "Restart the game to apply changes";
            warningText.fontSize = 20;
            warningText.alignment = TextAlignmentOptions.Top;
            warningText.enableWordWrapping = false;

            warningTextObj.transform.SetParent(containerRect, false);
            // Moves the label 40 units below the container's pivot, under the buttons.
            warningTextObj.transform.localPosition = new Vector2(0, -40f); 


            // The double cast turns the method group into an Action and then into an IL2CPP
            // UnityAction. With a width of 250 each, offsets of -130 and 130 span -255 to -5 and 5
            // to 255, leaving a 10-unit gap inside the 520-wide container.
            CreateButton(buttonContainer.transform, "Open Mods Folder", -130f, (UnityEngine.Events.UnityAction)(Action)OpenModsFolder);
            CreateButton(buttonContainer.transform, "Restart Game", 130f, (UnityEngine.Events.UnityAction)(Action)RestartGame);

            // SetParent without a second argument keeps the world position, so the container stays
            // where it is on screen but moves out of the panel and up to the panel's parent.
            buttonContainer.transform.SetParent(buttonContainer.transform.parent.parent);
        }

        /// <summary>
        /// Opens the Mods folder in the game directory using Windows Explorer.
        /// </summary>
        private void OpenModsFolder()
        {
            // Mods is resolved as a sibling of the MelonLoader UserData directory. It is created
            // if missing, so Explorer always gets an existing folder.
            string modsPath = Path.Combine(MelonEnvironment.UserDataDirectory, "..", "Mods");

            if (!Directory.Exists(modsPath))
                Directory.CreateDirectory(modsPath);

            // Launching explorer.exe ties this action to Windows.
            Process.Start("explorer.exe", modsPath);
        }

        /// <summary>
        /// Creates a reusable clickable button for the mod manager UI.
        /// </summary>
        private GameObject CreateButton(Transform parent, string text, float xOffset, UnityEngine.Events.UnityAction onClick)
        {
            // The object name drops the spaces from the label, so "Open Mods Folder" becomes
            // "OpenModsFolderButton".
            GameObject buttonObj = new GameObject(text.Replace(" ", "") + "Button", Il2CppType.Of<RectTransform>(), Il2CppType.Of<Button>(), Il2CppType.Of<Image>());
            buttonObj.transform.SetParent(parent, false);

            RectTransform rect = buttonObj.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // Anchored at the parent's centre, so xOffset is measured from the middle of the
            // container.
            rect.anchoredPosition = new Vector2(xOffset, 0);
            rect.sizeDelta = new Vector2(250f, 60f);

            Image bg = buttonObj.GetComponent<Image>();
            bg.color = new Color(0.2f, 0.2f, 0.2f, 1f); 
            // With maskable off, masks in the parent hierarchy do not clip the button;
            // RecalculateMasking applies the change.
            bg.maskable = false;
            bg.raycastTarget = true;
            bg.RecalculateMasking();

            GameObject textObj = new GameObject("ButtonText", Il2CppType.Of<RectTransform>(), Il2CppType.Of<TextMeshProUGUI>());
            textObj.transform.SetParent(buttonObj.transform, false);

            RectTransform textRect = textObj.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.pivot = new Vector2(0.5f, 0.5f);
            textRect.anchoredPosition = Vector2.zero;
            // Anchors spanning 0 to 1 with a zero sizeDelta stretch the label over the whole
            // button.
            textRect.sizeDelta = Vector2.zero;

            TextMeshProUGUI tmp = textObj.GetComponent<TextMeshProUGUI>();
            if (referenceText != null)
            {
                tmp.font = referenceText.font;
                tmp.fontSharedMaterial = referenceText.fontSharedMaterial;
            }

            tmp.text = text;
            tmp.maskable = false;
            tmp.fontSize = 24;
            tmp.color = Color.white;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.RecalculateMasking();

            var button = buttonObj.GetComponent<Button>();
            button.onClick.AddListener(onClick);
            button.interactable = true;

            // Forces the parent's layout to update now instead of waiting for the next layout
            // pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(parent.GetComponent<RectTransform>());

            return buttonObj;
        }

        /// <summary>
        /// Restarts the game by launching a new instance and closing the current one.
        /// </summary>
        private void RestartGame()
        {
            // The path of the running executable is used to start a fresh instance of the same
            // game.
            string exePath = Process.GetCurrentProcess().MainModule.FileName;

            var psi = new ProcessStartInfo(exePath)
            {
                UseShellExecute = true
            };
            var process = new Process { StartInfo = psi };
            // The new instance is started before this one shuts down. Kill follows
            // Application.Quit because Unity does not stop the process immediately on Quit.
            process.Start();

            Application.Quit();
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Sets up the list layout for the scrollable mod list.
        /// </summary>
        private void CreateListLayout(RectTransform background)
        {
            // Only the width changes, to 400; the panel keeps its copied height.
            Vector2 size = background.sizeDelta;
            size.x = 400f;
            background.sizeDelta = size;

            // The panel's first child serves as the scroll viewport; a ScrollRect is added only if
            // the clone lacks one.
            Transform viewport = background.transform.GetChild(0);
            GameObject viewportObj = viewport.gameObject;
            ScrollRect scrollRect = viewportObj.GetComponent<ScrollRect>();
            if (scrollRect == null)
            {
                scrollRect = viewportObj.AddComponent<ScrollRect>();
            }

            RectTransform viewportRect = viewportObj.GetComponent<RectTransform>();
            // Zero offsets with full anchors make the viewport fill the panel exactly.
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = Vector2.zero;
            viewportRect.offsetMax = Vector2.zero;

            Image viewportBg = viewportObj.GetComponent<Image>();
            if (viewportBg != null)
            {
                viewportBg.type = Image.Type.Sliced;
                viewportBg.preserveAspect = false;
            }

            // Scrolling is vertical only, and Clamped stops the content at its edges.
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 10f;

            scrollRect.viewport = viewportRect;

            // The content object gets a fully transparent Image, so it takes no visible space in
            // the list.
            GameObject content = new GameObject("Content", Il2CppType.Of<RectTransform>(), Il2CppType.Of<Button>(), Il2CppType.Of<Image>());
            var contentImage = content.GetComponent<Image>();
            contentImage.color = new Color(0, 0, 0, 0);

            content.transform.SetParent(viewportObj.transform, false);
            RectTransform contentRect = content.GetComponent<RectTransform>();
            // Stretched across the top edge with a top pivot, the content starts at zero height
            // and grows downward from the top of the viewport.
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = Vector2.one;
            contentRect.pivot = new Vector2(0.5f, 1f);
            contentRect.anchoredPosition = Vector2.zero;
            contentRect.sizeDelta = Vector2.zero;

            VerticalLayoutGroup layout = content.GetComponent<VerticalLayoutGroup>();
            if (layout == null)
            {
                layout = content.AddComponent<VerticalLayoutGroup>();
            }
            // With childControlHeight set, the group sizes each row from its preferred height and
            // lays rows out top to bottom. With padding 10 and spacing 10, three rows of height h
            // give a content height of 3h + 40.
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            layout.childControlHeight = true;
            layout.spacing = 10f;
            layout.padding = new RectOffset(10, 10, 10, 10);

            ContentSizeFitter fitter = content.GetComponent<ContentSizeFitter>();
            if (fitter == null)
            {
                fitter = content.AddComponent<ContentSizeFitter>();
            }
            // The fitter resizes the content to the layout group's preferred height; without it
            // the content would stay at zero height and nothing would scroll.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

            scrollRect.content = contentRect;

            PopulateModList(content.transform);
        }


        /// <summary>
        /// Populates the mod list with mods from the Mods folder.
        /// </summary>
        private void PopulateModList(Transform content)
        {
            // Resolved to a full path because Directory.GetFiles below builds its results from
            // this path and they are compared against full assembly locations.
            string modsPath = Path.GetFullPath(Path.Combine(MelonEnvironment.UserDataDirectory, "..", "Mods"));

            // The set holds the file path of every loaded mod, compared without regard to case as
            // Windows paths are.
            HashSet<string> loadedModPaths = new HashSet<string>(
                MelonTypeBase<MelonMod>.RegisteredMelons.Select(m => m.MelonAssembly.Location),
                StringComparer.OrdinalIgnoreCase
            );

            // Every registered mod is listed as enabled, including this manager, whose own entry
            // gets no toggle.
            foreach (var melon in MelonTypeBase<MelonMod>.RegisteredMelons)
            {
                CreateModListItem(
                    content,
                    melon.Info.Name,
                    melon.Info.Version,
                    melon.Info.Author,
                    melon.MelonAssembly.Location
                );
            }

            foreach (var disabledModPath in Directory.GetFiles(modsPath, "*.disabled"))
            {
                // Replace strips every ".disabled" in the path, so "…\Mods\Foo.dll.disabled"
                // becomes "…\Mods\Foo.dll".
                string originalModPath = disabledModPath.Replace(".disabled", "");

                // A mod disabled during this session is still loaded and already listed above, so
                // its renamed file is skipped to avoid a second entry.
                if (loadedModPaths.Contains(originalModPath))
                    continue;

                // With no metadata available, the name comes from the file name ("Foo" for
                // "Foo.dll"), the version shows as "?" and the author as "Unknown".
                string modName = Path.GetFileNameWithoutExtension(originalModPath);

                CreateModListItem(
                    content,
                    modName,
                    "?",
                    "Unknown",
                    originalModPath,
                    isDisabled: true
                );
            }
        }

        /// <summary>
        /// Creates a UI entry for a single mod with name, version, author, and optional enable/disable toggle.
        /// </summary>
        private void CreateModListItem(Transform content, string modName, string modVersion, string modAuthor, string modPath, bool isDisabled = false)
        {
            GameObject item = new GameObject("Mod_" + modName, Il2CppType.Of<RectTransform>(), Il2CppType.Of<TextMeshProUGUI>());
            item.transform.SetParent(content, false);

            TextMeshProUGUI text = item.GetComponent<TextMeshProUGUI>();
            if (referenceText != null)
            {
                text.font = referenceText.font;
                text.fontSharedMaterial = referenceText.fontSharedMaterial;
            }
            // Two lines per entry: for example "Foo  V1.0.0", then "Author: Bar" in grey through a
            // TextMeshPro rich-text color tag.
            text.text = modName + "  V" + modVersion + "\n<color=#A9A9A9>Author: " + modAuthor + "</color>";
            text.fontSize = 18;
            text.alignment = TextAlignmentOptions.Left;

            // Any name containing "framework", in any case, is drawn in cyan.
            if (modName.ToLower().Contains("framework"))
            {
                text.color = Color.cyan;
            }

            RectTransform rt = item.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(0, 40f);


            // The manager's own entry, matched by the name in its MelonInfo, gets no toggle, so it
            // cannot disable itself from this list.
            if (!modName.Equals("VeldaNex's Mod Manager"))
            {
                GameObject toggleObj = new GameObject("ModToggle", Il2CppType.Of<RectTransform>(), Il2CppType.Of<Toggle>(), Il2CppType.Of<Image>());
                toggleObj.transform.SetParent(item.transform, false);

                RectTransform toggleRect = toggleObj.GetComponent<RectTransform>();
                // The toggle is pinned to the right edge of the row, inset by 10 units, at 40 by
                // 40.
                toggleRect.anchorMin = new Vector2(1f, 0.5f);
                toggleRect.anchorMax = new Vector2(1f, 0.5f);
                toggleRect.pivot = new Vector2(1f, 0.5f);
                toggleRect.anchoredPosition = new Vector2(-10f, 0f);
                toggleRect.sizeDelta = new Vector2(40f, 40f);

                Toggle toggle = toggleObj.GetComponent<Toggle>();
                Image bg = toggleObj.GetComponent<Image>();
                bg.color = Color.gray;

                GameObject checkmark = new GameObject("Checkmark", Il2CppType.Of<RectTransform>(), Il2CppType.Of<Image>());
                checkmark.transform.SetParent(toggleObj.transform, false);

                RectTransform checkRect = checkmark.GetComponent<RectTransform>();
                checkRect.anchorMin = Vector2.zero;
                checkRect.anchorMax = Vector2.one;
                checkRect.pivot = new Vector2(0.5f, 0.5f);
                checkRect.anchoredPosition = Vector2.zero;
                checkRect.sizeDelta = Vector2.zero;

                Image check = checkmark.GetComponent<Image>();
                check.color = Color.green;

                // The green checkmark fills the toggle and is shown while the toggle is on; the
                // grey background reacts to clicks.
                toggle.graphic = check;
                toggle.targetGraphic = bg;

                string disabledPath = modPath + ".disabled";

                // The starting state is set before the listener is attached, so it does not
                // trigger a file rename.
                toggle.isOn = !isDisabled;

                toggle.onValueChanged.AddListener((UnityEngine.Events.UnityAction<bool>)(Action<bool>)((isEnabled) =>
                {
                    try
                    {
                        // Enabling renames the ".disabled" file back to the mod's path, and
                        // disabling does the reverse. If the expected source file is absent,
                        // nothing happens. Loaded assemblies are unaffected until the game
                        // restarts.
                        if (isEnabled && File.Exists(disabledPath))
                        {
                            File.Move(disabledPath, modPath);
                            MelonLogger.Msg($"Enabled {Path.GetFileName(modPath)}, restart required.");
                        }
                        else if (!isEnabled && File.Exists(modPath))
                        {
                            File.Move(modPath, disabledPath);
                            MelonLogger.Msg($"Disabled {Path.GetFileName(modPath)}, restart required.");
                        }
                    }
                    catch (IOException ex)
                    {
                        // Only IOException is caught here and logged.
                        MelonLogger.Error($"Error modifying {Path.GetFileName(modPath)}: {ex.Message}");
                    }
                }));
            }
        }
    }
}
