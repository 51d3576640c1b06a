/*
 * Plain data for one entry in a trial wave: its prefab and spawned entity, skill, lives, loot,
 * points, shield chance and heart-drop settings.
 */
using UnityEngine;
namespace WandWars
{
    public class WaveEntity
    {
        public string Name;
        public string DisplayName;
        
        public int EnemyIndex = 0;
        public int Skill = 0;

        public int Loot = 0;
        public int Lives;

        public GameObject Prefab = null;
        public GameEntity Entity;

        public float ShieldChance;
        public int Points;

        public float HeartDropChance = 0F;
        public FloatRange NumHearts;
    }
}
