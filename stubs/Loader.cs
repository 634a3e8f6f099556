// Stand-in for the mod loader: the ModThatIsNotMod pieces and MelonLoader's log that the mod
// calls, and a placeholder for the Unhollower namespace that it imports.
using System.Collections.Generic;
using UnityEngine;

namespace MelonLoader
{
    public static class MelonLogger
    {
        public static void Error(string txt) => System.Console.Error.WriteLine(txt);
    }
}

namespace UnhollowerBaseLib.Attributes { class Placeholder { } }
namespace ModThatIsNotMod.BoneMenu { class Placeholder { } }

namespace ModThatIsNotMod
{
    public class EmbeddedMod
    {
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
    }

    public static class Player
    {
        public static GameObject GetRigManager() => GameObject.all.FindLast(g => g.name == "[RigManager (Default Brett)]");
    }
}

namespace ModThatIsNotMod.MonoBehaviours
{
    public static class CustomMonoBehaviourHandler
    {
        // The values saved with each item, by its root.
        public static readonly Dictionary<GameObject, Dictionary<string, object>> savedValues = new();

        public static void SetFieldValues(MonoBehaviour behaviour)
        {
            if (savedValues.TryGetValue(behaviour.gameObject, out var values))
                foreach (var value in values)
                    behaviour.GetType().GetField(value.Key)?.SetValue(behaviour, value.Value);
        }
    }
}
