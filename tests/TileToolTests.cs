/*
 * Covers three tile tools: random replacement of one reference tile within a rectangle, a
 * source-to-target mapping copy, and a batch tool that overwrites every non-empty cell across
 * several tilemaps with a list of tiles in turn. Map and At build and read small tilemaps by cell.
 * The tools run either on start, during Host.Frame, or through their public methods, and the tests
 * compare the cells and the exact Host.Logs lines. Private fields are set through Host.SetField.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class TileToolTests : GameTest
{
    /// <summary>
    /// The tile names appear in the expected log lines and in the concatenated strings of the batch
    /// test.
    /// </summary>
    private readonly Tile a = Asset<Tile>("A"), b = Asset<Tile>("B"), c = Asset<Tile>("C"), x = Asset<Tile>("X"), y = Asset<Tile>("Y"), z = Asset<Tile>("Z");

    private static Tilemap Map(string name, params (int x, int y, TileBase tile)[] cells)
    {
        var map = Obj(name).AddComponent<Tilemap>();
        foreach (var cell in cells) map.SetTile(new Vector3Int(cell.x, cell.y), cell.tile);
        return map;
    }

    private static TileBase At(Tilemap map, int x, int y) => map.GetTile(new Vector3Int(x, y));

    [Fact]
    public void J30_TileTools()
    {
        Tilemap ground = null, source = null, target = null, walls = null, props = null;
        FloorReplacer floorReplacer = null;
        TileReplacer tileReplacer = null;
        TilemapBatchReplacer batch = null;
        Host.Build(() =>
        {
            // Only (0, 0) and (1, 0) hold A inside the area. (5, 5) lies outside a 5×5 area at the
            // default start position.
            ground = Map("Ground", (0, 0, a), (1, 0, a), (2, 0, b), (5, 5, a));
            floorReplacer = ground.gameObject.AddComponent<FloorReplacer>();
            floorReplacer.targetTilemap = ground;
            floorReplacer.referenceTile = a;
            floorReplacer.replacementTiles = new TileBase[] { x, y };
            floorReplacer.areaSize = new Vector2Int(5, 5);
            floorReplacer.replaceOnStart = true;

            source = Map("Source", (0, 0, a), (1, 1, a), (2, 2, b), (3, 3, c));
            // The target's Y at (3, 3) is kept, because C in the source has no mapping.
            target = Map("Target", (3, 3, y));
            tileReplacer = Obj("TileReplacer").AddComponent<TileReplacer>();
            tileReplacer.sourceTilemap = source;
            tileReplacer.targetTilemap = target;
            Host.SetField(tileReplacer, "referenceTiles", new TileBase[] { a, b });
            Host.SetField(tileReplacer, "replacementTiles", new TileBase[] { x, y });
            tileReplacer.replaceOnStart = true;

            walls = Map("Walls", (0, 0, a), (0, 2, b));
            props = Map("Props", (4, 4, c));
            batch = Obj("Batch").AddComponent<TilemapBatchReplacer>();
            // The null entry among the tilemaps is skipped without stopping the run.
            Host.SetField(batch, "targetTilemaps", new List<Tilemap> { walls, null, props });
            Host.SetField(batch, "replacementTiles", new List<TileBase> { x, y });
            Host.SetField(batch, "replaceOnStart", true);
        });
        // The editor's menu reports before play.
        floorReplacer.CountReferenceTilesInArea();
        tileReplacer.CountReferenceTilesInArea();
        tileReplacer.ValidateTileMapping();
        // These counts run before the frame, so they report the tiles before any replacement.
        batch.CountNonEmptyTiles();
        Host.Frame();
        // After replacement, the area holds no reference tiles, so this reports 0.
        floorReplacer.CountReferenceTilesInArea();

        Assert.Contains(At(ground, 0, 0), new[] { x, y });
        Assert.Contains(At(ground, 1, 0), new[] { x, y });
        Assert.Same(b, At(ground, 2, 0));
        Assert.Same(a, At(ground, 5, 5)); // outside the area
        // Source A cells become X and the B cell becomes Y in the target; the source keeps its own
        // tiles.
        Assert.Equal(new[] { x, x, y, y }, new[] { At(target, 0, 0), At(target, 1, 1), At(target, 2, 2), At(target, 3, 3) });
        Assert.Same(a, At(source, 0, 0));
        Assert.Equal(new[] { x, null, y }, new[] { At(walls, 0, 0), At(walls, 0, 1), At(walls, 0, 2) });
        // Walls take X then Y, and the props cell continues the cycle with X, so three tiles are
        // replaced in total.
        Assert.Same(x, At(props, 4, 4)); // the cycle runs on across tilemaps
        // The three counts come first. On start only the mapping and batch tools log; the floor
        // replacer's own replacement logs nothing.
        Assert.Equal(new[]
        {
            "FloorReplacer: 2 reference tiles in the area",
            "TileReplacer: A: 2 tiles",
            "TileReplacer: B: 1 tiles",
            "TileReplacer: 3 reference tiles in the area",
            "TileReplacer: 2 valid tile mappings",
            "TilemapBatchReplacer: 3 non-empty tiles",
            "TileReplacer: A -> X: 2 tiles",
            "TileReplacer: B -> Y: 1 tiles",
            "TileReplacer: replaced 3 tiles",
            "TilemapBatchReplacer: replaced 3 tiles",
            "FloorReplacer: 0 reference tiles in the area",
        }, Host.Logs);
    }

    [Fact]
    public void FloorReplacer_RandomReplacementInsideTheArea()
    {
        // Reference tiles fill 2..4 x 2..4 but for a B at the centre, and sit just outside on each side.
        var ground = Map("Ground", (1, 3, a), (5, 3, a), (3, 1, a), (3, 5, a));
        for (int i = 2; i < 5; i++) for (int j = 2; j < 5; j++) ground.SetTile(new Vector3Int(i, j), i == 3 && j == 3 ? b : a);
        var replacer = ground.gameObject.AddComponent<FloorReplacer>();
        replacer.targetTilemap = ground;
        replacer.referenceTile = a;
        replacer.replacementTiles = new TileBase[0];
        replacer.startPosition = new Vector2Int(2, 2);
        replacer.areaSize = new Vector2Int(3, 3);

        // With an empty replacement list, the call leaves every cell as it was.
        replacer.ReplaceTilesInArea(); // nothing to replace with
        Assert.Same(a, At(ground, 2, 2));

        replacer.replacementTiles = new TileBase[] { x, y, z };
        replacer.ReplaceTilesInArea();
        var replaced = (from i in Enumerable.Range(2, 3) from j in Enumerable.Range(2, 3) where i != 3 || j != 3 select At(ground, i, j)).ToList();
        // Eight A cells are redrawn at random, and all three replacement tiles are expected among
        // them. B at the centre is not a reference tile, and the four A cells just outside the
        // area keep A.
        Assert.Equal(new[] { x, y, z }, replaced.Distinct().OrderBy(t => t.name)); // each tile can be drawn
        Assert.Same(b, At(ground, 3, 3));
        Assert.Equal(new[] { a, a, a, a }, new[] { At(ground, 1, 3), At(ground, 5, 3), At(ground, 3, 1), At(ground, 3, 5) });

        // A single cell is replaced wherever it is, if it holds the reference tile.
        replacer.ReplaceSingleTile(5, 3);
        // (5, 3) lies outside the area but holds A, so it is replaced. (3, 3) holds B and is left
        // alone.
        replacer.ReplaceSingleTile(3, 3);
        Assert.Contains(At(ground, 5, 3), new[] { x, y, z });
        Assert.Same(b, At(ground, 3, 3));
    }

    [Theory]
    [InlineData(true, "XYZXY")]
    [InlineData(false, "XYZZZ")]
    public void BatchReplacer_CyclesOrSticksOnTheLastTile(bool cycle, string expected)
    {
        var first = Map("First", (0, 0, a), (1, 0, a), (2, 0, b));
        var second = Map("Second", (0, 0, c), (0, 1, c));
        var batch = Obj("Batch").AddComponent<TilemapBatchReplacer>();
        Host.SetField(batch, "cycleReplacementTiles", cycle);
        // The repeat of first and the null are not added, so only 5 cells are counted.
        foreach (var map in new[] { first, second, first, null }) batch.AddTilemap(map);
        // The duplicate x and the null are dropped, leaving x, y, z. Cycling gives X Y Z X Y;
        // without cycling, the last tile repeats, giving X Y Z Z Z.
        foreach (var tile in new TileBase[] { x, y, z, x, null }) batch.AddReplacementTile(tile);

        batch.ReplaceAllNonEmptyTiles();
        batch.ReplaceAllNonEmptyTiles(); // each run starts again from the first tile
        var tiles = new[] { At(first, 0, 0), At(first, 1, 0), At(first, 2, 0), At(second, 0, 0), At(second, 0, 1) };
        Assert.Equal(expected, string.Concat(tiles.Select(t => t.name)));
        Assert.Equal("TilemapBatchReplacer: replaced 5 tiles", Host.Logs.Last());

        batch.RemoveTilemap(first);
        batch.CountNonEmptyTiles();
        Assert.Equal("TilemapBatchReplacer: 2 non-empty tiles", Host.Logs.Last());
        batch.ClearReplacementTiles();
        batch.ReplaceAllNonEmptyTiles(); // nothing to replace with: no run, no report
        batch.ClearTilemaps();
        batch.CountNonEmptyTiles();
        // The logs are two "replaced 5" lines and one "2 non-empty" line. The run with no tiles
        // and the count with no tilemaps add nothing.
        Assert.Equal(3, Host.Logs.Count);
    }

    [Fact]
    public void TileReplacer_MappingPairsWithNullsAreSkipped()
    {
        var source = Map("Source", (0, 0, a), (1, 0, b), (2, 0, c));
        var target = Map("Target");
        var replacer = Obj("TileReplacer").AddComponent<TileReplacer>();
        replacer.sourceTilemap = source;
        replacer.targetTilemap = target;
        // Pairs are made by index and the extra B is ignored. A→X is valid; null→Y and C→null are
        // skipped, leaving 1 mapping.
        Host.SetField(replacer, "referenceTiles", new TileBase[] { a, null, c, b });
        Host.SetField(replacer, "replacementTiles", new TileBase[] { x, y, null });
        Host.Frame();

        replacer.ValidateTileMapping();
        replacer.ReplaceTilesInArea();
        // Only the A cell is written; the B and C cells stay empty.
        Assert.Equal(new[] { x, null, null }, new[] { At(target, 0, 0), At(target, 1, 0), At(target, 2, 0) });
        Assert.Equal(new[]
        {
            "Warning: TileReplacer: 4 reference tiles but 3 replacement tiles; the extra ones are ignored",
            "TileReplacer: 1 valid tile mappings",
            "TileReplacer: A -> X: 1 tiles",
            "TileReplacer: replaced 1 tiles",
        }, Host.Logs);

        // Mappings added or removed at run time last until the next operation rebuilds them.
        replacer.AddTileMapping(c, z);
        // Adding and removing a mapping changes lookups at once.
        replacer.RemoveTileMapping(a);
        Assert.Same(z, replacer.GetReplacementTile(c));
        Assert.Null(replacer.GetReplacementTile(a));
        // ReplaceSingleTile rebuilds the mappings from the arrays, so C has no mapping again, the
        // cell stays empty and A maps to X once more.
        replacer.ReplaceSingleTile(2, 0);
        Assert.Null(At(target, 2, 0));
        Assert.Same(x, replacer.GetReplacementTile(a));

        // Without a source tilemap nothing runs or reports.
        replacer.sourceTilemap = null;
        // The log count staying at 4 also shows that the rebuild and the single-tile call logged
        // nothing.
        replacer.CountReferenceTilesInArea();
        Assert.Equal(4, Host.Logs.Count);
    }
}
