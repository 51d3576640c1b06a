/*
 * Leaves a motion-blur trail of fading sprite copies behind a SpriteRenderer. Awake builds Length
 * TrailItems under a separate parent object in the current scene, so this transform does not carry
 * them along. While Enabled is on, Update makes the first copy smooth-damp toward this object and
 * each later copy toward the one before it, so the copies string out along recent motion. Turning
 * Enabled off starts ReturnToSprite, which pulls the copies in while fading them and hides them
 * once the last one arrives.
 */
namespace WandWars
{
    using System.Collections;
    using System.Collections.Generic;
    using Staple;
    using UnityEngine;

    public class SpriteBlurTrail : MonoBehaviour
    {
        public float DampValue = 0.01f;
        public int Length = 6;
        [Range(0f, 1f)]
        public float Alpha = 0.5f;
        public Material Material;
        public Material SpecialEffectMaterial;
        public string SortingLayerName = string.Empty;
        public float ReturnDampValue;
        public bool StartEnabled;

        private Transform trailParent;
        private SpriteRenderer spriteRenderer;
        private List<TrailItem> trailItems = new List<TrailItem>();
        private bool _enabled;

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            // Acts only on a real change. The coroutine is started and stopped by name, because
            // StopCoroutine with a string stops only coroutines started with that same string.
            // Turning the trail on snaps every copy onto the sprite so the trail does not streak
            // in from an old spot.
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    StopCoroutine("ReturnToSprite");
                    if (_enabled)
                    {
                        foreach (TrailItem item in trailItems)
                        {
                            item.Transform.position = this.transform.position;
                            item.Toggle(true);
                        }
                    }
                    else
                        StartCoroutine("ReturnToSprite");
                }
            }
        }

        void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            // Lies outside this object's hierarchy, so OnDisable and OnDestroy have to deactivate
            // and destroy it directly.
            trailParent = new GameObject(this.name + "_Trail").transform;
            trailParent.SetParent(Staple.Scene.CurrentScene);

            TopDown2DSorter sorter = this.GetComponent<TopDown2DSorter>();
            for (int i = 0; i < Length; i++)
            {
                // Alpha falls linearly along the chain. Length 6 and Alpha 0.5 give 0.5, 0.417,
                // 0.333, 0.25, 0.167 and 0.083.
                TrailItem item = new TrailItem(trailParent, Material, ((float)(Length - i) / (float)Length) * Alpha, spriteRenderer);

                // Copies the sorter's Y offset so the copies sort the same way as the source.
                if (sorter != null)
                    item.SortingOffsetY = sorter.OffsetY;

                if (!string.IsNullOrEmpty(SortingLayerName))
                    item.SortingLayer = SortingLayerName;

                trailItems.Add(item);
            }
        }

        void OnEnable()
        {
            trailParent.gameObject.SetActive(true);

            // The setter acts only on a change, so the loop below still places every copy on the
            // sprite when StartEnabled equals the current value.
            Enabled = StartEnabled;
            foreach (TrailItem item in trailItems)
            {
                item.Transform.position = this.transform.position;
            }
        }

        void Update()
        {
            if (!Enabled) return;

            // Needs at least one item, so Length must be 1 or more.
            TrailItem prevTrailItem = trailItems[0];
            prevTrailItem.Update(this.transform, DampValue);

            for (int trailCount = trailItems.Count, i = 1; i < trailCount; i++)
            {
                TrailItem trailItem = trailItems[i];
                trailItem.Update(trailItems[i - 1].Transform, DampValue);
                // Setting the chain alphas again each frame restores copies faded by an earlier
                // return. Item 0 is not set here and keeps its constructor alpha.
                trailItem.Alpha = ((float)(trailCount - i) / (float)trailCount) * Alpha;
            }
        }

        IEnumerator ReturnToSprite()
        {
            Transform lastItem = trailItems[trailItems.Count - 1].Transform;
            // The smoothing time drops by ReturnDampValue per second and reaches zero after one
            // second, so the copies close in faster the longer the return runs.
            float dampValue = ReturnDampValue;
            float currentAlpha = trailItems[0].Alpha;
            // Ends once the last copy is within 0.1 units of the sprite.
            while (Vector3.Distance(lastItem.position, this.transform.position) > .1f)
            {
                // Fades at 2 per second from item 0's alpha, clamped at 0, so an alpha of 0.5 is
                // gone after 0.25 s.
                currentAlpha -= Time.deltaTime * 2f;
                dampValue -= Time.deltaTime * ReturnDampValue;
                trailItems[0].Update(this.transform, dampValue);
                for (int i = 1; i < trailItems.Count; i++)
                {
                    TrailItem trailItem = trailItems[i];
                    trailItem.Update(trailItems[i - 1].Transform, dampValue);
                    trailItem.Alpha = Mathf.Max(0f, currentAlpha);
                }

                yield return null;
            }

            foreach (TrailItem item in trailItems)
            {
                item.Toggle(false);
            }
        }

        void OnDisable()
        {
            foreach (TrailItem item in trailItems)
            {
                item.Transform.position = this.transform.position;
                item.Toggle(false);
            }

            if (trailParent != null)
                trailParent.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (trailParent != null)
                GameObject.Destroy(trailParent.gameObject);
        }

        /// <summary>
        /// One sprite copy with its own GameObject and SpriteRenderer. It mirrors the source
        /// renderer's sprite, tint and scale, but uses its own alpha.
        /// </summary>
        public class TrailItem
        {
            private SpriteRenderer spriteRenderer;
            private SpriteRenderer sourceRenderer;
            public Transform Transform;
            public float Alpha;
            private Vector3 velocity;
            private string _sortingLayer;
            /// <summary>
            /// True only when the override layer equals the source's layer. In that case Update
            /// keeps following the source's layer.
            /// </summary>
            private bool sameSortingLayer;

            public TrailItem(Transform parent, Material material, float alpha, SpriteRenderer sourceRenderer)
            {
                GameObject itemGO = new GameObject(parent.gameObject.name + "_Item");
                this.Transform = itemGO.transform;
                this.Transform.SetParent(parent);
                this.Transform.localPosition = Vector3.zero;

                this.spriteRenderer = itemGO.AddComponent<SpriteRenderer>();
                this.spriteRenderer.material = material;
                this.spriteRenderer.sortingOrder = sourceRenderer.sortingOrder;
                this.spriteRenderer.sortingLayerID = sourceRenderer.sortingLayerID;

                this.sourceRenderer = sourceRenderer;
                this.Alpha = alpha;
            }

            public float SortingOffsetY { get; set; }

            public string SortingLayer
            {
                get
                {
                    return _sortingLayer;
                }

                set
                {
                    _sortingLayer = value;
                    spriteRenderer.sortingLayerName = value;
                    sameSortingLayer = _sortingLayer == sourceRenderer.sortingLayerName;
                }
            }

            public void Toggle(bool value)
            {
                spriteRenderer.enabled = value;
            }

            public void Update(Transform target, float dampValue)
            {
                spriteRenderer.sprite = sourceRenderer.sprite;
                if (sameSortingLayer)
                    spriteRenderer.sortingLayerID = sourceRenderer.sortingLayerID;
                Color color = sourceRenderer.color;
                color.a = Alpha;
                spriteRenderer.color = color;
                // The target's world scale is written as local scale. Position uses SmoothDamp
                // with this item's own velocity, so each link lags on its own.
                this.Transform.localScale = target.lossyScale;
                this.Transform.rotation = target.rotation;
                this.Transform.position = Vector3.SmoothDamp(this.Transform.position, target.position, ref velocity, dampValue);
                // Sorts by height: y of 2.35 with no offset gives order -23, so lower copies draw
                // in front.
                spriteRenderer.sortingOrder = (int)(-(this.Transform.position.y + this.SortingOffsetY) * 10);
            }

            public void SetMaterial(Material material)
            {
                spriteRenderer.material = material;
            }
        }
    }
}
