/*
 * Builds the dome's ground, lagoon and scattered plants and props, and answers height and water
 * questions for the rest of the game. The constructor draws two Perlin offsets from a
 * System.Random seeded with environment.Seed. It then builds one ground mesh per region from
 * SurfaceY, adds the water sheet, and places each region's pieces by rejection sampling. Placement
 * and Build share that one random sequence. The same seed and settings therefore give the same
 * layout, while any change in counts, density or draw order shifts every later piece. SurfaceY and
 * CanWalk depend only on the noise offsets, the relief and the fixed lagoon ellipse.
 */
using System.Collections.Generic;
using UnityEngine;
using static DomeShift.DomeStoryProps;
namespace DomeShift {
    /// <summary>
    /// Ground relief, the lagoon and the ten regions' pieces, all placed from the seed.
    /// </summary>
    internal sealed class DomeBiomes {
        // West of the relay at (3.7, 18.5), so every site and story point stays on dry ground.
        private static readonly Vector2 LagoonCentre = new Vector2(-2f, 24.5f), LagoonRadii = new Vector2(8f, 5f);
        // Indexed by DomeRegion: base piece count, footprint radius and name.
        private static readonly int[] Counts = { 24, 8, 14, 16, 12, 14, 12, 8, 6, 6 };
        private static readonly float[] Radii = { 1.5f, 1f, 1.4f, .6f, 1.2f, 1.1f, 1.8f, 2.8f, 2f, 1.6f };
        private static readonly string[] Names = { "Rainforest tree", "Shore palm", "Mangrove", "Savanna grass",
            "Orchard tree", "Thorn bush", "Dune", "Crop row", "Habitat building", "Machinery" };
        /// <summary>
        /// Built once from the spawn, Site(0) to Site(6) and every story target in every chapter,
        /// found by stepping a fresh DomeStory forward with Advance; Fits keeps pieces clear of all
        /// of these.
        /// </summary>
        private static readonly List<Vector2> Keep = KeepPoints();
        private readonly DomeEnvironment environment;
        /// <summary>
        /// relief scales the whole of SurfaceY; noiseX and noiseZ shift where the Perlin noise is
        /// sampled, so different seeds give different ground.
        /// </summary>
        private readonly float relief, noiseX, noiseZ;
        private readonly Material bark, leaf, canopy, straw, thorn, rock, accent, plaster, metal, dark;

        private DomeBiomes(Transform parent, DomeEnvironment environment) {
            this.environment = environment;
            relief = environment.TerrainRelief;
            System.Random random = new System.Random(environment.Seed);
            // These two draws come first, so both the relief pattern and the whole placement
            // sequence follow from the seed.
            noiseX = (float)random.NextDouble() * 200f;
            noiseZ = (float)random.NextDouble() * 200f;
            bark = Paint("Bark", new Color32(100, 74, 54, 255)); leaf = Paint("Leaf", new Color32(46, 128, 72, 255));
            canopy = Paint("Canopy", new Color32(104, 174, 82, 255)); straw = Paint("Straw", new Color32(226, 188, 124, 255));
            thorn = Paint("Thorn", new Color32(121, 128, 82, 255)); rock = Paint("Rock", new Color32(150, 128, 112, 255));
            accent = Paint("Accent", new Color32(232, 136, 66, 255)); plaster = Paint("Plaster", new Color32(232, 226, 236, 255));
            metal = Paint("Alloy", new Color32(150, 170, 184, 255)); dark = Paint("Graphite", new Color32(40, 52, 60, 255));
            Transform root = Group(parent, "Dome biomes", Vector3.zero);
            BuildGround(Group(root, "Ground", Vector3.zero));
            Material water = DomeArchitecture.SeeThrough(Paint("Lagoon water", new Color(.2f, .55f, .78f, .72f)));
            // A flat cylinder makes the elliptic sheet; SurfaceY's basin dips below it.
            Cylinder(root, "Lagoon water", new Vector3(LagoonCentre.x, .03f, LagoonCentre.y), new Vector3(LagoonRadii.x * 2f, .02f, LagoonRadii.y * 2f), water)
                .GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Transform landscape = Group(root, "Landscape", Vector3.zero);
            for (int index = 0; index < Counts.Length; index++) {
                DomeRegion region = (DomeRegion)index;
                Transform group = Group(landscape, DomeEnvironment.RegionName(region), Vector3.zero);
                // A count that rounds to zero places nothing; for example 24 rainforest trees at
                // density 0.5 and region factor 1 gives 12.
                int count = Mathf.RoundToInt(Counts[index] * environment.VegetationDensity * environment.DensityFor(region));
                List<Vector2> placed = new List<Vector2>();
                // Each piece gets up to 4000 candidates; if none fits, it is dropped and the next
                // piece starts, so a crowded region can end with fewer than count.
                for (int piece = 0; piece < count; piece++)
                    for (int attempt = 0; attempt < 4000; attempt++) {
                        // Candidates are uniform over x in [-42, 42) and z in [-31, 31); Fits
                        // rejects those outside the region, the walls or the clearances.
                        Vector2 point = new Vector2((float)random.NextDouble() * 84f - 42f, (float)random.NextDouble() * 62f - 31f);
                        // Early tries keep pieces apart; later ones crowd rather than drop a piece.
                        if (!Fits(point, region, placed, attempt < 1000 ? Radii[index] * 1.6f : 0f)) continue;
                        placed.Add(point);
                        // Build draws two more random values, so every placed piece also advances
                        // the shared sequence.
                        Build(group, region, point, piece, random);
                        break;
                    }
            }
        }
        public static DomeBiomes Create(Transform parent, DomeEnvironment environment) {
            return new DomeBiomes(parent, environment);
        }
        // Only open water blocks here; DomeEnvironment.CanWalk checks the walls.
        public bool CanWalk(Vector2 point) {
            // The shoreline is elliptic distance 1, so a point exactly on the shore counts as dry.
            return Lagoon(point) >= 1f;
        }
        /// <summary>
        /// Noise up to about 0.62 × relief, dunes in the desert, and a basin that meets the water
        /// at the lagoon's edge. Relief 0 gives 0 everywhere.
        /// </summary>
        public float SurfaceY(Vector2 point) {
            // The early return keeps flat ground at exactly 0 without sampling noise.
            if (relief == 0f) return 0f;
            float height = .4f * Mathf.Clamp01(Mathf.PerlinNoise(noiseX + point.x * .08f, noiseZ + point.y * .08f));
            // The desert mask is the product of three ramps: full for x of at least 18 with z
            // between -8 and -4, and falling to 0 by x 15, z -1 and z -10.
            float desert = Mathf.Clamp01((point.x - 15f) / 3f) * Mathf.Clamp01((-point.y - 1f) / 3f) * Mathf.Clamp01((point.y + 10f) / 2f);
            // Dunes add 0 to 0.22 along diagonal sine ridges, scaled by the mask.
            height += desert * .22f * (.5f + .5f * Mathf.Sin(point.x * .6f + point.y * .3f + noiseX));
            float lagoon = Lagoon(point);
            // The smoothstep zeroes the land height inside the shore and fades it back in by
            // elliptic distance 1.5, while the second term digs a basin only inside the water:
            // -0.5 at the centre, -0.375 at distance 0.5, and 0 at the shore, where both terms
            // vanish.
            height = height * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((lagoon - 1f) / .5f)) - .5f * Mathf.Max(0f, 1f - lagoon * lagoon);
            return height * relief;
        }
        // Elliptic distance from the lagoon's centre: below 1 is open water.
        private static float Lagoon(Vector2 point) {
            // Example: (6, 24.5) gives (8 / 8, 0), distance 1, on the eastern shore; (-2, 29.5)
            // gives 1 on the northern shore.
            float x = (point.x - LagoonCentre.x) / LagoonRadii.x, z = (point.y - LagoonCentre.y) / LagoonRadii.y;
            return Mathf.Sqrt(x * x + z * z);
        }
        private static List<Vector2> KeepPoints() {
            List<Vector2> keep = new List<Vector2> { DomeEnvironment.Spawn };
            for (int index = 0; index < 7; index++) keep.Add(DomeEnvironment.Site(index));
            DomeStory story = new DomeStory();
            for (int chapter = 0; chapter < story.ChapterCount; chapter++) {
                if (chapter > 0) story.Advance();
                for (int task = 0; task < story.Total; task++) keep.Add(story.Target(task).Point);
            }
            return keep;
        }
        // Inside its region and the walls, 1.5 off the corridors, 2.5 off sites, spawn and story points, and dry.
        private static bool Fits(Vector2 point, DomeRegion region, List<Vector2> placed, float spacing) {
            // keep is a squared length, matching the sqrMagnitude tests below; for a rainforest
            // tree of radius 1.5 the clearance is 4 units.
            float radius = Radii[(int)region], x = Mathf.Abs(point.x), z = point.y, keep = (2.5f + radius) * (2.5f + radius);
            // Taking |x| folds the east and west sides together. The diagonal limit shrinks by
            // radius × 1.42, close to the square root of two, which is the ratio between the
            // excess of x + |z| and the distance from the cut line. The corridors lie at |x| = 14,
            // z = 10.5 and z = -11. The lagoon margin is divided by the short radius 5, so a shore
            // palm of radius 1 needs elliptic distance 1.3.
            if (DomeEnvironment.RegionAt(point) != region || x > 41.6f - radius || Mathf.Abs(z) > 30.6f - radius || x + Mathf.Abs(z) > 66.4f - radius * 1.42f ||
                Mathf.Abs(x - 14f) < 1.5f + radius || Mathf.Abs(z - 10.5f) < 1.5f + radius || Mathf.Abs(z + 11f) < 1.5f + radius ||
                Lagoon(point) < 1f + (radius + .5f) / LagoonRadii.y) return false;
            foreach (Vector2 other in Keep) if ((point - other).sqrMagnitude < keep) return false;
            // Once spacing drops to 0, this test never rejects, since a squared length is never
            // below 0.
            foreach (Vector2 other in placed) if ((point - other).sqrMagnitude < spacing * spacing) return false;
            return true;
        }
        private void Build(Transform group, DomeRegion region, Vector2 point, int index, System.Random random) {
            // Odd-numbered desert pieces become rock pairs instead of dunes; index is the piece
            // counter, so a dropped piece still uses up its number.
            bool rocky = region == DomeRegion.FogDesert && index % 2 == 1;
            Transform piece = Group(group, rocky ? "Desert rock" : Names[(int)region], new Vector3(point.x, SurfaceY(point), point.y));
            // The turn is drawn for every region, Agriculture included, so each piece advances the
            // sequence by the same two draws; crop rows just keep their unrotated heading.
            float turn = (float)random.NextDouble() * 360f;
            if (region != DomeRegion.Agriculture) piece.localRotation = Quaternion.Euler(0f, turn, 0f);
            // Uniform scale between 0.85 and 1.15.
            piece.localScale = Vector3.one * (.85f + .3f * (float)random.NextDouble());
            // Palm trunks lean 0.5 along local x, and the fronds fan out from this top.
            Vector3 top = V(.5f, 2.8f, 0f);
            switch (region) {
                case DomeRegion.Rainforest:
                    Cylinder(piece, "Trunk", V(0f, 1.6f, 0f), V(.35f, 3.2f, .35f), bark);
                    Sphere(piece, "Canopy", V(0f, 3.4f, 0f), V(2.6f, 1.8f, 2.6f), leaf);
                    Sphere(piece, "Crown", V(.5f, 4.2f, .3f), V(1.6f, 1.3f, 1.6f), canopy);
                    break;
                case DomeRegion.Ocean:
                    Stick(piece, "Trunk", Vector3.zero, top, .22f, bark);
                    // Four fronds 90 degrees apart, reaching 1.3 out and 0.4 below the top.
                    for (int frond = 0; frond < 4; frond++) Leaf(piece, "Frond", top, top + Ring(frond, 4, 1.3f, -.4f), .35f, canopy);
                    break;
                case DomeRegion.MangroveWetlands:
                    // Prop roots run from four ground points on a circle of 0.9 up to one point
                    // 1.4 high.
                    for (int stem = 0; stem < 4; stem++) Stick(piece, "Prop root", Ring(stem, 4, .9f, 0f), V(0f, 1.4f, 0f), .1f, bark);
                    Sphere(piece, "Canopy", V(0f, 1.9f, 0f), V(2.4f, 1.1f, 2.4f), leaf);
                    break;
                case DomeRegion.Savanna:
                    for (int blade = 0; blade < 5; blade++) Leaf(piece, "Grass blade", Vector3.zero, Ring(blade, 5, .35f, .9f), .18f, straw);
                    break;
                case DomeRegion.Orchard:
                    Cylinder(piece, "Trunk", V(0f, .8f, 0f), V(.22f, 1.6f, .22f), bark);
                    Sphere(piece, "Canopy", V(0f, 2f, 0f), V(1.8f, 1.5f, 1.8f), canopy);
                    for (int fruit = 0; fruit < 3; fruit++) Sphere(piece, "Fruit", Ring(fruit, 3, .9f, 1.9f), Vector3.one * .24f, accent);
                    break;
                case DomeRegion.ThornScrub:
                    Sphere(piece, "Bush", V(0f, .45f, 0f), V(1.6f, .9f, 1.3f), thorn);
                    for (int spike = 0; spike < 3; spike++) Stick(piece, "Thorn", V(0f, .5f, 0f), Ring(spike, 3, 1f, .95f), .05f, bark);
                    break;
                case DomeRegion.FogDesert:
                    if (!rocky) Sphere(piece, "Dune", Vector3.zero, V(3.4f, 1f, 2f), straw);
                    else for (int stone = 0; stone < 2; stone++) Sphere(piece, "Rock", V(stone * .6f, .3f - stone * .1f, 0f), V(1.1f, .8f, .9f) * (1f - stone * .45f), rock);
                    break;
                case DomeRegion.Agriculture:
                    Box(piece, "Soil bed", V(0f, .1f, 0f), V(5f, .2f, .9f), bark);
                    // Five crops at x from -2 to 2, along the 5-long soil bed.
                    for (int plant = -2; plant <= 2; plant++) Sphere(piece, "Crop", V(plant, .4f, 0f), Vector3.one * .55f, canopy);
                    break;
                case DomeRegion.HumanHabitat:
                    Box(piece, "Walls", V(0f, 1.1f, 0f), V(3f, 2.2f, 2.6f), plaster);
                    Box(piece, "Roof", V(0f, 2.35f, 0f), V(3.3f, .3f, 2.9f), accent);
                    // The door sits 0.01 in front of the walls' -z face at -1.3.
                    Box(piece, "Door", V(0f, .8f, -1.31f), V(.7f, 1.6f, .06f), dark);
                    break;
                // Reached for Machinery, the last entry of Names.
                default:
                    Box(piece, "Base", V(0f, .25f, 0f), V(2.4f, .5f, 1.8f), dark);
                    Cylinder(piece, "Tank", V(-.5f, 1.2f, 0f), V(1.1f, 1.4f, 1.1f), metal);
                    Stick(piece, "Pipe", V(-.5f, 1.9f, 0f), V(.8f, .5f, .2f), .14f, accent);
                    break;
            }
        }
        // One mesh per region from 2-unit cells whose corners sit on SurfaceY, clamped to the wall line.
        private void BuildGround(Transform parent) {
            // One vertex and one triangle list per region, created on first use, so a region that
            // gets no cell gets no mesh.
            List<Vector3>[] vertices = new List<Vector3>[Counts.Length];
            List<int>[] triangles = new List<int>[Counts.Length];
            for (float x = -DomeEnvironment.HalfWidth; x < DomeEnvironment.HalfWidth; x += 2f)
                for (float z = -DomeEnvironment.HalfDepth; z < DomeEnvironment.HalfDepth; z += 2f) {
                    // Cells whose centre lies more than 2 past the corner cut are skipped; cells
                    // that cross the cut are kept, and Corner pulls their corners onto the wall
                    // line.
                    if (Mathf.Abs(x + 1f) + Mathf.Abs(z + 1f) > 69.8f) continue;
                    // The cell's centre picks its region, so a cell that straddles a boundary
                    // belongs wholly to one region.
                    int region = (int)DomeEnvironment.RegionAt(new Vector2(x + 1f, z + 1f)), first = (vertices[region] ??= new List<Vector3>()).Count;
                    // Each cell adds four vertices of its own, so normals never blend across
                    // cells. Both triangles run clockwise seen from above, which Unity treats as
                    // an upward front face.
                    vertices[region].AddRange(new[] { Corner(x, z), Corner(x, z + 2f), Corner(x + 2f, z + 2f), Corner(x + 2f, z) });
                    (triangles[region] ??= new List<int>()).AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
                }
            for (int region = 0; region < Counts.Length; region++) {
                if (vertices[region] == null) continue;
                string name = DomeEnvironment.RegionName((DomeRegion)region) + " ground";
                Mesh mesh = environment.Own(new Mesh { name = name, vertices = vertices[region].ToArray(), triangles = triangles[region].ToArray() });
                mesh.RecalculateNormals();
                GameObject tile = Group(parent, name, Vector3.zero).gameObject;
                tile.AddComponent<MeshFilter>().sharedMesh = mesh;
                tile.AddComponent<MeshRenderer>().sharedMaterial = Paint(name, GroundColor((DomeRegion)region));
            }
        }
        private Vector3 Corner(float x, float z) {
            // Clamping first puts the corners of edge cells on the walls' straight sides at x
            // ±42.7 and z ±31.7.
            x = Mathf.Clamp(x, -DomeArchitecture.EdgeX, DomeArchitecture.EdgeX);
            z = Mathf.Clamp(z, -DomeArchitecture.EdgeZ, DomeArchitecture.EdgeZ);
            // Corners past the cut slide back diagonally onto the wall line.
            float excess = Mathf.Max(0f, Mathf.Abs(x) + Mathf.Abs(z) - DomeArchitecture.EdgeSum) * .5f;
            // Moving both coordinates toward zero by the same amount lowers |x| + |z| by twice
            // that amount, which lands exactly on EdgeSum.
            x -= x > 0f ? excess : -excess;
            z -= z > 0f ? excess : -excess;
            return new Vector3(x, SurfaceY(new Vector2(x, z)), z);
        }
        // The map's colour for the region.
        private static Color GroundColor(DomeRegion region) {
            // Linear scan of the map plans; white if no plan names the region.
            foreach (DomeHud.MapRegion plan in DomeHud.RegionPlans) if (plan.Region == region) return plan.Color;
            return Color.white;
        }
        private Material Paint(string name, Color color) {
            // Each call makes a new material with a Biome prefix and passes it through
            // environment.Own.
            return environment.Own(new Material(Shader.Find("Standard")) { name = "Biome " + name, color = color });
        }
        private static Vector3 Ring(int index, int count, float radius, float y) {
            // Points are evenly spaced around a circle of the given radius, starting on +x, all at
            // height y.
            float angle = index * 2f * Mathf.PI / count;
            return new Vector3(Mathf.Cos(angle) * radius, y, Mathf.Sin(angle) * radius);
        }
        private static Vector3 V(float x, float y, float z) {
            return new Vector3(x, y, z);
        }
    }
}
