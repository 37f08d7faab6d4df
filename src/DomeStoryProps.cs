/*
 * Builds and drives up to eight mission objective props under one root object. Each slot holds a
 * dashed floor ring, a hovering beacon and a model of the chosen kind, all made from primitives.
 * Callers Show a slot with a kind, position and accent colour, Complete it later, and call Animate
 * every frame with elapsed time; Hide deactivates every slot at once. Materials and the ring mesh
 * are built once in the constructor and passed through the environment's Own. Slots are made on
 * first use and reused, and a model is rebuilt only when its kind changes.
 */
using UnityEngine;
namespace DomeShift {
    internal sealed class DomeStoryProps {
        /// <summary>
        /// Bounds the slot index: Show and Complete ignore any index outside 0 to 7.
        /// </summary>
        private const int Capacity = 8;
        private readonly Transform root;
        private readonly DomeEnvironment environment;
        private readonly Shader shader;
        private readonly Mesh floorCue;
        private readonly Material frame;
        private readonly Material metal;
        private readonly Material linen;
        private readonly Material dark;
        private readonly Material safety;
        private readonly Material rust;
        private readonly Material soil;
        private readonly Material wilted;
        private readonly Material leaf;
        private readonly Material leafTip;
        /// <summary>
        /// Starting colour of each slot's accent material, and the colour every slot that stays
        /// visible switches to on completion.
        /// </summary>
        private static readonly Color ReadyColor = new Color32(153, 236, 184, 255);
        /// <summary>
        /// Filled lazily by Show; Hide, Complete and Animate skip null entries.
        /// </summary>
        private readonly Slot[] slots = new Slot[Capacity];

        /// <summary>
        /// The order matters: environment and shader are set before any MaterialFor call, because
        /// MaterialFor uses both, and MakeFloorCue also needs environment.
        /// </summary>
        private DomeStoryProps(Transform parent, DomeEnvironment environment) {
            this.environment = environment;
            root = Group(parent, "Story mission props", Vector3.zero);
            shader = Shader.Find("Standard");
            frame = MaterialFor("Painted frame", new Color32(51, 82, 80, 255));
            metal = MaterialFor("Machine alloy", new Color32(121, 151, 143, 255), 0.28f);
            linen = MaterialFor("Light trim", new Color32(227, 217, 171, 255));
            dark = MaterialFor("Graphite", new Color32(19, 34, 41, 255));
            safety = MaterialFor("Safety stripe", new Color32(243, 173, 81, 255));
            rust = MaterialFor("Warm enamel", new Color32(193, 85, 63, 255));
            soil = MaterialFor("Seed-bed soil", new Color32(80, 58, 43, 255));
            wilted = MaterialFor("Wilting foliage", new Color32(159, 147, 89, 255));
            leaf = MaterialFor("Restored foliage", new Color32(74, 143, 82, 255));
            leafTip = MaterialFor("New foliage", new Color32(155, 192, 94, 255));
            floorCue = MakeFloorCue();
        }
        public static DomeStoryProps Create(Transform parent, DomeEnvironment environment) {
            return new DomeStoryProps(parent, environment);
        }
        /// <summary>
        /// Only deactivates slot roots; Kind, Done and the model stay, so a later Show of the same
        /// kind reuses the existing model.
        /// </summary>
        public void Hide() {
            foreach (Slot slot in slots) if (slot != null) slot.Root.gameObject.SetActive(false);
        }
        public void Show(int slot, StoryPropKind kind, Vector3 canonicalPosition, Color accent) {
            if (slot < 0 || slot >= Capacity) return;
            // The slot is created on first use.
            Slot prop = slots[slot] ?? (slots[slot] = CreateSlot());
            // A model is rebuilt only when none exists or the kind differs; for example, showing a
            // Hatch in a slot that last held a Console destroys the console model and builds a
            // hatch.
            if (prop.Model == null || prop.Kind != kind) {
                if (prop.Model != null) {
                    // Destroy is deferred to the end of the frame, so the old model is deactivated
                    // first to keep it from rendering alongside the new one.
                    prop.Model.gameObject.SetActive(false);
                    Object.Destroy(prop.Model.gameObject);
                }
                prop.Kind = kind;
                // BuildState must run before AddModel: it makes the empty Model group and clears
                // Before, After and Rotor, which the kind builders then fill.
                prop.BuildState(kind);
                AddModel(prop);
            }
            // Clearing Done lets a completed slot be shown again as unfinished; RefreshState then
            // shows Before, hides After and resets the rotor.
            prop.Done = false;
            prop.Root.localPosition = canonicalPosition;
            prop.Cue.gameObject.SetActive(true);
            prop.RefreshState();
            // The cue ring, beacon and status parts of the model all share the slot's accent
            // material, so one call recolours all of them.
            ApplyAccent(prop.Accent, accent);
            prop.Root.gameObject.SetActive(true);
        }
        /// <summary>
        /// Does nothing for a slot that is out of range, never created, hidden or already done, so
        /// repeated calls are harmless.
        /// </summary>
        public void Complete(int slot) {
            if (slot < 0 || slot >= Capacity) return;
            Slot prop = slots[slot];
            if (prop == null || !prop.Root.gameObject.activeSelf || prop.Done) return;
            prop.Done = true;
            // Litter and supply props disappear entirely once completed.
            if (prop.Kind == StoryPropKind.Litter || prop.Kind == StoryPropKind.Supply) {
                prop.Root.gameObject.SetActive(false);
                return;
            }
            // Other kinds stay in place. Hiding the cue also hides the beacon, which is its child,
            // and the status parts turn ReadyColor.
            prop.Cue.gameObject.SetActive(false);
            prop.RefreshState();
            ApplyAccent(prop.Accent, ReadyColor);
        }
        public void Animate(float elapsed) {
            for (int index = 0; index < slots.Length; index++) {
                Slot prop = slots[index];
                if (prop == null || !prop.Root.gameObject.activeSelf) continue;
                if (prop.Done) {
                    // Completed props only spin a rotor, and only Intake sets one. At -240 degrees
                    // per second, elapsed 1.5 gives -360, one full turn.
                    if (prop.Rotor != null) prop.Rotor.localRotation = Quaternion.Euler(0f, 0f, elapsed * -240f);
                    continue;
                }
                // Each slot's phase is offset by 1.31 radians so beacons don't bob together; for
                // slot 2 the offset is 2.62. With rise in -1 to 1, the beacon moves 0.085 above
                // and below BeaconY.
                float rise = Mathf.Sin(elapsed * 4.5f + index * 1.31f);
                prop.Beacon.localPosition = Vector3.up * (prop.BeaconY + 0.085f * rise);
                // Yaw turns at 65 degrees per second, with 35 degrees more per slot index; the
                // fixed 44 and 45 degree tilts match the pose set in CreateSlot.
                prop.Beacon.localRotation = Quaternion.Euler(44f, elapsed * 65f + index * 35f, 45f);
            }
        }
        /// <summary>
        /// Each slot gets its own accent material, so recolouring one slot leaves the others alone.
        /// The root starts inactive and stays hidden until Show finishes setting it up.
        /// </summary>
        private Slot CreateSlot() {
            Transform slotRoot = Group(root, "Stage objective", Vector3.zero);
            slotRoot.gameObject.SetActive(false);
            Material accent = MaterialFor("Objective accent", ReadyColor, 0f, true);
            Transform cue = Group(slotRoot, "Objective signal", Vector3.zero);
            // The dark rim is slightly larger and lower than the accent ring, so it reads as an
            // outline and the two surfaces don't overlap at one height.
            AddCue(cue, "Dark cue rim", 0.023f, 1.05f, dark);
            AddCue(cue, "Accent cue", 0.035f, 1f, accent);
            // Its height is replaced by BeaconY once AddModel runs.
            Transform beacon = Box(cue, "Hover beacon", Vector3.up * 1.4f, Vector3.one * 0.17f, accent);
            beacon.localRotation = Quaternion.Euler(44f, 0f, 45f);
            return new Slot(slotRoot, cue, beacon, accent);
        }
        /// <summary>
        /// Sets the beacon's resting height for each kind. A kind with no case here leaves the
        /// model empty and keeps whatever BeaconY the slot already had.
        /// </summary>
        private void AddModel(Slot prop) {
            switch (prop.Kind) {
                case StoryPropKind.Litter: Litter(prop.Model); prop.BeaconY = 0.88f; break;
                case StoryPropKind.Supply: Supply(prop.Model); prop.BeaconY = 1.26f; break;
                case StoryPropKind.Console: Console(prop.Model, prop.Accent); prop.BeaconY = 1.64f; break;
                case StoryPropKind.Hatch: Hatch(prop); prop.BeaconY = 1.88f; break;
                case StoryPropKind.Planter: Planter(prop); prop.BeaconY = 1.4f; break;
                case StoryPropKind.Signal: Signal(prop.Model, prop.Accent); prop.BeaconY = 1.7f; break;
                case StoryPropKind.Intake: Intake(prop); prop.BeaconY = 1.58f; break;
            }
            prop.Beacon.localPosition = Vector3.up * prop.BeaconY;
        }
        private void Litter(Transform model) {
            Transform paper = Box(model, "Paper wrapper", new Vector3(-0.34f, 0.062f, 0.15f), new Vector3(0.37f, 0.071f, 0.29f), linen);
            paper.localRotation = Quaternion.Euler(0f, -21f, 12f);
            Box(model, "Printed wrapper stripe", new Vector3(-0.34f, 0.101f, 0.14f), new Vector3(0.32f, 0.019f, 0.057f), rust).localRotation = Quaternion.Euler(0f, -21f, 8f);
            Transform can = Group(model, "Discarded drink can", new Vector3(0.25f, 0.16f, -0.17f));
            can.localRotation = Quaternion.Euler(76f, 41f, 8f);
            // Cylinder heights are true heights, so the 0.37 shell ends at 0.185 above and below
            // centre, where the base and lid sit at plus or minus 0.18.
            Cylinder(can, "Can shell", Vector3.zero, new Vector3(0.24f, 0.37f, 0.23f), rust);
            Cylinder(can, "Can base", Vector3.down * 0.18f, new Vector3(0.25f, 0.035f, 0.24f), metal);
            Cylinder(can, "Can lid", Vector3.up * 0.18f, new Vector3(0.25f, 0.035f, 0.24f), metal);
            Cylinder(can, "Pull tab", new Vector3(0.036f, 0.201f, 0.03f), new Vector3(0.12f, 0.023f, 0.084f), dark);
            Transform bag = Box(model, "Crumpled snack bag", new Vector3(0.31f, 0.09f, 0.31f), new Vector3(0.26f, 0.115f, 0.37f), safety);
            bag.localRotation = Quaternion.Euler(-8f, 29f, 14f);
        }
        private void Supply(Transform model) {
            Box(model, "Reusable crate", new Vector3(0f, 0.28f, 0f), new Vector3(1.04f, 0.48f, 0.78f), frame);
            Box(model, "Crate lid", new Vector3(0f, 0.55f, 0f), new Vector3(1.08f, 0.12f, 0.81f), metal);
            Box(model, "Label backing", new Vector3(0f, 0.29f, -0.398f), new Vector3(0.49f, 0.25f, 0.03f), linen);
            Box(model, "Label print", new Vector3(0f, 0.318f, -0.419f), new Vector3(0.31f, 0.054f, 0.02f), frame);
            Box(model, "Label print", new Vector3(-0.07f, 0.25f, -0.419f), new Vector3(0.17f, 0.039f, 0.02f), frame);
            // side takes only -1 and 1, giving a mirrored pair of braces and straps at x = -0.39
            // and 0.39.
            for (int side = -1; side <= 1; side += 2) {
                float x = side * 0.39f;
                Box(model, "Corner brace", new Vector3(x, 0.3f, -0.405f), new Vector3(0.08f, 0.55f, 0.05f), dark);
                Box(model, "Lid strap", new Vector3(x, 0.622f, 0f), new Vector3(0.08f, 0.031f, 0.82f), dark);
            }
        }
        /// <summary>
        /// The status material is the slot accent, so the screen strip follows Show's colour and
        /// turns ReadyColor on completion.
        /// </summary>
        private void Console(Transform model, Material status) {
            Box(model, "Base rails", new Vector3(0f, 0.08f, 0f), new Vector3(0.97f, 0.14f, 0.77f), dark);
            Box(model, "Control pedestal", new Vector3(0f, 0.42f, 0.08f), new Vector3(0.77f, 0.7f, 0.55f), frame);
            Transform tilt = Group(model, "Monitor tilt", new Vector3(0f, 0.88f, 0.08f));
            tilt.localRotation = Quaternion.Euler(-19f, 0f, 0f);
            Box(tilt, "Monitor housing", Vector3.zero, new Vector3(0.98f, 0.44f, 0.32f), metal);
            Box(tilt, "Monitor bezel", new Vector3(0f, 0.013f, -0.171f), new Vector3(0.76f, 0.3f, 0.032f), dark);
            Box(tilt, "Current status", new Vector3(0f, 0.017f, -0.194f), new Vector3(0.53f, 0.082f, 0.023f), status);
            Box(model, "Sloped button tray", new Vector3(0f, 0.65f, -0.25f), new Vector3(0.88f, 0.15f, 0.34f), linen);
            // Three buttons at x = -0.23, 0 and 0.23; only the middle one uses the safety colour.
            for (int index = -1; index <= 1; index++) Box(model, "Preset button", new Vector3(index * 0.23f, 0.733f, -0.293f), new Vector3(0.115f, 0.04f, 0.106f), index == 0 ? safety : frame);
        }
        /// <summary>
        /// A hatch has no Before or After group, so completion only hides the cue and recolours the
        /// lintel and latch.
        /// </summary>
        private void Hatch(Slot slot) {
            Transform model = slot.Model;
            Box(model, "Hatch frame", new Vector3(0f, 0.64f, 0.08f), new Vector3(1.33f, 1.18f, 0.35f), frame);
            Box(model, "Hatch recess", new Vector3(0f, 0.59f, -0.107f), new Vector3(0.89f, 0.89f, 0.072f), dark);
            Box(model, "Lintel signal", new Vector3(0f, 1.07f, -0.105f), new Vector3(0.56f, 0.09f, 0.056f), slot.Accent);
            Box(model, "Shutter", new Vector3(0f, 0.6f, -0.153f), new Vector3(0.85f, 0.86f, 0.074f), metal);
            for (int index = 0; index < 3; index++) Box(model, "Edge grip", new Vector3(0f, 0.34f + index * 0.2f, -0.197f), new Vector3(0.71f, 0.058f, 0.035f), frame);
            Box(model, "Latch plate", new Vector3(0.23f, 0.55f, -0.205f), new Vector3(0.25f, 0.2f, 0.041f), dark);
            Box(model, "Latch status", new Vector3(0.23f, 0.55f, -0.233f), new Vector3(0.145f, 0.064f, 0.029f), slot.Accent);
        }
        private void Planter(Slot slot) {
            Transform model = slot.Model;
            Box(model, "Bin", new Vector3(0f, 0.27f, 0f), new Vector3(1.27f, 0.43f, 0.79f), frame);
            Box(model, "Grow bed lip", new Vector3(0f, 0.474f, 0f), new Vector3(1.35f, 0.093f, 0.85f), metal);
            Box(model, "Soil", new Vector3(0f, 0.526f, 0f), new Vector3(1.15f, 0.052f, 0.65f), soil);
            Box(model, "Controller status", new Vector3(0f, 0.32f, -0.405f), new Vector3(0.36f, 0.067f, 0.042f), slot.Accent);
            // RefreshState toggles these two groups, showing Before while unfinished and After
            // once done.
            slot.Before = Group(model, "Dry seedlings", Vector3.zero);
            slot.After = Group(model, "Recovered seedlings", Vector3.zero);
            for (int index = -1; index <= 1; index++) {
                // The depth alternates by index: in C#, -1 % 2 is -1, so indices -1 and 1 sit at z
                // 0.11 and index 0 at -0.1.
                Vector3 root = new Vector3(index * 0.36f, 0.55f, index % 2 == 0 ? -0.1f : 0.11f);
                Vector3 bend = root + new Vector3(0.12f, 0.2f, 0.019f);
                Stick(slot.Before, "Bent stem", root, bend, 0.043f, wilted);
                Leaf(slot.Before, "Dry leaf", bend, bend + new Vector3(0.09f, -0.07f, 0.045f), 0.103f, wilted);
                // The middle seedling grows taller, 0.44 against 0.36 for the outer two.
                Vector3 tip = root + Vector3.up * (index == 0 ? 0.44f : 0.36f);
                Stick(slot.After, "New stem", root, tip, 0.045f, leaf);
                Leaf(slot.After, "New leaf", tip - Vector3.up * 0.09f, tip + new Vector3(-0.16f, 0.02f, 0.08f), 0.14f, leaf);
                Leaf(slot.After, "New leaf", tip - Vector3.up * 0.12f, tip + new Vector3(0.17f, -0.022f, -0.08f), 0.14f, leafTip);
                Leaf(slot.After, "New growth", tip - Vector3.up * 0.06f, tip + Vector3.up * 0.12f, 0.12f, leafTip);
            }
        }
        private void Signal(Transform model, Material status) {
            Box(model, "Interlock base", new Vector3(0f, 0.11f, 0f), new Vector3(0.84f, 0.19f, 0.72f), dark);
            Box(model, "Interlock pole", new Vector3(0f, 0.48f, 0.02f), new Vector3(0.22f, 0.72f, 0.22f), metal);
            Box(model, "Interlock terminal", new Vector3(0f, 0.87f, -0.03f), new Vector3(0.76f, 0.56f, 0.37f), frame);
            Box(model, "Light panel", new Vector3(0f, 0.935f, -0.23f), new Vector3(0.55f, 0.195f, 0.055f), dark);
            // The three displays and the lens use the accent, so all of them turn ReadyColor on
            // completion.
            for (int index = -1; index <= 1; index++) Box(model, "Interlock display", new Vector3(index * 0.143f, 0.94f, -0.268f), new Vector3(0.075f, 0.094f, 0.03f), status);
            Cylinder(model, "Signal lens", new Vector3(0f, 1.18f, -0.03f), new Vector3(0.27f, 0.13f, 0.27f), status);
        }
        /// <summary>
        /// The only builder that sets Rotor, which makes Intake the one kind that keeps moving
        /// after completion.
        /// </summary>
        private void Intake(Slot slot) {
            Transform model = slot.Model;
            Box(model, "Intake frame", new Vector3(0f, 0.51f, 0f), new Vector3(1.2f, 0.91f, 0.72f), frame);
            Box(model, "Intake cap", new Vector3(0f, 0.97f, 0f), new Vector3(1.23f, 0.16f, 0.74f), metal);
            Transform shroud = Cylinder(model, "Fan shroud", new Vector3(0f, 0.54f, -0.381f), new Vector3(0.71f, 0.107f, 0.71f), dark);
            // Turning the shroud 90 degrees about x points the cylinder's axis forward along z, so
            // it faces the front like the rotor.
            shroud.localRotation = Quaternion.Euler(90f, 0f, 0f);
            slot.Rotor = Group(model, "Intake rotor", new Vector3(0f, 0.54f, -0.44f));
            for (int vane = 0; vane < 4; vane++) {
                Transform spoke = Group(slot.Rotor, "Blade spoke", Vector3.zero);
                // Four spokes 90 degrees apart. Each blade sits 0.15 out from the hub and is
                // tilted 12 degrees so the fan looks pitched.
                spoke.localRotation = Quaternion.Euler(0f, 0f, vane * 90f);
                Box(spoke, "Fan blade", new Vector3(0.025f, 0.15f, 0f), new Vector3(0.123f, 0.27f, 0.045f), linen).localRotation = Quaternion.Euler(0f, 0f, 12f);
            }
            Sphere(slot.Rotor, "Fan hub", Vector3.zero, new Vector3(0.16f, 0.16f, 0.11f), metal);
            Box(model, "Airflow sensor", new Vector3(0.34f, 0.96f, -0.38f), new Vector3(0.23f, 0.068f, 0.044f), slot.Accent);
        }
        /// <summary>
        /// Every cue shares the one floorCue mesh. Only x and z are scaled because the ring is
        /// flat, and shadows are off so the ring doesn't darken the floor.
        /// </summary>
        private void AddCue(Transform parent, string name, float height, float scale, Material material) {
            Transform cue = Group(parent, name, Vector3.up * height);
            cue.localScale = new Vector3(scale, 1f, scale);
            cue.gameObject.AddComponent<MeshFilter>().sharedMesh = floorCue;
            MeshRenderer renderer = cue.gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        /// <summary>
        /// Of the 24 segments, index % 6 &lt; 2 skips 2 of every 6, leaving 16 dashes in four
        /// groups of four. 16 quads need 64 vertices and 96 indices, exactly the array sizes, so
        /// changing Segments or the skip rule means resizing both arrays.
        /// </summary>
        private Mesh MakeFloorCue() {
            const int Segments = 24;
            Vector3[] vertices = new Vector3[64];
            int[] triangles = new int[96];
            int drawn = 0;
            for (int index = 0; index < Segments; index++) {
                if (index % 6 < 2) continue;
                // Each dash spans one segment, offset by half a segment, and runs between radius
                // 0.84 and 0.91.
                float start = (index + 0.5f) * 2f * Mathf.PI / Segments;
                float end = (index + 1.5f) * 2f * Mathf.PI / Segments;
                Vector3 innerStart = new Vector3(Mathf.Cos(start), 0f, Mathf.Sin(start));
                Vector3 innerEnd = new Vector3(Mathf.Cos(end), 0f, Mathf.Sin(end));
                int vertex = drawn * 4;
                vertices[vertex] = innerStart * 0.91f;
                vertices[vertex + 1] = innerEnd * 0.91f;
                vertices[vertex + 2] = innerEnd * 0.84f;
                vertices[vertex + 3] = innerStart * 0.84f;
                int triangle = drawn * 6;
                // These two triangles form one quad. Keep the index order: reversing it flips the
                // face direction and the recalculated normals.
                triangles[triangle] = vertex;
                triangles[triangle + 1] = vertex + 2;
                triangles[triangle + 2] = vertex + 1;
                triangles[triangle + 3] = vertex;
                triangles[triangle + 4] = vertex + 3;
                triangles[triangle + 5] = vertex + 2;
                drawn++;
            }
            Mesh mesh = new Mesh { name = "Story objective cue", vertices = vertices, triangles = triangles };
            mesh.RecalculateNormals();
            return environment.Own(mesh);
        }
        /// <summary>
        /// Every material gets glossiness 0.18. Only glowing materials, which here means the slot
        /// accents, get emission turned on.
        /// </summary>
        private Material MaterialFor(string name, Color color, float metallic = 0f, bool glowing = false) {
            Material material = new Material(shader) { name = "Story " + name, color = color };
            material.SetFloat("_Glossiness", 0.18f);
            material.SetFloat("_Metallic", metallic);
            if (glowing) {
                material.EnableKeyword("_EMISSION");
                ApplyAccent(material, color);
            }
            return environment.Own(material);
        }
        private static void ApplyAccent(Material material, Color color) {
            material.color = color;
            // Emission is 0.41 of the colour; for ReadyColor's red of 153/255, about 0.6, that
            // gives about 0.25.
            material.SetColor("_EmissionColor", color * 0.41f);
        }
        internal static Transform Group(Transform parent, string name, Vector3 position) {
            Transform item = new GameObject(name).transform;
            // Passing false keeps the child's local values, so position is taken relative to the
            // parent.
            item.SetParent(parent, false);
            item.localPosition = position;
            return item;
        }
        internal static Transform Box(Transform parent, string name, Vector3 position, Vector3 size, Material material) {
            return Shape(parent, name, PrimitiveType.Cube, position, size, material);
        }
        internal static Transform Sphere(Transform parent, string name, Vector3 position, Vector3 size, Material material) {
            return Shape(parent, name, PrimitiveType.Sphere, position, size, material);
        }
        internal static Transform Cylinder(Transform parent, string name, Vector3 position, Vector3 size, Material material) {
            // Unity's cylinder primitive is two units tall, so halving y makes size.y the real
            // height; 0.37 becomes a scale of 0.185, which renders 0.37 tall.
            return Shape(parent, name, PrimitiveType.Cylinder, position, new Vector3(size.x, size.y * 0.5f, size.z), material);
        }
        /// <summary>
        /// The stem is centred at the midpoint, given the segment's length, and has its up axis
        /// turned to point from start to end.
        /// </summary>
        internal static void Stick(Transform parent, string name, Vector3 start, Vector3 end, float width, Material material) {
            Transform stem = Cylinder(parent, name, (start + end) * 0.5f, new Vector3(width, (end - start).magnitude, width), material);
            stem.localRotation = Quaternion.FromToRotation(Vector3.up, end - start);
        }
        internal static void Leaf(Transform parent, string name, Vector3 start, Vector3 end, float width, Material material) {
            // The sphere primitive is one unit across, so the size is the leaf's real extent;
            // thickness is fixed at 0.063.
            Transform blade = Sphere(parent, name, (start + end) * 0.5f, new Vector3(width, (end - start).magnitude, 0.063f), material);
            blade.localRotation = Quaternion.FromToRotation(Vector3.up, end - start);
        }
        /// <summary>
        /// Builds a primitive that is only visual: the collider is removed and the given material
        /// is assigned as a shared material.
        /// </summary>
        internal static Transform Shape(Transform parent, string name, PrimitiveType kind, Vector3 position, Vector3 size, Material material) {
            GameObject shape = GameObject.CreatePrimitive(kind);
            shape.name = name;
            shape.transform.SetParent(parent, false);
            shape.transform.localPosition = position;
            shape.transform.localScale = size;
            Collider physics = shape.GetComponent<Collider>();
            if (physics != null) {
                // Destroy is deferred to the end of the frame, so the collider is disabled first
                // to keep the prop out of physics and raycasts this frame. The edit-mode preview
                // builds shapes too, and there only DestroyImmediate may be called.
                physics.enabled = false;
                if (Application.IsPlaying(shape)) Object.Destroy(physics);
                else Object.DestroyImmediate(physics);
            }
            shape.GetComponent<MeshRenderer>().sharedMaterial = material;
            return shape.transform;
        }
        /// <summary>
        /// Root is the parent of both cue and model. Before and After are set only for a planter,
        /// and Rotor only for an intake.
        /// </summary>
        private sealed class Slot {
            public readonly Transform Root;
            public readonly Transform Cue;
            public readonly Transform Beacon;
            public readonly Material Accent;
            public Transform Model;
            public Transform Before;
            public Transform After;
            public Transform Rotor;
            public StoryPropKind Kind;
            public bool Done;
            public float BeaconY;

            public Slot(Transform root, Transform cue, Transform beacon, Material accent) {
                Root = root;
                Cue = cue;
                Beacon = beacon;
                Accent = accent;
            }
            public void BuildState(StoryPropKind kind) {
                // The group is named after the kind; the kind builders fill it.
                Model = Group(Root, kind.ToString(), Vector3.zero);
                Before = null;
                After = null;
                Rotor = null;
            }
            /// <summary>
            /// Runs after Done changes. It swaps the planter groups and sets the rotor back to
            /// rest, so a reshown or just completed intake starts its spin from zero.
            /// </summary>
            public void RefreshState() {
                if (Before != null) Before.gameObject.SetActive(!Done);
                if (After != null) After.gameObject.SetActive(Done);
                if (Rotor != null) Rotor.localRotation = Quaternion.identity;
            }
        }
    }
}
