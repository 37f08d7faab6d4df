/*
 * Runs a dome maintenance game as one Unity component: Awake builds the world, HUD, audio and an
 * orthographic camera, and Update routes keyboard input by GamePhase to the title, play, pause,
 * end and viewer handlers, then reframes the camera. In challenge and explore modes the player
 * carries one spare at a time from a stand to its matching station. Carried and the RepairedMask
 * bit field track that progress, and the airlock opens once all three station bits are set; only
 * challenge mode counts TimeLeft down. Story mode hands prompts, targets and interaction to
 * DomeStory and its props. ResetRun clears per-run state before every new run, title return or
 * viewer session.
 */
using UnityEngine;

namespace DomeShift
{
    // Orchestrates play state, maintenance objectives, input, camera and chamber presentation.
    [DisallowMultipleComponent]
    [RequireComponent(typeof(DomeEnvironment))]
    public sealed class DomeGame : MonoBehaviour
    {
        /// <summary>
        /// One bit per station index 0 to 2, set by Interact as 1 &lt;&lt; station, so 1 | 2 | 4 =
        /// 7 means every station is repaired.
        /// </summary>
        internal const int AllRepaired = 7;
        /// <summary>
        /// Site indices run 0 to 2 for stations, 3 to 5 for part stands (part = index - 3) and 6
        /// for the airlock, matching PointRanges and MarkerHeights.
        /// </summary>
        internal const int Airlock = 6;
        /// <summary>
        /// Units per second; PlayFrame multiplies it by a capped deltaTime.
        /// </summary>
        const float WalkSpeed = 8.2f;
        /// <summary>
        /// PlayerPrefs key holding the mute flag as 0 or 1.
        /// </summary>
        const string MuteKey = "DomeShift.Muted";
        enum RunMode { Challenge, Explore, Story }

        /// <summary>
        /// StationNames, PartNames, Repairs and PartColors are parallel by station index, and part
        /// i repairs station i.
        /// </summary>
        internal static readonly string[] StationNames = { "Generator", "Cooling", "Hydroponics" };
        internal static readonly string[] PartNames = { "Fuse", "Mesh filter", "Seed pack" };
        static readonly string[] Repairs =
        {
            "Power's back. Good news for everything that was blinking.",
            "Cooling's back. The tomatoes can stop sweating.",
            "Hydroponics is online. The basil has withdrawn its complaint."
        };
        internal static readonly Color[] PartColors =
        {
            new Color32(255, 186, 92, 255),
            new Color32(106, 215, 247, 255),
            new Color32(164, 228, 128, 255)
        };
        /// <summary>
        /// Interaction radius per site index; ClosestPoint compares squared distance against the
        /// square of this value.
        /// </summary>
        static readonly float[] PointRanges = { 2.6f, 2.6f, 2.6f, 1.9f, 1.9f, 1.9f, 2.05f };
        /// <summary>
        /// Height above the ground surface at which each site's label is anchored.
        /// </summary>
        static readonly float[] MarkerHeights = { 2.35f, 2.75f, 2.35f, 1.65f, 1.65f, 1.65f, 2.6f };
        /// <summary>
        /// Walking blockers padded around the three stations and three stands; the airlock has
        /// none, and CanWalk ignores them in story mode.
        /// </summary>
        static readonly Rect[] Obstacles =
        {
            Footprint(0, 0.48f, 1.17f, 0.65f),
            Footprint(1, 0.53f, 1.1f, 0.81f),
            Footprint(2, 0.62f, 1.35f, 0.67f),
            Footprint(3, 0f, 0.44f, 0.44f),
            Footprint(4, 0f, 0.44f, 0.44f),
            Footprint(5, 0f, 0.44f, 0.44f)
        };

        DomeEnvironment environment;
        /// <summary>
        /// Kept across runs and reset only when a story run starts.
        /// </summary>
        readonly DomeStory story = new DomeStory();
        Transform environmentRoot;
        DomeWorld world;
        /// <summary>
        /// Created lazily by ShowStoryChapter and set back to null by BuildWorld, so it is null
        /// until a story chapter has been shown on the current world.
        /// </summary>
        DomeStoryProps storyProps;
        readonly DomeCameraRig cameraRig = new DomeCameraRig();
        DomeHud hud;
        DomeAudio audioBus;
        Camera domeCamera;
        GUIStyle markerStyle;
        /// <summary>
        /// Ground position in environment-root local space; x maps to local x and y maps to local
        /// z.
        /// </summary>
        Vector2 playerPosition;
        /// <summary>
        /// Windowed size restored when leaving fullscreen; the default applies if fullscreen was
        /// entered without a stored size.
        /// </summary>
        Vector2Int windowSize = new Vector2Int(1920, 1080);
        /// <summary>
        /// Unscaled-time deadline before which losing focus does not pause play.
        /// </summary>
        float displayTransitionUntil = -1f;
        /// <summary>
        /// Animation clock advanced while the world animates and zeroed by ResetRun.
        /// </summary>
        float worldTime;
        /// <summary>
        /// Index of the site in range, or -1; in story mode it is a story task index from
        /// story.Closest.
        /// </summary>
        int nearby = -1;
        /// <summary>
        /// Kept between runs so Restart replays the same mode.
        /// </summary>
        RunMode mode = RunMode.Challenge;

        public GamePhase Phase { get; private set; }
        public PlayableCharacter Character { get; private set; }
        public bool Exploring => mode == RunMode.Explore;
        public bool InStory => mode == RunMode.Story;
        public DomeEnvironment Profile => environment;
        public string StoryTitle => story.Title;
        public string StoryBrief => story.Brief;
        public string StoryGoal => story.Goal;
        public string StoryStatus => story.Status;
        public float Homeostasis => story.Homeostasis;
        public int StoryChapter => story.ChapterNumber;
        public int StoryChapterCount => story.ChapterCount;
        public int StoryDone => story.Done;
        public int StoryTotal => story.Total;
        public int StoryPinCount => story.PinCount;
        public int StoryCarried => story.HeldPart;
        public bool MapOpen { get; private set; }
        public bool Cutaway { get; private set; }
        public bool Overview { get; private set; }
        public DomeRegion CurrentRegion => DomeEnvironment.RegionAt(playerPosition);
        public Vector2 MapPosition => DomeEnvironment.MapCoordinates(playerPosition);
        public float RoundLength => 150f;
        public float TimeLeft { get; private set; }
        public int RepairedMask { get; private set; }
        /// <summary>
        /// -1 means empty hands; otherwise the part index 0 to 2.
        /// </summary>
        public int Carried { get; private set; } = -1;
        public string Dispatch { get; private set; } = "";
        public bool Muted => audioBus.Muted;
        public bool Fullscreen => Screen.fullScreen;
        public bool CanToggleFullscreen => !Application.isEditor;
        public Vector2 MapPoint(int index) => DomeEnvironment.MapCoordinates(DomeEnvironment.Site(index));
        public Vector2 StoryPin(int index) => DomeEnvironment.MapCoordinates(story.Pin(index).Point);
        public string StoryPinName(int index) => story.Pin(index).Name;

        /// <summary>
        /// Text depends on nearby, for example nearby 4 with nothing carried gives part 1 and "E
        /// Pick up mesh filter".
        /// </summary>
        public string Prompt
        {
            get
            {
                if (InStory)
                    return story.Prompt(nearby);
                // With nothing in range, a hint only appears once every station is repaired.
                if (nearby == -1)
                    return RepairedMask == AllRepaired ? "Head to the airlock" : "";
                if (nearby == Airlock)
                    return RepairedMask == AllRepaired ? "E  Cycle the airlock" : "Airlock sealed until repairs are complete";
                // Stations have three states: online, waiting for a part the player lacks, or
                // ready to install the carried part.
                if (nearby < PartNames.Length)
                    return IsRepaired(nearby) ? StationNames[nearby] + " is online" :
                        Carried != nearby ? StationNames[nearby] + " needs a " + PartNames[nearby].ToLowerInvariant() :
                        "E  Install " + PartNames[nearby].ToLowerInvariant();
                // The remaining indices are stands; ClosestPoint skips a stand whose part is
                // carried or already installed, so only pick up or swap remain.
                int part = nearby - PartNames.Length;
                return Carried == -1
                    ? "E  Pick up " + PartNames[part].ToLowerInvariant()
                    : "E  Swap for " + PartNames[part].ToLowerInvariant();
            }
        }

        /// <summary>
        /// Order matters: the environment is fetched before BuildWorld, audio exists before the
        /// saved mute is applied, and world and camera exist before positioning and framing.
        /// </summary>
        void Awake()
        {
            environment = GetComponent<DomeEnvironment>();
            BuildWorld();
            hud = new DomeHud();
            audioBus = gameObject.AddComponent<DomeAudio>();
            // A missing key defaults to 0, so a first launch starts unmuted.
            audioBus.Muted = PlayerPrefs.GetInt(MuteKey, 0) == 1;
            var cameraObject = new GameObject("Dome Camera");
            cameraObject.transform.SetParent(transform, false);
            // Tagged so Unity's Camera.main resolves to this camera.
            cameraObject.tag = "MainCamera";
            domeCamera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<AudioListener>();
            domeCamera.clearFlags = CameraClearFlags.SolidColor;
            domeCamera.backgroundColor = new Color32(30, 51, 58, 255);
            domeCamera.orthographic = true;
            domeCamera.nearClipPlane = 0.1f;
            domeCamera.farClipPlane = 400f;
            domeCamera.allowMSAA = true;
            TimeLeft = RoundLength;
            SetPlayerPosition(DomeEnvironment.Spawn);
            FrameDome();
            world.Tick(Vector2.zero, Carried, RepairedMask, 0f);
        }

        void Update()
        {
            // Mute and fullscreen keys work in every phase.
            if (Input.GetKeyDown(KeyCode.M)) ToggleMute();
            if (Input.GetKeyDown(KeyCode.F11)) ToggleFullscreen();
            bool enter = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            bool escape = Input.GetKeyDown(KeyCode.Escape);
            switch (Phase)
            {
                case GamePhase.Title: UpdateTitle(enter); break;
                // The pausing frame skips PlayFrame, so neither the timer nor the player moves on
                // it.
                case GamePhase.Playing: if (escape) Pause(); else PlayFrame(); break;
                case GamePhase.Paused:
                    if (Input.GetKeyDown(KeyCode.B)) ChooseCharacter();
                    else if (escape || enter) Resume();
                    break;
                case GamePhase.Won:
                case GamePhase.Lost:
                    if (Input.GetKeyDown(KeyCode.B)) ChooseCharacter();
                    else if (enter || Input.GetKeyDown(KeyCode.R)) Restart();
                    break;
                case GamePhase.Viewer:
                    if (escape || Input.GetKeyDown(KeyCode.B)) ExitViewer();
                    else if (Input.GetKeyDown(KeyCode.V)) ToggleRoof();
                    break;
            }
            // Runs after the phase handlers so the camera reflects any phase change made this
            // frame.
            FrameDome();
        }

        void OnApplicationFocus(bool hasFocus)
        {
            // Focus loss during play pauses, except within 0.75 s after a fullscreen toggle.
            if (!hasFocus && Phase == GamePhase.Playing && Time.unscaledTime >= displayTransitionUntil) Pause();
        }

        void OnGUI()
        {
            // Markers are only drawn while playing with the map closed and not in explore
            // overview, and only on Repaint because OnGUI runs once per GUI event.
            if (Phase == GamePhase.Playing && !MapOpen && (!Exploring || !Overview))
                if (Event.current.type == EventType.Repaint) DrawMarkers();
            hud.Draw(this);
        }

        public void StartShift() => EnterDome(RunMode.Challenge);
        public void StartExplore() => EnterDome(RunMode.Explore);
        public void StartStory() => EnterDome(RunMode.Story);

        /// <summary>
        /// Title-only; the player and shift equipment are hidden and the roof is shown, and since
        /// Update never calls PlayFrame in Viewer the timer does not run.
        /// </summary>
        public void StartViewer()
        {
            if (Phase != GamePhase.Title) return;
            ResetRun();
            mode = RunMode.Challenge;
            Overview = true;
            SetCutaway(false);
            world.SetShiftEquipmentVisible(false);
            world.Player.gameObject.SetActive(false);
            Phase = GamePhase.Viewer;
        }

        public void ExitViewer()
        {
            if (Phase == GamePhase.Viewer) ReturnToTitle();
        }

        /// <summary>
        /// Does nothing outside the viewer or when the environment rejects the parameters.
        /// </summary>
        public void ApplyViewParameters(float width, float depth, float roofHeight, int bays, float glass,
            float density, float relief, int seed)
        {
            if (Phase != GamePhase.Viewer ||
                !environment.ApplyViewParameters(width, depth, roofHeight, bays, glass, density, relief, seed)) return;
            // A rebuilt world has a fresh player and props, so the player is hidden again, the
            // crew is posed with nothing carried and no repairs, and the current cutaway is
            // reapplied.
            BuildWorld();
            SetPlayerPosition(DomeEnvironment.Spawn);
            world.SetShiftEquipmentVisible(false);
            world.Player.gameObject.SetActive(false);
            world.Tick(Vector2.zero, -1, 0, 0f);
            SetCutaway(Cutaway);
        }

        public void ResetCamera() => cameraRig.Reset();

        /// <summary>
        /// storyProps belonged to the previous root, so it is dropped and recreated on the next
        /// story chapter; the chosen character carries over.
        /// </summary>
        void BuildWorld()
        {
            environmentRoot = environment.BuildForGame();
            world = DomeWorld.Create(environmentRoot, environment);
            world.SetCharacter(Character);
            storyProps = null;
        }

        /// <summary>
        /// Cutaway is switched on so play starts inside the dome; story mode hides the stands and
        /// stations and shows its own chapter props instead.
        /// </summary>
        void EnterDome(RunMode newMode)
        {
            ResetRun();
            mode = newMode;
            Overview = false;
            SetCutaway(true);
            world.SetShiftEquipmentVisible(!InStory);
            if (InStory)
            {
                story.Reset();
                ShowStoryChapter();
                Dispatch = $"{Character}, check the main airlock. Tab opens the map.";
            }
            else
                Dispatch = Exploring
                    ? $"{Character}, wander the dome at your own pace. Press Tab for the map."
                    : $"{Character}, match the spares on the stands to the station colors.";
            Phase = GamePhase.Playing;
            audioBus.Play(DomeAudio.Cue.Start);
        }

        /// <summary>
        /// Accepted only on the title screen, only for a different character, and only for Bud or
        /// Doyle.
        /// </summary>
        public void SelectCharacter(PlayableCharacter character)
        {
            if (Phase != GamePhase.Title || Character == character ||
                (character != PlayableCharacter.Bud && character != PlayableCharacter.Doyle)) return;
            Character = character;
            world.SetCharacter(Character);
        }

        public void ChooseCharacter()
        {
            if (Phase is GamePhase.Won or GamePhase.Lost or GamePhase.Paused)
                ReturnToTitle();
        }

        /// <summary>
        /// Restores the shift equipment and roof that the viewer or a story run may have hidden.
        /// </summary>
        void ReturnToTitle()
        {
            ResetRun();
            mode = RunMode.Challenge;
            Overview = false;
            world.SetShiftEquipmentVisible(true);
            SetCutaway(false);
            Phase = GamePhase.Title;
        }
        public void Restart() => EnterDome(mode);
        public void Resume() { if (Phase == GamePhase.Paused) Phase = GamePhase.Playing; }

        public void ToggleMute()
        {
            audioBus.Muted = !audioBus.Muted;
            // Saved at once so the setting survives an abrupt exit.
            PlayerPrefs.SetInt(MuteKey, audioBus.Muted ? 1 : 0);
            PlayerPrefs.Save();
        }

        public void ToggleFullscreen()
        {
            // Editor Game View cannot expand beyond its tab.
            if (!CanToggleFullscreen) return;
            Resolution resolution = Screen.currentResolution;
            // Opens the 0.75 s window that OnApplicationFocus checks.
            displayTransitionUntil = Time.unscaledTime + 0.75f;
            if (Fullscreen)
                Screen.SetResolution(Mathf.Min(windowSize.x, resolution.width),
                    Mathf.Min(windowSize.y, resolution.height), FullScreenMode.Windowed);
            else
            {
                // Captured before switching so leaving fullscreen can restore it.
                windowSize = new Vector2Int(Screen.width, Screen.height);
                Screen.SetResolution(resolution.width, resolution.height, FullScreenMode.FullScreenWindow);
            }
        }

        public void ToggleMap() => MapOpen = !MapOpen;
        /// <summary>
        /// Bringing the roof back forces overview, and leaving overview in ToggleOverview forces
        /// cutaway, so the close follow view never shows the roof.
        /// </summary>
        public void ToggleRoof()
        {
            SetCutaway(!Cutaway);
            if (!Cutaway) Overview = true;
        }
        public void ToggleOverview()
        {
            Overview = !Overview;
            if (!Overview) SetCutaway(true);
        }

        void SetCutaway(bool cutaway)
        {
            Cutaway = cutaway;
            environment.SetCutaway(cutaway);
        }

        /// <summary>
        /// Sends zero motion to the crew so it stops moving while paused.
        /// </summary>
        void Pause()
        {
            Phase = GamePhase.Paused;
            UpdateCrew(Vector2.zero);
        }

        /// <summary>
        /// Clears run state without changing mode or phase; it reactivates the player that the
        /// viewer hides and hides story props if they exist.
        /// </summary>
        void ResetRun()
        {
            TimeLeft = RoundLength;
            RepairedMask = 0;
            Carried = -1;
            nearby = -1;
            worldTime = 0;
            MapOpen = false;
            Dispatch = "";
            cameraRig.Reset();
            storyProps?.Hide();
            world.Player.gameObject.SetActive(true);
            SetPlayerPosition(DomeEnvironment.Spawn);
            world.Tick(Vector2.zero, Carried, RepairedMask, worldTime);
        }

        /// <summary>
        /// Character keys are read before start keys, so both pressed in one frame selects and then
        /// starts; starts are checked in the order S, P, X, Enter, and the idle animation runs only
        /// when none fires.
        /// </summary>
        void UpdateTitle(bool enter)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
                SelectCharacter(PlayableCharacter.Bud);
            else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
                SelectCharacter(PlayableCharacter.Doyle);
            if (Input.GetKeyDown(KeyCode.S)) StartStory();
            else if (Input.GetKeyDown(KeyCode.P)) StartViewer();
            else if (Input.GetKeyDown(KeyCode.X)) StartExplore();
            else if (enter) StartShift();
            else AnimateWorld(Vector2.zero);
        }

        void PlayFrame()
        {
            if (Input.GetKeyDown(KeyCode.Tab)) ToggleMap();
            if (Input.GetKeyDown(KeyCode.V)) ToggleRoof();
            if (Input.GetKeyDown(KeyCode.C)) ToggleOverview();
            // The timer runs only in challenge mode and is clamped at zero.
            if (mode == RunMode.Challenge) TimeLeft = Mathf.Max(0, TimeLeft - Time.deltaTime);
            // On timeout a final crew tick runs and the return skips movement and interaction for
            // this frame.
            if (mode == RunMode.Challenge && TimeLeft <= 0)
            {
                Phase = GamePhase.Lost;
                Dispatch = "The safety timer locked out the dome.";
                world.Tick(Vector2.zero, Carried, RepairedMask, worldTime);
                audioBus.Play(DomeAudio.Cue.Lost);
                return;
            }
            // Each axis is -1, 0 or 1; opposing keys held together cancel to 0.
            var input = new Vector2(Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow),
                Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow));
            Vector2 previous = playerPosition;
            // CameraRelative returns a unit vector, so diagonals are not faster, and deltaTime is
            // capped at 0.08 so one frame moves at most 8.2 × 0.08 = 0.656 units.
            Move(CameraRelative(input) * (WalkSpeed * Mathf.Min(Time.deltaTime, 0.08f)));
            // Recomputed after moving so prompts and E act on the new position.
            nearby = InStory ? story.Closest(playerPosition) : ClosestPoint();
            if (nearby >= 0 && Input.GetKeyDown(KeyCode.E))
            {
                if (InStory) InteractWithStory(); else Interact();
                // Recomputed again because a pickup or repair changes which sites qualify.
                nearby = InStory ? story.Closest(playerPosition) : ClosestPoint();
            }
            Vector2 motion = playerPosition - previous;
            // Interaction may have set Won, so the crew then receives zero motion; a blocked move
            // normalizes to zero.
            AnimateWorld(Phase == GamePhase.Playing ? motion.normalized : Vector2.zero);
        }

        static int Axis(KeyCode positive, KeyCode positiveArrow, KeyCode negative, KeyCode negativeArrow) =>
            (Input.GetKey(positive) || Input.GetKey(positiveArrow) ? 1 : 0) -
            (Input.GetKey(negative) || Input.GetKey(negativeArrow) ? 1 : 0);

        /// <summary>
        /// Flattens the camera's forward and right onto the ground, blends them by the input, and
        /// converts the result into environment-root local space, so W always walks away from the
        /// viewer whatever the root's rotation.
        /// </summary>
        Vector2 CameraRelative(Vector2 input)
        {
            Transform view = domeCamera.transform;
            Vector3 forward = Vector3.ProjectOnPlane(view.forward, Vector3.up).normalized;
            Vector3 right = Vector3.ProjectOnPlane(view.right, Vector3.up).normalized;
            Vector3 world = forward * input.y + right * input.x;
            Vector3 local = environmentRoot.InverseTransformVector(world);
            // Local y is dropped; zero input stays zero after normalizing.
            return new Vector2(local.x, local.z).normalized;
        }

        void AnimateWorld(Vector2 motion)
        {
            worldTime += Time.deltaTime;
            UpdateCrew(motion);
            if (InStory) storyProps.Animate(worldTime);
        }

        void UpdateCrew(Vector2 motion)
        {
            int carried = InStory ? story.HeldPart : Carried;
            // A won story run reports every station repaired to the crew, whatever RepairedMask
            // holds.
            int completed = InStory && Phase == GamePhase.Won ? AllRepaired : RepairedMask;
            world.Tick(motion, carried, completed, worldTime);
        }

        /// <summary>
        /// Axes are tested separately so a blocked x step still lets the y step slide along the
        /// obstacle.
        /// </summary>
        void Move(Vector2 movement)
        {
            var horizontal = new Vector2(playerPosition.x + movement.x, playerPosition.y);
            if (CanWalk(horizontal)) SetPlayerPosition(horizontal);
            var vertical = new Vector2(playerPosition.x, playerPosition.y + movement.y);
            if (CanWalk(vertical)) SetPlayerPosition(vertical);
        }

        bool CanWalk(Vector2 position)
        {
            // Shift obstacles only apply outside story mode; the environment's own walkability
            // always applies.
            if (!InStory)
                foreach (Rect obstacle in Obstacles)
                    if (obstacle.Contains(position)) return false;
            return environment.CanWalk(position);
        }

        /// <summary>
        /// Centered on the site shifted by zOffset along y and padded by radius on every side; for
        /// stand index 3, halfWidth 0.44 gives a width of (0.44 + 0.27) × 2 = 1.42.
        /// </summary>
        static Rect Footprint(int index, float zOffset, float halfWidth, float halfDepth)
        {
            Vector2 site = DomeEnvironment.Site(index);
            const float radius = 0.27f;
            return new Rect(site.x - halfWidth - radius, site.y + zOffset - halfDepth - radius,
                (halfWidth + radius) * 2, (halfDepth + radius) * 2);
        }

        void SetPlayerPosition(Vector2 position)
        {
            playerPosition = position;
            // Height follows the environment surface at that point.
            world.Player.localPosition = new Vector3(position.x, environment.SurfaceY(position), position.y);
        }

        bool IsRepaired(int station) => (RepairedMask & (1 << station)) != 0;

        /// <summary>
        /// Returns the nearest site within its range, or -1; stands whose part is carried or
        /// installed are skipped, and the strict comparison keeps the lower index on a tie.
        /// </summary>
        int ClosestPoint()
        {
            int best = -1;
            float bestDistance = float.PositiveInfinity;
            for (int index = 0; index < PointRanges.Length; index++)
            {
                if (index >= PartNames.Length && index < Airlock)
                {
                    int part = index - PartNames.Length;
                    if (Carried == part || IsRepaired(part)) continue;
                }
                float distance = (playerPosition - DomeEnvironment.Site(index)).sqrMagnitude;
                if (distance <= PointRanges[index] * PointRanges[index] && distance < bestDistance)
                {
                    best = index;
                    bestDistance = distance;
                }
            }
            return best;
        }

        void Interact()
        {
            if (nearby == -1) return;
            // A cycled airlock ends the run as won; before that it only answers with a denial.
            if (nearby == Airlock && RepairedMask == AllRepaired)
            {
                Phase = GamePhase.Won;
                Dispatch = "Inez here. Bring that exit survey back blank, like everyone else.";
                audioBus.Play(DomeAudio.Cue.Won);
                return;
            }
            if (nearby == Airlock) { Dispatch = "The airlock needs all three stations online."; audioBus.Play(DomeAudio.Cue.Denied); return; }
            // Any stand index reaches here; the old part is not tracked anywhere, because a stand
            // reappears as soon as its part is neither carried nor installed.
            if (nearby >= PartNames.Length)
            {
                int swapping = Carried;
                Carried = nearby - PartNames.Length;
                Dispatch = swapping == -1 ? "Take the " + PartNames[Carried].ToLowerInvariant() + " to " + StationNames[Carried] + "."
                    : "Swapped parts. The " + PartNames[swapping].ToLowerInvariant() + " went back to its stand.";
                audioBus.Play(DomeAudio.Cue.Pickup);
                return;
            }
            // Repaired stations ignore E silently.
            if (IsRepaired(nearby)) return;
            if (Carried != nearby) { Dispatch = "Find the " + PartNames[nearby].ToLowerInvariant() + " for " + StationNames[nearby] + "."; audioBus.Play(DomeAudio.Cue.Denied); return; }
            // For example, a mask of 3 with station 2 repaired becomes 3 | 4 = 7, which triggers
            // the airlock message.
            RepairedMask |= 1 << nearby;
            Carried = -1;
            Dispatch = RepairedMask == AllRepaired ? "Interlock cleared. Head back to the airlock." : Repairs[nearby];
            audioBus.Play(DomeAudio.Cue.Repair);
        }

        /// <summary>
        /// All props are hidden before the current chapter's targets are shown, so props from the
        /// previous chapter do not linger; each sits 0.025 above the surface.
        /// </summary>
        void ShowStoryChapter()
        {
            if (storyProps == null) storyProps = DomeStoryProps.Create(environmentRoot, environment);
            storyProps.Hide();
            for (int index = 0; index < story.Total; index++)
            {
                DomeStory.Task task = story.Target(index);
                Vector2 point = task.Point;
                var position = new Vector3(point.x, environment.SurfaceY(point) + 0.025f, point.y);
                storyProps.Show(index, task.Kind, position, DomeStory.Accent);
            }
        }

        void InteractWithStory()
        {
            // The target is read before Interact because finishing a chapter advances the story
            // and changes what its indices refer to.
            DomeStory.Task target = story.Target(nearby);
            StoryAction action = story.Interact(nearby, out string message);
            Dispatch = message;
            // Blocked interactions leave the prop untouched.
            if (action == StoryAction.Blocked) { audioBus.Play(DomeAudio.Cue.Denied); return; }
            storyProps.Complete(nearby);
            // Finishing the last chapter wins without advancing.
            if (action == StoryAction.ChapterFinished && story.IsLastChapter)
            {
                Phase = GamePhase.Won;
                audioBus.Play(DomeAudio.Cue.Won);
                return;
            }
            if (action == StoryAction.ChapterFinished)
            {
                story.Advance();
                ShowStoryChapter();
            }
            // The sound follows the task just handled, captured before any advance.
            bool supplyAudio = target.Kind == StoryPropKind.Supply || target.Kind == StoryPropKind.Litter;
            audioBus.Play(supplyAudio ? DomeAudio.Cue.Pickup : DomeAudio.Cue.Repair);
        }

        void FrameDome()
        {
            // The preview flag is on in the viewer and during play with the map closed.
            bool preview = Phase == GamePhase.Viewer || (Phase == GamePhase.Playing && !MapOpen);
            cameraRig.Frame(domeCamera, environment, environmentRoot, world.Player,
                Phase == GamePhase.Title, Overview, Phase == GamePhase.Viewer, preview);
        }

        void DrawMarkers()
        {
            if (markerStyle == null)
                markerStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, clipping = TextClipping.Overflow };
            // Scales with screen height against 720, clamped; 1080 rows give 1.5 and a font size
            // of 18.
            float scale = Mathf.Clamp(Screen.height / 720f, 0.75f, 2.1f);
            markerStyle.fontSize = Mathf.RoundToInt(12 * scale);
            Color oldColor = GUI.color;
            if (InStory)
            {
                for (int index = 0; index < story.Total; index++)
                {
                    // Blocked tasks stay labelled while the player stands at them.
                    if (!story.IsOpen(index) && nearby != index) continue;
                    DomeStory.Task task = story.Target(index);
                    DrawMarker(task.Point, 1.85f, task.Name, DomeStory.Accent, nearby == index, scale);
                }
                GUI.color = oldColor;
                return;
            }
            for (int index = 0; index < PointRanges.Length; index++)
            {
                if (index == Airlock)
                {
                    bool open = RepairedMask == AllRepaired;
                    // The open airlock uses the hydroponics color as its accent.
                    DrawMarker(index, open ? "Airlock open" : "Airlock", open ? PartColors[2] : (Color)new Color32(178, 196, 204, 255), scale);
                    continue;
                }
                if (index < PartNames.Length) { DrawMarker(index, StationNames[index], PartColors[index], scale); continue; }
                int part = index - PartNames.Length;
                // Stands lose their label once their part is carried or installed, matching what
                // ClosestPoint skips.
                if (Carried != part && !IsRepaired(part)) DrawMarker(index, PartNames[part], PartColors[part], scale);
            }
            GUI.color = oldColor;
        }

        void DrawMarker(int index, string label, Color accent, float scale)
        {
            DrawMarker(DomeEnvironment.Site(index), MarkerHeights[index], label, accent, index == nearby, scale);
        }

        /// <summary>
        /// Projects the label anchor to the screen and skips it when behind the camera or within 2
        /// pixels of an edge; GUI space has y flipped, hence Screen.height - screen.y.
        /// </summary>
        void DrawMarker(Vector2 point, float height, string label, Color accent, bool active, float scale)
        {
            Vector3 world = environmentRoot.TransformPoint(new Vector3(point.x, environment.SurfaceY(point) + height, point.y));
            Vector3 screen = domeCamera.WorldToScreenPoint(world);
            if (screen.z <= 0 || screen.x < 2 || screen.x > Screen.width - 2 || screen.y < 2 || screen.y > Screen.height - 2) return;
            // Width grows with label length and has a floor; "Fuse" at scale 1 gives max(52, 4 × 7
            // + 20 = 48) = 52.
            float width = Mathf.Max(52 * scale, label.Length * 7 * scale + 20 * scale);
            var box = new Rect(screen.x - width * 0.5f, Screen.height - screen.y - 9 * scale, width, 20 * scale);
            // The active marker is filled with its accent and gets dark text; others get a dark
            // fill and light text, with a 3-pixel accent stripe on the left either way.
            GUI.color = active ? accent : (Color)new Color32(27, 39, 49, 235);
            GUI.DrawTexture(box, Texture2D.whiteTexture);
            GUI.color = accent;
            GUI.DrawTexture(new Rect(box.x, box.y, 3 * scale, box.height), Texture2D.whiteTexture);
            GUI.color = active ? new Color32(27, 39, 49, 255) : new Color32(241, 249, 244, 255);
            GUI.Label(box, label, markerStyle);
        }
    }
}
