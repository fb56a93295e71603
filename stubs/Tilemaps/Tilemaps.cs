// Stand-in for UnityEngine.Tilemaps (Unity 2D Tilemap) and RuleTile (2D Tilemap Extras); plain, cells kept in dictionaries.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class RuleTile : TileBase
    {
        public virtual bool RuleMatch(int neighbor, TileBase other)
        {
            switch (neighbor)
            {
                case TilingRuleOutput.Neighbor.This: return other == this;
                case TilingRuleOutput.Neighbor.NotThis: return other != this;
            }
            return true;
        }

        public class TilingRuleOutput
        {
            public class Neighbor { public const int This = 1; public const int NotThis = 2; }
        }
    }

    public class RuleTile<T> : RuleTile { }

    // One unit cells with the origin at the object's position.
    public sealed class Tilemap : Behaviour
    {
        internal readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        internal readonly Dictionary<Vector3Int, Sprite> sprites = new Dictionary<Vector3Int, Sprite>();
        internal readonly Dictionary<Vector3Int, GameObject> instantiatedObjects = new Dictionary<Vector3Int, GameObject>();
        BoundsInt m_Bounds;

        public BoundsInt cellBounds => m_Bounds;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            // Clearing a cell also destroys the GameObject its tile instantiated there.
            if (tile == null) { tiles.Remove(position); if (instantiatedObjects.Remove(position, out var go)) Object.Destroy(go); return; }
            // Neither sprites nor instantiatedObjects are filled from the tile, as Unity does from
            // its tile data; they change only when written directly.
            tiles[position] = tile;
            if (m_Bounds.size == Vector3Int.zero) m_Bounds = new BoundsInt(position, new Vector3Int(1, 1, 1));
            else m_Bounds = Encapsulate(m_Bounds, position);
        }

        public void CompressBounds()
        {
            var cells = new HashSet<Vector3Int>(tiles.Keys);
            cells.UnionWith(sprites.Keys);
            cells.UnionWith(instantiatedObjects.Keys);
            m_Bounds = default;
            foreach (var c in cells)
                m_Bounds = m_Bounds.size == Vector3Int.zero ? new BoundsInt(c, new Vector3Int(1, 1, 1)) : Encapsulate(m_Bounds, c);
        }

        static BoundsInt Encapsulate(BoundsInt b, Vector3Int c)
        {
            var min = new Vector3Int(Math.Min(b.xMin, c.x), Math.Min(b.yMin, c.y), Math.Min(b.position.z, c.z));
            var max = new Vector3Int(Math.Max(b.xMax, c.x + 1), Math.Max(b.yMax, c.y + 1), Math.Max(b.position.z + b.size.z, c.z + 1));
            return new BoundsInt(min, new Vector3Int(max.x - min.x, max.y - min.y, max.z - min.z));
        }

        public Sprite GetSprite(Vector3Int position) => sprites.TryGetValue(position, out var s) ? s : null;
        public GameObject GetInstantiatedObject(Vector3Int position) => instantiatedObjects.TryGetValue(position, out var g) ? g : null;

        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            // Only the position is taken off; Unity also applies rotation, scale and the Grid's
            // cell size.
            Vector3 p = worldPosition - transform.position;
            return new Vector3Int((int)Math.Floor(p.x), (int)Math.Floor(p.y), (int)Math.Floor(p.z));
        }
    }
}
