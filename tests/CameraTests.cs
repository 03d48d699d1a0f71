/*
 * Drives the main camera through typed Player commands and checks where Camera.main ends up. The
 * tests cover dragging to pan, pinching to zoom, following a station's view point, moving the
 * camera from the map panel, and the top-down break view. Each test starts a returning player with
 * Play, and most add a station with MakeStation. It then moves the camera only through Run
 * commands or direct messages, reads the camera's transform, and finishes by requiring
 * Debug.Errors to be empty.
 */
using UnityEngine;
using Xunit;

[Collection("game")]
public class CameraTests
{
    /// <summary>
    /// Passing Game.Returning writes the saved values that skip the first-run opening, so the
    /// camera is free as soon as the start returns.
    /// </summary>
    static Player Play(string name) { return Game.Start(name, saved: Game.Returning); }

    /// <summary>A station prefab with a city of its own (station building itself is issue 6's).</summary>
    static GameObject MakeStation()
    {
        // The station is instantiated from the prefab at (5, 0, 5), so its SelectableObject child
        // is what the tap commands below reach.
        var station = (GameObject)Object.Instantiate(Resources.Load("Prefab/Station"), new Vector3(5, 0, 5), Quaternion.identity);
        var city = new GameObject("City").AddComponent<CityControllerRules>();
        city.rangeBeacon = new GameObject("Beacon");
        // The city is disabled so its per-frame behaviour does not run; the test only needs it as
        // the station's connectedCity and as the owner of rangeBeacon.
        city.enabled = false;
        station.GetComponent<StationRules>().connectedCity = city;
        // The station and its city are registered with StationManager and the level's city list,
        // so game code that looks them up finds them.
        StationManager.sInstance.Append(station);
        Level01GlobalRules.sInstance.cityControllerArr.Add(city.gameObject);
        return station;
    }

    [Fact]
    public void ADragPansTheCameraByTheDraggedGroundAndStopsAtTheMapEdge()
    {
        var p = Play("camera-drag");
        Transform cam = Camera.main.transform;
        Vector3 start = cam.position;
        // ground is the map distance in x between the two screen points at y 400, the ground the
        // finger crosses in the 200-pixel drag below.
        float ground = GridArithmetic.ScreenCoordsToMapCoords(new Vector3(480, 400)).x - GridArithmetic.ScreenCoordsToMapCoords(new Vector3(280, 400)).x;
        p.Run("drag 480 400 280 400");
        p.Run("wait 2");
        // Moving the finger left should move the camera by that ground distance, with a 10%
        // tolerance either way.
        Assert.InRange(cam.position.x - start.x, ground * 0.9f, ground * 1.1f);
        // A purely horizontal drag must leave z unchanged to one decimal place.
        Assert.Equal(start.z, cam.position.z, 1);
        // Four 840-pixel drags are far more than the zone allows, so the camera ends up pressed
        // against its edge.
        for (int i = 0; i < 4; i++) { p.Run("drag 900 400 60 400"); p.Run("wait 1"); }
        // TerrainGrid.txt: the camera's zone ends at x = 2000.
        Assert.InRange(cam.position.x, 1600f, 2000f);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void APinchZoomsWithinTheHeightLimitsAndDoesNotPan()
    {
        var p = Play("camera-pinch");
        Transform cam = Camera.main.transform;
        Vector3 start = cam.position;
        // A negative pinch amount raises the camera by at least 50 and keeps it no higher than
        // 610.1.
        p.Run("pinch 480 320 -150");
        p.Run("wait 1");
        Assert.InRange(cam.position.y, start.y + 50, 610.1f);
        // x is compared exactly, because a pinch must not move the camera sideways at all.
        Assert.Equal(start.x, cam.position.x);
        p.Run("pinch 480 320 -600");
        p.Run("wait 1");
        // A larger pinch out stops at the top limit of 610.1.
        Assert.Equal(610.1f, cam.position.y, 2);
        p.Run("pinch 480 320 2000");
        p.Run("wait 1");
        // A large positive pinch stops at the bottom limit of 40.1.
        Assert.Equal(40.1f, cam.position.y, 2);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TappingAStationFollowsItsCirclingViewUntilTheTownPanelCloses()
    {
        var p = Play("camera-follow");
        GameObject station = MakeStation();
        Transform cam = Camera.main.transform;
        Vector3 free = cam.position;
        p.Run("tap Station(Clone)/SelectableObject");
        // Tapping the station opens the Town panel and also starts the follow.
        Assert.True(GUIPanelManager.GetPanel("Town").gameObject.active);
        Transform view = station.transform.Find("SelectableObject/CameraPivot/StationCameraPos");
        // The camera is parented to the station's view point.
        Assert.Same(view, cam.parent);
        Vector3 first = cam.position;
        p.Run("wait 1");
        Assert.True(Vector3.Distance(view.position, cam.position) < 0.01f);
        // One second later, the camera still sits on the view point but is more than 10 units from
        // where it was right after the tap, because the pivot carries the view around.
        Assert.True(Vector3.Distance(first, cam.position) > 10);
        p.Run("tap GUI/Town/Close");
        Assert.Null(cam.parent);
        // Closing the panel unparents the camera and restores the exact position saved before the
        // tap.
        Assert.Equal(free, cam.position);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TheInfoOrSelectFollowFromFreeModeRidesTheTargetsFirstViewPoint()
    {
        var p = Play("camera-info");
        GameObject station = MakeStation();
        Transform cam = Camera.main.transform;
        // A fresh guiGroup is set before the follow method is called directly, without a tap.
        CameraControl.sInstance.guiGroup = new GameObject("Info");
        CameraControl.sInstance.InfoOrSelectButtonFollowObject(station.transform.Find("SelectableObject").gameObject);
        p.Run("wait 1");
        // Following from free mode takes the first view point under the station's CameraPivot.
        Assert.Same(station.transform.Find("SelectableObject/CameraPivot/StationCameraPos"), cam.parent);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void WhileFollowingAStationAnObjectWithoutViewsOrABuildViewRequestLeavesTheCameraOnItsView()
    {
        var p = Play("camera-follow-keep");
        GameObject station = MakeStation();
        Transform cam = Camera.main.transform;
        Vector3 free = cam.position;
        p.Run("tap Station(Clone)/SelectableObject");
        Transform view = station.transform.Find("SelectableObject/CameraPivot/StationCameraPos");
        // An object that is no SelectableObject is not followed.
        Camera.main.SendMessage("followObject", new GameObject("Plain"));
        // The camera is given a second to react to the message, and it must still be on the
        // station's view afterwards.
        p.Run("wait 1");
        Assert.Same(view, cam.parent);
        // The build view is not entered while following, so leaving it changes nothing.
        Camera.main.SendMessage("SetToBuildView");
        Camera.main.SendMessage("UnSetToBuildView");
        p.Run("wait 1");
        Assert.Same(view, cam.parent);
        // The rotation must also be unchanged, so leaving the build view did not turn the camera.
        Assert.True(view.rotation == cam.rotation);
        p.Run("tap GUI/Town/Close");
        // Closing the panel still returns the camera to the free position saved before the first
        // tap.
        Assert.Equal(free, cam.position);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void TheMapButtonShowsTheMapAndADragOnItMovesTheCameraThere()
    {
        var p = Play("camera-map");
        GameObject beacon = MakeStation().GetComponent<StationRules>().connectedCity.rangeBeacon;
        p.Run("tap GUI/GameFace/Menu/MapButton");
        MapCamController map = MapCamController.sInstance;
        // The map button enables the map camera, shows the marker and reveals the station city's
        // range beacon.
        Assert.True(map.camera.enabled && map.MapMarker.active && beacon.active);
        // From the map's centre 100 px right; the camera goes where the map shows 100 px above the finger.
        p.Run("drag 480 320 580 320");
        Transform cam = Camera.main.transform;
        // The expected x is 100 / 300 × 4600, about 1533.3; z is expected to take the same value.
        Assert.Equal(100f / 300 * 4600, cam.position.x, 1);
        Assert.Equal(100f / 300 * 4600, cam.position.z, 1);
        // After the drag, the camera's position plus map.Offset lands on the map marker.
        Assert.True(Vector3.Distance(cam.position + map.Offset, map.MapMarker.transform.position) < 0.01f);
        p.Run("tap GUI/GameFace/MapClose");
        // Closing the map disables it, hides the beacon again and hands input back to the default
        // receiver.
        Assert.False(map.enabled || beacon.active);
        Assert.Equal(InputRecievers.defaultState, GameInputManager2.sInstance.inputReciever);
        Assert.Empty(Debug.Errors);
    }

    [Fact]
    public void BreakModeLooksStraightDownWithTheViewSizedByTheHeight()
    {
        var p = Play("camera-build");
        p.Run("tap GUI/GameFace/Menu/Build");
        // Break is reached through the Build panel; the short wait lets the view switch take
        // effect.
        p.Run("tap GUI/Build/Break");
        p.Run("wait 0.1");
        Camera cam = Camera.main;
        Assert.True(cam.orthographic);
        Assert.Equal(90f, cam.transform.eulerAngles.x, 1);
        // The orthographic size follows the camera height: for example, at height 400 the size
        // should be 300.
        Assert.Equal(cam.transform.position.y * 0.75f, cam.orthographicSize, 1);
        Assert.Empty(Debug.Errors);
    }
}
