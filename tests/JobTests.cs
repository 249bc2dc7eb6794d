/*
 * Runs a whole scene through text commands and checks what comes out. The constructor builds a
 * fresh scene for each test. Each test passes commands such as host, join, click, type, mouse,
 * press and key to Scene.Run in order, then finds objects by name in Engine.Objects and asserts on
 * their components, positions and flags. Each command sees the state the earlier ones left, so
 * Generate before host makes no cells. Mouse commands come from world points projected through
 * GMCam, so they depend on that camera's pose at the time they are built.
 */
using System;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

// One test a job of shared/JOBS.md: each builds the example's scene afresh and types what a user types.
// The stand-ins hold static state, so the tests of this one class run one after another.
public class JobTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a newly built scene.
    /// </summary>
    public JobTests() => Scene.Build();

    static void Run(params string[] commands)
    {
        foreach (var command in commands) Scene.Run(command);
    }

    /// <summary>
    /// Single throws unless exactly one object has the name, so each lookup also asserts that the
    /// name is unique.
    /// </summary>
    static GameObject Find(string name) => Engine.Objects.Single(o => o.name == name);
    static GameObject[] Named(string name) => Engine.Objects.Where(o => o.name == name).ToArray();
    /// <summary>
    /// Reads the connection id of the connection that owns the token; these tests expect 0 for the
    /// host and 1 for the joined player.
    /// </summary>
    static int Owner(GameObject token) => token.GetComponent<TokenController>().owner.connectionToClient.connectionId;

    // The mouse over a world point, as GMCam sees it.
    static string Mouse(Vector3 world)
    {
        // The projection uses GMCam's current position and field of view, so build the command
        // after any rig move or zoom.
        var screen = Find("GMCam").GetComponent<Camera>().WorldToScreenPoint(world);
        // Invariant formatting keeps a dot as the decimal separator whatever the machine's
        // culture.
        return FormattableString.Invariant($"mouse {screen.x} {screen.y}");
    }

    /// <summary>
    /// A left-button drag: move to the start, press button 0, move to the end, release.
    /// </summary>
    static string[] Drag(Vector3 from, Vector3 to) => new[] { Mouse(from), "press 0", Mouse(to), "release 0" };

    [Fact]
    public void HostAndJoin()
    {
        Run("host", "join");
        Assert.True(Find("GameMaster").GetComponent<PlayerData>().isGameMaster);
        Assert.False(Find("Player_1").GetComponent<PlayerData>().isGameMaster);
        var map = Find("Map(Clone)");
        Assert.Equal(0, Owner(map));
        Assert.InRange(map.transform.position.x, 0, 4);
        Assert.Single(Named("GridManager(Clone)"));
        // One Text object per connection, each holding that connection's id.
        Assert.Equal(new[] { "0", "1" }, Named("Text").Select(o => o.GetComponent<Text>().text));
    }

    [Fact]
    public void LeaveTakesThePlayerAndItsToken()
    {
        Run("host", "join", "click btnSpawnTokenPanel", "click 1");
        Assert.Single(Named("PlayerToken(Clone)"));
        // Clicking entry 1 again after the leave must not bring back any Player-tagged object.
        Run("leave 1", "click 1");
        Assert.DoesNotContain(Engine.Objects, o => o.CompareTag("Player"));
        Assert.Equal(new[] { "0" }, Named("Text").Select(o => o.GetComponent<Text>().text));
    }

    [Fact]
    public void ToolbarButtonsShowAndHideTheirPanels()
    {
        // Each tuple holds a button, the panel it toggles, and the label the button shows while
        // the panel is closed.
        foreach (var (button, panel, closed) in new[] { ("btnGeneratePanel", "GridPanel", "Создать сетку"), ("btnSpawnTokenPanel", "TokenPanel", "Создать Токены") })
        {
            var label = Find(button).transform.GetChild(0).GetComponent<TMP_Text>();
            Assert.False(Find(panel).activeSelf);
            Run("click " + button);
            Assert.True(Find(panel).activeSelf);
            Assert.Equal("Закрыть", label.text);
            Run("click " + button);
            Assert.False(Find(panel).activeSelf);
            Assert.Equal(closed, label.text);
        }
    }

    [Fact]
    public void GenerateMakesAGridAndReplacesIt()
    {
        // Without a host, Generate leaves the fields as they are and spawns no cells.
        Run("click btnGeneratePanel", "click Generate");
        Assert.Equal("28", Find("Width").GetComponent<TMP_InputField>().text);
        Assert.Empty(Named("Cell(Clone)"));

        Run("host", "type Width 3", "type Height 2", "type CellSize 1.5", "click Generate");
        var cells = Named("Cell(Clone)");
        // Row-major order, y outer and x inner, gives (0,0), (1.5,0), (3,0), (0,1.5) and so on,
        // which the cells must match in order.
        var expected = from y in new[] { 0, 1 } from x in new[] { 0, 1, 2 } select new Vector3(x * 1.5f, y * 1.5f, 0);
        Assert.Equal(expected, cells.Select(c => c.transform.position));
        Assert.All(cells, c => Assert.Equal(new Vector3(1.5f, 1.5f, 1), c.transform.localScale));

        Run("type Width 2", "click Generate");
        // 2 × 2 = 4 rather than 6 + 4, so a new Generate removes the old cells.
        Assert.Equal(4, Named("Cell(Clone)").Length);
    }

    [Fact]
    public void EntriesSpawnOneTokenEach()
    {
        // Clicking entry 0 twice still leaves a single GM token.
        Run("host", "join", "click btnSpawnTokenPanel", "click 0", "click 0", "click 1");
        var gmToken = Assert.Single(Named("GMToken(Clone)"));
        Assert.Equal(0, Owner(gmToken));
        Assert.Equal(-0.1f, gmToken.transform.position.z);
        Assert.Equal(1, Owner(Find("PlayerToken(Clone)")));
    }

    [Fact]
    public void GmDragsItsTokenToACellAndTheMapAfterF()
    {
        Run("host", "click btnGeneratePanel", "click Generate", "click btnSpawnTokenPanel", "click 0");
        var token = Find("GMToken(Clone)").transform;
        Run(Drag(token.position, new Vector3(7.3f, 5.2f, -0.1f)));
        // The drop at (7.3, 5.2) snaps to the cell centre (8, 6) and keeps z at -0.1.
        Assert.Equal(new Vector3(8, 6, -0.1f), token.position);

        var map = Find("Map(Clone)").transform;
        var start = map.position;
        var grab = start + new Vector3(-6, -3.5f, 0);
        Run(Drag(grab, grab + new Vector3(1.1f, 0.7f, 0)));
        // Before F is pressed, the map ignores the drag; afterwards it moves by exactly the drag
        // offset, with no snapping.
        Assert.Equal(start, map.position);
        Run("key F");
        Run(Drag(grab, grab + new Vector3(1.1f, 0.7f, 0)));
        Assert.Equal(start + new Vector3(1.1f, 0.7f, 0), map.position);
    }

    [Fact]
    public void OnlyTheOwnerDragsAPlayerToken()
    {
        Run("host", "join", "click btnGeneratePanel", "click Generate", "click btnSpawnTokenPanel", "click 1");
        var token = Find("PlayerToken(Clone)").transform;
        var start = token.position;
        // Sends the following input as connection 0, the host, which does not own this token.
        Run("as 0");
        Run(Drag(start, new Vector3(11.3f, 3.2f, -0.1f)));
        Assert.Equal(start, token.position);
        Run("as 1");
        Run(Drag(start, new Vector3(11.3f, 3.2f, -0.1f)));
        Assert.Equal(new Vector3(12, 4, -0.1f), token.position);
    }

    [Fact]
    public void ClicksBuildAWallThatWLetsTheGmDrag()
    {
        // L starts wall mode, two left clicks set the ends (2,1) and (5,5), and the second L
        // finishes the wall.
        Run("host", "key L", Mouse(new Vector3(2, 1, 0)), "press 0", "release 0", Mouse(new Vector3(5, 5, 0)), "press 0", "release 0", "key L");
        var wall = Find("Wall(Clone)").transform;
        Assert.Equal(new Vector3(2, 1, -0.1f), wall.position);
        // The ends form a 3-4-5 triangle, so the length is 5 and the y scale is 5 / 1.9.
        Assert.Equal(5 / 1.9f, wall.localScale.y, 3);
        // 2·atan2(z, w) turns the z-axis quaternion back into degrees; the -90 follows from the
        // wall lying along its local y axis.
        Assert.Equal(MathF.Atan2(4, 3) * Mathf.Rad2Deg - 90, 2 * MathF.Atan2(wall.rotation.z, wall.rotation.w) * Mathf.Rad2Deg, 2);

        Run("key W");
        // The grab at (3.5, 3) is the wall's midpoint, and the drag offset (1.1, 0.7) moves the
        // wall from (2,1) to (3.1,1.7) without snapping.
        Run(Drag(new Vector3(3.5f, 3, -0.1f), new Vector3(4.6f, 3.7f, -0.1f)));
        Assert.Equal(new Vector3(3.1f, 1.7f, -0.1f), wall.position);
    }

    [Fact]
    public void AWallHidesTheLightBehindIt()
    {
        Run("host", "click btnSpawnTokenPanel", "click 0");
        var token = Find("GMToken(Clone)").transform.position;
        // A wall 4 long across the middle of the line from the token to Light1 at (6, 0).
        var toLight = new Vector3(6 - token.x, -token.y, 0);
        var middle = new Vector3((token.x + 6) / 2, token.y / 2, 0);
        // Perpendicular to toLight with length 2, so middle ± across gives a wall 4 long.
        var across = new Vector3(-toLight.y, toLight.x, 0).normalized * 2;
        // Waiting 10 lets the light visibility update before the asserts.
        Run("key L", Mouse(middle - across), "press 0", "release 0", Mouse(middle + across), "press 0", "release 0", "key L", "wait 10");
        Assert.False(Find("Light1").GetComponent<Light2D>().enabled);
        Assert.True(Find("Light2").GetComponent<Light2D>().enabled);
        Assert.False(Find("Light3").GetComponent<Light2D>().enabled);
    }

    [Fact]
    public void RightDragMovesTheRigAndTheWheelZooms()
    {
        // A right drag from screen centre by +100 x and -50 y moves the rig to negative x and
        // positive y.
        Run("host", "mouse 960 540", "press 1", "mouse 1060 490", "release 1");
        var rig = Find("GameMaster").transform.position;
        Assert.True(rig.x < 0 && rig.y > 0);
        var camera = Find("GMCam").GetComponent<Camera>();
        Assert.True(camera.transform.position.x < 0 && camera.transform.position.y > 0);

        // One step out gives 75; the larger scrolls show the field of view stops at 130 and at 60.
        Run("scroll -1");
        Assert.Equal(75, camera.fieldOfView);
        Run("scroll -10");
        Assert.Equal(130, camera.fieldOfView);
        Run("scroll 10");
        Assert.Equal(60, camera.fieldOfView);
    }

    [Fact]
    public void DropdownSampleNeedsASelection()
    {
        var result = Find("Result").GetComponent<TMP_Text>();
        Run("click Submit");
        Assert.Equal("Error: Please make a selection", result.text);
        // Picks index 2 and index 1, which the result text then reports as "2 - 1".
        Run("pick Dropdown 2", "pick DropdownWithPlaceholder 1", "click Submit");
        Assert.Equal("Selected values:\n2 - 1", result.text);
    }

    [Fact]
    public void NearestCellCenterClampsToTheGrid()
    {
        Run("host", "click btnGeneratePanel", "type Width 3", "type Height 2", "click Generate");
        var grid = Find("GridManager(Clone)").GetComponent<GridTest>();
        // Points outside the grid clamp to the nearest corner cell: (4, 2) for the far corner of a
        // 3 × 2 grid, (0, 0) for the near one, both at z -0.1.
        Assert.Equal(new Vector3(4, 2, -0.1f), grid.GetNearestCellCenter(new Vector3(50, 30, 0)));
        Assert.Equal(new Vector3(0, 0, -0.1f), grid.GetNearestCellCenter(new Vector3(-5, -9, 0)));
    }
}
