/*
 * Holds the state shared by social network tasks: the prefix, the plugin looked up for it, the
 * user data, the last server status and the finished, succeeded and cancelled flags. canHandle
 * accepts only the four known prefixes, and onError, onSuccess, onFailture and Cancel all end in
 * removeTask, which sets finished; callers such as SocialValidationTask poll that flag.
 */
using UnityEngine;
using Social;

namespace Logic
{
	public abstract class SocialNetworkTask : LogicTask
	{
		protected bool _finished;
		protected bool _succeeded;
		protected bool _cancelled;
		protected string _sn_prefix;
		protected string _error;

		public SocialNetworkTask(string SocialNetworkPrefix)
			: base()
		{
			// Defaults that hold until a reply arrives: an empty user record, Response at
			// HostUnreachable and an error key made from the prefix, e.g. "gc_default_error_key".
			User = new Social.SocialNetworkUserData();
			Response = SharedConsts.ServerResponseCodes.HostUnreachable;
			_sn_prefix = SocialNetworkPrefix;
			// The plugin is looked up here, before canHandle has checked the prefix.
			socialPlugin = GameCore.Session.SocialManager.GetSocilaPluginByPrefix(sn_prefix);

			// Network status
			_finished = false;
			_cancelled = false;
			// Standard errors (will be overwritten if we finish here)
			_error = SocialNetworkPrefix + "_default_error_key";
		}

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LoadSceneTask));
		protected bool _executing {get; set;}

		public override bool isExecuting
		{
			get
			{
				return _executing;
			}
			set
			{
				_executing = value;
			}
		}
		
		// Network status
		public bool finished { get { return _finished; } }
		public bool succeeded { get { return _succeeded; } }
		public bool cancelled { get { return _cancelled; } }
	
		public string sn_prefix { get { return _sn_prefix; } set { _sn_prefix = value; } }
		public IBasicSocialPlugin socialPlugin { get; protected set; } 

		public SharedConsts.ServerResponseCodes Response { get; protected set; }
		public SocialNetworkUserData User { get; protected set;	}


		public override bool canHandle()
		{
			if (!base.canHandle())
			{
				return false;
			}
			switch (_sn_prefix)
			{
			case "fb":
			case "gc":
			case "gpgs":
			case "guest":
				return true;
			}
			Debug.LogError("unknown social network " + _sn_prefix);
			onError("unknown_social_network_key");
			return false;
		}

		public void Cancel()
		{
			_cancelled = true;
			removeTask();
		}

		
		public string error { get { return _error; } }

		/// <summary>
		/// Stores the key for the error property, logs its localized text and finishes the task.
		/// </summary>
		protected void onError(string msg)
		{
			_error = msg;
			_succeeded = false;
			Debug.LogError(Veltelix.Common.TextStorage.GetText(msg));

			removeTask();

		}

		protected virtual void onSuccess()
		{
			_succeeded = true;
			removeTask();
		}

		protected virtual void onFailture()
		{
			_succeeded = false;
			removeTask();
		}

		public override void removeTask()
		{
			_finished = true;
			base.removeTask();
		}
	}
}
