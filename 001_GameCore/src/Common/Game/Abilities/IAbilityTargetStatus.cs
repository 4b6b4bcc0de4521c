using System;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Abilities
{
    /// <summary>
    /// What an ability knows about one of its targets: whether it may be used on it now, whether
    /// the carrier could walk up and use it, and its progress on it.
    /// </summary>
    public interface IAbilityTargetStatus : IDisposable
    {
        CellsGraph UpdateGraph { get; }

        GameInstance Target { get; }

        /// <summary>
        /// Overrides: while true the target counts as valid, or as within range, whatever the
        /// checks say.
        /// </summary>
        Cell<bool> TargetValidation { get; }
        Cell<bool> AvailableDistanceValidation { get; }

        ICell<bool> CanTrigger { get; }
        ICell<bool> CanGetCloserAndTrigger { get; }
        ICell<bool> IsTargetWithinAvailableRange { get; }
        ICell<float> Progress { get; }
        ICell<bool> IsTargetValid { get; }
        ICell<bool> StatusObjectHasToBeShown { get; }
        ICell<bool> StatusObjectHasToBeColored { get; }
        ICell<bool> StatusObjectHasToShowText { get; }
        ICell<bool> IsDone { get; }
        ICell<bool> IsTargetVisiblilityValid { get; }
    }
}
