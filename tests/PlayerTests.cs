/*
 * Checks the player in the Forge level: walking, sprinting and jumping, camera look and zoom,
 * fainting from a fall or from the debug key, and reviving at spawn. Further tests cover the
 * tutorial book paged while held, on-screen target indicators and the debug keys. Each test steers
 * the player with Run commands and reads back positions, animator triggers and the text written to
 * Output.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : LevelTest
{
    PlayerControl Control => Player.GetComponent<PlayerControl>();

    static bool Exists(string name)
    {
        // Matches the exact name, so clones are looked up with their (Clone) suffix.
        return Engine.Objects.Any(o => o != null && o.name == name);
    }

    [Fact]
    public void MovementWalksSprintsJumpsFromTheGroundLooksAndZooms()
    {
        Forge.Start();
        CharacterController controller = Player.GetComponent<CharacterController>();
        Run("wait 1", "look -500 0", "move 0 1", "wait 0.5");
        // Walking moves at 4 units per second and sprinting at 8.
        Assert.Equal(4f, controller.velocity.magnitude, 2);
        Run("press Sprint", "wait 0.6");
        Assert.Equal(8f, controller.velocity.magnitude, 2);
        Run("release Sprint", "move 0 0", "wait 0.5");
        Vector3 foot = Player.GetComponent<Animator>().GetIKPosition(AvatarIKGoal.LeftFoot);
        Assert.True(controller.isGrounded);
        Assert.Equal(0f, Player.transform.position.y, 3);
        // On the ground, the left-foot IK goal sits at the player's position.
        Assert.Equal(Player.transform.position, foot);

        Run("press Jump", "wait 0.4");
        float peak = Player.transform.position.y;
        Assert.True(peak > 1f);
        // A second Jump press in mid-air does not lift the player again: 0.1 s later the height is
        // below the peak.
        Run("release Jump", "press Jump", "wait 0.1");
        Assert.True(Player.transform.position.y < peak);
        Run("release Jump", "wait 1");
        Assert.Equal(0f, Player.transform.position.y, 3);
        // Landing from a normal jump does not count as a fall, so deathTime stays 0.
        Assert.Equal(0f, Control.deathTime);

        // The 500 undoes the earlier -500, so yaw returns to 0, while the vertical look tilts the
        // camera downward.
        Run("look 500 0", "look 0 1000");
        Assert.Equal(0f, Player.transform.eulerAngles.y, 2);
        Assert.True(Camera.main.transform.forward.y < -0.3f);
        Run("zoom 1", "wait 1");
        // Zooming in eases the field of view to 25 within 1 s, and zooming out brings it back to
        // 60.
        Assert.Equal(25f, Camera.main.fieldOfView, 0);
        Run("zoom -1", "wait 1");
        Assert.Equal(60f, Camera.main.fieldOfView, 0);
    }

    [Fact]
    public void FallingTooFastFaintsAndRevivesAtTheSpawnLocation()
    {
        Forge.Start();
        // Walking 3.5 s in this direction ends in a fall fast enough to faint.
        Run("wait 1", "look -500 0", "move 0 1", "wait 3.5", "move 0 0");
        Assert.True(Control.deathTime > 0);
        Assert.True(Exists("Ragdoll(Clone)"));
        Assert.False(Player.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
        Assert.Contains("[Warning Text] DefaultPlayerName Fainted!", Output);
        Assert.Contains("[Death Timer] 4", Output);
        // The timer counts down from 4; after 5 s the player is back at the origin, visible, with
        // the ragdoll gone.
        Run("wait 5");
        Assert.Contains("[Death Timer] 1", Output);
        Assert.Equal(Vector3.zero, Player.transform.position);
        Assert.True(Player.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
        Assert.False(HUD.instance.deathHUD.Panel.activeSelf);
        Assert.False(Exists("Ragdoll(Clone)"));
    }

    [Fact]
    public void FaintingDropsTheHeldItemAndBlocksInteractUntilRevival()
    {
        Forge.Start();
        Run("wait 1", "look 3500 0", "press Interact", "wait 0.1", "key LeftShift K");
        // The debug faint drops the held ore, and Interact while fainted picks nothing up.
        Assert.Null(Control.HoldObject);
        Run("press Interact", "wait 0.1");
        Assert.Null(Control.HoldObject);
        // After revival the same interact takes the ore again.
        Run("wait 5", "look 0 0", "press Interact", "wait 0.1");
        Assert.Equal("IronOre(Clone)", Control.HoldObject.name);
    }

    [Fact]
    public void TutorialBookOpensTurnsSpreadsAndClosesWhenDropped()
    {
        Forge.Start();
        TutorialBook book = Object.FindObjectOfType<TutorialBook>();
        Animator animator = book.GetComponent<Animator>();
        Run("wait 1", "look 5000 0", "press Interact", "wait 0.1");
        Assert.Equal(new[] { "Open" }, animator.Triggers);
        Assert.Equal("Background", book.leftPicture.sprite.name);
        Assert.Equal("Page 1", book.rightPicture.sprite.name);
        Run("press CycleRight", "press CycleRight", "press CycleRight", "press CycleRight");
        // Four CycleRight presses leave the book at page 6.
        Assert.Equal(6, book.autoFlip.ControledBook.currentPage);
        Run("press CycleLeft", "press CycleRight");
        // Split yields one more piece than there are matches, so 8 means seven page-turn sounds so
        // far.
        Assert.Equal(8, Output.Split("[Wwise] Play_Page_Turn on Tutorial Book").Length);
        Run("press Throw", "release Throw", "wait 0.5");
        Assert.Equal(new[] { "Open", "Close" }, animator.Triggers);
        // Once dropped, the closed book shows the last left page and a blank right side, and
        // CycleLeft no longer changes the page.
        Assert.Equal("Page 6", book.leftPicture.sprite.name);
        Assert.Equal("Background", book.rightPicture.sprite.name);
        Run("press CycleLeft");
        Assert.Equal(6, book.autoFlip.ControledBook.currentPage);
        // Nine pieces means one more page-turn sound since the count above.
        Assert.Equal(9, Output.Split("[Wwise] Play_Page_Turn on Tutorial Book").Length);
    }

    [Fact]
    public void TutorialBookClosesWhenItsHolderFaintsAndReopensWhenPickedUpAgain()
    {
        Forge.Start();
        TutorialBook book = Object.FindObjectOfType<TutorialBook>();
        Run("wait 1", "look 5000 0", "press Interact", "wait 0.1", "press CycleRight", "key LeftShift K", "wait 6");
        Assert.Null(Control.HoldObject);
        Run("look 0 2000", "move 0 -1", "wait 0.3", "move 0 0", "wait 0.3", "look 0 1", "press Interact", "wait 0.1");
        Assert.Equal(book.gameObject, Control.HoldObject);
        // Picking the book up again after the faint fires Open once more.
        Assert.Equal(new[] { "Open", "Close", "Open" }, book.GetComponent<Animator>().Triggers);
        Run("press CycleRight");
        Assert.Equal(4, book.autoFlip.ControledBook.currentPage);
    }

    [Fact]
    public void TargetIndicatorFollowsItsTargetInsideTheScreenUntilRemoved()
    {
        Forge.Start();
        Run("wait 1");
        GameObject anvil = Object.FindObjectOfType<AnvilCraftingStation>().gameObject;
        TargetIndicator indicator = UISpawner.instance.AddTargetIndicator(anvil, new Vector3(0, 2, 0), Color.red);
        Assert.Equal(Color.red, indicator.GetComponent<Image>().color);
        // With its target above the anvil, the indicator starts at mid-screen horizontally and
        // above the vertical middle.
        Assert.Equal(960f, indicator.transform.position.x, 1);
        Assert.True(indicator.transform.position.y > 540);
        Run("look 1500 0", "wait 0.1");
        // Turning clamps the indicator to the screen edges: x is 0 first, then y is 1080 after the
        // further turn.
        Assert.Equal(0f, indicator.transform.position.x);
        Run("look 1500 0", "wait 0.1");
        Assert.Equal(960f, indicator.transform.position.x, 1);
        Assert.Equal(1080f, indicator.transform.position.y, 1);
        Run("look -500 0", "wait 0.1");
        Assert.Equal(0f, indicator.transform.position.x, 1);
        Assert.InRange(indicator.transform.position.y, 540, 1080);
        UISpawner.instance.RemoveTargetIndicator(indicator);
        Run("wait 0.1");
        // Removal destroys the indicator together with its object.
        Assert.True(indicator == null);
        Assert.False(Exists("Target Indicator(Clone)"));
    }

    [Fact]
    public void TargetIndicatorStaysPutWhenItsTargetIsDestroyed()
    {
        Forge.Start();
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(1, 1.6f, 5);
        TargetIndicator indicator = UISpawner.instance.AddTargetIndicator(target, Vector3.zero, Color.white);
        Run("wait 0.1");
        Vector3 shown = indicator.transform.position;
        Assert.True(shown.x > 960);
        Object.Destroy(target);
        Run("look 1500 0", "wait 0.1");
        // Once its target is gone, the indicator keeps its last position as the view turns.
        Assert.Equal(shown, indicator.transform.position);
    }

    [Fact]
    public void DebugKeysSpawnAComponentCompareItemsAndToggleTheHud()
    {
        Forge.Start();
        Run("wait 1", "look 0 2000", "key LeftShift E", "wait 1", "move 0 -1", "wait 0.3", "move 0 0", "wait 0.3", "look 200 0");
        Assert.NotNull(Control.sensedGameObject.GetComponentInParent<ItemComponent>());
        Run("key LeftShift V");
        // V logs no comparison while only one component exists; once a second is spawned, it
        // reports a percentage.
        Assert.DoesNotContain("alike", Output);
        Run("press Interact", "key LeftShift E", "wait 1", "move 0 -1", "wait 0.3", "move 0 0", "wait 0.3", "look 200 0");
        Assert.Equal(2, Object.FindObjectsOfType<ItemComponent>().Length);
        Run("key LeftShift V");
        Assert.Matches(@"Items are \d+% alike", Output);
        Run("key LeftShift H");
        // LeftShift H hides the HUD panel, and a second press shows it again.
        Assert.False(HUD.instance.Panel.activeSelf);
        Run("key LeftShift H");
        Assert.True(HUD.instance.Panel.activeSelf);
    }
}
