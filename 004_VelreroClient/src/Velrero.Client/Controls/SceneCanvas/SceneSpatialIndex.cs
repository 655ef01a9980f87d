/*
 * Buckets scene objects into a uniform grid of square cells so that a view rectangle can find
 * nearby objects without scanning them all. Each object is stored in every cell its bounds touch,
 * and a reverse map remembers those cell keys so it can be moved or removed later. Update
 * recomputes the cells and only rewrites buckets when they changed. Query walks the cells under a
 * rectangle and uses a per-call token stamped on each object to report it once.
 */
using System.Collections.Generic;
using System;
using Windows.Foundation;

namespace Velrero.Client.Controls.SceneCanvas;

internal sealed class SceneSpatialIndex
{
    /// <summary>
    /// Cell key to the objects overlapping that cell; empty buckets are dropped so Count reflects
    /// only occupied cells.
    /// </summary>
    private readonly Dictionary<long, List<SceneCanvasObject>> _cells = new();
    /// <summary>
    /// Per-object record of the cell keys it was last inserted under, needed because current bounds
    /// may differ from those used at insertion.
    /// </summary>
    private readonly Dictionary<SceneCanvasObject, List<long>> _objectCells = new();
    private readonly float _cellSizeMeters;

    public SceneSpatialIndex(float cellSizeMeters)
    {
        // Cell size is floored at 0.1 m, so zero or negative input cannot cause division by zero
        // in ToCellX/ToCellY.
        _cellSizeMeters = Math.Max(0.1f, cellSizeMeters);
    }

    public void Clear()
    {
        _cells.Clear();
        _objectCells.Clear();
    }

    public void Add(SceneCanvasObject sceneObject)
    {
        // Delegates to Update, so adding an already indexed object re-buckets it instead of
        // inserting duplicates.
        Update(sceneObject);
    }

    public bool Remove(SceneCanvasObject sceneObject)
    {
        if (sceneObject == null)
            return false;

        if (!_objectCells.TryGetValue(sceneObject, out List<long>? existingKeys))
            return false;

        foreach (long key in existingKeys)
        {
            if (_cells.TryGetValue(key, out List<SceneCanvasObject>? bucket))
            {
                bucket.Remove(sceneObject);
                if (bucket.Count == 0)
                    _cells.Remove(key);
            }
        }

        _objectCells.Remove(sceneObject);
        return true;
    }

    public void Update(SceneCanvasObject sceneObject)
    {
        if (sceneObject == null)
            return;

        List<long> keys = CollectKeys(sceneObject.SpatialBoundsMeters);
        if (_objectCells.TryGetValue(sceneObject, out List<long>? currentKeys))
        {
            // The comparison is order-sensitive; it works because CollectKeys always emits keys
            // row by row in the same order for the same cell range.
            if (HaveSameKeys(currentKeys, keys))
                return;

            RemoveFromCells(sceneObject, currentKeys);
        }

        _objectCells[sceneObject] = keys;
        AddToCells(sceneObject, keys);
    }

    public void Query(Rect worldBoundsMeters, List<SceneCanvasObject> destination, int queryToken)
    {
        if (destination == null)
            return;

        if (_cells.Count == 0)
            return;

        int minX = ToCellX(worldBoundsMeters.X);
        int minY = ToCellY(worldBoundsMeters.Y);
        int maxX = ToCellX(worldBoundsMeters.X + worldBoundsMeters.Width);
        int maxY = ToCellY(worldBoundsMeters.Y + worldBoundsMeters.Height);

        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                long key = MakeKey(x, y);
                if (!_cells.TryGetValue(key, out List<SceneCanvasObject>? bucket))
                    continue;

                foreach (SceneCanvasObject sceneObject in bucket)
                {
                    // An object spanning several cells appears in several buckets, so the token
                    // stops it from being added twice; callers must pass a token not used by the
                    // previous query, or objects still carrying it are skipped.
                    if (sceneObject.LastQueryToken == queryToken)
                        continue;

                    // The token is stamped before the visibility and intersection tests so
                    // rejected objects are not re-tested in later cells.
                    sceneObject.LastQueryToken = queryToken;
                    if (!sceneObject.IsVisible || !Intersects(worldBoundsMeters, sceneObject.SpatialBoundsMeters))
                        continue;

                    destination.Add(sceneObject);
                }
            }
        }
    }

    private List<long> CollectKeys(Rect boundsMeters)
    {
        Rect normalized = NormalizeRect(boundsMeters);
        int minX = ToCellX(normalized.X);
        int minY = ToCellY(normalized.Y);
        int maxX = ToCellX(normalized.X + normalized.Width);
        int maxY = ToCellY(normalized.Y + normalized.Height);

        // Capacity equals the cell count, e.g. bounds covering cells x 0..1, y 0..2 gives 2 * 3 =
        // 6 keys.
        List<long> keys = new((maxX - minX + 1) * (maxY - minY + 1));
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                keys.Add(MakeKey(x, y));
            }
        }

        return keys;
    }

    private void AddToCells(SceneCanvasObject sceneObject, List<long> keys)
    {
        foreach (long key in keys)
        {
            if (!_cells.TryGetValue(key, out List<SceneCanvasObject>? bucket))
            {
                bucket = [];
                _cells[key] = bucket;
            }

            bucket.Add(sceneObject);
        }
    }

    private void RemoveFromCells(SceneCanvasObject sceneObject, List<long> keys)
    {
        foreach (long key in keys)
        {
            if (!_cells.TryGetValue(key, out List<SceneCanvasObject>? bucket))
                continue;

            bucket.Remove(sceneObject);
            if (bucket.Count == 0)
                _cells.Remove(key);
        }
    }

    private static bool HaveSameKeys(List<long> currentKeys, List<long> nextKeys)
    {
        if (ReferenceEquals(currentKeys, nextKeys))
            return true;
        if (currentKeys == null || nextKeys == null)
            return false;
        if (currentKeys.Count != nextKeys.Count)
            return false;

        for (int i = 0; i < currentKeys.Count; i++)
        {
            if (currentKeys[i] != nextKeys[i])
                return false;
        }

        return true;
    }

    private int ToCellX(double x)
    {
        // Floor keeps negative coordinates in negative cells: with 2 m cells, 3.9 maps to 1 and
        // -0.5 to -1. A right edge exactly on a boundary, such as 2.0, maps to cell 1.
        return (int)Math.Floor(x / _cellSizeMeters);
    }

    private int ToCellY(double y)
    {
        return (int)Math.Floor(y / _cellSizeMeters);
    }

    private static long MakeKey(int x, int y)
    {
        // X fills the high 32 bits; casting y to uint zero-extends it so a negative y cannot
        // overwrite x, e.g. x = 1, y = -1 gives 0x1_FFFFFFFF.
        return ((long)x << 32) ^ (uint)y;
    }

    private static bool Intersects(Rect a, Rect b)
    {
        // Strict comparisons mean rectangles that only share an edge do not count as intersecting.
        return a.X < (b.X + b.Width)
            && (a.X + a.Width) > b.X
            && a.Y < (b.Y + b.Height)
            && (a.Y + a.Height) > b.Y;
    }

    private static Rect NormalizeRect(Rect rect)
    {
        double x = rect.X;
        double y = rect.Y;
        double width = rect.Width;
        double height = rect.Height;

        // A negative width or height is folded into a positive extent by moving the origin to the
        // other corner.
        if (width < 0)
        {
            x += width;
            width = -width;
        }

        if (height < 0)
        {
            y += height;
            height = -height;
        }

        return new Rect(x, y, Math.Max(0, width), Math.Max(0, height));
    }
}
