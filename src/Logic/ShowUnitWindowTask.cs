/*
 * Builds, through one factory per location, a task that carries a creature and the card settings
 * for that location, and on handling hands itself and those settings to the unit window's show
 * method for that location. After that call the task stays executing, so the manager does not
 * handle it again, until removeTask ends it and runs onClose. With no window, or when the window
 * stays idle after the call, the task finishes at once.
 */
using System;

namespace Logic
{
  /// <summary>
  /// Shows a creature card in the unit window, as the metagame, the battle or the fusion screens
  /// show it. The window removes the task when it closes; getCopy makes the same task for another
  /// creature, to reopen the card.
  /// </summary>
  public class ShowUnitWindowTask : ShowWindowTask
  {
    private enum Location
    {
      Metagame,
      Battle,
      FusionSelection,
      Fusion
    }

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowUnitWindowTask));

    /// <summary>
    /// Chooses which show method handleTask calls; each factory sets it through the constructor,
    /// getCopy carries it over, and object initializers fill the other fields afterwards.
    /// </summary>
    private Location _location;
    private UnitInstance _unitInstance;
    private Veltelix.Battle.Unit _unit;
    private ArenaMain _arenaMain;
    private bool _isAnimated;
    private Action<int> _onUnitSold;
    private bool _showAndDeactivate;
    /// <summary>
    /// Starts true; only getForMetagame and getCopy set it, and only the metagame card passes it to
    /// the window.
    /// </summary>
    private bool _canSlide = true;

    private UnitWindowRoot _window { get { return _windowInstance as UnitWindowRoot; } }

    /// <summary>
    /// Runs when the task ends, that is when its card has closed.
    /// </summary>
    public Action onClose { get; set; }

    private ShowUnitWindowTask(Location location)
      : base(EoUIRoot.get<UnitWindowRoot>())
    {
      _location = location;
    }

    public static ShowUnitWindowTask getForMetagame(UnitInstance unitInstance, bool isAnimated = false,
      Action<int> onUnitSold = null, bool showAndDeactivate = false, bool canSlide = true)
    {
      return new ShowUnitWindowTask(Location.Metagame)
      {
        _unitInstance = unitInstance,
        _isAnimated = isAnimated,
        _onUnitSold = onUnitSold,
        _showAndDeactivate = showAndDeactivate,
        _canSlide = canSlide
      };
    }

    public static ShowUnitWindowTask getForBattle(Veltelix.Battle.Unit unit, ArenaMain arenaMain)
    {
      return new ShowUnitWindowTask(Location.Battle) { _unit = unit, _arenaMain = arenaMain };
    }

    public static ShowUnitWindowTask getForFusionSelection(UnitInstance unitInstance, bool isAnimated = false,
      Action<int> onUnitSold = null, bool showAndDeactivate = false)
    {
      return new ShowUnitWindowTask(Location.FusionSelection)
      {
        _unitInstance = unitInstance,
        _isAnimated = isAnimated,
        _onUnitSold = onUnitSold,
        _showAndDeactivate = showAndDeactivate
      };
    }

    public static ShowUnitWindowTask getForFusion(UnitInstance unitInstance, bool isAnimated = false,
      Action<int> onUnitSold = null, bool showAndDeactivate = false)
    {
      return new ShowUnitWindowTask(Location.Fusion)
      {
        _unitInstance = unitInstance,
        _isAnimated = isAnimated,
        _onUnitSold = onUnitSold,
        _showAndDeactivate = showAndDeactivate
      };
    }

    /// <summary>
    /// The same card settings for another creature.
    /// </summary>
    public ShowUnitWindowTask getCopy(UnitInstance unitInstance)
    {
      // Every field but the creature is copied, so the copy of a battle card keeps _unit and
      // _arenaMain and still shows that battle unit, not the given unitInstance.
      return new ShowUnitWindowTask(_location)
      {
        _unitInstance = unitInstance,
        _unit = _unit,
        _arenaMain = _arenaMain,
        _isAnimated = _isAnimated,
        _onUnitSold = _onUnitSold,
        _showAndDeactivate = _showAndDeactivate,
        _canSlide = _canSlide
      };
    }

    public override bool handleTask()
    {
      if (_window == null)
      {
        _log.Error("_window is null, removing the task...");
        // Returning true finishes the task on this pass without marking it executing.
        return true;
      }

      switch (_location)
      {
        case Location.Metagame:
          _window.showInMetagame(this, _unitInstance, _isAnimated, _onUnitSold, _showAndDeactivate, _canSlide);
          break;
        case Location.Battle:
          _window.showInBattle(this, _arenaMain, _unit);
          break;
        case Location.FusionSelection:
          // The selection and fusion cases differ only in this third argument: true here, false
          // below.
          _window.showInFusion(this, _unitInstance, true, _isAnimated, _onUnitSold, _showAndDeactivate);
          break;
        case Location.Fusion:
          _window.showInFusion(this, _unitInstance, false, _isAnimated, _onUnitSold, _showAndDeactivate);
          break;
      }

      // A card the window refused to show has nothing to wait for.
      if (_window.isIdle()) return true;
      // Keeps the manager from handling the task again, so the show call runs once per task.
      isExecuting = true;
      return false;
    }

    public override void removeTask()
    {
      base.removeTask();
      // Runs after base.removeTask, so isRemoving already reads true inside onClose.
      if (onClose != null) onClose();
    }
  }
}
