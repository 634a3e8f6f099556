/*
 * A trigger volume tracks which objects are inside it and, when Clone is called, spawns a copy of
 * each at a matching exit point. OnTriggerEnter and OnTriggerExit reduce every collider to one
 * owner object, in the same order, so the exit path removes exactly the entry the enter path
 * added. GetNewObject picks how a copy is made: player rigs from the hidden reference Manager
 * builds on scene load, pooled objects from their pool, anything else by plain instantiation. In
 * unstable mode the player and pool paths are skipped and a small share of copies become the goop
 * object instead. CloneObject then gives each copy the same offset from the exit that the original
 * had from the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelonLoader;
using UnhollowerBaseLib.Attributes;
using UnityEngine;
using ModThatIsNotMod;
using ModThatIsNotMod.BoneMenu;
using ModThatIsNotMod.MonoBehaviours;
using StressLevelZero.Props;
using StressLevelZero.Props.Weapons;
using StressLevelZero.Rig;
using StressLevelZero.Pool;
using StressLevelZero.AI;
using StressLevelZero.Combat;
using StressLevelZero.VRMK;
using StressLevelZero.Interaction;

namespace CloneMachine
{
    public class Cloner : MonoBehaviour
    {
        public Cloner(IntPtr intPtr) : base(intPtr) { }

        /// <summary>
        /// When true, each copy has a 5 in 100 chance of being the goop object and is otherwise a
        /// direct Instantiate, even for the player rig.
        /// </summary>
        public bool isUnstable = false;

        public Transform startReference;
        public Transform endReference;
        public Transform endFloor;
        public Transform goopedReference;

        public AudioSource zap;
        public AudioSource eldritch;
        public AudioSource boom;

        /// <summary>
        /// Holds no duplicates, since AddObject checks Contains first; entries may later be
        /// destroyed, which Clone skips.
        /// </summary>
        public List<GameObject> cloneObjects = new List<GameObject>();

        /// <summary>
        /// Each named child must exist: a missing Zap, EldritchHorror or BoomActivate child makes
        /// GetComponent run on null and throw.
        /// </summary>
        public void Awake()
        {
            CustomMonoBehaviourHandler.SetFieldValues(this);
            startReference = transform.Find("Start");
            endReference = transform.Find("Exit");
            endFloor = transform.Find("RigFloor");
            zap = transform.Find("Zap").GetComponent<AudioSource>();
            eldritch = transform.Find("EldritchHorror").GetComponent<AudioSource>();
            boom = transform.Find("BoomActivate").GetComponent<AudioSource>();
            goopedReference = transform.Find("Gooped");
        }

        public void OnEnable()
        {
            // Starts each enabled period empty, so objects tracked before the machine was disabled
            // are not cloned afterwards.
            cloneObjects.Clear();
        }

        public void OnTriggerEnter(Collider col)
        {
            // Colliders without a rigidbody are ignored, and nothing is tracked while a scene is
            // loading.
            if (!col.attachedRigidbody || SceneLoader.loading)
                return;
            GameObject rootObj = col.transform.root.gameObject;
            GameObject attachedObj = col.gameObject;
            // Order matters: the nearest pooled ancestor wins, then the player rig, then a pooled
            // root, and only then the rigidbody's own object.
            Poolee pooleeAttachedParent = GetPooleeRecursive(attachedObj);
            if (pooleeAttachedParent)
            {
                AddObject(pooleeAttachedParent.gameObject);
                return;
            }
            Transform rigManager = GetRigManagerRecursive(col.transform);
            if (rigManager)
            {
                AddObject(rigManager.gameObject);
                return;
            }
            if (rootObj.GetComponent<Poolee>())
            {
                AddObject(rootObj);
                return;
            }
            AddObject(col.attachedRigidbody.gameObject);
        }

        /// <summary>
        /// Resolves the owner exactly as OnTriggerEnter does, so the same entry is found again.
        /// </summary>
        public void OnTriggerExit(Collider col)
        {
            if (!col.attachedRigidbody || SceneLoader.loading)
                return;
            GameObject rootObj = col.transform.root.gameObject;
            GameObject attachedObj = col.gameObject;
            Poolee pooleeAttachedParent = GetPooleeRecursive(attachedObj);
            if (pooleeAttachedParent)
            {
                RemoveObject(pooleeAttachedParent.gameObject);
                return;
            }
            var rigManager = GetRigManagerRecursive(col.transform);
            if (rigManager)
            {
                RemoveObject(rigManager.gameObject);
                return;
            }
            if (rootObj.GetComponent<Poolee>())
            {
                RemoveObject(rootObj);
                return;
            }
            RemoveObject(col.attachedRigidbody.gameObject);
        }

        public void AddObject(GameObject go)
        {
            if (!Contains(go))
                cloneObjects.Add(go);
        }

        public void RemoveObject(GameObject go)
        {

            if (Contains(go))
            {
                cloneObjects.RemoveAll(o => o == go);
            }
        }

        public bool Contains(GameObject go)
        {
            return cloneObjects.Any(o => o == go);
        }

        public Poolee GetPooleeRecursive(GameObject go)
        {
            // Walks upward one parent at a time until a Poolee is found or the root is reached,
            // returning the nearest pooled object at or above go.
            Poolee currentPoolee = Poolee.Cache.Get(go);
            Transform testParent = go.transform.parent;
            return (!currentPoolee && testParent) ? GetPooleeRecursive(testParent.gameObject) : currentPoolee;
        }

        public Transform GetRigManagerRecursive(Transform t)
        {
            // Only this exact name matches, so a renamed rig such as Manager's reference copy is
            // not treated as the player here.
            if (t.name == "[RigManager (Default Brett)]")
                return t;
            Transform nextParent = t.parent;
            return nextParent ? GetRigManagerRecursive(nextParent) : null;
        }

        public void Clone()
        {
            if (SceneLoader.loading)
                return;
            // Each copy is made separately, so one failing object does not stop the rest.
            for (int i = 0; i < cloneObjects.Count; i++)
            {
                GameObject go = cloneObjects[i];
                if (go != null)
                    CloneObject(go);
            }
            // The sounds play even when no objects are tracked.
            zap.Play();
            boom.Play();
        }

        public void CloneObject(GameObject go)
        {
            try
            {
                GameObject cloneObject = GetNewObject(go);
                // Toggling active reruns the copy's disable and enable handlers before OnSpawn is
                // broadcast.
                cloneObject.SetActive(false);
                cloneObject.SetActive(true);
                cloneObject.BroadcastMessage("OnSpawn");
                // In unstable mode a direct copy of the player rig keeps this name plus Unity's
                // "(Clone)" suffix, so the sound plays.
                if (cloneObject.name.Contains("[RigManager (Default Brett)]"))
                    eldritch.Play();
                RigManager rigManager = cloneObject.GetComponent<RigManager>();
                if (rigManager)
                    rigManager.Teleport(endFloor.position, true);
                else
                {
                    // Example: an original at local (0.5, 0, 1) from Start lands at
                    // Exit.TransformPoint(0.5, 0, 1); only position is mapped, the copy's rotation
                    // is left as created.
                    Vector3 localPos = startReference.InverseTransformPoint(go.transform.position);
                    cloneObject.transform.position = endReference.TransformPoint(localPos);
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and this object is skipped.
                MelonLogger.Error(e.ToString());
            }
        }

        public GameObject GetNewObject(GameObject go)
        {
            if (!isUnstable)
            {
                if (go.name == "[RigManager (Default Brett)]")
                    return Instantiate(Manager.playerReference, null, true);
                Poolee poolee = go.GetComponent<Poolee>();
                if (poolee && poolee.pool)
                {
                    // Spawned at the origin; CloneObject moves it to the exit afterwards.
                    Poolee poolComponent = poolee.pool.InstantiatePoolee(Vector3.zero, Quaternion.identity);
                    try
                    {
                        // Exceptions from this call are swallowed; CloneObject still broadcasts
                        // OnSpawn on the object later.
                        poolComponent.OnSpawn(null);
                    }
                    catch { }
                    return poolComponent.gameObject;
                }
            }
            else if (new System.Random().Next(0, 100) < 5)
            {
                GameObject goopedClone = Instantiate(goopedReference.gameObject);
                goopedClone.transform.localScale = Vector3.one * 16.314f;
                return goopedClone;
            }
            return Instantiate(go);
        }
    }
}
