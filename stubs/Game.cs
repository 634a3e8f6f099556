// Stand-in for the game: the pools, player rig and scene loader flag that the mod calls.
using System;
using UnityEngine;

public static class SceneLoader
{
    // Set by the host while a scene loads.
    public static bool loading;
}

namespace StressLevelZero.Pool
{
    public class Pool : UnityEngine.Object
    {
        public GameObject Prefab;

        public Poolee InstantiatePoolee(Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(Prefab);
            copy.transform.position = position;
            Poolee poolee = copy.GetComponent<Poolee>() ?? copy.AddComponent<Poolee>();
            poolee.pool = this;
            return poolee;
        }
    }

    public class Poolee : MonoBehaviour
    {
        public Pool pool;

        public Poolee(IntPtr pointer) : base(pointer) { }

        public void OnSpawn(GameObject spawner) { }

        public static class Cache
        {
            public static Poolee Get(GameObject go) => go.GetComponent<Poolee>();
        }
    }
}

namespace StressLevelZero.Rig
{
    public class RigManager : MonoBehaviour
    {
        public RigManager(IntPtr pointer) : base(pointer) { }

        // No velocities are modelled.
        public void Teleport(Vector3 position, bool zeroVelocity) => transform.position = position;
    }
}

// Imported, but no type of theirs is used.
namespace StressLevelZero.Props { class Placeholder { } }
namespace StressLevelZero.Props.Weapons { class Placeholder { } }
namespace StressLevelZero.AI { class Placeholder { } }
namespace StressLevelZero.Combat { class Placeholder { } }
namespace StressLevelZero.VRMK { class Placeholder { } }
namespace StressLevelZero.Interaction { class Placeholder { } }
