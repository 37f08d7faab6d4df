/*
 * Holds a fixed, ordered list of story chapters and tracks progress through the current one as a
 * bitmask, where bit i marks task i done. A caller uses Closest to find the nearest unfinished
 * task to a position, shows Prompt for it, then calls Interact, which returns Blocked, Completed
 * or ChapterFinished along with a message. Tasks gate each other through a Requires bitmask of
 * earlier task bits. A single carried-part slot (HeldPart) links a Supply task to the task that
 * uses the same Part number. Advance moves to the next chapter and clears progress and the held
 * part; Reset goes back to the first chapter.
 */
using UnityEngine;

namespace DomeShift
{
    internal sealed class DomeStory
    {
        /// <summary>
        /// Radius for Closest; it is squared there and compared against squared distances.
        /// </summary>
        internal const float InteractionRange = 2.35f;
        internal static readonly Color Accent = new Color32(255, 194, 110, 255);

        /// <summary>
        /// Current indexes Chapters with this, so it must stay below ChapterCount; Advance raises
        /// it by one without a bound.
        /// </summary>
        private int chapterIndex;
        /// <summary>
        /// Bit i set means task i of the current chapter is done; the largest chapter has eight
        /// tasks.
        /// </summary>
        private int completed;

        /// <summary>
        /// Requires is a bitmask of task indices in the same chapter that must be done first. Part
        /// -1 means no carried part; otherwise a Supply task hands out part Part and any other kind
        /// needs that part held. Point stores x and z in a Vector2.
        /// </summary>
        internal readonly struct Task
        {
            public readonly string Name;
            public readonly string Verb;
            public readonly string Completed;
            public readonly Vector2 Point;
            public readonly StoryPropKind Kind;
            public readonly int Requires;
            public readonly int Part;
            public Task(string name, string verb, string completed, float x, float z, StoryPropKind kind, int requires = 0, int part = -1)
            {
                Name = name;
                Verb = verb;
                Completed = completed;
                Point = new Vector2(x, z);
                Kind = kind;
                Requires = requires;
                Part = part;
            }
        }

        private readonly struct Chapter
        {
            public readonly string Title;
            public readonly string Status;
            public readonly string Brief;
            public readonly string Goal;
            public readonly float StartingHealth;
            public readonly float RestoredHealth;
            public readonly Task[] Tasks;
            /// <summary>
            /// Taking one task plus params guarantees at least one task, so Total is never zero and
            /// the division in Homeostasis is safe.
            /// </summary>
            public Chapter(string title, string status, string brief, string goal, float startingHealth, float restoredHealth, Task first, params Task[] remaining)
            {
                Title = title;
                Status = status;
                Brief = brief;
                Goal = goal;
                StartingHealth = startingHealth;
                RestoredHealth = restoredHealth;
                Tasks = new Task[remaining.Length + 1];
                Tasks[0] = first;
                remaining.CopyTo(Tasks, 1);
            }
        }

        /// <summary>
        /// Requires values are bit masks over task indices. In "After the Party", Crop beds
        /// requires 4 (bit 2, the seed tray), Rainforest filtration requires 0b10010 (bits 1 and 4,
        /// orchard trash and air filter), and the Homeostasis desk requires 0b1111111, tasks 0 to
        /// 6. In "Opening Day", the main airlock's 7 needs all three relays.
        /// </summary>
        private static readonly Chapter[] Chapters =
        {
            new Chapter("Locked In", "Day 1", "Bud and Doyle mistook the dome for a mall. The airlock has sealed, and their detour left smoke drifting through the rainforest.", "Check the airlock and clear the rainforest alarm.", 0.89f, 0.99f,
                new Task("Main airlock", "Check the airlock", "The experiment has started. The main door is staying shut.", 0, -26, StoryPropKind.Hatch),
                new Task("Rainforest litter", "Pick up the smoking litter", "The source is gone. The intake is still reading smoke.", -21.5f, 10.9f, StoryPropKind.Litter, 1),
                new Task("Rainforest intake", "Clear the rainforest alarm", "Rainforest intake is clear. Olivia is taking inventory in the habitat.", -28.7f, 12.3f, StoryPropKind.Intake, 2)),
            new Chapter("The Secret Stash", "Early in the experiment", "A raid on the hidden snacks left a trail of wrappers. Then Bud and Doyle fooled around in the lab, leaving Olivia with a ventilation alarm.", "Clean the habitat and reset the lab vent.", 0.84f, 0.98f,
                new Task("Snack wrappers", "Bag the snack wrappers", "Wrappers bagged. There is another pile farther up the habitat hall.", 0f, -22.1f, StoryPropKind.Litter),
                new Task("Empty snack boxes", "Clear the snack boxes", "The hall is clean. Check the lab vent at the Technosphere entrance.", 0f, -15.1f, StoryPropKind.Litter),
                new Task("Lab ventilation", "Reset the lab vent", "Lab ventilation is back. Faulkner has sent both of you to the desert.", 20f, -11.25f, StoryPropKind.Intake, 3)),
            new Chapter("The Desert Door", "After three days in the desert", "The desert’s service door turned out to have a key. Bud and Doyle slipped out, and the open hatch broke the seal.", "Recover the key, reseal the hatch, and check the Lung.", 0.76f, 0.97f,
                new Task("Service key", "Recover the service key", "You have the key. Take it to the hatch at the far edge of the Great Desert.", 22f, -1.5f, StoryPropKind.Supply),
                new Task("Desert service hatch", "Reseal the service hatch", "The hatch is sealed. The Lung needs to bring pressure back into balance.", 40f, -4, StoryPropKind.Hatch, 1),
                new Task("Lung monitor", "Balance the Lung", "Pressure is steady again. Outside, a pizza delivery gives Bud a spectacularly bad idea.", 32f, -18.6f, StoryPropKind.Console, 2)),
            new Chapter("After the Party", "A month into the experiment", "The boys threw a party to prove they cared about the environment. The guests are gone, the dome is trashed, and the scientists are ready to walk.", "Clean up the party and bring air, water, and crops back.", 0.01f, 0.99f,
                new Task("Lagoon trash", "Clear the lagoon shore", "The lagoon shore is clear. The water monitor is still offline.", 6, 13.8f, StoryPropKind.Litter),
                new Task("Orchard trash", "Clear the orchard litter", "Orchard litter is bagged. The crew can start clearing the air.", -6, -9.5f, StoryPropKind.Litter),
                new Task("Farm seed tray", "Pick up the seed tray", "Take the seed tray to the damaged Farm beds.", -16, -11, StoryPropKind.Supply, 0, 2),
                new Task("Crop beds", "Replant the Farm beds", "New seedlings are in. The Farm is back on the recovery chart.", -25, -13.1f, StoryPropKind.Planter, 4, 2),
                new Task("Air filter", "Pick up the clean air filter", "Take the clean filter to the rainforest intake.", 17.5f, 11.4f, StoryPropKind.Supply, 0, 1),
                new Task("Rainforest filtration", "Install the air filter", "The intake is running clean. The fogger is cycling again.", -18, 11.1f, StoryPropKind.Intake, 0b10010, 1),
                new Task("Tide monitor", "Restart the lagoon monitor", "The lagoon monitor is back online and the water is clearing.", -3.2f, 11.8f, StoryPropKind.Console, 1),
                new Task("Homeostasis desk", "Confirm the recovery", "The dome is healthy again. Earth Day is tomorrow, and Faulkner has come back for the ceremony.", 1.6f, -16.9f, StoryPropKind.Console, 0b1111111)),
            new Chapter("Opening Day", "Earth Day", "Faulkner’s surprise for the reopening has turned dangerous. Bud and Doyle know what they helped set in motion and have one last mess to put right.", "Cancel the ceremony from the safety relays, then reopen the airlock.", 0.99f, 1f,
                new Task("Lagoon safety relay", "Cancel the lagoon cue", "The lagoon relay is safe. Two other areas still need clearance.", 3.7f, 18.5f, StoryPropKind.Signal),
                new Task("Farm safety relay", "Cancel the Farm cue", "The Farm relay is safe. Keep going until the airlock has clearance.", -24, -11.8f, StoryPropKind.Signal),
                new Task("Ceremony shutdown", "Cancel the main show", "The ceremony controls are safe. Meet everyone at the front airlock.", 21, -14.5f, StoryPropKind.Signal, 3),
                new Task("Main airlock", "Reopen the dome", "The dome is safe and the experiment made it to Earth Day.", 0, -27.2f, StoryPropKind.Hatch, 7))
        };

        public int ChapterNumber => chapterIndex + 1;
        public int ChapterCount => Chapters.Length;
        public bool IsLastChapter => chapterIndex == Chapters.Length - 1;
        public string Title => Current.Title;
        public string Status => Current.Status;
        public string Brief => Current.Brief;
        public string Goal => Current.Goal;
        public int Total => Current.Tasks.Length;
        /// <summary>
        /// Counts the set bits of completed over the current chapter's tasks.
        /// </summary>
        public int Done { get { int value = 0; for (int i = 0; i < Total; i++) if (IsDone(i)) value++; return value; } }
        /// <summary>
        /// Interpolates the chapter's health by the fraction done. For example, in chapter 1 with
        /// one of three tasks done, this gives 0.89 + 0.10 / 3 ≈ 0.923.
        /// </summary>
        public float Homeostasis => Mathf.Lerp(Current.StartingHealth, Current.RestoredHealth, Done / (float)Total);
        public int HeldPart { get; private set; } = -1;
        private Chapter Current => Chapters[chapterIndex];

        /// <summary>
        /// Clears progress and the held part along with the chapter index.
        /// </summary>
        public void Reset() { chapterIndex = completed = 0; HeldPart = -1; }
        public void Advance() { chapterIndex++; completed = 0; HeldPart = -1; }
        public Task Target(int index) => Current.Tasks[index];
        public bool IsDone(int index) => (completed & (1 << index)) != 0;
        /// <summary>
        /// Checks in order: not already done, all Requires bits done, then the part rule. A Supply
        /// task is open only with empty hands, and a part-consuming task only while its part is
        /// held. For example, Air filter needs HeldPart -1, and Rainforest filtration needs
        /// HeldPart 1.
        /// </summary>
        public bool IsOpen(int index) { if (IsDone(index)) return false; var task = Target(index); if ((completed & task.Requires) != task.Requires) return false; if (task.Part == -1) return true; return task.Kind == StoryPropKind.Supply ? HeldPart == -1 : HeldPart == task.Part; }
        /// <summary>
        /// Skips finished tasks but still returns blocked ones, so Prompt can explain why they are
        /// blocked. It returns -1 when nothing lies within range. The strict comparison keeps the
        /// lower index on an exact tie.
        /// </summary>
        public int Closest(Vector2 position)
        {
            int best = -1; float distance = InteractionRange * InteractionRange;
            for (int i = 0; i < Total; i++)
            {
                if (IsDone(i)) continue;
                float current = (Target(i).Point - position).sqrMagnitude;
                if (current < distance) { best = i; distance = current; }
            }
            return best;
        }
        /// <summary>
        /// An index of -1 (nothing in range) yields an empty prompt. Open tasks show the key hint
        /// and verb, and blocked tasks show the reason.
        /// </summary>
        public string Prompt(int index) => index == -1 ? "" : IsOpen(index) ? "E  " + Target(index).Verb : BlockedMessage(Target(index));
        /// <summary>
        /// The index must be a valid task index; -1 from Closest is not handled here.
        /// </summary>
        public StoryAction Interact(int index, out string dispatch)
        {
            var task = Target(index);
            if (!IsOpen(index)) { dispatch = BlockedMessage(task); return StoryAction.Blocked; }
            // Marking the bit is what unlocks tasks whose Requires include this index.
            completed |= 1 << index;
            // Picking up a supply fills HeldPart, and finishing the matching task empties it.
            // Tasks with Part -1 leave it untouched.
            if (task.Part >= 0) HeldPart = task.Kind == StoryPropKind.Supply ? task.Part : -1;
            dispatch = task.Completed;
            // The full mask has one bit per task; for three tasks it is 7, so the chapter finishes
            // only when every task is done.
            return completed == (1 << Total) - 1 ? StoryAction.ChapterFinished : StoryAction.Completed;
        }
        /// <summary>
        /// First, a supply while already carrying something asks the player to install that part.
        /// Next, a part task without its part asks for the supply. Everything else points to unmet
        /// prerequisites.
        /// </summary>
        private string BlockedMessage(Task task) => task.Part >= 0 && task.Kind == StoryPropKind.Supply && HeldPart != -1 ? "Install the part you are carrying first" : task.Part >= 0 && HeldPart != task.Part ? "Pick up the matching supply first" : "Complete the earlier work first";
        /// <summary>
        /// Counts the tasks that are currently open.
        /// </summary>
        public int PinCount { get { int open = 0; for (int i = 0; i < Total; i++) if (IsOpen(i)) open++; return open; } }
        /// <summary>
        /// Returns the index-th open task in chapter order, counting down index as open tasks pass.
        /// If there are fewer open tasks than that, it returns a default Task.
        /// </summary>
        public Task Pin(int index) { for (int i = 0; i < Total; i++) if (IsOpen(i) && index-- == 0) return Target(i); return default; }
    }
}
