/*
 * Defines the arena as a singleton: Rectangle bounds the play area and PlayerRectangle confines
 * players. Awake adds a trigger box and builds fence edges. One fence follows Rectangle when
 * BuildFence is set, and an invisible one always follows PlayerRectangle on the player-barrier
 * layer. The edges and their colliders are kept so the whole fence can be made hostile for a time
 * and other code can read the colliders. The class also offers point clamping, overlap tests and
 * an exit animation that drops the parent out of view.
 */
namespace WandWars
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Staple;

    public class PlayArea : SingletonBehaviour<PlayArea>
    {
        public bool   GeneratePlatformTrigger;
        /// <summary>
        /// CreateFence and OnDrawGizmos treat x and y as a centre offset, while the overlap tests
        /// centre it on this object and ignore them.
        /// </summary>
        public Rect   Rectangle = new Rect();
        public GameObject FenceCrystalPrefab;
        public PlatformReactiveEdge FenceEdgePrefab;
        public ParticleSystem FenceParticlesPrefab;

        public Rect PlayerRectangle = new Rect(0, -0.25f, 24, 13);

        [Header("Fence")]
        public bool BuildFence = true;
        public bool ShowFenceGraphics = true;

        BoxCollider2D       boxCollider2D;
        List<GameObject>    crystals = new List<GameObject>();
        List<PlatformReactiveEdge> edges = new List<PlatformReactiveEdge>();
        List<ParticleSystem>       fenceParticles = new List<ParticleSystem>();
        Coroutine                  fenceHostileRoutine;
        /// <summary>
        /// One collider per fence edge, from both fences.
        /// </summary>
        public List<Collider2D> Colliders { get; private set; }

        public Vector3 ClampToPlayArea(Vector3 point)
        {
            // Uses PlayerRectangle centred on this object, so its own x and y offset is replaced
            // here.
            Rect rect  = new Rect(PlayerRectangle);
            rect.center = transform.position;
            rect.size = new Vector2(rect.size.x * 0.95f, rect.size.y * 0.95f);

            point.x = Mathf.Clamp(point.x, rect.xMin, rect.xMax);
            point.y = Mathf.Clamp(point.y, rect.yMin, rect.yMax);

            return point;
        }

        public bool OverlapsPlayArea(Vector3 point)
        {
            Rect rect = new Rect (Rectangle);
            rect.center = transform.position;

            return rect.Contains(point);
        }

        public bool OverlapsPlayArea(Rect rect)
        {
            Rect playArea = new Rect (Rectangle);
            playArea.center = transform.position;

            return playArea.Overlaps(rect);
        }

        public Coroutine Exit()
        {
            return StartCoroutine(ExitAsync());
        }

        IEnumerator ExitAsync()
        {
            // Requires a parent, since the whole parent is moved. Example: with a Rectangle height
            // of 10, it drops 15 units over 1 s after a 0.2 s shake lead-in.
            Transform parent = transform.parent;
            float     duration = 1.0f;

            CameraController.Camera.Shake(0.7f, 0.8f);
            yield return new WaitForSeconds(0.2f);
            yield return StartCoroutine(parent.MoveTo(parent.position - new Vector3(0, Rectangle.height * 1.5f), duration, EaseType.QuadIn));
        }

        public void MakeFenceHostile(float duration)
        {
            if (!BuildFence)
                return;

            // Restarting cancels the earlier timer, so the new duration counts from now; the
            // stopped routine never restores Normal, but the new one does.
            if (fenceHostileRoutine != null)
                StopCoroutine(fenceHostileRoutine);
            fenceHostileRoutine = StartCoroutine(MakeFenceHostileAsync(duration));
        }

        IEnumerator MakeFenceHostileAsync(float duration)
        {
            // Covers both fences' edges; the invisible ones still ignore contacts.
            foreach(PlatformReactiveEdge edge in edges)
            {
                edge.SetState(FenceState.Hostile);
            }

            yield return new WaitForSeconds(duration);

            foreach(PlatformReactiveEdge edge in edges)
            {
                edge.SetState(FenceState.Normal);
            }
        }

        // Events:
        protected override void Awake()
        {
            // Runs the singleton setup before anything else here.
            base.Awake();

            boxCollider2D           = gameObject.AddComponent<BoxCollider2D>();
            boxCollider2D.size      = Rectangle.size;
            boxCollider2D.isTrigger = true;

            gameObject.layer = UnitySettings.Layers.PlayerOnly;

            // Platforms overrides PlayerOnly when a platform trigger is wanted.
            if (GeneratePlatformTrigger)
            {
                gameObject.layer = UnitySettings.Layers.Platforms;
            }

            // Must exist before CreateFence, which adds to it.
            Colliders = new List<Collider2D>();

            if (BuildFence)
            {
                CreateFence(Rectangle, UnitySettings.Layers.Barrier, ShowFenceGraphics);
            }

            // The player fence is always built and never shows graphics, so it also gets the
            // PlayerBarrier layer.
            CreateFence(PlayerRectangle, UnitySettings.Layers.PlayerBarrier, false);
        }

        void CreateFence(Rect rectangle, int layer, bool showGraphics)
        {
            List<Vector3> fencePoints = new List<Vector3>();

            // Moves the rect so that its x and y become its centre; for example, (0, -0.25, 24,
            // 13) spans x -12 to 12 and y -6.75 to 6.25.
            rectangle.center = new Vector3(rectangle.x, rectangle.y);

            fencePoints.Add(rectangle.Corner(BoxCorner.TopLeft));
            fencePoints.Add(rectangle.Corner(BoxCorner.TopRight));
            fencePoints.Add(rectangle.Corner(BoxCorner.BottomRight));
            fencePoints.Add(rectangle.Corner(BoxCorner.BottomLeft));

            for (int i = 0; i < fencePoints.Count; i++)
            {
                Vector3 p1 = fencePoints[i];
                // Mathf.Repeat wraps the indices: corner 0's previous corner is 3 and corner 3's
                // next corner is 0.
                Vector3 p2 = fencePoints[(int)Mathf.Repeat(i + 1, fencePoints.Count)];
                Vector3 p3 = fencePoints[(int)Mathf.Repeat(i - 1, fencePoints.Count)];

                float  dir = p1.GetDirection2D(p2).ToAngle();
                float dir2 = p1.GetDirection2D(p3).ToAngle();

                if (showGraphics)
                {
                    GameObject crystal = this.InstantiateAndParent(FenceCrystalPrefab, p1);
                    crystals.Add(crystal);

                    ParticleSystem controlParticles = crystal.transform.InstantiateAndParent<ParticleSystem>(FenceParticlesPrefab, Vector3.zero);
                    ParticleSystem controlParticles2 = crystal.transform.InstantiateAndParent<ParticleSystem>(FenceParticlesPrefab, Vector3.zero);
                    // Each corner crystal gets two emitters, one per adjoining edge, each rotated
                    // -90 degrees from that edge's angle.
                    controlParticles.transform.rotation = Quaternion.Euler(0, 0, -90 + dir);
                    controlParticles2.transform.rotation = Quaternion.Euler(0, 0, -90 + dir2);
                    fenceParticles.Add(controlParticles);
                    fenceParticles.Add(controlParticles2);
                }

                PlatformReactiveEdge fence = this.InstantiateAndParent<PlatformReactiveEdge>(FenceEdgePrefab, (p1 + p2) / 2);
                fence.transform.rotation = Quaternion.Euler(0, 0, dir);

                // The layer argument is applied only to invisible edges; visible ones keep the
                // prefab's layer.
                if (!showGraphics)
                {
                    fence.DisableGraphics();
                    fence.gameObject.layer = layer;
                }

                Bounds bounds = fence.FenceGraphic.bounds;
                Vector2 dist  = (p2 - p1);
                // Bounds are world-aligned after the rotation above. Example: a graphic 15 tall
                // and 1 wide on an edge spanning 13 in y is scaled to 13 / 15, about 0.87, in
                // local x.
                if (bounds.size.y > bounds.size.x)
                {
                    if (bounds.size.y > Mathf.Abs(dist.y))
                        fence.transform.localScale = new Vector3(Mathf.Abs(dist.y) / bounds.size.y, 1, 1);
                }

                edges.Add(fence);

                Colliders.Add(fence.GetComponentInChildren<Collider2D>());
            }
        }

        void OnDrawGizmos()
        {
            // Draws Rectangle offset by its x and y, matching how CreateFence places it.
            Gizmos.DrawWireCube(transform.position + new Vector3(Rectangle.x, Rectangle.y), Rectangle.size);
        }
    }
}
