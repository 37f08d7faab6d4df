using System;
using UnityEngine;

namespace DomeShift
{
    /// <summary>
    /// The game's start: when play begins, unless the scene already holds a DomeGame, it creates
    /// "Bio-Dome" with a DomeGame, whose [RequireComponent] adds DomeEnvironment first.
    /// </summary>
    public static class GameBootstrap
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void StartGame()
        {
            if (UnityEngine.Object.FindAnyObjectByType<DomeGame>() != null) return;
            new GameObject("Bio-Dome").AddComponent<DomeGame>();
        }
    }

    public enum DomeRegion
    {
        Rainforest,
        Ocean,
        MangroveWetlands,
        Savanna,
        Orchard,
        ThornScrub,
        FogDesert,
        Agriculture,
        HumanHabitat,
        Technosphere
    }

    public enum GamePhase
    {
        /// <summary>
        /// Title is the zero value, so an unset GamePhase reads as Title.
        /// </summary>
        Title,
        Playing,
        Paused,
        Won,
        Lost,
        Viewer
    }

    public enum PlayableCharacter
    {
        Bud,
        Doyle
    }

    /// <summary>
    /// Without a modifier, this enum is internal to the assembly.
    /// </summary>
    enum StoryAction
    {
        Blocked,
        Completed,
        ChapterFinished
    }

    enum StoryPropKind
    {
        Litter,
        Supply,
        Console,
        Hatch,
        Planter,
        Signal,
        Intake
    }
}
