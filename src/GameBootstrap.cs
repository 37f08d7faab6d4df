using System;
using UnityEngine;

namespace DomeShift
{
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
