/*
 * Drives the Forge level through scripted input commands and checks how orders are scheduled,
 * spawned, expired, handed in and scored, and how the result and options menus respond. Most tests
 * begin with Forge.Start, which resets the GameManager that Game reads. Time then advances only
 * through Run, so each timed assertion follows from the waits before it. TakeComponent and HandIn
 * bundle the input for fetching a dropped component and handing in what is held, and their waits
 * add to the level clock.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OrderTests : LevelTest
{
    // Debug E drops a random component (seed 0: IronHandle, 1: IronHandGuard); the player steps
    // back to aim at it on the floor, takes it and steps in again.
    static void TakeComponent(int seed)
    {
        Random.InitState(seed);
        // The waits here add up to 2.5 s, which the timed tests count toward order deadlines.
        Run("key LeftShift E", "wait 1", "move 0 -1", "wait 0.25", "move 0 0", "wait 0.5", "look 160 1650",
            "press Interact", "look -160 -1650", "move 0 1", "wait 0.25", "move 0 0", "wait 0.5");
    }

    static void HandIn()
    {
        // Turns back by the same amount after interacting, so later steps start from the facing
        // they had.
        Run("look 2000 0", "press Interact", "look -2000 0");
    }

    static GameManager Game => GameManager.instance;

    [Fact]
    public void OrderScheduleFollowsTheLevelData()
    {
        Forge.Start();
        OrderList[] list = Game.orderList;
        // Five entries spawn at seconds 5, 20, 80, 120 and 155, each with a single order; the
        // fifth is a random pick between two orders, so it is checked by membership only.
        Assert.Equal(new[] { 5, 20, 80, 120, 155 }, list.Select(l => l.Time));
        Assert.Equal(new[] { Forge.SwordOrder, Forge.AxeOrder, Forge.HammerOrder, Forge.DaggerKeyOrder }, list.Take(4).Select(l => l.Orders.Single()));
        Assert.Contains(list[4].Orders.Single(), new[] { Forge.SwordOrder, Forge.HammerOrder });
    }

    [Fact]
    public void OrderScheduleLogsAndLeavesOutInvalidOrders()
    {
        Forge.Start();
        LevelData level = ScriptableObject.CreateInstance<LevelData>();
        level.LevelTime = 100;
        level.GetSpecificOrders().Add(new SpecificLevelOrder { order = Forge.AxeOrder, time = 101 });
        level.GetSpecificOrders().Add(new SpecificLevelOrder { order = Forge.AxeOrder, time = 100 });
        level.GetSpecificOrders().Add(new SpecificLevelOrder { order = Forge.SwordOrder, time = 10 });
        level.GetNormalOrders().Add(new NormalLevelOrder { order = Forge.HammerOrder });
        level.GetKeyOrders().Add(new KeyLevelOrder { order = Forge.DaggerKeyOrder });
        level.GetKeyOrders().Add(new KeyLevelOrder { order = Forge.SwordOrder });
        // Only the Axe at time 100 survives, since 101 lies past LevelTime of 100; the other
        // entries are dropped, and all four errors below must be logged.
        OrderList only = Assert.Single(level.GenerateOrderList());
        Assert.Equal(100, only.Time);
        Assert.Equal(Forge.AxeOrder, only.Orders.Single());
        Assert.Contains("ERROR: Specific Order time is invalid", Output);
        Assert.Contains("ERROR: No more orders left", Output);
        Assert.Contains("ERROR: Key Order time is invalid", Output);
        Assert.Contains("[Sword Order (Order)] must be marked as key order", Output);

        // With no normal orders, the budget that the specific orders leave stays unused.
        level = ScriptableObject.CreateInstance<LevelData>();
        level.targetNormalOrders = 2;
        level.GetSpecificOrders().Add(new SpecificLevelOrder { order = Forge.AxeOrder, time = 10 });
        Assert.Equal(10, Assert.Single(level.GenerateOrderList()).Time);

        // By priority every 60 / 4 s from normalStartTime, then a random fill that wraps back.
        level = ScriptableObject.CreateInstance<LevelData>();
        level.LevelTime = 60;
        level.targetNormalOrders = 4;
        level.normalStartTime = 20;
        level.GetNormalOrders().Add(new NormalLevelOrder { order = Forge.SwordOrder, priority = 2 });
        level.GetNormalOrders().Add(new NormalLevelOrder { order = Forge.HammerOrder, priority = 1 });
        OrderList[] list = level.GenerateOrderList();
        Assert.InRange(list[0].Time, 5, 7);
        // Spacing is 60 / 4 = 15 s from second 20, giving 20, 35 and 50; Hammer with priority 1
        // comes before Sword with priority 2.
        Assert.Equal(new[] { 20, 35, 50 }, list.Skip(1).Select(l => l.Time));
        Assert.Equal(new[] { Forge.HammerOrder, Forge.SwordOrder }, list.Skip(1).Take(2).Select(l => l.Orders.Single()));
    }

    [Fact]
    public void LevelSpawnsOrdersAtTheirSecondAndLosesAtThreeFailures()
    {
        Forge.Start();
        // The Sword order's spawn second is 5, so nothing is active at 4.5 s, and one more second
        // shows it with 90 s left.
        Run("wait 4.5");
        Assert.Empty(Game.orderManager.activeOrders);
        Run("wait 1");
        Assert.Contains("[Order Text] Sword 90s", Output);
        // Sword fails at 95 s, Axe at 110 s, Hammer at 170 s.
        Run("wait 162");
        // The clock is at 4.5 + 1 + 162 = 167.5 s, past the Sword and Axe deadlines but short of
        // the Hammer one.
        Assert.Equal(2, Game.failedOrders);
        TakeComponent(0);
        // TakeComponent adds 2.5 s, reaching 170 s, and this wait one more, passing the Hammer
        // deadline for the third failure, which loses the level.
        Run("look 2000 0", "wait 1");
        Assert.Equal(3, Game.failedOrders);
        Assert.Contains("[Warning Text] You Lost!", Output);
        // The level has ended: orders are still listed, but the hand-in is refused.
        Run("press Interact");
        Assert.NotEmpty(Game.orderManager.activeOrders);
        // The IronHandle stays held and no comparison is logged, so the hand-in was not processed.
        Assert.Equal("IronHandle(Clone)", Player.GetComponent<PlayerControl>().HoldObject.name);
        Assert.DoesNotContain("alike", Output);
    }

    [Fact]
    public void LevelWinsAtTimeOutLosesAtOneFailedKeyOrderAndScoresStars()
    {
        Forge.Start();
        // With timeLeft at 1 s, the 1.5 s wait runs the level out, which counts as a win.
        Game.timeLeft = 1;
        Run("wait 1.5");
        Assert.Contains("Level Done", Output);
        Assert.Contains("[Warning Text] You Win!", Output);

        // No input spawns a key order before second 120.
        Forge.Start();
        // The IronHandGuard from seed 1 matches this order 0%, and that single failed key order
        // sets failures straight to 3.
        Game.orderManager.SpawnOrder(Forge.DaggerKeyOrder);
        TakeComponent(1);
        HandIn();
        Assert.Equal(3, Game.failedOrders);
        Assert.Contains("[Warning Text] 0%, <color=red>Failed Key Order</color>", Output);
        Assert.Contains("[Warning Text] You Lost!", Output);
        float[] points = { 100, 101, 200, 201, 300, 301 };
        // Stars need strictly more than 100, 200 and 300 points: 100 gives 0, 101 gives 1, 200
        // still gives 1, and 301 gives 3.
        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3 }, points.Select(p => { Game.points = p; return Game.CalculateResult(); }));
    }

    [Fact]
    public void OrdersShowExpireAndScoreHandIns()
    {
        FloorAndHeld("IronSword", "DeerLeatherHandle");
        HandIn();
        Assert.Equal("DeerLeatherHandle(Clone)", Player.GetComponent<PlayerControl>().HoldObject.name);
        // Joined under the Sword on the floor, taken whole and handed in: the sword order (from
        // second 5) is the best match, the test order stays.
        Run("look -500 1650", "wait 0.1", "press Interact", "release Interact", "wait 0.5", "press Interact", "release Interact",
            "look 500 -1650", "key LeftShift G", "wait 4");
        // LeftShift G added the test order for an IronHandle, which shows 30 s left after the 4 s
        // wait.
        Assert.Contains("[Order Text] IronHandle 30s", Output);
        HandIn();
        Assert.Contains("Items are 100% alike", Output);
        Assert.Contains("[Warning Text] 100%, <color=green>Order Completed</color>", Output);
        Assert.Equal(100, Game.points);
        Assert.Equal(Forge.TestOrder, Game.orderManager.activeOrders.Single().order);
        Assert.Empty(Object.FindObjectsOfType<Item>());

        // The extra 30.5 s runs out the 30 s test order, which is the first failure.
        Run("wait 30.5");
        Assert.Equal(1, Game.failedOrders);
        TakeComponent(1);
        // The IronHandGuard scores 0% and counts as the second failure.
        HandIn();
        Assert.Contains("[Warning Text] 0%, <color=red>Failed Order</color>", Output);
        Assert.Equal(2, Game.failedOrders);
        Run("wait 1.1");
        Assert.False(WarningText.instance.text.gameObject.activeSelf);
    }

    [Fact]
    public void ResultMenuShowsStarsPointsAndHostReturnsEveryone()
    {
        Forge.Start();
        Run("wait 1");
        for (int i = 0; i < 2; i++)
        {
            Run("key LeftShift G");
            // Each round spawns an IronHandle order with G and hands one in, for 100 points
            // apiece.
            TakeComponent(0);
            HandIn();
        }
        Run("key LeftShift L", "wait 2");
        ResultMenu menu = Object.FindObjectOfType<ResultMenu>();
        ResultStar[] stars = menu.StarContainer.GetComponentsInChildren<ResultStar>();
        // By the thresholds checked in CalculateResult, 200 points earn one star, so only the
        // first star fills and receives the Fill trigger.
        Assert.Equal(new[] { true, false, false }, stars.Select(s => s.fillImage.enabled));
        Assert.Equal("Fill", stars[0].GetComponent<Animator>().Triggers.Single());
        Assert.Contains("[Difficulty] Solo", Output);
        Assert.Contains("[Points] 20\n[Points] 38\n", Output);
        Assert.Equal("200", menu.PointsText.text);
        Run("click Return Button", "wait 2.1");
        Assert.Contains("[Return Text] Returning...", Output);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ResultMenuNamesThePartyAndMakesClientsWaitOnHost()
    {
        // The remote players never load in, so the host forces the start.
        Forge.Start(2);
        Run("key LeftShift RightShift", "wait 1", "key LeftShift L", "wait 1.1");
        Assert.Contains("[Title] Oh No...", Output);
        // Two players show as Band, one as Solo above, and four as Party below.
        Assert.Contains("[Difficulty] Band", Output);

        Forge.Start(4);
        Run("wait 1");
        ResultMenu menu = Object.FindObjectOfType<ResultMenu>();
        // With false as the first argument, the menu shows the waiting text and disables the
        // return button.
        Game.StartCoroutine(menu.OpenResultMenu(false, 0));
        Run("wait 0.1");
        Assert.Contains("[Difficulty] Party", Output);
        Assert.Contains("[Return Text] Waiting on host", Output);
        Assert.False(menu.returnButton.interactable);
    }

    [Fact]
    public void OptionsMenuBlocksControlUntilClosed()
    {
        Forge.Start();
        GameObject panel = Object.FindObjectOfType<OptionsMenu>().Panel;
        // While the options panel is open, move and throw have no effect: the player stays at the
        // origin and still holds the ore.
        Run("wait 1", "look 3500 0", "press Interact", "press Options", "move 0 1", "wait 0.5", "press Throw", "release Throw");
        Assert.True(panel.activeSelf);
        Assert.Equal(Vector3.zero, Player.transform.position);
        Assert.Equal("IronOre(Clone)", Player.GetComponent<PlayerControl>().HoldObject.name);
        Run("press Options", "move 0 1", "wait 0.5");
        Assert.False(panel.activeSelf);
        Assert.True(Player.transform.position.magnitude > 1);

        // With LeftShift the menu stays shut and only the look is freed, until a click.
        Input.SetKey(KeyCode.LeftShift, true);
        Run("press Options");
        Input.SetKey(KeyCode.LeftShift, false);
        Run("look 500 0");
        Assert.False(panel.activeSelf);
        // 500 look units turn 30° here, so the earlier 3500 gives 210; the unchanged 210 shows
        // that this look was ignored.
        Assert.Equal(210, Player.transform.eulerAngles.y, 1);
        Run("mouse down", "wait 0.1", "mouse up", "look 500 0");
        Assert.Equal(240, Player.transform.eulerAngles.y, 1);
    }
}
