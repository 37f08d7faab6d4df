/*
 * Builds the repair-shift scenery and the player's figure, then updates both each frame from game
 * state. The constructor places three stations at sites 0 to 2 and a stand holding a part model at
 * sites 3 to 5. It also builds the airlock and two crew models under one Player transform, and
 * keeps the glowing status materials, part objects, limb pivots and held box in fields. Tick reads
 * the motion, the carried part index and a bit mask of repaired stations. From these it turns and
 * animates the player, shows or hides the parts and recolours the lights. SetCharacter chooses
 * which crew model is shown.
 */
using UnityEngine;
using static DomeShift.DomeStoryProps;
namespace DomeShift {
    /// <summary>
    /// Stations, spare stands, airlock and the player's crew models, in layout coordinates.
    /// </summary>
    internal sealed class DomeWorld {
        // Footprints as DomeGame.Obstacles pads them; heights stay under DomeGame's marker labels.
        private static readonly float[] HalfWidths = { 1.17f, 1.1f, 1.35f };
        private static readonly float[] HalfDepths = { 0.65f, 0.81f, 0.67f };
        /// <summary>
        /// HalfWidths, HalfDepths, Heights and Offsets are indexed by station 0 to 2. Each station
        /// centre moves this far in +z from its site; for station 0 the front face ends at site z +
        /// 0.48 - 0.65 = -0.17.
        /// </summary>
        private static readonly float[] Offsets = { 0.48f, 0.53f, 0.62f };
        private static readonly float[] Heights = { 1.45f, 2.05f, 0.9f };
        /// <summary>
        /// Dark red on every status light and on the airlock light until Tick lights them.
        /// </summary>
        private static readonly Color Offline = new Color32(112, 40, 36, 255);
        private readonly DomeEnvironment environment;
        private readonly Shader shader;
        private readonly Transform equipment;
        /// <summary>
        /// One entry per station and part index 0 to 2, kept so Tick can change them later.
        /// </summary>
        private readonly Material[] status = new Material[3];
        private readonly Transform[] parts = new Transform[3];
        private readonly Material airlockLight;
        private readonly GameObject[] models = new GameObject[2];
        // Four pivots per model: left arm, right arm, left leg, right leg.
        private readonly Transform[] limbs = new Transform[8];
        /// <summary>
        /// One box and one material serve whichever part is carried; Tick recolours the material.
        /// </summary>
        private readonly Transform held;
        private readonly Material heldPaint;

        /// <summary>
        /// Parent of both crew models and the held box; Tick turns it toward the motion.
        /// </summary>
        public Transform Player { get; }

        private DomeWorld(Transform root, DomeEnvironment environment) {
            this.environment = environment;
            shader = Shader.Find("Standard");
            Material frame = Paint("Station frame", new Color32(51, 82, 80, 255));
            Material dark = Paint("Station base", new Color32(19, 34, 41, 255));
            Material metal = Paint("Station alloy", new Color32(121, 151, 143, 255));
            equipment = Group(root, "Shift equipment", Vector3.zero);
            for (int index = 0; index < 3; index++) {
                // Index i ties station i, part colour i and the stand at Site(i + 3) together.
                Material accent = Paint(DomeGame.PartNames[index], DomeGame.PartColors[index]);
                // Each station owns its status material, so Tick can light one without the others.
                status[index] = Paint(DomeGame.StationNames[index] + " status", Offline, true);
                Station(index, frame, dark, metal, accent);
                Transform stand = Place(DomeGame.PartNames[index] + " stand", DomeEnvironment.Site(index + 3));
                Box(stand, "Pedestal", new Vector3(0f, 0.4f, 0f), new Vector3(0.5f, 0.8f, 0.5f), dark);
                Box(stand, "Tray", new Vector3(0f, 0.84f, 0f), new Vector3(0.88f, 0.08f, 0.88f), metal);
                // Fuse, mesh filter and seed pack become parts 0, 1 and 2, set on the tray, whose
                // top is at 0.88.
                parts[index] = index == 0 ? Cylinder(stand, "Fuse", new Vector3(0f, 1.03f, 0f), new Vector3(0.16f, 0.3f, 0.16f), accent)
                    : index == 1 ? Cylinder(stand, "Mesh filter", new Vector3(0f, 0.92f, 0f), new Vector3(0.52f, 0.08f, 0.52f), accent)
                    : Box(stand, "Seed pack", new Vector3(0f, 1.02f, 0f), new Vector3(0.3f, 0.28f, 0.08f), accent);
            }
            // Just behind the site, facing +z into the dome.
            Transform airlock = Place("Airlock", DomeEnvironment.Site(DomeGame.Airlock) + new Vector2(0f, -1.1f));
            // The jambs' inner faces at ±0.9 meet the edges of the 1.8-wide door.
            for (int side = -1; side <= 1; side += 2) Box(airlock, "Jamb", new Vector3(side * 1.05f, 1.15f, 0f), new Vector3(0.3f, 2.3f, 0.5f), frame);
            Box(airlock, "Lintel", new Vector3(0f, 2.2f, 0f), new Vector3(2.4f, 0.3f, 0.5f), frame);
            Box(airlock, "Door", new Vector3(0f, 1.02f, 0f), new Vector3(1.8f, 2.04f, 0.16f), metal);
            airlockLight = Paint("Airlock light", Offline, true);
            // At z 0.27 the light stands just in front of the lintel's 0.25 face, on the side
            // facing into the dome.
            Box(airlock, "Airlock light", new Vector3(0f, 2.2f, 0.27f), new Vector3(0.5f, 0.14f, 0.06f), airlockLight);
            Player = Group(root, "Player", Vector3.zero);
            Material trousers = Paint("Crew trousers", new Color32(47, 61, 72, 255));
            // Model indices 0 and 1 match models[] and the limb blocks 0 to 3 and 4 to 7.
            models[0] = Crew(0, "Bud", new Color32(72, 48, 44, 255), new Color32(223, 163, 128, 255), new Color32(255, 194, 110, 255), trousers);
            models[1] = Crew(1, "Doyle", new Color32(238, 199, 115, 255), new Color32(247, 188, 156, 255), new Color32(147, 211, 239, 255), trousers);
            // Between the hands once Tick reaches the arms forward.
            heldPaint = Paint("Held part", DomeGame.PartColors[0]);
            // It starts with part 0's colour and hidden; Tick shows and recolours it.
            held = Box(Player, "Held part", new Vector3(0f, 1.12f, 0.55f), new Vector3(0.36f, 0.22f, 0.22f), heldPaint);
            held.gameObject.SetActive(false);
        }
        public static DomeWorld Create(Transform environmentRoot, DomeEnvironment environment) {
            return new DomeWorld(environmentRoot, environment);
        }
        public void SetCharacter(PlayableCharacter character) {
            // Any other character value hides both models.
            models[0].SetActive(character == PlayableCharacter.Bud);
            models[1].SetActive(character == PlayableCharacter.Doyle);
        }
        public void SetShiftEquipmentVisible(bool visible) {
            equipment.gameObject.SetActive(visible);
        }
        /// <summary>
        /// A part leaves its stand while carried or once its station is repaired.
        /// </summary>
        public void Tick(Vector2 motion, int carried, int repairedMask, float time) {
            // Below a speed of 0.001 the player keeps its last heading, which also keeps
            // LookRotation away from a zero vector.
            bool moving = motion.sqrMagnitude > 1e-6f;
            if (moving) Player.localRotation = Quaternion.LookRotation(new Vector3(motion.x, 0f, motion.y));
            // Any index outside 0 to 2, a negative one for example, means nothing is carried.
            bool holding = carried >= 0 && carried < parts.Length;
            // The swing is ±35 degrees with a period of about 0.63 s; standing still, all limbs
            // rest at 0.
            float swing = moving ? Mathf.Sin(time * 10f) * 35f : 0f;
            for (int index = 0; index < limbs.Length; index++) {
                // Arms swing against their own side's leg, or reach forward holding a part.
                int limb = index % 4;
                // The left arm and right leg share the swing while the right arm and left leg take
                // the opposite, as in a walk.
                float angle = limb == 0 || limb == 3 ? swing : -swing;
                // -70 degrees about x lifts the hanging arm up and forward toward +z.
                if (limb < 2 && holding) angle = -70f;
                // The limbs of both models are posed, including the hidden one.
                limbs[index].localRotation = Quaternion.Euler(angle, 0f, 0f);
            }
            held.gameObject.SetActive(holding);
            if (holding) heldPaint.color = DomeGame.PartColors[carried];
            for (int index = 0; index < parts.Length; index++) {
                // Bit i stands for station i; a mask of 5 (binary 101) lights stations 0 and 2 and
                // hides their parts.
                bool repaired = (repairedMask & (1 << index)) != 0;
                parts[index].gameObject.SetActive(carried != index && !repaired);
                Light(status[index], repaired ? DomeGame.PartColors[index] : Offline);
            }
            // Only a mask equal to DomeGame.AllRepaired lights the airlock, in part 2's colour.
            Light(airlockLight, repairedMask == DomeGame.AllRepaired ? DomeGame.PartColors[2] : Offline);
        }
        private void Station(int index, Material frame, Material dark, Material metal, Material accent) {
            float width = HalfWidths[index] * 2f, depth = HalfDepths[index] * 2f, height = Heights[index];
            Transform station = Place(DomeGame.StationNames[index], DomeEnvironment.Site(index) + new Vector2(0f, Offsets[index]));
            Box(station, "Plinth", new Vector3(0f, 0.09f, 0f), new Vector3(width, 0.18f, depth), dark);
            // The housing runs from 0.18, the plinth's top, to height - 0.12, where the 0.12 trim
            // begins, so the three boxes stack without gaps.
            Box(station, "Housing", new Vector3(0f, (height + 0.06f) * 0.5f, 0f), new Vector3(width - 0.14f, height - 0.3f, depth - 0.14f), frame);
            Box(station, "Trim", new Vector3(0f, height - 0.06f, 0f), new Vector3(width - 0.08f, 0.12f, depth - 0.08f), accent);
            // On the front (-z) face, toward the site.
            Box(station, "Status light", new Vector3(0f, height - 0.36f, 0.05f - depth * 0.5f), new Vector3(0.34f, 0.16f, 0.06f), status[index]);
            // Turning it 90 degrees about z lays the drum's axis along x, across the station.
            if (index == 0) Cylinder(station, "Drum", new Vector3(0f, height + 0.25f, 0.1f), new Vector3(0.5f, width * 0.6f, 0.5f), metal).localRotation = Quaternion.Euler(0f, 0f, 90f);
            else if (index == 1) Cylinder(station, "Fan", new Vector3(0f, height + 0.06f, 0f), new Vector3(depth, 0.12f, depth), metal);
            else for (int plant = -1; plant <= 1; plant++) Sphere(station, "Leaves", new Vector3(plant * 0.75f, height + 0.2f, 0f), new Vector3(0.5f, 0.45f, 0.5f), accent);
        }
        private GameObject Crew(int index, string name, Color hair, Color skin, Color shirt, Material trousers) {
            Transform model = Group(Player, name, Vector3.zero);
            Material hairPaint = Paint(name + " hair", hair), skinPaint = Paint(name + " skin", skin), shirtPaint = Paint(name + " shirt", shirt);
            for (int side = 0; side < 2; side++) {
                float x = side == 0 ? -1f : 1f;
                // The pivot is the shoulder; the sleeve and hand hang below it, so turning the
                // pivot swings the whole arm.
                Transform arm = limbs[index * 4 + side] = Group(model, side == 0 ? "Left arm" : "Right arm", new Vector3(x * 0.3f, 1.36f, 0f));
                Box(arm, "Sleeve", new Vector3(0f, -0.27f, 0f), new Vector3(0.13f, 0.56f, 0.14f), shirtPaint);
                Sphere(arm, "Hand", new Vector3(0f, -0.6f, 0f), Vector3.one * 0.13f, skinPaint);
                // The hip pivot at 0.82 and the 0.82-long leg centred 0.41 below it put the foot
                // at the model's origin.
                Transform leg = limbs[index * 4 + 2 + side] = Group(model, side == 0 ? "Left leg" : "Right leg", new Vector3(x * 0.11f, 0.82f, 0f));
                Box(leg, "Trouser leg", new Vector3(0f, -0.41f, 0f), new Vector3(0.16f, 0.82f, 0.18f), trousers);
            }
            Box(model, "Body", new Vector3(0f, 1.1f, 0f), new Vector3(0.46f, 0.6f, 0.28f), shirtPaint);
            Sphere(model, "Head", new Vector3(0f, 1.53f, 0f), Vector3.one * 0.3f, skinPaint);
            // As in the portraits: Bud's long hair and headband, Doyle's short cut with a tuft.
            if (index == 0) {
                Sphere(model, "Hair", new Vector3(0f, 1.6f, -0.03f), new Vector3(0.33f, 0.2f, 0.33f), hairPaint);
                Box(model, "Long hair", new Vector3(0f, 1.45f, -0.11f), new Vector3(0.3f, 0.32f, 0.1f), hairPaint);
                Cylinder(model, "Headband", new Vector3(0f, 1.57f, 0f), new Vector3(0.34f, 0.05f, 0.34f), Paint("Bud headband", new Color32(200, 91, 84, 255)));
            } else {
                Sphere(model, "Hair", new Vector3(0f, 1.63f, -0.02f), new Vector3(0.31f, 0.14f, 0.31f), hairPaint);
                Sphere(model, "Tuft", new Vector3(0f, 1.7f, 0.03f), new Vector3(0.12f, 0.08f, 0.12f), hairPaint);
            }
            return model.gameObject;
        }
        private Transform Place(string name, Vector2 point) {
            // Placed at the ground height that environment.SurfaceY gives for the layout point.
            return Group(equipment, name, new Vector3(point.x, environment.SurfaceY(point), point.y));
        }
        private Material Paint(string name, Color color, bool glowing = false) {
            Material material = environment.Own(new Material(shader) { name = "World " + name, color = color });
            if (glowing) {
                // Enabling _EMISSION makes the Standard shader use the emission colour that Light
                // sets.
                material.EnableKeyword("_EMISSION");
                Light(material, color);
            }
            return material;
        }
        private static void Light(Material material, Color color) {
            material.color = color;
            // Emission is reset to half the base colour each time the colour changes.
            material.SetColor("_EmissionColor", color * 0.5f);
        }
    }
}
