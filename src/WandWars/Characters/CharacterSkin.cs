/*
 * Stores per-animation sprite frames and broom sprites as a skin asset. Apply copies a skin's
 * frames onto a player's animator clips, matched by ID, and CreateSkinFromCurrentEntity does the
 * reverse, capturing a player's current frames into a new skin. A new or empty skin is given a
 * default list of clip IDs in Awake, which also decides which clips a captured skin can hold.
 */
using System.Linq;
using Staple;
using UnityEngine;

namespace WandWars
{
    [CreateAssetMenu]
    public class CharacterSkin : ScriptableObject
    {
        [System.Serializable]
        public class Clip
        {
            public string ID;
            public Sprite[] Frames;
        }

        public string Name;
        public Clip[] Clips;
        public Sprite BroomSprite;
        public Sprite BroomUltimateSprite;
        public Sprite HudPortrait;

        private void Awake()
        {
            // Seeds the seven clip IDs with no frames; CreateInstance runs Awake, so captured
            // skins start with this list.
            if (Clips == null || Clips.Length == 0)
            {
                Clips = new []
                {
                    new Clip { ID = "idle" },
                    new Clip { ID = "cast" },
                    new Clip { ID = "cast_holding" },
                    new Clip { ID = "cast_recovery" },
                    new Clip { ID = "ultimate" },
                    new Clip { ID = "secondary" },
                    new Clip { ID = "talking" }
                };

            }
        }

        /// <summary>
        /// Does nothing for entities that are not PlayerController.
        /// </summary>
        public void Apply(GameEntity entity)
        {
            var player = entity as PlayerController;
            if (player == null)
            {
                return;
            }

            for (var i = 0; i < player.Avatar.Animator.Clips.Length; i++)
            {
                var clip = player.Avatar.Animator.Clips[i];
                for (var j = 0; j < Clips.Length; j++)
                {
                    var newClip = Clips[j];
                    if (newClip.ID == clip.ID)
                    {
                        // An empty frame set leaves the avatar's existing frames for that clip in
                        // place, so a skin can override only some animations.
                        if (newClip.Frames.Length == 0)
                        {
                            continue;
                        }
                        
                        // ToArray copies the frames, so later edits to the clip do not alter the
                        // skin asset's array.
                        clip.Frames = newClip.Frames.ToArray();
                    }
                }
            }

            // Broom sprites are replaced only when both are set, and the normal sprite is shown at
            // once.
            if (BroomSprite != null && BroomUltimateSprite != null)
            {
                var playerAvatar = player.Avatar as PlayerAvatar;
                if (playerAvatar != null && playerAvatar.Broom != null)
                {
                    playerAvatar.Broom.NormalSprite = BroomSprite;
                    playerAvatar.Broom.UltimateSprite = BroomUltimateSprite;

                    playerAvatar.Broom.SetNormalSprite();
                }
            }
        }

        public static CharacterSkin CreateSkinFromCurrentEntity(GameEntity gameEntity)
        {
            var skin = ScriptableObject.CreateInstance<CharacterSkin>();
            
            var player = gameEntity as PlayerController;
            if (player == null)
            {
                // A non-player entity yields an empty default skin.
                return skin;
            }

            for (var i = 0; i < player.Avatar.Animator.Clips.Length; i++)
            {
                var clip = player.Avatar.Animator.Clips[i];
                // Only clips whose ID is in the default list are captured; other animator clips
                // are ignored.
                for (var j = 0; j < skin.Clips.Length; j++)
                {
                    var newClip = skin.Clips[j];
                    if (newClip.ID == clip.ID)
                    {
                        newClip.Frames = clip.Frames.ToArray();
                    }
                }
            }

            var playerAvatar = player.Avatar as PlayerAvatar;
            if (playerAvatar != null && playerAvatar.Broom != null)
            {
                skin.BroomSprite        = playerAvatar.Broom.NormalSprite;
                skin.BroomUltimateSprite = playerAvatar.Broom.UltimateSprite;
            }

            return skin;
        }
    }
}
