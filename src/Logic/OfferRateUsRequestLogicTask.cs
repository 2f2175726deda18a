/*
 * Runs the rate-us prompt as a state machine. It first makes sure UserData.Stats.RateUsState holds
 * valid server parameters, then decides whether this check should prompt. It then fetches the
 * offer through RequestRateUsLogicTask, loads the offer's image into ImagesCache and queues
 * ShowRateUsWindowTask. When the shared request is not ready, it is added to dependencies and a
 * spinner is shown, and a later state reads the result. The static badServerData flag makes any
 * later task that reaches getConditions end there.
 */
using Veltelix.Common;
using Logic;
using UnityEngine;

namespace Logic
{
	public class OfferRateUsRequestLogicTask : LogicTask
	{
		public enum State
		{
			Start,
			getConditions,
			checkConditionsRequest,
			checkConditions,
			getUrls,
			checkUrlsRequest,
			loadImage,
			checkImageRequest,
			showWindow,
			invalid,
			disabled,
			abort,
		}

		protected RequestRateUsLogicTask RateUsRequest;
		protected SharedTypes.OfferRateUs offerRateUs;
		protected ServerTimeRequestTask serverTimeRequest;
		private Ether.Events.LongOperationEventData _spinnerEvent;
		/// <summary>
		/// Static, so bad data reported by one instance blocks every later instance at
		/// getConditions; nothing in this class clears it.
		/// </summary>
		private static bool badServerData;
		
		public static int TASK_TIMEOUT = 10;

		public OfferRateUsRequestLogicTask()
		{
		}

		~OfferRateUsRequestLogicTask()
		{
			_stopSpinner();
		}

		public override bool hasTimeout
		{
			get
			{
				return true;
			}
		}

		public override int timeout
		{
			get
			{
				return TASK_TIMEOUT;
			}
		}

		public override bool isExecuting { get; set; }

		public State state { get; protected set; }
		
		public SharedTypes.OfferSlots offerSlot { get; private set; }

		private void _startSpinner()
		{
			EtherGUI.LogicTasksWrap.queueSpinnerWindowTask(this, false);
		}
		
		private void _stopSpinner()
		{
			EtherGUI.LogicTasksWrap.stopSpinnerWindowTask(this, false);
		}
		
		/// <summary>
		/// Marks the data bad for all instances, then ends this one as invalid with the spinner
		/// stopped.
		/// </summary>
		private void _setBadServerData()
		{
			badServerData = true;
			_setTaskAsInvalid();
		}
		
		private void _setTaskAsInvalid()
		{
			state = State.invalid;
			isExecuting = false;
			_stopSpinner();
		}
		
		protected virtual void onShowRateUs()
		{
			Debug.Log("onShowRateUs");
			GameCore.Session.TaskManager.addTask(new ShowRateUsWindowTask(imageId));
		}
		
		public string imageId = string.Empty;

		/// <summary>
		/// Each call handles only the current state: most states set the next one and return false,
		/// and the end states return true.
		/// </summary>
		public override bool handleTask()
		{
			switch (state)
			{
				case State.Start:
					Debug.Log("Start");
					// A missing state, or one without a valid minimum mission id and cooldown,
					// needs the server parameters first.
					if (UserData.Stats.RateUsState == null || !UserData.Stats.RateUsState.correctConditions())
					{
						Debug.Log("GetConditions");
						state = State.getConditions;
					}
					else
					{
						Debug.Log("checkConditions");
						state = State.checkConditions;
					}
					return false;
					
				case State.getConditions:
					if (badServerData)
					{
						_setBadServerData();
						return true;
					}

					// Created with defaults so that setParams has an object to fill.
					if (UserData.Stats.RateUsState == null)
						UserData.Stats.RateUsState = new SharedTypes.RateUsState();

					RateUsRequest = RequestRateUsLogicTask.getCachedRequestOrCreate();
					if (RateUsRequest.state == RequestRateUsLogicTask.State.Success)
					{
						UserData.Stats.RateUsState.setParams(RateUsRequest.offerRateUs);

						if (!UserData.Stats.RateUsState.correctConditions())
						{
							Debug.Log("bad server data");
							// Sets the flag without changing state; the next run of getConditions
							// sees the flag and marks the task invalid.
							badServerData = true;
							isExecuting = false;
							return true;
						}

						state = State.checkConditions;
					}
					else
					{
						// Waits on the shared request; checkConditionsRequest reads its result.
						_startSpinner();
						dependencies.Add(RateUsRequest);
						state = State.checkConditionsRequest;
					}
					isExecuting = false;
					return false;

				case State.checkConditionsRequest:
					if (RateUsRequest.state == RequestRateUsLogicTask.State.Success)
					{
						UserData.Stats.RateUsState.setParams(RateUsRequest.offerRateUs);

						if (!UserData.Stats.RateUsState.correctConditions())
						{
							Debug.Log("bad server data");
							_setBadServerData();
							return true;
						}
						
						state = State.checkConditions;
						isExecuting = false;
					}
					else
					{
						// Any result other than Success, whether failed or still pending, is
						// treated as bad server data.
						_setBadServerData();
						return true;
					}
					return false;
					
				case State.checkConditions:
					// onCheckOfferConditions uses up missionCheck and counts a prompt. A refusal
					// with valid parameters ends the task, while invalid parameters send it back
					// to refetch.
					if (onCheckOfferConditions())
					{
						state = State.getUrls;
						isExecuting = false;
					}
					else
					{
						if(!UserData.Stats.RateUsState.correctConditions())
						{
							state = State.getConditions;
							return false;
						}

						_setTaskAsInvalid();
						return true;
					}
					return false;
					
				case State.getUrls:
					// A request that already succeeded is returned from the cache, so the task
					// goes straight to loadImage.
					RateUsRequest = RequestRateUsLogicTask.getCachedRequestOrCreate();
					// Read before the state check, so this may be null; checkUrlsRequest reads it
					// again once the request succeeds.
					offerRateUs = RateUsRequest.offerRateUs;
					if (RateUsRequest.state == RequestRateUsLogicTask.State.Success)
					{
						UserData.Stats.RateUsState.setParams(offerRateUs);
						state = State.loadImage;
					}
					else
					{
						Debug.Log("RequestOfferRateUsLogicTask failed");
						_startSpinner();
						dependencies.Add(RateUsRequest);
						state = State.checkUrlsRequest;
					}
					isExecuting = false;
					return false;
					
				case State.checkUrlsRequest:
					if (RateUsRequest.state == RequestRateUsLogicTask.State.Success)
					{
						offerRateUs = RateUsRequest.offerRateUs;
						UserData.Stats.RateUsState.setParams(offerRateUs);
						
						state = State.loadImage;
						isExecuting = false;
					}
					else
					{
						Debug.LogError("RateUsRequest.failed");
						
						// Returns false here, so the next call enters the invalid case, stops the
						// spinner and returns true.
						_setTaskAsInvalid();
					}
					return false;
					
				case State.loadImage:
					string langKey = TextStorage.Language.GetLanguageKey();
					isExecuting = false;
					// A missing offer ends the task here, before its fields are read.
					if (offerRateUs == null)
					{
						Debug.Log("offerRateUs == null");
						_setTaskAsInvalid();
						return true;
					}

					if (offerRateUs.imgAndroidLinkId == null)
					{
						Debug.Log("imgUrlAndroid == null");
						_setBadServerData();
						return true;
					}

					// Only the Android image id is used; an empty id is treated as bad data below.
					imageId = offerRateUs.imgAndroidLinkId;

					if (!string.IsNullOrEmpty(imageId))
					{
						// isExecuting stays true while the image loads; _onImageLoaded moves to
						// showWindow or invalid.
						isExecuting = true;
						ImagesCache.Instance.LoadImageToCache(imageId, _onImageLoaded);
						return false;
					}

					_setBadServerData();
					return true;
					
				case State.showWindow:
					_stopSpinner();
					onShowRateUs();
					// abort makes the next call stop the spinner and end the task.
					state = State.abort;
					isExecuting = false;
					return false;
					
				case State.invalid:
				case State.abort:
					_stopSpinner();
					isExecuting = false;
					return true;
				
				default:
					isExecuting = false;
					return true;
			}
		}
		
		private void _onImageLoaded(bool success)
		{
			// A callback that arrives after the timeout is ignored, leaving the state unchanged.
			if (timedOut)
				return;
			
			state = (success) ? State.showWindow : State.invalid;
			isExecuting = false;
		}
		
		/// <summary>
		/// Example with cooldownValue 3 and promptedCount 0, missionCheck set each time: the first
		/// check makes the count 1 and prompts because started is false. The second makes it 2 and
		/// is refused (3 &gt; 2). The third makes it 3 and prompts, as does every later one, since
		/// the count is not reset here.
		/// </summary>
		protected bool onCheckOfferConditions()
		{
			if (UserData.Stats.RateUsState == null)
				return false;

			if (!UserData.Stats.RateUsState.Active)
				return false;

			if (!UserData.Stats.RateUsState.missionCheck)
				return false;

			// Cleared before the cooldown test, so each set flag allows one check whether or not
			// it prompts.
			UserData.Stats.RateUsState.missionCheck = false;

			int cooldown = UserData.Stats.RateUsState.cooldownValue;
			UserData.Stats.RateUsState.promptedCount++;

			if (cooldown > UserData.Stats.RateUsState.promptedCount && UserData.Stats.RateUsState.started)
				return false;

			UserData.Stats.RateUsState.started = true;

			return true;
		}
		
		public override bool canHandle()
		{
			// Held back while any GoodsUnpackTask is in the task manager.
			return base.canHandle() && !GameCore.Session.TaskManager.hasTaskOfType<GoodsUnpackTask>();
		}

		public override void removeTask()
		{
			base.removeTask();
			
			_stopSpinner();
		}
	}
}
