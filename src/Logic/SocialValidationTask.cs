/*
 * Checks that the accounts stored for the current game platform and for Facebook still match the
 * ones the player is signed into, then warns about a mismatch. handleTask starts Validate for the
 * platform, whose callback starts Validate for "fb", whose callback refreshes the plugins with OK
 * status and calls CheckProblems, which queues at most one dialog and finishes the task. Validate
 * runs a Check login task, waits for it to finish and sets the network status to OK, Conflicted or
 * MissedConnection.
 */
using Social;
using System;
using System.Collections;
using UnityEngine;

namespace Logic {
	class SocialValidationTask : LogicTask {
		protected bool _finished;
		protected bool _succeeded;
		protected bool _cancelled;
		protected string _error;

		public SocialValidationTask()
			:base() {
			_finished = false;
			_cancelled = false;
		}

		/// <summary>
		/// Static, so isExecuting is one value shared by every instance of this task.
		/// </summary>
		protected static bool _executing { get; set; }

		public override bool isExecuting {
			get {
				return _executing;
			}
			set {
				_executing = value;
			}
		}
		
		// Network status
		public bool finished { get { return _finished; } }
		public bool succeeded { get { return _succeeded; } }
		public bool cancelled { get { return _cancelled; } }
		
		public override bool canHandle()
		{
			if (!base.canHandle())
			{
				return false;
			}
			// The task waits until social data exists and either the mission world has been
			// initialized or, outside a mission, the lobby is loaded; a NullReferenceException
			// while reading this state also counts as not ready.
			try
			{
				if(GameCore.Session.SocialManager.socialNetworks == null)
				{
					return false;
				}

				if(UserData.CurrentMission != null) //Mission
				{
					if(EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.NotInit)
					{
						return false;
					}
	
				}else //Lobby
				{
					if(!Lobby.lobbyIsLoaded)
					{
						return false;
					}
				}
			}catch(NullReferenceException)
			{
				return false;
			}
			return true;
		}


		public void Cancel()
		{
			_cancelled = true;
			removeTask();
		}

		public override bool handleTask() {
			if (base.handleTask()) {
				return true;
			}
			// Returns false right away; the task is finished later by onSuccess at the end of the
			// callback chain.
			GameCore.Instance.StartCoroutine(Validate(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM, FBValidateStarter));

			return false;
		}

		protected void FBValidateStarter() {
			GameCore.Instance.StartCoroutine(Validate("fb", UpdateStarter));
		}

		protected void UpdateStarter() {
			// Only networks whose status is OK get their plugin updated.
			if(GameCore.Session.SocialManager.GetNetworkStatus("fb") == NetworkStatus.OK)
			{
				GameCore.Session.SocialManager.GetSocilaPluginByPrefix("fb").Update();
			}
	
			if(GameCore.Session.SocialManager.GetNetworkStatus(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM) == NetworkStatus.OK)
			{
				GameCore.Session.SocialManager.GetSocilaPluginByPrefix(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM).Update();
			}

			CheckProblems();
		}

		private void CheckProblems() {
			// The fb problem is checked first, so if both networks have problems only the Facebook
			// one is reported; the dialog names the stored account, or the text "null" when no
			// name is known.
			if (GameCore.Session.SocialManager.GetNetworkStatus("fb") == NetworkStatus.MissedConnection
				|| GameCore.Session.SocialManager.GetNetworkStatus("fb") == NetworkStatus.Conflicted)
			{
				EoUIRoot.get<TransitionEffectWindow>().hide(UIWindow.WindowMode.Animated);
				var name = "null";
				if(GameCore.Session.SocialManager.socialNetworks.fb != null
					&& GameCore.Session.SocialManager.socialNetworks.fb.name != null) {
					name = GameCore.Session.SocialManager.socialNetworks.fb.name;
				}
				EtherGUI.LogicTasksWrap.queueDialogMessageTask(
					Veltelix.Common.TextStorage.ParseAndFormat("profile_problems", new object[] { name }),
					Veltelix.Common.TextStorage.GetText("explore_buttton"),
					Veltelix.Common.TextStorage.GetText("later_buttton"),
					() => EoUIRoot.get<SocialNetworksWindow>().show(UIWindow.WindowMode.Animated, null),
					null
				);
			} else if (GameCore.Session.SocialManager.GetNetworkStatus(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM) == NetworkStatus.MissedConnection
					|| GameCore.Session.SocialManager.GetNetworkStatus(SharedTypes.SocialType.SOC_PREFIX_CUR_GAME_PLATFORM) == NetworkStatus.Conflicted) {
				EoUIRoot.get<TransitionEffectWindow>().hide(UIWindow.WindowMode.Animated);
				var name = "null";
				if (GameCore.Session.SocialManager.socialNetworks.CurGamePlatformData != null
					&& GameCore.Session.SocialManager.socialNetworks.CurGamePlatformData.name != null) {
					name = GameCore.Session.SocialManager.socialNetworks.CurGamePlatformData.name;
				}
				EtherGUI.LogicTasksWrap.queueDialogMessageTask(
					Veltelix.Common.TextStorage.ParseAndFormat("profile_problems", new object[] { name }),
					Veltelix.Common.TextStorage.GetText("explore_buttton"),
					Veltelix.Common.TextStorage.GetText("later_buttton"),
					() => EoUIRoot.get<SocialNetworksWindow>().show(UIWindow.WindowMode.Animated, null),
					null
				);
			}
			// Reached in every case, so the task succeeds whether or not a dialog was queued.
			onSuccess();
		}

		public static IEnumerator Validate(string socPrefix, Action passCallback) {
			SocialNetworkLoginTask _task = null;
			var curId = string.Empty;
			// Prefixes other than fb, gc and gpgs leave _task null and curId empty, so only the
			// callback runs.
			switch (socPrefix) {
				case "fb":
					_task = new SocialNetworkLoginTask("fb", SocialNetworkLoginTask.TaskType.Check);
					curId = GameCore.Session.SocialManager.socialNetworks.fb != null ? GameCore.Session.SocialManager.socialNetworks.fb.id : string.Empty;
					break;
				case "gc":
					_task = new SocialNetworkLoginTask("gc", SocialNetworkLoginTask.TaskType.Check);
					curId = GameCore.Session.SocialManager.socialNetworks.gc.id;
					break;
				case "gpgs":
					_task = new SocialNetworkLoginTask("gpgs", SocialNetworkLoginTask.TaskType.Check);
					curId = GameCore.Session.SocialManager.socialNetworks.gpgs.id;
					break;
			}
			// A network whose stored id equals the empty string is not checked and keeps its
			// status; fb without a stored record counts as such.
			if (curId != String.Empty) {
				GameCore.Session.TaskManager.addTask(_task);
				while (!_task.finished) {
					yield return null;
				}
				if (_task.succeeded) {
					// A signed-in uid that differs from the stored one means another account, e.g.
					// stored "A" and signed in "B" gives Conflicted; a failed login gives
					// MissedConnection.
					if (_task.SocUserData.sn_uid != curId) {
						GameCore.Session.SocialManager.SetNetworkStatus(socPrefix, Social.NetworkStatus.Conflicted);
					} else {
						GameCore.Session.SocialManager.SetNetworkStatus(socPrefix, Social.NetworkStatus.OK);
					}
				} else {
					GameCore.Session.SocialManager.SetNetworkStatus(socPrefix, Social.NetworkStatus.MissedConnection);
				}
			}
			// The callback runs whether or not a check happened, so the chain in handleTask
			// continues.
			if (passCallback != null) {
				passCallback();
			}
			yield break;
		}

		public string error { get { return _error; } }

		protected void onError(string msg) {
			_error = msg;
			_succeeded = false;
			Debug.LogError(Veltelix.Common.TextStorage.GetText(msg));
			removeTask();

		}

		protected void onSuccess() {
			_succeeded = true;
			removeTask();
		}
		
		public override void removeTask() {
			_finished = true;
			base.removeTask();
		}
	}
}
