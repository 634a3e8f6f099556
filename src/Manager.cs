/*
 * On each scene load, builds a hidden, inert copy of the player rig that Cloner instantiates
 * whenever the player is cloned. The copy sits under an inactive holder, so its components stay
 * idle until it is instantiated out with no parent.
 */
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
using UnityEngine;

namespace CloneMachine
{
    public class Manager : EmbeddedMod
    {
        public static Transform disabledParent {get; set;}
        public static GameObject playerReference {get; set;}

        public const string cloneName = "[RigCloneReference (Default Clone)]";
        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            disabledParent = new GameObject().transform;
            disabledParent.gameObject.SetActive(false);
            playerReference = GameObject.Instantiate(ModThatIsNotMod.Player.GetRigManager(), disabledParent, true);
            playerReference.name = cloneName;
            // Depth -5 draws before higher-depth cameras, and StereoTargetEyeMask.None sends
            // nothing to the headset, so a clone's camera does not replace the player's view.
            foreach (Camera cam in playerReference.GetComponentsInChildren<Camera>(true))
            {
                cam.depth = -5f;
                cam.stereoTargetEye = StereoTargetEyeMask.None;
            }
            foreach (AudioListener listener in playerReference.GetComponentsInChildren<AudioListener>(true))
                if (listener)
                    listener.enabled = false;
        }
    }
}
