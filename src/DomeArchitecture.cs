using System.Collections.Generic;
using UnityEngine;
using static DomeShift.DomeStoryProps;
namespace DomeShift {
    /// <summary>
    /// The greenhouse shell in layout units: a base, low perimeter walls with the south entrance,
    /// and a stepped vault roof of RoofBays bays that the cutaway hides.
    /// </summary>
    internal sealed class DomeArchitecture {
        private const float WallHeight = 1.1f;
        private const float Gap = 2.2f;
        private const int Segments = 8;
        /// <summary>
        /// Wall centre line: 0.5 outside the walkable box of DomeEnvironment.CanWalk (42.2, 31.2,
        /// 67.1), so its inner face stays clear of the floor.
        /// </summary>
        internal const float EdgeX = 42.7f;
        internal const float EdgeZ = 31.7f;
        internal const float EdgeSum = 67.8f;
        private readonly Transform roof;

        private DomeArchitecture(Transform roof) {
            this.roof = roof;
        }
        public static DomeArchitecture Create(Transform parent, DomeEnvironment environment) {
            Shader shader = Shader.Find("Standard");
            Material stone = environment.Own(new Material(shader) { name = "Dome base", color = new Color32(118, 122, 112, 255) });
            Material wall = environment.Own(new Material(shader) { name = "Dome wall", color = new Color32(196, 190, 170, 255) });
            Material rib = environment.Own(new Material(shader) { name = "Dome rib", color = new Color32(236, 240, 236, 255) });
            Material glass = null;
            if (environment.Glazing)
                glass = SeeThrough(environment.Own(new Material(shader) { name = "Dome glazing", color = new Color(.78f, .93f, .96f, environment.GlazingOpacity) }));
            Transform root = Group(parent, "Dome architecture", Vector3.zero);
            // A rectangular plinth below the lagoon's deepest basin; the walls cut its corners.
            Box(root, "Base", new Vector3(0f, -1.2f, 0f), new Vector3(87.8f, .7f, 65.8f), stone);

            Transform walls = Group(root, "Perimeter walls", Vector3.zero);
            // Counter-clockwise from the east side; the corners are cut at |x| + |z| = EdgeSum.
            const float CutX = EdgeSum - EdgeX, CutZ = EdgeSum - EdgeZ;
            Vector2[] ring = {
                new Vector2(EdgeX, -CutX), new Vector2(EdgeX, CutX), new Vector2(CutZ, EdgeZ), new Vector2(-CutZ, EdgeZ),
                new Vector2(-EdgeX, CutX), new Vector2(-EdgeX, -CutX), new Vector2(-CutZ, -EdgeZ), new Vector2(CutZ, -EdgeZ)
            };
            for (int index = 0; index < ring.Length; index++) {
                Vector2 start = ring[index], end = ring[(index + 1) % ring.Length];
                // Index 6 is the south side, running west to east; it is split around the airlock.
                if (index == 6) {
                    WallPiece(walls, start, new Vector2(-Gap, start.y), wall);
                    WallPiece(walls, new Vector2(Gap, end.y), end, wall);
                } else WallPiece(walls, start, end, wall);
            }
            Box(walls, "Threshold", new Vector3(0f, -.4f, -EdgeZ), new Vector3(Gap * 2f, .9f, .5f), stone);
            for (int side = -1; side <= 1; side += 2)
                Box(walls, "Entrance post", new Vector3(side * Gap, 1.3f, -EdgeZ), new Vector3(.6f, 2.6f, .7f), rib);

            Transform roof = Group(root, "Roof", Vector3.zero);
            int bays = Mathf.Max(1, environment.RoofBays);
            float span = EdgeX * 2f / bays;
            // The middle bay (or pair) reaches RoofHeight; the outer bays step down to 72%.
            float nearest = bays % 2 == 1 ? 0f : span * .5f, farthest = EdgeX - span * .5f;
            float[] heights = new float[bays];
            for (int bay = 0; bay < bays; bay++) {
                float centre = -EdgeX + (bay + .5f) * span;
                float step = farthest > nearest ? (Mathf.Abs(centre) - nearest) / (farthest - nearest) : 0f;
                heights[bay] = Mathf.Lerp(environment.RoofHeight, WallHeight + (environment.RoofHeight - WallHeight) * .72f, step * step);
            }
            for (int bay = 0; bay < bays; bay++) {
                float west = -EdgeX + bay * span, east = west + span, height = heights[bay];
                Transform group = Group(roof, "Roof bay " + (bay + 1), Vector3.zero);
                for (int segment = 0; segment < Segments; segment++) {
                    Stick(group, "Rib", ArchPoint(west, height, segment), ArchPoint(west, height, segment + 1), .16f, rib);
                    Stick(group, "Rib", ArchPoint(east, height, segment), ArchPoint(east, height, segment + 1), .16f, rib);
                }
                for (int segment = 2; segment < Segments; segment += 2)
                    Stick(group, "Purlin", ArchPoint(west, height, segment), ArchPoint(east, height, segment), .1f, rib);
                if (glass == null) continue;
                // An end is glazed only where no neighbour at least as tall closes it.
                bool westCap = bay == 0 || heights[bay - 1] < height - .01f;
                bool eastCap = bay == bays - 1 || heights[bay + 1] < height - .01f;
                Transform pane = Group(group, "Glass pane", Vector3.zero);
                MeshObject(pane, environment.Own(Vault(west, east, height, westCap, eastCap)), glass)
                    .shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            return new DomeArchitecture(roof);
        }
        /// <summary>
        /// Standard shader transparent mode: blend by the colour's alpha, no depth writes, drawn in
        /// the transparent queue.
        /// </summary>
        internal static Material SeeThrough(Material material) {
            material.SetFloat("_Mode", 3f);
            material.SetFloat("_SrcBlend", 5f);
            material.SetFloat("_DstBlend", 10f);
            material.SetFloat("_ZWrite", 0f);
            material.EnableKeyword("_ALPHABLEND_ON");
            material.renderQueue = 3000;
            return material;
        }
        /// <summary>
        /// Hides the whole roof, ribs and glass, while the walls and base stay.
        /// </summary>
        public void SetCutaway(bool cutaway) {
            roof.gameObject.SetActive(!cutaway);
        }
        private static void WallPiece(Transform parent, Vector2 start, Vector2 end, Material material) {
            Vector2 run = end - start;
            // Half a thickness past each end closes the corners; the foot reaches down to the base.
            Transform piece = Box(parent, "Wall", new Vector3((start.x + end.x) * .5f, (WallHeight - .9f) * .5f, (start.y + end.y) * .5f),
                new Vector3(.5f, WallHeight + .9f, run.magnitude + .5f), material);
            piece.localRotation = Quaternion.LookRotation(new Vector3(run.x, 0f, run.y));
        }
        /// <summary>
        /// A point on the rib at x: a half ellipse across the depth, springing from the wall top.
        /// </summary>
        private static Vector3 ArchPoint(float x, float height, int segment) {
            float angle = Mathf.PI * segment / Segments;
            float halfDepth = Mathf.Min(EdgeZ, EdgeSum - Mathf.Abs(x));
            return new Vector3(x, WallHeight + (height - WallHeight) * Mathf.Sin(angle), -halfDepth * Mathf.Cos(angle));
        }
        private static Mesh Vault(float west, float east, float height, bool westCap, bool eastCap) {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            for (int segment = 0; segment <= Segments; segment++) {
                vertices.Add(ArchPoint(west, height, segment));
                vertices.Add(ArchPoint(east, height, segment));
            }
            for (int segment = 0; segment < Segments; segment++) {
                int a = segment * 2;
                // Outward winding: west k, west k+1, east k+1, then west k, east k+1, east k.
                triangles.AddRange(new[] { a, a + 2, a + 3, a, a + 3, a + 1 });
            }
            if (westCap) Cap(vertices, triangles, west, 0, true);
            if (eastCap) Cap(vertices, triangles, east, 1, false);
            Mesh mesh = new Mesh { name = "Roof glazing", vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            return mesh;
        }
        private static void Cap(List<Vector3> vertices, List<int> triangles, float x, int first, bool west) {
            int centre = vertices.Count;
            vertices.Add(new Vector3(x, WallHeight, 0f));
            for (int segment = 0; segment < Segments; segment++) {
                int a = first + segment * 2, b = a + 2;
                triangles.AddRange(west ? new[] { centre, b, a } : new[] { centre, a, b });
            }
        }
        private static MeshRenderer MeshObject(Transform item, Mesh mesh, Material material) {
            item.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = item.gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }
    }
}
