/*
 * Serializable pairing of a tile prefab with a keyboard key, stored in TileMapEditorTileSet.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
	[System.Serializable]
	public class TileMapEditorTileDefinition 
	{
		public GameObject Prefab;

		public KeyCode EditorShortcutKey;
	}
}
