/*
 * On Start, constructs a ColliderGenerator over the tiles that TileMap.Tiles holds for each listed
 * tile type.
 */
using UnityEngine;

namespace WandWars
{
	public class GenerateTileColliders : MonoBehaviour
	{
		public TileType[] TileTypes;

		void Start () {
			foreach (var item in TileTypes) {
				new ColliderGenerator(TileMap.Tiles[item].ToArray());
			}
		}
	}
}
