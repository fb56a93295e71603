/*
 * Rule tile that matches neighbors by an integer group number, so tiles sharing a tileGroup, or a
 * tile's partnerGroup, connect even when they are different assets.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "GroupTileRule", menuName = "2D/Tiles/GroupTileRule", order = 51)]
public class GroupTileRule : RuleTile<GroupTileRule.Neighbor>
{
	public class Neighbor : RuleTile.TilingRuleOutput.Neighbor
	{
		/// <summary>
		/// Numbering starts at 3, past the inherited This and NotThis codes.
		/// </summary>
		public const int Group = 3;

		public const int Any = 4;

		public const int None = 5;

		public const int PartnerGroup = 6;
	}

	public int tileGroup;

	public int partnerGroup;

	public override bool RuleMatch(int neighbor, TileBase tile)
	{
		switch (neighbor)
		{
		case Neighbor.Group:
			return tile is GroupTileRule && (tile as GroupTileRule).tileGroup == tileGroup;
		case Neighbor.PartnerGroup:
			return tile is GroupTileRule && (tile as GroupTileRule).tileGroup == partnerGroup;
		case Neighbor.Any:
			return tile != null;
		case Neighbor.None:
			return tile == null;
		default:
			// Inherited codes such as This and NotThis keep the base behavior.
			return base.RuleMatch(neighbor, tile);
		}
	}
}
