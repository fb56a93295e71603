/*
 * Rule tile whose neighbor slots test only occupancy: Any matches any tile in that cell, None
 * matches an empty cell.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "AnyNoneTileRule", menuName = "2D/Tiles/AnyNoneTileRule", order = 51)]
public class AnyNoneTileRule : RuleTile<AnyNoneTileRule.Neighbor>
{
	public class Neighbor
	{
		public const int Any = 1;

		public const int None = 2;
	}

	public override bool RuleMatch(int neighbor, TileBase tile)
	{
		if (neighbor == Neighbor.Any)
		{
			return tile != null;
		}
		// Any other rule code never matches.
		if (neighbor != Neighbor.None)
		{
			return false;
		}
		return tile == null;
	}
}
