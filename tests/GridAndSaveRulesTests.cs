/*
 * Checks grid arithmetic, parsing of saved vectors, the account stamp and CityGrid occupancy. The
 * local Start wipes a folder and runs a Player with no saved values and with its output discarded.
 * Tests that need a camera or the city grid use Game.Start instead.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("game")]
public class GridAndSaveRulesTests
{
    /// <summary>
    /// Unlike Game.Start, this helper writes no saved values, drops the screen output and waits
    /// only 0.1 seconds.
    /// </summary>
    static Player Start(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", name);
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        var p = new Player(dir, output: s => { });
        p.Run("wait 0.1");
        return p;
    }

    [Fact]
    public void GridCellsAndTheirCentresOnTheMap()
    {
        Start("grid");
        // The expected values fit cells 10 units wide: x 25 falls in cell 2, z -3 falls in cell
        // -1, and y is dropped to 0.
        Assert.Equal(new Vector3(2, 0, -1), GridArithmetic.GetGridFromLocation(new Vector3(25, -7, -3)));
        Vector3 centre = GridArithmetic.GetLocationFromGrid(new Vector3(3, 1, 4));
        // Cell (3, 4) is centred at 35 and 45, half a cell past its lower edge, and the centre is
        // lifted to y 0.1.
        Assert.Equal(35f, centre.x);
        Assert.Equal(45f, centre.z);
        Assert.Equal(0.1f, centre.y, 3);
        // A location off the map gives the (-1, -1, -1) sentinel.
        Assert.Equal(new Vector3(-1, -1, -1), GridArithmetic.GetMapHeightAtLocation(new Vector3(-2500, 0, -2500)));
        var squares = GridArithmetic.ProcessSquares(new Vector3(2, 1, 3), new Vector3(5, 0, 7));
        // For these two inputs, ProcessSquares returns 6 squares; two of them are checked by their
        // position in the list.
        Assert.Equal(6, squares.Count);
        Assert.Equal(new Vector3(5, 0, 8), squares[1]);
        Assert.Equal(new Vector3(6, 0, 7), squares[3]);
    }

    [Fact]
    public void ScreenCentreFindsTheMapUnderTheCamera()
    {
        Game.Start("centre", saved: Game.Returning);
        Vector3 hit = GridArithmetic.CentreScreenMapCoords();
        Assert.NotEqual(new Vector3(-1, -1, -1), hit);
        // The ray from the screen centre hits the ground near y 0, and x is expected near 0.
        Assert.InRange(hit.y, -0.05f, 0.05f);
        Assert.Equal(0f, hit.x, 1);
    }

    [Fact]
    public void SavedVectorsParseBack()
    {
        var v = new Vector3(12.5f, -3f, 400f);
        // A vector written with ToString must parse back to the same value.
        Assert.Equal(v, StringParser.ParseVector3(v.ToString()));
        // An unparsable component gives the (-1, -1, -1) sentinel.
        Assert.Equal(new Vector3(-1, -1, -1), StringParser.ParseVector3("(a, 1, 2)"));
    }

    [Fact]
    public void AccountStampSurvivesTheWipeAndARestart()
    {
        Start("account");
        AccountManagerCS.setKeyInt("Money", 5);
        AccountManagerCS.setUpAccountManagerCS(true);
        // Setting up with true wipes the stored Money, so the default of 7 is returned instead of
        // 5.
        Assert.Equal(7, AccountManagerCS.getKeyInt("Money", 7));
        Assert.Equal(AccountManagerCS.CURRENT_VERSION, PlayerPrefs.GetInt("AccountHasBeenSetup"));
        PlayerPrefs.Save();
        PlayerPrefs.Reload();
        // The setup stamp equals CURRENT_VERSION and survives a save followed by a reload.
        Assert.True(PlayerPrefs.HasKey("AccountHasBeenSetup"));
    }

    [Fact]
    public void ARangeCheckCoversEveryCellOfAnOddOrOneWideFootprint()
    {
        Game.Start("grid-range", saved: Game.Returning);
        var grid = CityGrid.GetInstance();
        // Cell (1, 0, 1): a footprint of 3 runs -1..1 around its root, one of 1 only over it.
        grid.OccupyCells(new BuildingGriddable(null), new List<Vector3> { new Vector3(15, 0, 15) });
        // With root 0 and a width of 3, the range runs from -1 to 1 in x and z, so it covers the
        // occupied cell.
        Assert.True(grid.IsGridCellRangeOccupied(Vector3.zero, new Vector3(3, 1, 3)));
        // With root x 1, width 1 in x and 3 in z, the range covers z -1 to 1 at x 1, which
        // includes the occupied cell.
        Assert.True(grid.IsGridCellRangeOccupied(new Vector3(1, 0, 0), new Vector3(1, 1, 3)));
        // With root x -1, the range runs from -2 to 0 and misses the occupied cell at x 1.
        Assert.False(grid.IsGridCellRangeOccupied(new Vector3(-1, 0, 0), new Vector3(3, 1, 3)));
    }

    [Fact]
    public void AGoneBuildingLeavesTheOtherOccupantsOfItsColumn()
    {
        Game.Start("grid-column");
        var grid = CityGrid.GetInstance();
        var gone = new BuildingGriddable(null, BuildingTypes.cityGeneratedBuilding, 0, Vector3.one, new Vector2[0], Vector3.zero, 0, 0);
        var above = new BuildingGriddable(null, BuildingTypes.station, 0, Vector3.one, new Vector2[0], Vector3.zero, 0, 0);
        // The building that is removed shares the x 5, z 5 column with the station placed above
        // it, and it also holds a cell of its own at x 15.
        grid.OccupyCells(gone, new List<Vector3> { new Vector3(5, 1, 5), new Vector3(15, 6, 5) });
        grid.OccupyCells(above, new List<Vector3> { new Vector3(5, 6, 5) });
        grid.TransformAndGridDelete();
        Assert.Same(above, grid.GetOccupierXZ(new Vector3(5, 0, 5), DesiredSelections.station));
        // After the delete, the station still owns its column, and the column at x 15 is left
        // empty.
        Assert.Null(grid.GetOccupierXZ(new Vector3(15, 0, 5), DesiredSelections.nothing));
    }
}
