// Stand-ins for the game's IL2CPP side: Il2CppInterop's type and delegate helpers, the game's
// TextMeshPro and its main menu screen.
using UnityEngine;
using UnityEngine.UI;

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>() => typeof(T);
    }

    public static class DelegateSupport
    {
        /// <summary>Wraps a managed delegate in the event delegate type T, which takes it in its constructor.</summary>
        public static T ConvertDelegate<T>(Delegate @delegate) => (T)Activator.CreateInstance(typeof(T), @delegate);
    }
}

namespace Il2CppTMPro
{
    public enum TextAlignmentOptions { Top, Left, Center }

    public class TextMeshProUGUI : Graphic
    {
        public string text;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping;
        public object font, fontSharedMaterial;
    }
}

namespace Il2CppScheduleOne.UI.MainMenu
{
    public class MainMenuScreen : Component
    {
        public bool IsOpen { get; private set; }

        /// <summary>Opens the screen: makes it active and marks it open.</summary>
        public void Open(bool value)
        {
            gameObject.SetActive(true);
            IsOpen = true;
        }
    }
}
