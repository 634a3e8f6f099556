/*
 * Runs the Cloner through Host and checks what it tracks, which copies a press makes and where,
 * which sounds play, and how scene loads are handled. All tests share one static scene that is
 * never emptied, so objects and rigs from earlier tests remain and Player.GetRigManager returns
 * the rig added last. Tests that raise SceneLoader.loading lower it again before asserting.
 */
using System.Linq;
using CloneMachine;
using UnityEngine;
using Xunit;

// One class, so the tests that share the scene run in turn.
public class JobTests
{
    static GameObject Box() => Host.Item("Box", null, Vector3.zero);

    /// <summary>
    /// Each object's active colliders go to OnTriggerEnter in turn, with the chamber at (10, 0, 0).
    /// </summary>
    static Cloner Chamber(bool isUnstable, params GameObject[] inside)
    {
        Cloner chamber = Host.SpawnChamber(new Vector3(10, 0, 0), isUnstable);
        foreach (GameObject go in inside)
            Host.Pass(go, chamber.OnTriggerEnter);
        return chamber;
    }

    [Fact]
    public void SceneLoadMakesAnInactiveTemplateAndLeavesTheLiveRig()
    {
        GameObject rig = Host.LoadScene();
        GameObject template = Manager.playerReference;
        Assert.Equal((Manager.cloneName, false), (template.name, template.activeInHierarchy));
        Assert.Same(Manager.disabledParent, template.transform.parent);
        Assert.Equal(rig.transform.position, template.transform.position);
        Camera copied = template.GetComponentsInChildren<Camera>(true).Single(), live = rig.GetComponentsInChildren<Camera>(true).Single();
        // The template's camera is expected at depth -5 with no target eye, while the live rig's
        // keeps 0 and Both.
        Assert.Equal((-5f, StereoTargetEyeMask.None), (copied.depth, copied.stereoTargetEye));
        Assert.Equal((0f, StereoTargetEyeMask.Both), (live.depth, live.stereoTargetEye));
        Assert.False(template.GetComponentsInChildren<AudioListener>(true).Single().enabled);
        Assert.True(rig.GetComponentsInChildren<AudioListener>(true).Single().enabled);
    }

    [Fact]
    public void ChamberTracksEachOwnerOnceUntilItLeaves()
    {
        GameObject rig = Host.LoadScene();
        GameObject carried = Host.PooledItem(Vector3.zero);
        carried.transform.parent = rig.transform;
        GameObject box = Host.Item("Box", Host.Make("Shelf", null, Vector3.zero).transform, Vector3.zero);
        // The box is passed twice and has two colliders, and the pistol rides under the rig, yet
        // each owner is expected once, in the order first entered: rig, carried pistol, box (not
        // its Shelf).
        Cloner chamber = Chamber(false, rig, box, box);
        Assert.Equal(new[] { rig, carried, box }, chamber.cloneObjects);
        Host.Pass(carried, chamber.OnTriggerExit);
        Host.Pass(box, chamber.OnTriggerExit);
        Assert.Equal(new[] { rig }, chamber.cloneObjects);
    }

    [Fact]
    public void CloneCopiesEachFromItsSourceAtTheExit()
    {
        Cloner chamber = Chamber(false, Host.Item("Box", null, new Vector3(11, 2, 0)), Host.PooledItem(Vector3.zero), Host.LoadScene());
        GameObject[] copies = Host.Press(chamber);
        // Exit is 5 units along z from Start, so the box at (11, 2, 0) lands at (11, 2, 5) and the
        // pistol at the origin lands at (0, 0, 5).
        Assert.Equal(("Box(Clone)", new Vector3(11, 2, 5)), (copies[0].name, copies[0].transform.position));
        Assert.Equal(("Pistol(Clone)", new Vector3(0, 0, 5)), (copies[1].name, copies[1].transform.position));
        Assert.Equal((Manager.cloneName + "(Clone)", chamber.endFloor.position), (copies[2].name, copies[2].transform.position));
        Assert.False(Manager.playerReference.activeInHierarchy);
        Assert.True(chamber.zap.isPlaying && chamber.boom.isPlaying && !chamber.eldritch.isPlaying);
        // The stub's MelonLogger.Error writes to Console.Error, so redirecting it captures the
        // error that Clone is expected to log, rather than throw, once endFloor is null.
        var errors = new System.IO.StringWriter();
        System.Console.SetError(errors);
        chamber.endFloor = null;
        Host.Press(chamber);
        Assert.Contains("NullReferenceException", errors.ToString());
    }

    [Fact]
    public void UnstableCloneIsSometimesGoopedAndCopiesTheLiveRig()
    {
        Cloner chamber = Chamber(true, Box(), Host.LoadScene());
        // The unstable outcome varies between presses, so 150 presses are gathered to see both a
        // gooped and a plain copy.
        GameObject[] copies = Enumerable.Range(0, 150).SelectMany(i => Host.Press(chamber)).ToArray();
        Assert.Contains(copies, c => c.name == "Gooped(Clone)" && c.transform.localScale.x == 16.314f);
        Assert.Contains(copies, c => c.name == "Box(Clone)" && c.transform.localScale.x == 1);
        Assert.Contains(copies, c => c.name == Host.RigName + "(Clone)");
        Assert.True(chamber.eldritch.isPlaying);
    }

    [Fact]
    public void TriggersIgnoreBareCollidersAndSceneLoadsAndEnableStartsEmpty()
    {
        // The wall's collider has no rigidbody on itself or above, so it is expected to be
        // ignored.
        GameObject wall = Host.Make("Wall", null, Vector3.zero), box = Box();
        wall.AddComponent<Collider>();
        Cloner chamber = Chamber(false, wall, box);
        // While loading, the exit of the tracked box and the entry of a new box are both expected
        // to be ignored.
        SceneLoader.loading = true;
        Host.Pass(box, chamber.OnTriggerExit);
        Host.Pass(Box(), chamber.OnTriggerEnter);
        SceneLoader.loading = false;
        Assert.Equal(new[] { box }, chamber.cloneObjects);
        // Deactivating then reactivating sends OnDisable and then OnEnable through the stub's
        // Wake.
        chamber.gameObject.SetActive(false);
        chamber.gameObject.SetActive(true);
        Assert.Empty(chamber.cloneObjects);
    }

    [Fact]
    public void CloneWaitsOutSceneLoadsAndPlaysWithNothingTracked()
    {
        Cloner chamber = Chamber(false, Box());
        SceneLoader.loading = true;
        // A press during a load is expected to make nothing and play no sound, while a press on an
        // empty chamber still plays zap and boom.
        GameObject[] copies = Host.Press(chamber);
        SceneLoader.loading = false;
        Assert.Empty(copies);
        Assert.False(chamber.zap.isPlaying || chamber.boom.isPlaying);
        Cloner empty = Chamber(false);
        Assert.Empty(Host.Press(empty));
        Assert.True(empty.zap.isPlaying && empty.boom.isPlaying);
    }
}
