/*
 * Draws the whole heads-up interface with Unity's immediate-mode GUI, rebuilding every element on
 * each call from the current DomeGame state. Draw fits a 1100 by 700 reference canvas to the
 * screen and routes by phase. The title phase gets the title card. The viewer phase gets the dome
 * viewer with its editable model parameters. Every other phase gets the gameplay HUD, with the map
 * or a pause/result card laid over it. All artwork is built from flat rectangles through Fill,
 * Stroke and Label, and each clickable element is an invisible GUI.Button over that artwork whose
 * click the caller turns into a DomeGame method call. Viewer edits, the cached clock text and the
 * seed field style persist between calls.
 */
namespace DomeShift;

using UnityEngine;

/// <summary>
/// One deliberately restrained interface used for title, gameplay, paused, won, and lost states.
/// </summary>
internal sealed partial class DomeHud
{
    /// <summary>
    /// Text styles shared by all screens; each comes from Style, so its text is white and the color
    /// passed to Label gives the final color.
    /// </summary>
    readonly GUIStyle tag = Style(12, FontStyle.Bold);
    readonly GUIStyle tagRight = Style(12, FontStyle.Bold, TextAnchor.MiddleRight);
    readonly GUIStyle body = Style(16, wraps: true);
    readonly GUIStyle item = Style(16, FontStyle.Bold);
    readonly GUIStyle key = Style(12, FontStyle.Bold, TextAnchor.MiddleCenter);
    readonly GUIStyle time = Style(31, FontStyle.Bold, TextAnchor.MiddleRight);
    readonly GUIStyle percentage = Style(24, FontStyle.Bold, TextAnchor.MiddleRight);
    readonly GUIStyle title = Style(78, FontStyle.Bold);
    readonly GUIStyle headline = Style(42, FontStyle.Bold);
    readonly GUIStyle section = Style(22, FontStyle.Bold);
    readonly GUIStyle longLocation = Style(18, FontStyle.Bold);
    readonly GUIStyle regionLabel = Style(16, FontStyle.Bold, TextAnchor.MiddleCenter);
    readonly GUIStyle longRegionLabel = Style(14, FontStyle.Bold, TextAnchor.MiddleCenter);
    readonly GUIStyle chapterTitle = Style(22, FontStyle.Bold, wraps: true);
    readonly GUIStyle storyHeadline = Style(34, FontStyle.Bold, wraps: true);
    readonly GUIStyle prompt = Style(16, FontStyle.Bold, TextAnchor.MiddleCenter, true);
    readonly GUIStyle fine = Style(13, wraps: true);

    /// <summary>
    /// Whole-second value that clockText was last built for; TimeText never produces -1, so the
    /// first call always formats a string.
    /// </summary>
    int lastSeconds = -1;
    /// <summary>
    /// Text-field style built lazily on the first parameters draw, since it copies
    /// GUI.skin.textField.
    /// </summary>
    GUIStyle seedInput;
    string clockText;
    /// <summary>
    /// True while the working copy belongs to the current viewer visit; Draw clears it in every
    /// other phase so the next visit reloads values from the profile.
    /// </summary>
    bool viewingDome;
    /// <summary>
    /// Whether the viewer parameter panel is shown; toggled by H or its button, and reopened at the
    /// start of each viewer visit.
    /// </summary>
    bool parametersOpen;
    /// <summary>
    /// Editable working copy of the viewer values; edits stay here until APPLY CHANGES hands them
    /// to the game.
    /// </summary>
    ViewParameters viewParameters;

    /// <summary>
    /// Palette shared by all screens; the alpha below 255 on Panel, Shadow and Overlay lets the
    /// scene show through.
    /// </summary>
    static readonly Color Panel = new Color32(18, 30, 29, 248);
    static readonly Color Inset = new Color32(29, 44, 41, 255);
    static readonly Color Border = new Color32(62, 85, 77, 255);
    static readonly Color Ink = new Color32(240, 243, 222, 255);
    static readonly Color MutedInk = new Color32(173, 196, 181, 255);
    static readonly Color Mint = new Color32(153, 236, 184, 255);
    static readonly Color Amber = new Color32(255, 194, 110, 255);
    static readonly Color Alarm = new Color32(255, 136, 118, 255);
    static readonly Color Shadow = new Color32(8, 13, 14, 84);
    static readonly Color Overlay = new Color32(8, 13, 14, 139);
    static readonly Color DoyleAccent = new Color32(147, 211, 239, 255);
    static readonly Color MapGround = new Color32(18, 32, 32, 255);
    static readonly Color MapCorridor = new Color32(85, 114, 103, 255);
    /// <summary>
    /// Parallel to Stations and Supplies: index i is station i, which is also bit i of the repaired
    /// mask.
    /// </summary>
    static readonly Color[] StationColors =
    {
        Amber, new Color32(124, 221, 240, 255), Mint
    };
    static readonly string[] Stations = { "Generator", "Cooling", "Hydroponics" };
    static readonly string[] Supplies = { "Fuse", "Mesh filter", "Seed pack" };
    /// <summary>
    /// Indexed by the repair count from CountRepairs, which is always 0 to 3, so the lookup stays
    /// in range.
    /// </summary>
    static readonly string[] Progress = { "0 / 3", "1 / 3", "2 / 3", "3 / 3" };

    /// <summary>
    /// World-space plan of the regions as x/z rectangles. There are three columns (x -42..-15,
    /// -13..13, 15..42) and three rows (z 12..31, -9..9, -31..-13), with two-unit gaps between
    /// cells. The east middle cell is split at z ±0.35 between ThornScrub and FogDesert. The
    /// optional last argument marks film-tour regions.
    /// </summary>
    internal static readonly MapRegion[] RegionPlans =
    {
        new MapRegion(DomeRegion.Rainforest,
            Rect.MinMaxRect(-42f, 12f, -15f, 31f), new Color32(119, 211, 157, 255), true),
        new MapRegion(DomeRegion.Ocean,
            Rect.MinMaxRect(-13f, 12f, 13f, 31f), new Color32(106, 202, 227, 255), true),
        new MapRegion(DomeRegion.MangroveWetlands,
            Rect.MinMaxRect(15f, 12f, 42f, 31f), new Color32(118, 197, 169, 255)),
        new MapRegion(DomeRegion.Savanna,
            Rect.MinMaxRect(-42f, -9f, -15f, 9f), new Color32(222, 198, 121, 255)),
        new MapRegion(DomeRegion.Orchard,
            Rect.MinMaxRect(-13f, -9f, 13f, 9f), new Color32(180, 208, 115, 255)),
        new MapRegion(DomeRegion.ThornScrub,
            Rect.MinMaxRect(15f, 0.35f, 42f, 9f), new Color32(190, 181, 145, 255)),
        new MapRegion(DomeRegion.FogDesert,
            Rect.MinMaxRect(15f, -9f, 42f, -0.35f), new Color32(230, 173, 133, 255), true),
        new MapRegion(DomeRegion.Agriculture,
            Rect.MinMaxRect(-42f, -31f, -15f, -13f), new Color32(188, 220, 118, 255), true),
        new MapRegion(DomeRegion.HumanHabitat,
            Rect.MinMaxRect(-13f, -31f, 13f, -13f), new Color32(197, 182, 211, 255)),
        new MapRegion(DomeRegion.Technosphere,
            Rect.MinMaxRect(15f, -31f, 42f, -13f), new Color32(159, 182, 212, 255))
    };

    /// <summary>
    /// Marker shapes for DrawMapPin: Station is a ring with a dot, Spare a solid square, Airlock a
    /// plus sign.
    /// </summary>
    enum PinKind
    {
        Station,
        Spare,
        Airlock
    }

    /// <summary>
    /// Mutable copy of the viewer-editable profile values; Seed is held as text so the field can
    /// contain input that does not parse yet.
    /// </summary>
    struct ViewParameters
    {
        public float Width;
        public float Depth;
        public float Height;
        public int Bays;
        public float Glass;
        public float Vegetation;
        public float Relief;
        public string Seed;

        /// <summary>
        /// Snapshots the profile; RoofHeight, RoofBays, GlazingOpacity, VegetationDensity and
        /// TerrainRelief map onto the shorter field names.
        /// </summary>
        public ViewParameters(DomeEnvironment profile)
        {
            Width = profile.Width;
            Depth = profile.Depth;
            Height = profile.RoofHeight;
            Bays = profile.RoofBays;
            Glass = profile.GlazingOpacity;
            Vegetation = profile.VegetationDensity;
            Relief = profile.TerrainRelief;
            Seed = profile.Seed.ToString();
        }

        /// <summary>
        /// Takes the seed as an already parsed int rather than the text. Floats are compared with
        /// Mathf.Approximately so tiny float differences do not count as an edit. Any single
        /// differing value makes the result true.
        /// </summary>
        public bool DiffersFrom(DomeEnvironment profile, int seed)
        {
            return !Mathf.Approximately(Width, profile.Width) ||
                   !Mathf.Approximately(Depth, profile.Depth) ||
                   !Mathf.Approximately(Height, profile.RoofHeight) ||
                   Bays != profile.RoofBays ||
                   !Mathf.Approximately(Glass, profile.GlazingOpacity) ||
                   !Mathf.Approximately(Vegetation, profile.VegetationDensity) ||
                   !Mathf.Approximately(Relief, profile.TerrainRelief) ||
                   seed != profile.Seed;
        }
    }

    /// <summary>
    /// Immutable RegionPlans entry pairing a region with its world bounds, map tint and film-tour
    /// flag.
    /// </summary>
    internal readonly struct MapRegion
    {
        public readonly DomeRegion Region;
        public readonly Rect Bounds;
        public readonly Color Color;
        public readonly bool FilmTour;

        public MapRegion(DomeRegion region, Rect bounds, Color color, bool filmTour = false)
        {
            Region = region;
            Bounds = bounds;
            Color = color;
            FilmTour = filmTour;
        }
    }

    /// <summary>
    /// Entry point for every GUI pass; a screen with a zero dimension is skipped, which also keeps
    /// the scale below from being zero and breaking the divisions that follow.
    /// </summary>
    public void Draw(DomeGame game)
    {
        if (Screen.width < 1 || Screen.height < 1) { return; }
        Matrix4x4 matrix = GUI.matrix;
        // Fits the 1100 by 700 layout inside the screen. Example: 1920x1080 gives scale min(1.745,
        // 1.543) = 1.543, so the layout works in about 1244.4 by 700 units and keeps its full
        // height.
        float scale = Mathf.Min(Screen.width / 1100f, Screen.height / 700f);
        float width = Screen.width / scale;
        float height = Screen.height / scale;
        // Every Rect below is in these scaled units; the previous matrix is restored in finally,
        // which also covers the early returns.
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
        try
        {
            // The viewer draws only its own controls; the gameplay HUD is not drawn beneath it.
            if (game.Phase == GamePhase.Viewer)
            {
                DrawViewer(game, width, height);
                return;
            }
            // Any phase other than the viewer clears this, so the next viewer visit starts from a
            // fresh ViewParameters snapshot.
            viewingDome = false;
            if (game.Phase == GamePhase.Title) { DrawTitle(game, width, height); return; }
            // Paused, won and lost phases also draw the gameplay HUD, with DrawShiftCard laid over
            // it; only the Playing phase can show the map.
            DrawGameplay(game, width, height);
            if (game.Phase == GamePhase.Playing)
            {
                if (game.MapOpen) { DrawMap(game, width, height); }
            }
            else { DrawShiftCard(game, width, height); }
        }
        finally { GUI.matrix = matrix; }
    }

    /// <summary>
    /// The title card is pinned near the left edge and centered vertically; every element sits at a
    /// fixed offset from y, so moving one row means shifting those below it.
    /// </summary>
    void DrawTitle(DomeGame game, float width, float height)
    {
        Fill(new Rect(0f, 0f, width, height), new Color32(14, 22, 21, 53));
        const float cardWidth = 432f;
        const float cardHeight = 595f;
        const float contentWidth = 375f;
        // The card is 432 by 595 at x = 32; for example, a 700-high canvas gives y = 52.5.
        Rect card = new Rect(32f, (height - cardHeight) * 0.5f, cardWidth, cardHeight);
        DrawPanel(card);
        Fill(new Rect(card.x, card.y, 5f, card.height), Amber);
        float left = card.x + 28f;
        float y = card.y + 27f;
        Label(new Rect(left, y, 314f, 20f), "GREENHOUSE MAINTENANCE", tag, Amber);
        DrawBadge(card.xMax - 80f, y + 8f);
        Label(new Rect(left - 3f, y + 24f, 338f, 86f), "DOME", title, Ink);
        Label(new Rect(left - 3f, y + 88f, 338f, 86f), "SHIFT", title, Mint);
        Fill(new Rect(left, y + 177f, contentWidth, 1f), Border);
        Label(new Rect(left, y + 189f, 350f, 43f),
            "You came looking for a bathroom. The greenhouse locked you in.", body, Ink);
        Label(new Rect(left, y + 232f, 371f, 57f),
            "See Bud and Doyle through their stay, explore all ten regions, or take a closer look at the dome itself.",
            body, MutedInk);

        // Character row: two 181-wide options placed 194 apart, leaving a 13-unit gap.
        Label(new Rect(left, y + 299f, 215f, 19f), "CHOOSE A CHARACTER", tag, Amber);
        Label(new Rect(left + 206f, y + 299f, 169f, 19f),
            "LEFT / RIGHT ARROWS", tagRight, MutedInk);
        const float charWidth = 181f;
        DrawCharacterOption(game, new Rect(left, y + 324f, charWidth, 58f), PlayableCharacter.Bud);
        DrawCharacterOption(game, new Rect(left + 194f, y + 324f, charWidth, 58f),
            PlayableCharacter.Doyle);

        // Each button reports true only for the click itself, so each start method is called once
        // per click.
        if (ActionButton(new Rect(left, y + 397f, contentWidth, 50f), "STORY MODE", "S"))
        { game.StartStory(); }
        const float sessionWidth = 181f;
        if (SecondaryButton(new Rect(left, y + 459f, sessionWidth, 41f), "Explore Dome", "X", 24f))
        { game.StartExplore(); }
        if (SecondaryButton(new Rect(left + 194f, y + 459f, sessionWidth, 41f),
            "Dome View", "P", 24f))
        { game.StartViewer(); }
        if (SecondaryButton(new Rect(left, y + 512f, contentWidth, 38f), "Timed repair shift", "ENTER", 63f))
        { game.StartShift(); }
        // The fullscreen button sits left of the sound button and is left out when the game
        // reports it cannot toggle.
        if (game.CanToggleFullscreen)
        {
            DrawFullscreenButton(game, new Rect(width - 325f, 24f, 167f, 34f));
        }
        DrawSoundButton(game, new Rect(width - 150f, 24f, 126f, 34f));
    }

    /// <summary>
    /// The first call of a viewer visit snapshots the profile and opens the parameter panel.
    /// </summary>
    void DrawViewer(DomeGame game, float width, float height)
    {
        if (!viewingDome)
        {
            viewParameters = new ViewParameters(game.Profile);
            parametersOpen = true;
            viewingDome = true;
        }
        // H is handled before any control is drawn, and Use() consumes the key event so later
        // controls in this pass do not also react. Clearing keyboardControl takes focus out of the
        // seed field.
        if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.H)
        {
            parametersOpen = !parametersOpen;
            GUIUtility.keyboardControl = 0;
            Event.current.Use();
        }
        // Toggles the same flag as the H key; the active flag lights the button while the panel is
        // open.
        if (NavigationButton(new Rect(24f, 24f, 165f, 33f),
            parametersOpen ? "Hide parameters" : "Show parameters", "H", 24f, parametersOpen))
        { parametersOpen = !parametersOpen; }
        Rect label = new Rect(197f, 24f, 130f, 33f);
        Fill(label, Panel);
        Stroke(label, Border);
        Label(label, "DOME VIEW", key, Mint);
        if (NavigationButton(new Rect(width - 490f, 24f, 148f, 33f),
            game.Cutaway ? "Roof cutaway" : "Roof visible", "V", 24f, game.Cutaway))
        { game.ToggleRoof(); }
        if (NavigationButton(new Rect(width - 334f, 24f, 154f, 33f), "Recenter", "HOME", 48f, false))
        { game.ResetCamera(); }
        // Returns right away so the rest of the viewer frame is skipped once the game has been
        // asked to leave.
        if (NavigationButton(new Rect(width - 172f, 24f, 148f, 33f), "Back to title", "ESC", 33f, false))
        { game.ExitViewer(); return; }
        if (parametersOpen) { DrawViewerParameters(game, new Rect(24f, 68f, 272f, 466f)); }
        // Camera help bar centered at the bottom of the canvas.
        Rect cameraPanel = new Rect(width * 0.5f - 201f, height - 59f, 402f, 35f);
        DrawPanel(cameraPanel);
        DrawCameraHint(cameraPanel);
    }

    /// <summary>
    /// Seven slider rows 43 units apart start 52 below the card top, followed by the seed field and
    /// the apply button. Slider results are written straight into viewParameters, so edits persist
    /// between frames without touching the profile.
    /// </summary>
    void DrawViewerParameters(DomeGame game, Rect card)
    {
        DrawPanel(card);
        Fill(new Rect(card.x, card.y, 3f, card.height), Mint);
        Label(new Rect(card.x + 16f, card.y + 12f, card.width - 32f, 28f),
            "Model parameters", section, Ink);
        Rect row = new Rect(card.x + 16f, card.y + 52f, card.width - 32f, 35f);
        viewParameters.Width = DrawSlider(row, "Width", viewParameters.Width, 68f, 126f, 0.1f, "0.0");
        row.y += 43f;
        viewParameters.Depth = DrawSlider(row, "Depth", viewParameters.Depth, 52f, 96f, 0.1f, "0.0");
        row.y += 43f;
        viewParameters.Height = DrawSlider(row, "Roof height", viewParameters.Height, 10f, 22f, 0.1f, "0.0");
        row.y += 43f;
        // Bays goes through the float slider with step 1 and is rounded back to an int.
        viewParameters.Bays = Mathf.RoundToInt(
            DrawSlider(row, "Roof bays", viewParameters.Bays, 4f, 12f, 1f, "0"));
        row.y += 43f;
        // The "0%" format shows fractions as percentages, e.g. 0.25 as 25%.
        viewParameters.Glass = DrawSlider(row, "Glass opacity", viewParameters.Glass, 0.06f, 0.40f, 0.01f, "0%");
        row.y += 43f;
        viewParameters.Vegetation = DrawSlider(row, "Vegetation density", viewParameters.Vegetation,
            0.30f, 1.50f, 0.01f, "0%");
        row.y += 43f;
        viewParameters.Relief = DrawSlider(row, "Terrain relief", viewParameters.Relief, 0f, 1.60f, 0.01f, "0%");
        // Created once and reused: a right-aligned 13-point copy of the skin's text field.
        if (seedInput == null)
        {
            seedInput = new GUIStyle(GUI.skin.textField)
            {
                alignment = TextAnchor.MiddleRight,
                fontSize = 13
            };
        }
        Rect seedRow = new Rect(card.xMax - 116f, card.y + 361f, 100f, 28f);
        Label(new Rect(card.x + 16f, seedRow.y, 114f, seedRow.height), "Scene seed", fine, Ink);
        // Input is capped at 11 characters, enough for a negative int with all ten digits.
        viewParameters.Seed = GUI.TextField(seedRow, viewParameters.Seed, 11, seedInput);
        // int.TryParse rejects empty text, non-digits and values outside the int range; all of
        // these get the alarm outline and the disabled button.
        bool validSeed = int.TryParse(viewParameters.Seed, out int seed);
        if (!validSeed) { Stroke(seedRow, Alarm); }
        Rect apply = new Rect(card.x + 16f, card.y + 408f, card.width - 32f, 42f);
        // Enabled only when the seed parses and some value differs from the profile; a disabled
        // ActionButton never reports a click.
        if (ActionButton(apply, validSeed ? "APPLY CHANGES" : "ENTER A VALID SEED", null,
            validSeed && viewParameters.DiffersFrom(game.Profile, seed)))
        {
            game.ApplyViewParameters(viewParameters.Width, viewParameters.Depth, viewParameters.Height,
                viewParameters.Bays, viewParameters.Glass, viewParameters.Vegetation,
                viewParameters.Relief, seed);
            // Re-reads the profile after applying, so the panel shows the values the profile now
            // holds rather than the typed ones.
            viewParameters = new ViewParameters(game.Profile);
        }
    }

    /// <summary>
    /// Name on the left, the formatted value on the right, and the slider beneath them.
    /// </summary>
    float DrawSlider(Rect row, string name, float value, float min, float max, float step, string format)
    {
        Label(new Rect(row.x, row.y, row.width - 67f, 16f), name, fine, Ink);
        Label(new Rect(row.xMax - 64f, row.y, 64f, 16f), value.ToString(format), tagRight, Mint);
        float moved = GUI.HorizontalSlider(new Rect(row.x, row.y + 18f, row.width, 17f), value, min, max);
        // An untouched slider returns the value as it was, so a profile value is not snapped just
        // by being drawn. A moved slider is snapped to step and clamped. Example: moved = 87.43
        // with step 0.1 gives Round(874.3) = 874, so 87.4.
        return Mathf.Approximately(moved, value)
            ? value : Mathf.Clamp(Mathf.Round(moved / step) * step, min, max);
    }

    /// <summary>
    /// The header depends on the mode. Story shows the chapter card and homeostasis meter,
    /// exploring shows a location card, and the timed shift shows objectives and the lockout clock.
    /// The footer (dispatch, tool belt, prompt and key bindings) is shared by all three.
    /// </summary>
    void DrawGameplay(DomeGame game, float width, float height)
    {
        bool exploring = game.Exploring;
        const float margin = 24f;

        if (game.InStory)
        {
            Rect chapter = new Rect(margin, margin, 311f, 222f);
            DrawStoryChapter(chapter, game);
            DrawHomeostasis(
                new Rect(width - margin - 207f, margin, 207f, 82f),
                game.Homeostasis);
        }
        else if (exploring)
        {
            // Location card for explore mode; its heading names the selected character.
            Rect locationCard = new Rect(margin, margin, 252f, 75f);
            DrawPanel(locationCard);
            Fill(new Rect(locationCard.x, locationCard.y, 3f, locationCard.height), Mint);
            Label(new Rect(locationCard.x + 15f, locationCard.y + 12f, 218f, 18f),
                game.Character == PlayableCharacter.Bud ? "EXPLORING AS BUD" : "EXPLORING AS DOYLE",
                tag, Mint);
            const float locationWidth = 224f;
            // MangroveWetlands alone gets the smaller 18-point style inside the 224-unit label.
            GUIStyle locationStyle = game.CurrentRegion == DomeRegion.MangroveWetlands
                ? longLocation
                : section;
            Label(new Rect(locationCard.x + 15f, locationCard.y + 34f, locationWidth, 27f),
                DomeEnvironment.RegionName(game.CurrentRegion), locationStyle, Ink);
        }
        else
        {
            DrawObjectives(new Rect(margin, margin, 252f, 166f), game.RepairedMask);
            DrawClock(new Rect(width - margin - 185f, margin, 185f, 82f),
                game.TimeLeft, game.RoundLength);
        }
        // Navigation buttons appear only while playing, not under the pause or result card.
        if (game.Phase == GamePhase.Playing) { DrawNavigation(game, width); }

        float footerY = height - margin;
        const float footerHeight = 64f;
        Rect dispatch = new Rect(margin, footerY - footerHeight, 326f, footerHeight);
        Rect pocket = new Rect(width - margin - 193f, footerY - footerHeight, 193f, footerHeight);
        // The radio panel appears only when there is dispatch text.
        if (!string.IsNullOrWhiteSpace(game.Dispatch))
        {
            // The channel reads STORY UPDATE in story mode and DISPATCH otherwise.
            DrawRadio(dispatch, game.Dispatch, game.InStory ? "STORY UPDATE" : "DISPATCH");
        }
        // The belt shows whenever something is carried. With a negative index it stays visible
        // only in the timed shift, where DrawPocket then shows Empty.
        int carried = game.InStory ? game.StoryCarried : game.Carried;
        if (carried >= 0 || !(exploring || game.InStory)) { DrawPocket(pocket, carried, game.Character, game.InStory); }

        float centerX = width * 0.5f;
        if (!string.IsNullOrWhiteSpace(game.Prompt))
        {
            // The prompt panel sits just above the key-binding strip, centered.
            Rect promptPanel = new Rect(centerX - 184f, footerY - 86f, 368f, 36f);
            DrawPanel(promptPanel);
            Fill(new Rect(promptPanel.x, promptPanel.y, 3f, promptPanel.height), Amber);
            Label(new Rect(promptPanel.x + 9f, promptPanel.y, promptPanel.width - 18f, promptPanel.height),
                game.Prompt, prompt, Ink);
        }
        // Key-binding strip: controls on the upper line, camera hints on the lower.
        Rect bindings = new Rect(centerX - 195f, footerY - 43f, 390f, 43f);
        Fill(bindings, Panel);
        Label(new Rect(bindings.x, bindings.y + 2f, bindings.width, 19f),
            "WASD / Arrows  Move   E  Use   Esc  Pause   M  Sound", key, Ink);
        DrawCameraHint(new Rect(bindings.x, bindings.y + 21f, bindings.width, 19f));
    }

    /// <summary>
    /// Text rows sit at fixed offsets inside the 222-unit card; StoryBrief and StoryGoal wrap
    /// within 68 and 36 units and are clipped past that.
    /// </summary>
    void DrawStoryChapter(Rect rect, DomeGame game)
    {
        DrawPanel(rect);
        Fill(new Rect(rect.x, rect.y, 3f, rect.height), Amber);
        float left = rect.x + 15f;
        float width = rect.width - 30f;
        Label(new Rect(left, rect.y + 10f, width, 20f),
            $"CHAPTER {game.StoryChapter} OF {game.StoryChapterCount}", tag, Amber);
        Label(new Rect(left, rect.y + 33f, width, 29f), game.StoryTitle, chapterTitle, Ink);
        Label(new Rect(left, rect.y + 64f, width, 18f), game.StoryStatus, tag, MutedInk);
        Label(new Rect(left, rect.y + 82f, width, 68f), game.StoryBrief, fine, Ink);
        Fill(new Rect(left, rect.y + 156f, width, 1f), Border);
        Label(new Rect(left, rect.y + 162f, width - 60f, 18f), "CURRENT OBJECTIVE", tag, Amber);
        // Right-aligned progress counter sharing the objective header row.
        Label(new Rect(rect.xMax - 15f - 52f, rect.y + 162f, 52f, 18f),
            $"{game.StoryDone} / {game.StoryTotal}", tagRight, Ink);
        Label(new Rect(left, rect.y + 181f, width, 36f), game.StoryGoal, fine, Ink);
    }

    /// <summary>
    /// Clamps to 0..1 before coloring: below 0.4 is Alarm, below 0.7 Amber, otherwise Mint.
    /// Example: 0.55 shows "55%" in Amber with the bar 55% filled.
    /// </summary>
    void DrawHomeostasis(Rect rect, float homeostasis)
    {
        DrawPanel(rect);
        float value = Mathf.Clamp01(homeostasis);
        Color color = value < 0.4f ? Alarm : value < 0.7f ? Amber : Mint;
        Label(new Rect(rect.x + 13f, rect.y + 14f, 112f, 36f), "HOMEOSTASIS", tag, MutedInk);
        Label(new Rect(rect.xMax - 84f, rect.y + 10f, 71f, 43f), $"{value:0%}", percentage, color);
        Rect meter = new Rect(rect.x + 13f, rect.yMax - 20f, rect.width - 26f, 6f);
        Fill(meter, Inset);
        Fill(new Rect(meter.x, meter.y, meter.width * value, meter.height), color);
    }

    void DrawCameraHint(Rect rect)
    {
        Label(rect, "RMB Orbit   Shift+RMB Pan   Wheel Zoom   Home Reset", key, MutedInk);
    }

    /// <summary>
    /// Three buttons centered as a group: widths of 108 + 143 + 142 plus two 7-unit gaps make the
    /// 407 total.
    /// </summary>
    void DrawNavigation(DomeGame game, float width)
    {
        const float totalWidth = 407f;
        float left = (width - totalWidth) * 0.5f;
        if (NavigationButton(new Rect(left, 24f, 108f, 33f),
            "Map", "TAB", 34f, game.MapOpen)) { game.ToggleMap(); }
        if (NavigationButton(new Rect(left + 115f, 24f, 143f, 33f),
            game.Overview ? "Overview cam" : "Follow cam", "C", 24f, game.Overview)) { game.ToggleOverview(); }
        if (NavigationButton(new Rect(left + 265f, 24f, 142f, 33f),
            game.Cutaway ? "Roof cutaway" : "Roof visible", "V", 24f, game.Cutaway)) { game.ToggleRoof(); }
        // The region strip under the buttons is skipped while exploring, because the location card
        // already names the region.
        if (game.Exploring) { return; }
        Rect locationPanel = new Rect(width * 0.5f - 118f, 62f, 236f, 23f);
        Fill(locationPanel, Panel);
        Label(locationPanel, DomeEnvironment.RegionName(game.CurrentRegion), key, MutedInk);
    }

    /// <summary>
    /// 720 by 550 map panel centered on the canvas. Draw order sets layering: floor, region tints,
    /// dashed corridors, then pins, with the player pin last so it stays on top.
    /// </summary>
    void DrawMap(DomeGame game, float width, float height)
    {
        Rect panel = new Rect((width - 720f) * 0.5f, (height - 550f) * 0.5f, 720f, 550f);
        DrawPanel(panel);
        Fill(new Rect(panel.x, panel.y, panel.width, 3f), Mint);
        Label(new Rect(panel.x + 22f, panel.y + 13f, 235f, 31f), "Dome map", section, Ink);
        Label(new Rect(panel.x + 22f, panel.y + 43f, 370f, 19f),
            DomeEnvironment.RegionName(game.CurrentRegion), tag, Mint);
        if (NavigationButton(new Rect(panel.xMax - 132f, panel.y + 19f, 109f, 32f),
            "Close", "TAB", 34f, false)) { game.ToggleMap(); }
        Rect floor = new Rect(panel.x + 80f, panel.y + 72f, 560f, 416.74417f);
        Fill(floor, MapGround);
        Stroke(floor, MapCorridor);
        // Every plan region is drawn; only the one matching CurrentRegion is highlighted.
        foreach (MapRegion region in RegionPlans)
        {
            DrawMapRegion(floor, region, region.Region == game.CurrentRegion);
        }
        // x = ±14 and, below, z = 10.5 and -11 fall in the gaps between the RegionPlans cells.
        DrawMapCorridor(floor, -14f, true);
        DrawMapCorridor(floor, 14f, true);
        DrawMapCorridor(floor, 10.5f, false);
        DrawMapCorridor(floor, -11f, false);
        DrawNorthArrow(panel.x + 37f, floor.y + 7f);
        // Story mode shows story pins and the timed shift shows stations, spares and the airlock;
        // exploring shows only the player.
        if (game.InStory)
        {
            DrawStoryPins(floor, game);
        }
        else if (!game.Exploring)
        {
            DrawChallengePins(floor, game);
        }
        // MapPosition goes through CanvasPoint like the other pins, so it is clamped to the floor.
        DrawPlayerPin(CanvasPoint(floor, game.MapPosition));

        // Legend row along the panel bottom; its last entries follow the same mode split as the
        // pins.
        float lineY = panel.yMax - 42f;
        Fill(new Rect(panel.x + 22f, lineY - 7f, panel.width - 44f, 1f), Border);
        DrawPlayerPin(new Vector2(panel.x + 28f, lineY + 12f));
        Label(new Rect(panel.x + 42f, lineY, 91f, 24f), "You", fine, MutedInk);
        Fill(new Rect(panel.x + 103f, lineY + 10f, 12f, 3f), Amber);
        Label(new Rect(panel.x + 121f, lineY, 111f, 24f), "Film tour", fine, MutedInk);
        Fill(new Rect(panel.x + 212f, lineY + 10f, 13f, 2f), MapCorridor);
        Label(new Rect(panel.x + 233f, lineY, 92f, 24f), "Corridor", fine, MutedInk);
        if (game.InStory)
        {
            DrawMapPin(new Vector2(panel.x + 331f, lineY + 12f), Amber, PinKind.Station);
            Label(new Rect(panel.x + 346f, lineY, 160f, 24f), "Story objective", fine, MutedInk);
        }
        else if (!game.Exploring)
        {
            DrawMapPin(new Vector2(panel.x + 331f, lineY + 12f), Ink, PinKind.Station);
            Label(new Rect(panel.x + 346f, lineY, 84f, 24f), "Station", fine, MutedInk);
            DrawMapPin(new Vector2(panel.x + 438f, lineY + 12f), Ink, PinKind.Spare);
            Label(new Rect(panel.x + 451f, lineY, 84f, 24f), "Spare", fine, MutedInk);
            DrawMapPin(new Vector2(panel.x + 527f, lineY + 12f), Ink, PinKind.Airlock);
            Label(new Rect(panel.x + 541f, lineY, 133f, 24f), "Airlock", fine, MutedInk);
        }
    }

    void DrawMapRegion(Rect floor, MapRegion region, bool current)
    {
        // The canvas y runs the other way, so the bounds' top edge (yMax) gives the rect's top.
        Vector2 topLeft = WorldPoint(floor, region.Bounds.xMin, region.Bounds.yMax);
        Vector2 bottomRight = WorldPoint(floor, region.Bounds.xMax, region.Bounds.yMin);
        // MinMaxRect built from the two converted corners, so the size comes from canvas
        // coordinates.
        Rect area = Rect.MinMaxRect(topLeft.x, topLeft.y, bottomRight.x, bottomRight.y);
        Color tint = region.Color;
        // The current region is drawn more opaque and outlined in its full color.
        tint.a = current ? 0.55f : 0.22f;
        Fill(area, tint);
        if (current) { Stroke(area, region.Color); }
        // The same short Amber bar that the legend's "Film tour" shows.
        if (region.FilmTour) { Fill(new Rect(area.x + 6f, area.y + 6f, 12f, 3f), Amber); }
        Label(area, DomeEnvironment.RegionName(region.Region),
            region.Region == DomeRegion.MangroveWetlands ? longRegionLabel : regionLabel, current ? Ink : MutedInk);
    }

    /// <summary>
    /// Draws a dashed line across the whole floor at one world coordinate: x when vertical, z when
    /// horizontal. Only that component of the converted point is used; the other axis runs edge to
    /// edge. Dashes are 7 long, every 16 units from offset 8, and stop before length - 14. On the
    /// 560-wide floor that gives offsets 8 to 536, 34 dashes.
    /// </summary>
    static void DrawMapCorridor(Rect floor, float coordinate, bool vertical)
    {
        Vector2 point = vertical
            ? WorldPoint(floor, coordinate, 0f)
            : WorldPoint(floor, 0f, coordinate);
        float length = vertical ? floor.height : floor.width;
        for (float offset = 8f; offset < length - 14f; offset += 16f)
        {
            Rect dash = vertical
                ? new Rect(point.x - 0.5f, floor.y + offset, 1f, 7f)
                : new Rect(floor.x + offset, point.y - 0.5f, 7f, 1f);
            Fill(dash, MapCorridor);
        }
    }

    /// <summary>
    /// Small N label with a vertical tick and a stepped arrow head beneath it, drawn left of the
    /// floor.
    /// </summary>
    void DrawNorthArrow(float x, float y)
    {
        Label(new Rect(x - 9f, y, 18f, 18f), "N", key, MutedInk);
        Fill(new Rect(x - 0.5f, y + 22f, 1f, 19f), MutedInk);
        Fill(new Rect(x - 2f, y + 23f, 4f, 2f), MutedInk);
        Fill(new Rect(x - 4f, y + 25f, 8f, 2f), MutedInk);
    }

    /// <summary>
    /// Pins for the timed shift: station i at MapPoint(i), its spare at MapPoint(i + 3), the
    /// airlock at MapPoint(Airlock). Hover uses squared distance under 80, a radius of about 8.9
    /// units. Later checks overwrite earlier ones, so where pins overlap the airlock wins.
    /// </summary>
    void DrawChallengePins(Rect floor, DomeGame game)
    {
        string hovered = null;
        Vector2 cursor = Event.current.mousePosition;
        for (int i = 0; i < Stations.Length; i++)
        {
            // Repaired stations are drawn in muted ink instead of their station color.
            bool repaired = (game.RepairedMask & (1 << i)) != 0;
            Vector2 station = CanvasPoint(floor, game.MapPoint(i));
            DrawMapPin(station, repaired ? MutedInk : StationColors[i], PinKind.Station);
            if ((cursor - station).sqrMagnitude < 80f) { hovered = Stations[i]; }
            // A spare is hidden once its station is repaired or while it is being carried.
            if (!repaired && game.Carried != i)
            {
                Vector2 spare = CanvasPoint(floor, game.MapPoint(i + Stations.Length));
                DrawMapPin(spare, StationColors[i], PinKind.Spare);
                if ((cursor - spare).sqrMagnitude < 80f) { hovered = Supplies[i]; }
            }
        }
        // The airlock turns Mint once all three repair bits are set.
        bool restored = CountRepairs(game.RepairedMask) == Stations.Length;
        Vector2 airlock = CanvasPoint(floor, game.MapPoint(DomeGame.Airlock));
        DrawMapPin(airlock, restored ? Mint : Ink, PinKind.Airlock);
        if ((cursor - airlock).sqrMagnitude < 80f) { hovered = "Airlock"; }
        if (hovered != null)
        {
            // Keep the readout inside the abstract plan instead of spilling past its border.
            const float labelWidth = 134f;
            // Centered on the cursor and 35 units above it; for example, cursor.x = floor.xMin +
            // 20 clamps x to floor.xMin.
            Rect label = new Rect(Mathf.Clamp(cursor.x - labelWidth * 0.5f, floor.xMin, floor.xMax - labelWidth),
                cursor.y - 35f, labelWidth, 23f);
            DrawPanel(label);
            Label(label, hovered, key, Ink);
        }
    }

    /// <summary>
    /// Each story pin gets a 166 by 29 name tag. The tag goes right of the pin, or flips left when
    /// it would cross the floor's right edge. Even indices sit above the pin and odd ones below,
    /// alternating their height. Clamping then keeps every tag 3 units inside the floor.
    /// </summary>
    void DrawStoryPins(Rect floor, DomeGame game)
    {
        for (int index = 0; index < game.StoryPinCount; index++)
        {
            Vector2 pin = CanvasPoint(floor, game.StoryPin(index));
            DrawMapPin(pin, Amber, PinKind.Station);
            float x = pin.x + 9f;
            if (x + 166f > floor.xMax) { x = pin.x - 166f - 9f; }
            float y = pin.y + (index % 2 == 0 ? -35f : 7f);
            Rect label = new Rect(Mathf.Clamp(x, floor.xMin + 3f, floor.xMax - 166f - 3f),
                Mathf.Clamp(y, floor.yMin + 3f, floor.yMax - 29f - 3f), 166f, 29f);
            Fill(label, Panel);
            Fill(new Rect(label.x, label.y, 2f, label.height), Amber);
            Label(new Rect(label.x + 7f, label.y, label.width - 14f, label.height),
                game.StoryPinName(index), fine, Amber);
        }
    }

    /// <summary>
    /// Each pin first clears a 10 by 10 patch of map ground so it reads over region tints and
    /// corridors.
    /// </summary>
    static void DrawMapPin(Vector2 point, Color color, PinKind kind)
    {
        Rect halo = new Rect(point.x - 5f, point.y - 5f, 10f, 10f);
        Fill(halo, MapGround);
        if (kind == PinKind.Station)
        {
            Stroke(halo, color);
            Fill(new Rect(point.x - 2f, point.y - 2f, 4f, 4f), color);
        }
        else if (kind == PinKind.Spare)
        {
            Fill(new Rect(point.x - 3f, point.y - 3f, 6f, 6f), color);
        }
        else
        {
            Fill(new Rect(point.x - 4f, point.y - 1f, 8f, 2f), color);
            Fill(new Rect(point.x - 1f, point.y - 4f, 2f, 8f), color);
        }
    }

    /// <summary>
    /// Larger than the other pins: a ground square, a Mint ring and an Ink center.
    /// </summary>
    static void DrawPlayerPin(Vector2 point)
    {
        Fill(new Rect(point.x - 7f, point.y - 7f, 14f, 14f), MapGround);
        Stroke(new Rect(point.x - 6f, point.y - 6f, 12f, 12f), Mint);
        Fill(new Rect(point.x - 3f, point.y - 3f, 6f, 6f), Ink);
    }

    /// <summary>
    /// Converts world x/z through DomeEnvironment.MapCoordinates and then onto the floor rect.
    /// </summary>
    static Vector2 WorldPoint(Rect floor, float x, float z)
    {
        return CanvasPoint(floor, DomeEnvironment.MapCoordinates(new Vector2(x, z)));
    }

    /// <summary>
    /// Clamps both components to 0..1, so off-plan points sit on the floor border, and flips y so 0
    /// is the bottom edge. Example: (0.5, 0.25) on the 560-wide floor lands 280 right of floor.x
    /// and about 104.2 above floor.yMax.
    /// </summary>
    static Vector2 CanvasPoint(Rect floor, Vector2 normalized)
    {
        return new Vector2(floor.x + Mathf.Clamp01(normalized.x) * floor.width,
            floor.yMax - Mathf.Clamp01(normalized.y) * floor.height);
    }

    /// <summary>
    /// Status text, accent and counter switch once all three repair bits are set; rows step 38
    /// units down from 42 below the top.
    /// </summary>
    void DrawObjectives(Rect rect, int repairedMask)
    {
        DrawPanel(rect);
        int repairs = CountRepairs(repairedMask);
        bool complete = repairs == Stations.Length;
        string status = complete ? "RETURN TO THE AIRLOCK" : "RESTORE THE DOME";
        Color accent = complete ? Mint : Amber;
        Fill(new Rect(rect.x, rect.y, rect.width, 3f), accent);
        Label(new Rect(rect.x + 14f, rect.y + 12f, 174f, 22f), status, tag, accent);
        // Counter text comes from Progress by repair count; for example, mask 0b101 counts 2 and
        // shows "2 / 3".
        Label(new Rect(rect.xMax - 49f, rect.y + 12f, 35f, 22f), Progress[repairs], tagRight, MutedInk);
        const float rowY = 42f;
        const float rowHeight = 38f;
        for (int i = 0; i < Stations.Length; i++)
        {
            // Bit i of the mask marks station i repaired.
            bool repaired = (repairedMask & (1 << i)) != 0;
            Rect row = new Rect(rect.x + 10f, rect.y + rowY + i * rowHeight, rect.width - 20f, 33f);
            Fill(row, Inset);
            DrawStationIcon(row.x + 9f, row.y + 8f, i, StationColors[i]);
            Label(new Rect(row.x + 33f, row.y, 118f, row.height), Stations[i], item, Ink);
            Label(new Rect(row.xMax - 68f, row.y, 59f, row.height),
                repaired ? "ONLINE" : "OFFLINE", tagRight,
                repaired ? Mint : MutedInk);
        }
    }

    /// <summary>
    /// Turns Alarm at 15 seconds or less. The bar shows remaining / duration clamped to 0..1; a
    /// duration of zero or less gives an empty bar instead of dividing by it.
    /// </summary>
    void DrawClock(Rect rect, float remaining, float duration)
    {
        DrawPanel(rect);
        Color color = remaining <= 15f ? Alarm : Amber;
        Label(new Rect(rect.x + 13f, rect.y + 13f, 81f, 17f), "SAFETY", tag, MutedInk);
        Label(new Rect(rect.x + 13f, rect.y + 32f, 81f, 17f), "LOCKOUT IN", tag, MutedInk);
        Label(new Rect(rect.xMax - 85f, rect.y + 9f, 71f, 43f), TimeText(remaining), time, color);
        Rect meter = new Rect(rect.x + 13f, rect.yMax - 20f, rect.width - 26f, 6f);
        Fill(meter, Inset);
        float fraction = duration > 0f ? Mathf.Clamp01(remaining / duration) : 0f;
        Fill(new Rect(meter.x, meter.y, meter.width * fraction, meter.height), color);
    }

    void DrawRadio(Rect rect, string message, string channel)
    {
        DrawPanel(rect);
        Fill(new Rect(rect.x + 14f, rect.y + 15f, 6f, 6f), Mint);
        Label(new Rect(rect.x + 27f, rect.y + 9f, rect.width - 39f, 18f), channel, tag, Mint);
        Label(new Rect(rect.x + 14f, rect.y + 26f, rect.width - 28f, 30f), message, fine, Ink);
    }

    /// <summary>
    /// Any index outside 0..2, including a negative one, shows Empty in muted ink with no icon. In
    /// story mode index 2 reads Seed tray instead of Seed pack.
    /// </summary>
    void DrawPocket(Rect rect, int carried, PlayableCharacter character, bool inStory)
    {
        DrawPanel(rect);
        Label(new Rect(rect.x + 14f, rect.y + 9f, rect.width - 28f, 18f),
            character == PlayableCharacter.Bud ? "BUD'S TOOL BELT" : "DOYLE'S TOOL BELT", tag, CharacterAccent(character));
        bool hasCarry = carried >= 0 && carried < Supplies.Length;
        // The icon's shape and color both come from the carried index.
        if (hasCarry) { DrawStationIcon(rect.x + 15f, rect.y + 35f, carried, StationColors[carried]); }
        string carriedLabel = hasCarry
            ? inStory && carried == 2 ? "Seed tray" : Supplies[carried]
            : "Empty";
        // The text shifts right by 25 when an icon occupies the left side.
        Label(new Rect(rect.x + (hasCarry ? 39 : 14), rect.y + 27f, rect.width - 49f, 30f),
            carriedLabel, item, hasCarry ? Ink : MutedInk);
    }

    /// <summary>
    /// Overlay card for every phase after play stops or pauses; any phase other than Won or Paused
    /// is treated as a loss. Title, headline, stats and button labels each choose between story and
    /// shift and between paused, won and lost.
    /// </summary>
    void DrawShiftCard(DomeGame game, float width, float height)
    {
        Fill(new Rect(0f, 0f, width, height), Overlay);
        bool won = game.Phase == GamePhase.Won;
        bool paused = game.Phase == GamePhase.Paused;
        Rect card = new Rect((width - 434f) * 0.5f, (height - 352f) * 0.5f, 434f, 352f);
        DrawPanel(card);
        // Mint for a win, Amber while paused, Alarm for anything else.
        Color accent = won ? Mint : paused ? Amber : Alarm;
        Fill(new Rect(card.x, card.y, card.width, 4f), accent);
        float left = card.x + 26f;
        string cardTitle = game.InStory
            ? paused ? "STORY PAUSED" : "STORY REPORT"
            : paused ? "SHIFT CONTROL" : "SHIFT REPORT";
        Label(new Rect(left, card.y + 23f, 300f, 20f), cardTitle, tag, accent);
        string headlineText = paused ? "Taking a break?" : won ? "You made it out." : "Lockdown.";
        // Story results replace the shift headline; a pause keeps the shared question.
        if (game.InStory && !paused) { headlineText = won ? "Balance restored." : "Balance disrupted."; }
        Label(new Rect(left, card.y + 46f, 380f, 58f), headlineText, game.InStory ? storyHeadline : headline, Ink);
        if (paused)
        {
            string locationText = game.InStory
                ? game.StoryTitle
                : game.Exploring
                    ? DomeEnvironment.RegionName(game.CurrentRegion)
                    : "The shift clock is paused.";
            Label(new Rect(left, card.y + 106f, 380f, 48f), locationText, body, MutedInk);
        }
        else if (game.InStory)
        {
            DrawStat(new Rect(left, card.y + 113f, 187f, 63f),
                "CHAPTER", $"{game.StoryChapter} / {game.StoryChapterCount}");
            DrawStat(new Rect(left + 195f, card.y + 113f, 187f, 63f),
                "HOMEOSTASIS", $"{game.Homeostasis:0%}");
        }
        else
        {
            DrawStat(new Rect(left, card.y + 113f, 187f, 63f),
                "STATIONS ONLINE", Progress[CountRepairs(game.RepairedMask)]);
            DrawStat(new Rect(left + 195f, card.y + 113f, 187f, 63f),
                "TIME LEFT", TimeText(game.TimeLeft));
        }

        // The retry label names the current character.
        string restart = game.Character == PlayableCharacter.Bud ? "RETRY AS BUD" : "RETRY AS DOYLE";
        string action = game.InStory
            ? paused ? "RESUME STORY" : won ? "PLAY STORY AGAIN" : "RETRY STORY"
            : paused
                ? game.Exploring ? "RESUME EXPLORING" : "RESUME SHIFT"
                : restart;
        // One button both resumes a pause and restarts after a result.
        if (ActionButton(new Rect(left, card.y + 198f, 382f, 50f), action, "ENTER"))
        {
            if (paused) { game.Resume(); }
            else { game.Restart(); }
        }
        // ChooseCharacter is called in every case; only the label differs.
        if (SecondaryButton(new Rect(left, card.y + 261f, 382f, 42f),
            paused || game.InStory ? "Return to title" : "Change character", "B", 24f))
        { game.ChooseCharacter(); }
        // When the fullscreen button sits in the bottom row, the hint label narrows to 90 units to
        // leave it room.
        bool fullscreenBelow = paused && game.CanToggleFullscreen;
        Label(new Rect(left, card.yMax - 38f, fullscreenBelow ? 90f : 226f, 24f),
            paused ? "ESC   Resume" : "R   Replay", tag, MutedInk);
        if (fullscreenBelow)
        { DrawFullscreenButton(game, new Rect(left + 94f, card.yMax - 39f, 154f, 25f)); }
        DrawSoundButton(game, new Rect(card.xMax - 151f, card.yMax - 39f, 125f, 25f));
    }

    /// <summary>
    /// Selection card built from flat fills with an invisible button over it. Hover and selection
    /// both lighten the fill, but only selection adds the accent outline, the side bar and inverted
    /// key colors.
    /// </summary>
    void DrawCharacterOption(DomeGame game, Rect rect, PlayableCharacter character)
    {
        bool selected = game.Character == character;
        bool bud = character == PlayableCharacter.Bud;
        bool hovered = rect.Contains(Event.current.mousePosition);
        Color accent = CharacterAccent(character);
        Fill(rect, selected || hovered ? Border : Inset);
        Stroke(rect, selected ? accent : Border);
        if (selected) { Fill(new Rect(rect.x, rect.y, 3f, rect.height), accent); }
        DrawCharacterPortrait(new Rect(rect.x + 10f, rect.y + 8f, 42f, 42f), bud, accent);
        Label(new Rect(rect.x + 61f, rect.y + 8f, 79f, 22f),
            bud ? "Bud" : "Doyle", item, Ink);
        Label(new Rect(rect.x + 61f, rect.y + 29f, 80f, 17f),
            bud ? "Macintosh" : "Johnson", fine, MutedInk);
        const float bindingWidth = 24f;
        DrawKey(new Rect(rect.xMax - bindingWidth - 9f, rect.y + 17f, bindingWidth, 24f),
            bud ? "1" : "2", selected ? accent : Inset, selected ? accent : Border,
            selected ? Panel : Ink);
        // A click anywhere on the card selects this character.
        if (GUI.Button(rect, GUIContent.none, GUIStyle.none)) { game.SelectCharacter(character); }
    }

    static Color CharacterAccent(PlayableCharacter character)
    {
        return character == PlayableCharacter.Bud ? Amber : DoyleAccent;
    }

    /// <summary>
    /// Portrait made of overlapping rectangles; later fills cover earlier ones, so the order sets
    /// the layering. The bud flag changes the palette, the hair height and the final top detail.
    /// </summary>
    static void DrawCharacterPortrait(Rect rect, bool bud, Color accent)
    {
        Color hair = bud ? new Color32(72, 48, 44, 255) : new Color32(238, 199, 115, 255);
        Color skin = bud ? new Color32(223, 163, 128, 255) : new Color32(247, 188, 156, 255);
        float x = rect.x;
        float y = rect.y;
        Fill(rect, Panel);
        Fill(new Rect(x + 6f, y + 32f, 30f, 8f), accent);
        Fill(new Rect(x + 10f, y + 29f, 22f, 5f), accent);
        Fill(new Rect(x + 11f, y + 8f, 20f, bud ? 25f : 11f), hair);
        Fill(new Rect(x + 16f, y + 13f, 12f, 14f), skin);
        Fill(new Rect(x + 20f, y + 27f, 5f, 5f), skin);
        Fill(new Rect(x + 14f, y + 9f, 13f, 5f), hair);
        if (bud)
        {
            Fill(new Rect(x + 13f, y + 11f, 16f, 3f), new Color32(200, 91, 84, 255));
        }
        else
        {
            Fill(new Rect(x + 16f, y + 5f, 9f, 5f), hair);
        }
        Fill(new Rect(x + 19f, y + 17f, 2f, 2f), Panel);
        Fill(new Rect(x + 25f, y + 17f, 2f, 2f), Panel);
    }

    void DrawStat(Rect rect, string text, string value)
    {
        Fill(rect, Inset);
        Label(new Rect(rect.x + 11f, rect.y + 8f, rect.width - 22f, 18f), text, tag, MutedInk);
        Label(new Rect(rect.x + 11f, rect.y + 29f, rect.width - 22f, 24f), value, item, Ink);
    }

    void DrawSoundButton(DomeGame game, Rect rect)
    {
        bool hovered = rect.Contains(Event.current.mousePosition);
        Fill(rect, hovered ? Border : Inset);
        Stroke(rect, Border);
        Label(new Rect(rect.x + 4f, rect.y, rect.width - 8f, rect.height),
            game.Muted ? "SOUND OFF    M" : "SOUND ON    M", key, Ink);
        // A click anywhere on the button toggles mute; the label follows game.Muted.
        if (GUI.Button(rect, GUIContent.none, GUIStyle.none)) { game.ToggleMute(); }
    }

    void DrawFullscreenButton(DomeGame game, Rect rect)
    {
        if (NavigationButton(rect, game.Fullscreen ? "Windowed" : "Fullscreen", "F11",
            33f, false)) { game.ToggleFullscreen(); }
    }

    /// <summary>
    /// Primary button with a drop shadow 3 units down. It is Mint, Ink on hover, and Inset when
    /// disabled. A null binding skips the key cap and gives the text more width. The &amp;&amp;
    /// short-circuit means a disabled button never calls GUI.Button, so it cannot fire.
    /// </summary>
    bool ActionButton(Rect rect, string text, string binding, bool enabled = true)
    {
        bool hovered = rect.Contains(Event.current.mousePosition);
        Fill(new Rect(rect.x, rect.y + 3f, rect.width, rect.height), Shadow);
        Fill(rect, enabled ? hovered ? Ink : Mint : Inset);
        float bindingReserve = binding == null ? 32f : 102f;
        Label(new Rect(rect.x + 16f, rect.y, rect.width - bindingReserve, rect.height), text, item,
            enabled ? Panel : MutedInk);
        if (binding != null)
        { DrawKey(new Rect(rect.xMax - 76f, rect.y + 12f, 63f, rect.height - 24f), binding, Panel, Inset, Ink); }
        return enabled && GUI.Button(rect, GUIContent.none, GUIStyle.none);
    }

    /// <summary>
    /// Secondary button; the text width shrinks by the key cap width so the label and cap do not
    /// overlap.
    /// </summary>
    bool SecondaryButton(Rect rect, string text, string binding, float bindingWidth = 24f)
    {
        bool hovered = rect.Contains(Event.current.mousePosition);
        Fill(rect, hovered ? Border : Inset);
        Stroke(rect, Border);
        Label(new Rect(rect.x + 16f, rect.y, rect.width - bindingWidth - 39f, rect.height), text,
            item, Ink);
        DrawKey(new Rect(rect.xMax - bindingWidth - 13f, rect.center.y - 12f,
            bindingWidth, 24f), binding, Inset, Border, Ink);
        return GUI.Button(rect, GUIContent.none, GUIStyle.none);
    }

    /// <summary>
    /// Active buttons get a Mint outline and text; the return value is GUI.Button's click result.
    /// </summary>
    bool NavigationButton(Rect rect, string text, string binding, float bindingWidth, bool active)
    {
        bool hovered = rect.Contains(Event.current.mousePosition);
        Fill(rect, hovered ? Border : Panel);
        Stroke(rect, active ? Mint : Border);
        Label(new Rect(rect.x + 10f, rect.y, rect.width - bindingWidth - 20f, rect.height),
            text, fine, active ? Mint : Ink);
        DrawKey(new Rect(rect.xMax - bindingWidth - 6f, rect.center.y - 10f,
            bindingWidth, 20f), binding, Inset, Border, MutedInk);
        return GUI.Button(rect, GUIContent.none, GUIStyle.none);
    }

    /// <summary>
    /// Key cap: filled box, outline, and centered text in the 12-point key style.
    /// </summary>
    void DrawKey(Rect rect, string text, Color background, Color edge, Color ink)
    {
        Fill(rect, background);
        Stroke(rect, edge);
        Label(rect, text, key, ink);
    }

    static void DrawBadge(float x, float y)
    {
        Stroke(new Rect(x, y, 52f, 52f), Border);
        Fill(new Rect(x + 7f, y + 39f, 38f, 2f), Mint);
        Fill(new Rect(x + 12f, y + 30f, 2f, 9f), Mint);
        Fill(new Rect(x + 18f, y + 22f, 2f, 17f), Mint);
        Fill(new Rect(x + 25f, y + 19f, 2f, 20f), Mint);
        Fill(new Rect(x + 32f, y + 22f, 2f, 17f), Mint);
        Fill(new Rect(x + 38f, y + 30f, 2f, 9f), Mint);
        Fill(new Rect(x + 25f, y + 7f, 2f, 4f), Amber);
        Fill(new Rect(x + 38f, y + 13f, 4f, 2f), Amber);
        Fill(new Rect(x + 10f, y + 13f, 4f, 2f), Amber);
    }

    /// <summary>
    /// Icon per station index: 0 and 1 have their own shapes, and every other index falls through
    /// to the third.
    /// </summary>
    static void DrawStationIcon(float x, float y, int index, Color color)
    {
        if (index == 0)
        {
            Fill(new Rect(x + 5f, y, 7f, 4f), color);
            Stroke(new Rect(x + 3f, y + 3f, 11f, 11f), color);
            Fill(new Rect(x + 5f, y + 14f, 7f, 3f), color);
        }
        else if (index == 1)
        {
            Stroke(new Rect(x + 1f, y + 1f, 16f, 15f), color);
            Fill(new Rect(x + 4f, y + 5f, 10f, 1f), color);
            Fill(new Rect(x + 4f, y + 8f, 10f, 1f), color);
            Fill(new Rect(x + 4f, y + 11f, 10f, 1f), color);
        }
        else
        {
            Fill(new Rect(x + 8f, y + 6f, 2f, 10f), color);
            Fill(new Rect(x + 3f, y + 5f, 5f, 3f), color);
            Fill(new Rect(x + 10f, y + 2f, 5f, 3f), color);
            Fill(new Rect(x + 5f, y + 14f, 8f, 2f), color);
        }
    }

    /// <summary>
    /// Rounds up to whole seconds, never below zero, and formats as m:ss; for example, 75.2 becomes
    /// 76, shown as 1:16. The string is rebuilt only when the second changes, and the clock and the
    /// shift card share this cache.
    /// </summary>
    string TimeText(float timeLeft)
    {
        int seconds = Mathf.Max(0, Mathf.CeilToInt(timeLeft));
        if (seconds != lastSeconds)
        {
            lastSeconds = seconds;
            // Example: 605 seconds gives 10 and 5, formatted as 10:05.
            clockText = $"{seconds / 60}:{seconds % 60:00}";
        }
        return clockText;
    }

    /// <summary>
    /// Adds bits 0, 1 and 2 only, so the result is 0 to 3 whatever else the mask holds.
    /// </summary>
    static int CountRepairs(int mask) => (mask & 1) + ((mask >> 1) & 1) + ((mask >> 2) & 1);

    /// <summary>
    /// Text is white and clipped to its rect; Label tints it per call through GUI.contentColor.
    /// </summary>
    static GUIStyle Style(
        int size,
        FontStyle weight = FontStyle.Normal,
        TextAnchor anchor = TextAnchor.MiddleLeft,
        bool wraps = false)
    {
        return new GUIStyle()
        {
            fontSize = size,
            fontStyle = weight,
            alignment = anchor,
            wordWrap = wraps,
            clipping = TextClipping.Clip,
            normal = { textColor = Color.white }
        };
    }

    /// <summary>
    /// Sets the content tint for one label and puts the previous tint back so later GUI calls are
    /// unaffected.
    /// </summary>
    static void Label(Rect bounds, string text, GUIStyle style, Color color)
    {
        Color previous = GUI.contentColor;
        GUI.contentColor = color;
        GUI.Label(bounds, text, style);
        GUI.contentColor = previous;
    }

    /// <summary>
    /// Shadow offset 3 right and 5 down, then the panel fill and a 1-unit border.
    /// </summary>
    static void DrawPanel(Rect rect)
    {
        Fill(new Rect(rect.x + 3f, rect.y + 5f, rect.width, rect.height), Shadow);
        Fill(rect, Panel);
        Stroke(rect, Border);
    }

    /// <summary>
    /// One-unit border inside the rect; the side strips skip the top and bottom rows so corners are
    /// not filled twice, which would darken translucent colors.
    /// </summary>
    static void Stroke(Rect rect, Color color)
    {
        Fill(new Rect(rect.x, rect.y, rect.width, 1f), color);
        Fill(new Rect(rect.x, rect.yMax - 1f, rect.width, 1f), color);
        Fill(new Rect(rect.x, rect.y + 1f, 1f, rect.height - 2f), color);
        Fill(new Rect(rect.xMax - 1f, rect.y + 1f, 1f, rect.height - 2f), color);
    }

    /// <summary>
    /// Draws a solid rectangle by tinting Unity's white texture with GUI.color, then restores the
    /// previous color.
    /// </summary>
    static void Fill(Rect rect, Color color)
    {
        Color previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previous;
    }
}
