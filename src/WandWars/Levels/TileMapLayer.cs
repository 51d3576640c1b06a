/*
 * A Width by Height tile grid centred on the layer's transform, also active in edit mode;
 * CreateMap indexes the Tiles objects into Map[x][y] by local position, and the other methods
 * convert and test positions against the grid.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
	[ExecuteInEditMode]
	public class TileMapLayer : MonoBehaviour 
	{
		public CenterOffsetType CenterOffsetType;

		public int Width = 28;

		public int Height = 16;

		public float TileSize = 1f;

		public List<GameObject> Tiles = new List<GameObject>();

		public Tile[][] Map { get; private set; }

		private void Awake()
		{}

		public void CreateMap()
		{
			// Every tile's local position must map inside the grid, or the index below goes out of
			// range.
			Map = new Tile[Width][];

			for (int x = 0; x < Width; ++x)
			{
				Map[x] = new Tile[Height];

				for (int y = 0; y < Height; ++y)
				{
					Map[x][y] = null;
				}
			}

			foreach (GameObject tileObject in Tiles)
			{
				var mapIndex = WorldToMap(tileObject.transform.localPosition.x, tileObject.transform.localPosition.y);

				Map[mapIndex.First][mapIndex.Second] = tileObject.GetComponent<Tile>();
			}
		}

		public Tuple<int, int> WorldToMap(float x, float y)
		{
			// The cast truncates toward zero before centring: with TileSize 1 and Width 28, x =
			// -3.5 gives -3 + 14 = 11.
			return Tuple.New((int)(x / TileSize) + Width / 2, (int)(y / TileSize) + Height / 2);
		}

		public GameObject GetTileObject(Vector3 position)
		{
			return this.Tiles.FirstOrDefault(x => TileContainsPoint(x, position));
		}

		/// <summary>
		/// Floors the offset from the layer origin: a layer at (0.5, 0) and a point at (2.2, 3.7)
		/// give (1, 3).
		/// </summary>
		public Vector3 WorldToLocalGrid(Vector3 position)
		{
			return new Vector3(Mathf.Floor((position.x - this.transform.position.x) / TileSize) * TileSize, 
				Mathf.Floor((position.y - this.transform.position.y) / TileSize) * TileSize,
				0f);
		}

		public Vector3 SnapToGrid(Vector3 position)
		{
			// Grid lines are shifted by the layer position's remainder: a layer at x 0.5 and a
			// point at x 2.2 snap to 0.5 + 1 = 1.5.
			var remainder = new Vector2(Mathf.Abs(this.transform.position.x % TileSize), Mathf.Abs(this.transform.position.y % TileSize));

			return new Vector3(remainder.x + Mathf.Floor((position.x - remainder.x) / TileSize) * TileSize,
				remainder.y + Mathf.Floor((position.y - remainder.y) / TileSize) * TileSize,
				0f);
		}

		public bool IsWithinLayerBounds(Vector3 position)
		{
			var halfWidth = Width / 2f;
			var halfHeight = Height / 2f;

			return position.x >= this.transform.position.x - halfWidth &&
				position.y  >= this.transform.position.y - halfHeight &&
				position.x < this.transform.position.x + halfWidth &&
				position.y < this.transform.position.y + halfHeight;
		}

		private bool TileContainsPoint(GameObject go, Vector3 point)
		{
			var position = go.transform.position;

			return position.x <= point.x && position.x + TileSize > point.x && position.y <= point.y && position.y + TileSize > point.y;
		}
	}
}
