/*
 * Wraps one stored player web event as a task. The executing flag is static, so every instance
 * shares it.
 */
using SharedTypes;

namespace Logic
{
	internal class StoredEventTask: LogicTask
	{
		#region properties

		protected static bool _executing { get; set; }

		public override bool isExecuting
		{
			get { return _executing; }
			set { _executing = value; }
		}

		#endregion

		#region constructor

		public StoredEventTask(PlayerWebEventData evt)
		{
			_event = evt;
		}

		#endregion

		#region

		public override bool handleTask()
		{
			if (base.handleTask())
			{
				return true;
			}
			
			// The task ends when base handling or the events manager finishes. Otherwise it clears
			// the shared flag and stays queued.
			if (GameCore.Session.ServerEventsManager.processStoredEvent(_event))
			{
				return true;
			}
			
			isExecuting = false;

			return false;
		}

		#endregion

		#region instance data

		private readonly PlayerWebEventData _event;

		#endregion
	}
}
