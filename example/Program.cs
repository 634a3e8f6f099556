// Plays the host: loads a scene, spawns the chamber, plays the physics engine and the button.
using System;
using System.Linq;
using CloneMachine;
using ModThatIsNotMod.MonoBehaviours;
using StressLevelZero.Pool;
using StressLevelZero.Rig;
using UnityEngine;

// The two declarators run in order, so LoadScene, which ends by calling the mod's scene hook, has
// finished before Manager.playerReference is read.
GameObject rig = Host.LoadScene(), template = Manager.playerReference;
// Passing true includes inactive objects; the tests expect the template to be inactive, and with
// false the array would be empty and [0] would throw.
Camera camera = template.GetComponentsInChildren<Camera>(true)[0];
Console.WriteLine($"1. Template {template.name} at {template.transform.position}, active {template.activeInHierarchy}, " +
    $"camera depth {camera.depth}, eye {camera.stereoTargetEye}, listener enabled {template.GetComponentsInChildren<AudioListener>(true)[0].enabled}");
foreach (bool unstable in new[] { false, true })
{
    // The stable chamber is built at x = 10 and the unstable one at x = 20, and each item is
    // placed one unit off its chamber's origin.
    Vector3 at = new Vector3(unstable ? 20 : 10, 0, 0);
    Cloner chamber = Host.SpawnChamber(at, unstable);
    // Each object reaches the trigger once per active collider: the box twice (itself and its
    // Handle), the pooled pistol twice, and the rig once through Body.
    foreach (GameObject go in new[] { Host.Item("Box", null, at + new Vector3(1, 0, 0)), Host.PooledItem(at + new Vector3(0, 1, 0)), rig })
        Host.Pass(go, chamber.OnTriggerEnter);
    Console.WriteLine($"2. Tracked: {string.Join(", ", chamber.cloneObjects.Select(o => o.name))}");
    // Copies are numbered 3 for the stable chamber and 4 for the unstable one.
    foreach (GameObject copy in Host.Press(chamber))
        Console.WriteLine($"{(unstable ? 4 : 3)}. Copy {copy.name} at {copy.transform.position}, scale {copy.transform.localScale}");
    Console.WriteLine($"   Played: zap {chamber.zap.isPlaying}, boom {chamber.boom.isPlaying}, eldritch {chamber.eldritch.isPlaying}");
}

public static class Host
{
    /// <summary>
    /// Must match the name that Player.GetRigManager searches for; it picks the last object with
    /// that name, so the newest rig.
    /// </summary>
    public const string RigName = "[RigManager (Default Brett)]";
    /// <summary>
    /// The prefab is a live object in the scene, parked 100 units below the origin; every pooled
    /// pistol is an Instantiate copy of it named "Pistol(Clone)".
    /// </summary>
    static readonly Pool pistols = new Pool { Prefab = Item("Pistol", null, new Vector3(0, -100, 0)) };

    // The game spawns the player's rig, then the loader calls the mod.
    public static GameObject LoadScene()
    {
        // The rigidbody sits on the root and the only collider on the Body child, so that
        // collider's attachedRigidbody resolves up to the rig root.
        GameObject rig = Make(RigName, null, new Vector3(0, 0, 1));
        rig.AddComponent<RigManager>();
        rig.AddComponent<Rigidbody>();
        GameObject head = Make("Head", rig.transform, new Vector3(0, 2, 1));
        head.AddComponent<Camera>();
        head.AddComponent<AudioListener>();
        Make("Body", rig.transform, new Vector3(0, 1, 1)).AddComponent<Collider>();
        // The hook runs only after the head with its camera and listener exists, since the tests
        // expect the template to carry a copy of that camera.
        new Manager().OnSceneWasLoaded(1, "Sandbox");
        return rig;
    }

    public static GameObject Make(string name, Transform parent, Vector3 position)
    {
        GameObject go = new GameObject(name);
        // The parent setter keeps the world position, so the position set next is the final world
        // position whatever the parent is.
        go.transform.parent = parent;
        go.transform.position = position;
        return go;
    }

    // The item loader: the chamber, its saved values, then Cloner.
    public static Cloner SpawnChamber(Vector3 at, bool isUnstable)
    {
        GameObject root = Make("Clone Chamber", null, at);
        Make("Start", root.transform, at);
        // Exit is Start moved 5 units along z; the tests expect a box at (11, 2, 0) to be copied
        // to (11, 2, 5).
        Make("Exit", root.transform, at + new Vector3(0, 0, 5));
        Make("RigFloor", root.transform, at + new Vector3(0, -1, 5));
        foreach (string sound in new[] { "Zap", "EldritchHorror", "BoomActivate" })
            Make(sound, root.transform, at).AddComponent<AudioSource>();
        Make("Gooped", root.transform, at);
        // Stored before AddComponent, because AddComponent sends Awake and OnEnable to the new
        // Cloner straight away while the chamber is active.
        CustomMonoBehaviourHandler.savedValues[root] = new() { ["isUnstable"] = isUnstable };
        return root.AddComponent<Cloner>();
    }

    // A rigidbody with a collider on itself and one on a child.
    public static GameObject Item(string name, Transform parent, Vector3 at)
    {
        GameObject item = Make(name, parent, at);
        item.AddComponent<Rigidbody>();
        item.AddComponent<Collider>();
        Make("Handle", item.transform, at).AddComponent<Collider>();
        return item;
    }

    public static GameObject PooledItem(Vector3 at) => pistols.InstantiatePoolee(at, Quaternion.identity).gameObject;

    // The physics engine hands each collider of the object to a trigger.
    public static void Pass(GameObject go, Action<Collider> trigger)
    {
        // Passing false skips inactive children; the object itself comes first, then its
        // descendants depth first.
        foreach (Collider collider in go.GetComponentsInChildren<Collider>(false))
            trigger(collider);
    }

    // The button: returns the new root objects that Clone made.
    public static GameObject[] Press(Cloner chamber)
    {
        // Only transforms on active objects are listed, so a copy that is inactive is not
        // returned.
        Transform[] before = GameObject.FindObjectsOfType<Transform>();
        chamber.Clone();
        // Except keeps the transforms that did not exist before Clone, and the parent test keeps
        // only roots; if Clone makes nothing, the array is empty.
        return GameObject.FindObjectsOfType<Transform>().Except(before).Where(t => !t.parent).Select(t => t.gameObject).ToArray();
    }
}
