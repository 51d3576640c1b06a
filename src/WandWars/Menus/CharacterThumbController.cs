/*
 * Builds a thumbnail for each campaign character of the configured CampaignType under this
 * transform, then keeps an arrow gliding toward the thumbnail of the character selected in Box.
 * Awake destroys any thumbnails already in the hierarchy and fills thumbByCharacter. Start and the
 * Box change callback look up the selected character in that dictionary, so the selection must be
 * one of the created thumbnails. Update eases the arrow's position and tint toward that target
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace WandWars
{
    public class CharacterThumbController : MonoBehaviour
    {
        public CharacterSelectionBox Box;

        public CharacterThumb ThumbPrefab;
        public Transform ArrowTransform;
        public Image Arrow;
        public float ArrowSmoothTime = 0.3f;
        public CampaignType CampaignType;
        private CharacterThumb targetThumb;
        private Vector3 arrowVelocity;
        /// <summary>
        /// Key is the character; Add throws if the same character comes up twice in the filtered
        /// list.
        /// </summary>
        private Dictionary<Character, CharacterThumb> thumbByCharacter = new Dictionary<Character, CharacterThumb>();

        private void Awake()
        {
            // Removes thumbnails already under this object before new ones are generated; Destroy
            // takes effect at the end of the frame.
            foreach (var existingThumb in GetComponentsInChildren<CharacterThumb>())
            {
                Destroy(existingThumb.gameObject);
            }

            // Locked characters are included, and ordering by CampaignOrderIndex sets the sibling
            // order of the created thumbnails.
            var characters = Game.GlobalResources.GetCharacters(includeLocked: true).Where(x => x.HasCampaign).OrderBy(x => x.CampaignOrderIndex).ToList();

            for (int i = 0; i < characters.Count; i++)
            {
                var character = characters[i];
                if (character.CampaignType != CampaignType) continue;

                var thumb = Instantiate(ThumbPrefab);
                thumb.transform.SetParent(transform, false);
                thumb.SetCharacter(character);

                thumbByCharacter.Add(character, thumb);
            }
            // Moving the arrow last in sibling order draws it on top of the thumbnails created
            // above.
            ArrowTransform.SetAsLastSibling();
        }

        private void OnEnable()
        {
            Box.OnCharacterChange.AddListener(OnCharacterChange);
            Box.OnCharacterChange.AddListener(OnCharacterConfirm);
        }

        private void OnDisable()
        {
            Box.OnCharacterChange.RemoveListener(OnCharacterChange);
            Box.OnCharacterChange.RemoveListener(OnCharacterConfirm);
        }

        private void Start()
        {
            // Snaps the arrow to the starting selection so it does not glide in from its scene
            // position.
            targetThumb = thumbByCharacter[Box.SelectedCharacter];
            ArrowTransform.position = targetThumb.transform.position;
        }

        private void OnCharacterChange()
        {
            targetThumb = thumbByCharacter[Box.SelectedCharacter];
            targetThumb.Interact();
        }

        private void OnCharacterConfirm()
        {
        }

        private void Update()
        {
            // SmoothDamp keeps arrowVelocity between frames; ArrowSmoothTime sets roughly how many
            // seconds the arrow takes to catch the target.
            ArrowTransform.position = Vector3.SmoothDamp(ArrowTransform.position, targetThumb.transform.position, ref arrowVelocity, ArrowSmoothTime);
            // The step is Time.deltaTime * 10, so how far the tint moves each frame scales with
            // frame time.
            Arrow.color = Arrow.color.MoveTowardsColor(Box.SelectedCharacter.Color, Time.deltaTime * 10f);
        }
    }
}
