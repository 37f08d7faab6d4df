/*
 * Holds the tunable dome parameters and owns a generated child hierarchy built from them by
 * DomeArchitecture and DomeBiomes, plus every mesh or material registered through Own. Build first
 * clears the previous hierarchy and owned assets, then recreates the child, scaled from the 86 by
 * 64 base layout to the chosen footprint. Region lookup, landmark sites, map coordinates and the
 * walkable test all work in that fixed base layout. In edit mode a preview is built on enable and
 * rebuilt from Update after inspector changes. ApplyViewParameters only stores new values; a
 * separate build call is needed to see them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DomeShift
{
    /// <summary>
    /// Runs in edit mode too, so inspector changes can refresh the preview.
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public sealed class DomeEnvironment : MonoBehaviour
    {
        private const string GeneratedName = "Generated Bio-Dome";
        /// <summary>
        /// Half extents of the base layout; the generated root's scale maps it onto the configured
        /// width and depth.
        /// </summary>
        internal const float HalfWidth = 43f;
        internal const float HalfDepth = 32f;

        [Header("Footprint and roof")]
        [SerializeField, Range(68f, 126f)] private float width = 86f;
        [SerializeField, Range(52f, 96f)] private float depth = 64f;
        [SerializeField, Range(10f, 22f)] private float roofHeight = 13f;
        [SerializeField, Range(4, 12)] private int roofBays = 7;
        [SerializeField] private bool glazing = true;
        [SerializeField, Range(.06f, .4f)] private float glazingOpacity = .16f;

        [Header("Landscape")]
        [SerializeField] private int seed = 1996;
        [SerializeField, Range(.3f, 1.5f)] private float vegetationDensity = 1f;
        [SerializeField, Range(0f, 1.6f)] private float terrainRelief = 1f;
        [Header("Region density"), SerializeField, Range(.35f, 1.55f)] private float rainforest = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float tropicalLagoon = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float mangroveWetlands = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float savanna = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float orchard = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float thornScrub = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float greatDesert = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float farm = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float humanHabitat = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float technosphere = 1f;
        /// <summary>
        /// Applied only to the edit-mode preview.
        /// </summary>
        [SerializeField] private bool sceneCutaway;
        [Header("Editor preview"), SerializeField] private bool showScenePreview = true;
        private Transform generated;
        private DomeArchitecture architecture;
        private DomeBiomes biomes;
        /// <summary>
        /// Assets registered through Own, destroyed by Clear on every rebuild and on destroy.
        /// </summary>
        private readonly List<Object> owned = new List<Object>();

        public float Width => width;
        public float Depth => depth;
        public float RoofHeight => roofHeight;
        public int RoofBays => roofBays;
        public bool Glazing => glazing;
        public float GlazingOpacity => glazingOpacity;
        public int Seed => seed;
        public float VegetationDensity => vegetationDensity;
        public float TerrainRelief => terrainRelief;
        /// <summary>
        /// Density multiplier per region; any region without a field gets 1.
        /// </summary>
        public float DensityFor(DomeRegion region) => region switch
        {
            DomeRegion.Rainforest => rainforest,
            DomeRegion.Ocean => tropicalLagoon,
            DomeRegion.MangroveWetlands => mangroveWetlands,
            DomeRegion.Savanna => savanna,
            DomeRegion.Orchard => orchard,
            DomeRegion.ThornScrub => thornScrub,
            DomeRegion.FogDesert => greatDesert,
            DomeRegion.Agriculture => farm,
            DomeRegion.HumanHabitat => humanHabitat,
            DomeRegion.Technosphere => technosphere,
            _ => 1f
        };

        /// <summary>
        /// Lies in the south-centre cell, which RegionAt reports as HumanHabitat.
        /// </summary>
        internal static readonly Vector2 Spawn = new Vector2(0f, -23f);
        /// <summary>
        /// Seven fixed landmark positions in base-layout coordinates; Site indexes this array
        /// directly, so an index outside 0 to 6 throws.
        /// </summary>
        private static readonly Vector2[] Sites =
        {
            new Vector2( 23f, -17f), new Vector2( -3f,  13f), new Vector2(-27f, -15f),
            new Vector2( 24f,  -9f), new Vector2( 18f,  11f), new Vector2( -7f,  -3f),
            new Vector2(  0f, -29f)
        };

        public static string RegionName(DomeRegion region) => region switch
        {
            DomeRegion.Rainforest => "Rainforest",
            DomeRegion.Ocean => "Tropical Lagoon",
            DomeRegion.MangroveWetlands => "Mangrove Wetlands",
            DomeRegion.Savanna => "Savanna",
            DomeRegion.Orchard => "Orchard",
            DomeRegion.ThornScrub => "Thorn Scrub",
            DomeRegion.FogDesert => "Great Desert",
            DomeRegion.Agriculture => "Farm",
            DomeRegion.HumanHabitat => "Human Habitat",
            DomeRegion.Technosphere => "Technosphere",
            _ => ""
        };

        /// <summary>
        /// Splits the base layout into a three-by-three grid, with rows divided at y 10.5 and -11
        /// and columns at x -14 and 14; the east middle cell splits at y 0. Example: (20, 5) is
        /// middle row, east column, y above 0, so ThornScrub.
        /// </summary>
        internal static DomeRegion RegionAt(Vector2 p)
        {
            if (p.y >= 10.5f)
                return p.x < -14f ? DomeRegion.Rainforest : p.x <= 14f ? DomeRegion.Ocean : DomeRegion.MangroveWetlands;
            if (p.y <= -11f)
                return p.x < -14f ? DomeRegion.Agriculture : p.x <= 14f ? DomeRegion.HumanHabitat : DomeRegion.Technosphere;
            return p.x < -14f ? DomeRegion.Savanna : p.x <= 14f ? DomeRegion.Orchard :
                p.y > 0f ? DomeRegion.ThornScrub : DomeRegion.FogDesert;
        }

        /// <summary>
        /// Normalises to 0..1 across the base extents, clamping points outside; the spawn (0, -23)
        /// maps to (0.5, about 0.14).
        /// </summary>
        internal static Vector2 MapCoordinates(Vector2 p) => new Vector2(
            Mathf.InverseLerp(-HalfWidth, HalfWidth, p.x),
            Mathf.InverseLerp(-HalfDepth, HalfDepth, p.y));

        internal static Vector2 Site(int index) => Sites[index];

        // Takes ownership of a generated mesh or material so it is disposed with the generated world.
        public T Own<T>(T asset) where T : Object
        {
            // Keeps generated assets out of saved scenes and builds.
            asset.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            owned.Add(asset);
            return asset;
        }

        /// <summary>
        /// Builds without the preview flags, sunlight and cutaway setting.
        /// </summary>
        internal Transform BuildForGame() => Build(false);

        /// <summary>
        /// Rejects points within 0.8 of the rectangle edge and cuts the corners along |x| + |y|
        /// &lt;= 67.1, then defers to the biomes, so a Build must come first. Example: (40, 30)
        /// passes both edge tests but sums to 70, so it is not walkable.
        /// </summary>
        internal bool CanWalk(Vector2 point) =>
            Mathf.Abs(point.x) <= HalfWidth - .8f && Mathf.Abs(point.y) <= HalfDepth - .8f &&
            Mathf.Abs(point.x) + Mathf.Abs(point.y) <= HalfWidth + HalfDepth - 7.9f && biomes.CanWalk(point);

        internal float SurfaceY(Vector2 point) => biomes.SurfaceY(point);

        internal void SetCutaway(bool cutaway) => architecture.SetCutaway(cutaway);

        /// <summary>
        /// Clamps to the inspector slider ranges, leaving seed unclamped, and returns false when
        /// nothing changed so a caller can skip rebuilding. Glazing, cutaway and region densities
        /// are untouched.
        /// </summary>
        internal bool ApplyViewParameters(float newWidth, float newDepth, float newRoofHeight,
            int newBays, float newGlass, float newDensity, float newRelief, int newSeed)
        {
            newWidth = Mathf.Clamp(newWidth, 68f, 126f);
            newDepth = Mathf.Clamp(newDepth, 52f, 96f);
            newRoofHeight = Mathf.Clamp(newRoofHeight, 10f, 22f);
            newBays = Mathf.Clamp(newBays, 4, 12);
            newGlass = Mathf.Clamp(newGlass, .06f, .4f);
            newDensity = Mathf.Clamp(newDensity, .3f, 1.5f);
            newRelief = Mathf.Clamp(newRelief, 0f, 1.6f);
            if (width == newWidth && depth == newDepth && roofHeight == newRoofHeight && roofBays == newBays &&
                glazingOpacity == newGlass && vegetationDensity == newDensity && terrainRelief == newRelief && seed == newSeed)
                return false;
            width = newWidth; depth = newDepth; roofHeight = newRoofHeight; roofBays = newBays;
            glazingOpacity = newGlass; vegetationDensity = newDensity; terrainRelief = newRelief; seed = newSeed;
            return true;
        }

        private Transform Build(bool preview)
        {
            Clear();
            GameObject root = new GameObject(GeneratedName);
            // Preview hierarchies are flagged so they are neither saved nor editable.
            if (preview) root.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
            generated = root.transform;
            generated.SetParent(transform, false);
            // Scale is relative to the 86 by 64 base, so default dimensions give scale 1.
            generated.localScale = new Vector3(Width / 86f, 1f, Depth / 64f);
            architecture = DomeArchitecture.Create(generated, this);
            biomes = DomeBiomes.Create(generated, this);
            if (preview)
            {
                architecture.SetCutaway(sceneCutaway);
                GameObject sun = new GameObject("Preview sunlight");
                sun.transform.SetParent(generated, false);
                sun.transform.localRotation = Quaternion.Euler(49f, -33f, 0f);
                Light light = sun.AddComponent<Light>();
                light.type = LightType.Directional;
                light.color = new Color32(255, 236, 205, 255);
                light.intensity = 1.05f;
                light.shadows = LightShadows.Soft;
            }
            return generated;
        }

        private void Clear()
        {
            // Falls back to a name lookup because generated is not serialized and can be null
            // while the child still exists.
            Transform old = generated != null ? generated : transform.Find(GeneratedName);
            if (old != null)
            {
                // Play-mode Destroy is deferred to the end of the frame, so deactivating first
                // hides the old world at once; edit mode needs DestroyImmediate.
                if (Application.IsPlaying(gameObject)) { old.gameObject.SetActive(false); Destroy(old.gameObject); }
                else DestroyImmediate(old.gameObject);
            }
            foreach (Object asset in owned)
                if (asset != null)
                {
                    if (Application.IsPlaying(gameObject)) Destroy(asset);
                    else DestroyImmediate(asset);
                }
            owned.Clear();
            generated = null;
        }

        /// <summary>
        /// Set by OnValidate in edit mode and consumed once by the next Update.
        /// </summary>
        private bool previewStale;

        // The edit-mode scene preview; in play mode DomeGame builds the world.
        private void OnEnable() { if (!Application.IsPlaying(gameObject) && showScenePreview) Build(true); }

        // Unity forbids destroying objects inside OnValidate, so the edit-mode Update rebuilds.
        private void OnValidate() => previewStale = !Application.IsPlaying(gameObject);

        /// <summary>
        /// Turning the preview off clears the existing one instead of rebuilding.
        /// </summary>
        private void Update()
        {
            if (!previewStale) return;
            previewStale = false;
            if (showScenePreview) Build(true); else Clear();
        }

        /// <summary>
        /// Releases the generated hierarchy and owned assets when the component goes away.
        /// </summary>
        private void OnDestroy() => Clear();
    }
}
