// A stand-in for the Unity engine: UI, scene loading and pointer events.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>
        /// Not Unity's: the host lists a scene in the build, with the code that builds it.
        /// </summary>
        public static void AddScene(string sceneName, Action build) => scenes[sceneName] = build;

        public static void LoadScene(string sceneName)
        {
            if (!scenes.TryGetValue(sceneName, out Action build))
            {
                throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded: it is not in the build");
            }
            Engine.Clear();
            build();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData;

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
