/*
 * Builds and edits a grid of sprite tiles, each a child GameObject recorded in the serialized Map
 * list. AddTile and RemoveTile edit Map and then re-skin tiles by auto-tiling. When at least 16
 * sprites are set, each tile's sprite is picked by a 4-bit mask of which of its four neighbours
 * exist. Every neighbour test scans the whole Map, so each re-skin is quadratic in the tile count.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace WandWars
{
	public class EditableTileMap : MonoBehaviour
	{
		[Serializable]
		public struct Tile
		{
			public int X;
			public int Y;
			public Transform Transform;
			public SpriteRenderer SpriteRenderer;

			public Tile(int x, int y, Transform t, SpriteRenderer sr) {
				X = x;
				Y = y;
				Transform = t;
				SpriteRenderer = sr;
			}
		}

		[Flags]
		public enum Neighbour
		{
			Up = 1,
			Right = 2,
			Down = 4,
			Left = 8
		}

		public const int Width = 50;
		public const int Height = 50;

		/// <summary>
		/// Holds one entry per occupied cell; entries whose GameObject was destroyed stay here
		/// until RemoveUnused purges them.
		/// </summary>
		[SerializeField, HideInInspector()] public List<Tile> Map;
		[Header("Auto Tile Sprites")]
		public Sprite[] Sprites;
		public float TileSize = 1;

		public bool AddCollider;
		public bool IsColliderTrigger;

		public GameObject AddTile (int x, int y)
		{
			// No sprites means no tile is created, and an already occupied cell also returns null.
			if (Sprites.Length < 1) {
				return null;
			}

			var tile = Map.Any(t => t.X == x && t.Y == y);

			if (tile) {
				return null;
			}

			RemoveUnused();

			var obj = new GameObject("(" + x + ", " + y + ")");
			obj.transform.SetParent(transform);
			obj.layer = gameObject.layer;
			var rend = obj.AddComponent<SpriteRenderer>();
			if (AddCollider) {
				var collider = obj.AddComponent<BoxCollider2D>();
				// The object's origin sits at the top-left corner of its cell (see the +TileSize
				// on y below), so the collider is shifted half a tile right and down to centre it
				// on the cell.
				collider.offset = new Vector2(TileSize / 2, -TileSize / 2);
				collider.size = new Vector2(TileSize, TileSize);
				collider.isTrigger = IsColliderTrigger;
			}
			obj.transform.localPosition = new Vector3(x * TileSize, y * TileSize + TileSize, 0);
			var newTile = new Tile(x, y, obj.transform, rend);

			Map.Add(newTile);

			// With fewer than 16 sprites there is no full mask table, so every tile simply uses
			// Sprites[0] and no re-tiling happens.
			if (Sprites.Length < 16) {
				newTile.SpriteRenderer.sprite = Sprites[0];
			}
			else {
				TriggerAutoTile();
			}

			return obj;
		}

		/// <summary>
		/// Only the Map entry is dropped; the tile's GameObject is returned to the caller rather
		/// than destroyed here, and null is returned if the cell was empty.
		/// </summary>
		public GameObject RemoveTile (int x, int y) 
		{
			GameObject removedTileObj = null;

			Map.RemoveAll(t => {
				if (t.X == x && t.Y == y) {
					removedTileObj = t.Transform.gameObject;
					return true;
				}
				return false;
			});

			if (removedTileObj != null) {
				RemoveUnused();
				TriggerAutoTile();
			}

			return removedTileObj;
		}
	
		void TriggerAutoTile () {
			if (Sprites.Length < 16) {
				return;
			}

			foreach (var tile in Map) {
				tile.SpriteRenderer.sprite = Sprites[FindTileNumber(tile.X, tile.Y)];
			}
		}

		/// <summary>
		/// Bits follow the Neighbour flags: Up 1, Right 2, Down 4, Left 8. For example, a tile with
		/// tiles above and to its left gets 1 + 8 = 9 and shows Sprites[9]; an isolated tile gets
		/// Sprites[0].
		/// </summary>
		int FindTileNumber(int x, int y) {
			int number = 0;

			if (TileUp(x, y)) {
				number += 1;
			}
			if (TileDown(x, y)) {
				number += 4;
			}
			if (TileRight(x, y)) {
				number += 2;
			}
			if (TileLeft(x, y)) {
				number += 8;
			}

			return number;
		}

		bool TileUp(int x, int y) {
			return Map.Any(t => t.X == x && t.Y == y + 1);
		}

		bool TileDown(int x, int y) {
			return Map.Any(t => t.X == x && t.Y == y - 1);
		}

		bool TileRight(int x, int y) {
			return Map.Any(t => t.X == x + 1 && t.Y == y);
		}

		bool TileLeft(int x, int y) {
			return Map.Any(t => t.X == x - 1 && t.Y == y);
		}

		/// <summary>
		/// Transform compares equal to null once its GameObject has been destroyed, for example
		/// after deleting a tile by hand, so such stale entries are dropped.
		/// </summary>
		void RemoveUnused() {
			Map.RemoveAll(x => x.Transform == null);
		}
	}
}
