using System;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Logic
{
  /// <summary>
  /// Shows a story dialog line by line in the story window: an episode's or mission's story, a
  /// boss intro, or a quest's start or debriefing. Each line waits until the previous one has
  /// closed; the callback runs after the last line, and the task ends.
  /// </summary>
  public class StoryDialogMessageTask : ShowWindowTask
  {
    public enum Type
    {
      EpisodeDialog,
      MissionDialog,
      BossIntro,
      QuestStart,
      QuestDebriefingStory
    }

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(StoryDialogMessageTask));

    private readonly ReadOnlyCollection<string> _names;
    private readonly ReadOnlyCollection<string> _texts;
    private readonly ReadOnlyCollection<DialogDataEntry> _data;
    private readonly Action _onCloseCallback;
    private float _delay;
    private int _line;

    private StoryWindow _window { get { return _windowInstance as StoryWindow; } }

    private StoryDialogMessageTask(int id, Type type, float delay, Action onCloseCallback)
      : base(EoUIRoot.get<StoryWindow>())
    {
      _delay = delay;
      _onCloseCallback = onCloseCallback;
      switch (type)
      {
        case Type.EpisodeDialog:
          // Episode dialogs are asked for with id 0: they belong to the selected episode.
          var episode = GameEpisode.Get(UserData.Stats.SelectedEpisodeId);
          _names = episode.storyNames;
          _texts = episode.storyTexts;
          _data = episode.storyData;
          break;
        case Type.MissionDialog:
          var mission = GameMission.Get(id);
          _names = mission.storyNames;
          _texts = mission.storyTexts;
          _data = mission.storyData;
          break;
        case Type.BossIntro:
          var boss = BossData.Get(id);
          _names = boss.BriefingNames;
          _texts = boss.BriefingStoryTexts;
          _data = boss.BriefingDialogData;
          break;
        case Type.QuestStart:
          var quest = QuestData.Get(id);
          _names = quest.BriefingNames;
          _texts = quest.BriefingTexts;
          _data = quest.BriefingData;
          break;
        case Type.QuestDebriefingStory:
          var debriefedQuest = QuestData.Get(id);
          _names = debriefedQuest.DebriefingNames;
          _texts = debriefedQuest.DebriefingTexts;
          _data = debriefedQuest.DebriefingData;
          break;
      }
    }

    public static void addTask(int id, Type type, Action onCloseCallback)
    {
      addTask(id, type, 0, onCloseCallback);
    }

    public static void addTask(int id, Type type, float delay, Action onCloseCallback)
    {
      GameCore.Session.TaskManager.addTask(new StoryDialogMessageTask(id, type, delay, onCloseCallback));
    }

    public override bool canHandle()
    {
      if (!base.canHandle()) return false;
      if (_delay <= 0) return true;
      _delay -= Time.deltaTime;
      return false;
    }

    public override bool handleTask()
    {
      if (_window == null)
      {
        _log.Error("_window is null, removing the task...");
        return true;
      }

      if (_texts == null || _line >= _texts.Count)
      {
        if (_onCloseCallback != null) _onCloseCallback();
        return true;
      }

      _window.name = _line < _names.Count ? _names[_line] : string.Empty;
      _window.text = _texts[_line];
      _window.param = _line < _data.Count ? _data[_line] : new DialogDataEntry(string.Empty, false, false);
      // The window is shown without this task, so its closing moves to the next line instead of
      // removing the task.
      _window.onCloseCallback = _onLineClosed;
      _window.show(UIWindow.WindowMode.Animated);
      isExecuting = true;
      return false;
    }

    private void _onLineClosed()
    {
      // The window may report one close twice; only the first moves on.
      if (!isExecuting) return;
      _window.onCloseCallback = null;
      ++_line;
      isExecuting = false;
    }

    public override string getDebug()
    {
      return base.getDebug() + ", line: " + _line;
    }
  }
}
