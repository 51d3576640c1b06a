/*
 * Asset, creatable from Unity's Create menu, holding a list of prefab-and-key tile definitions.
 */
using System.Collections;using System.Collections.Generic;using System.Linq;using UnityEngine;using Staple;

namespace WandWars
{
	[CreateAssetMenu]
	public class TileMapEditorTileSet : ScriptableObject 
	{
		public List<TileMapEditorTileDefinition> Tiles;	
	}
}
