/*
 * Keeps two serialized data sets, user stats and the unit collection, in step between an in-memory
 * working copy, a local file and a remote service. Awake wires each Base<T> type's static remote
 * delegates and hooks, creates the two instances, registers them in a static list and starts a
 * timed commit loop. Each Base<T> guards its remote round trips with a tick-stamped lock and
 * compares revision numbers on update to accept server data, adopt its own lost commit, recommit
 * or start a full resync. Init must follow Awake, because Awake leaves Enabled false and Update
 * and Commit do nothing until Init sets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

public class DataSync : MonoBehaviour
{
	/// <summary>
	/// Bounds applied by the SaveDelay setter: setting 5 stores 10, setting 300 stores 120. The
	/// serialized field's inspector value is not clamped.
	/// </summary>
	private const float MIN_DELAY_TIME = 10.0f;
	private const float MAX_DELAY_TIME = 120.0f;

	/// <summary>
	/// Set once in Awake. SaveDelay and the resync path in Update dereference it, so they fail
	/// before Awake has run.
	/// </summary>
	private static DataSync m_instance = null;
	
	[SerializeField]
	private float m_autoSaveDelay = 10.0f;

	/// <summary>
	/// True from the start of Resync until Restart has been called. While set, the autosave loop
	/// skips commits and Update overwrites local data with server data instead of starting another
	/// resync.
	/// </summary>
	private static bool s_resyncing = false;

	/// <summary>
	/// Static, filled only by the first instance's Awake. A duplicate instance returns before
	/// adding, so the list holds exactly two entries.
	/// </summary>
	private static List<IDataSync> m_data = new List<IDataSync>();
	
	public static event Action OnGoesOnline;
	public static event Action OnGoesOffline;

	public static float SaveDelay
	{
		// AutoSaveLoop reads this when it builds each WaitForSeconds, so a new value takes effect
		// from the next wait.
		get { return m_instance.m_autoSaveDelay; }
		set { m_instance.m_autoSaveDelay = Mathf.Clamp(value, MIN_DELAY_TIME, MAX_DELAY_TIME); }
	}

	public static IDataSync<UnitCollection> UnitCollection { get; private set; }
	public static IDataSync<UserStats> UserStats { get; private set; }

	public static bool Enabled { get; set; }
	public static bool Resyncing { get { return s_resyncing; } }

	private static uint ClientId { get { return GameCore.clientId; } }

	/// <summary>
	/// True only when an instance exists and every registered entry already holds a working copy.
	/// The bulk methods below use it to skip work before data is loaded.
	/// </summary>
	public static bool IsInit
	{
		get
		{
			if (m_instance == null)
				return false;

			foreach (IDataSync data in m_data)
			{
				if (!data.HasWorkingCopy)
					return false;
			}

			return true;
		}
	}

	public static bool IsAnyLock 
	{
		get
		{
			foreach (IDataSync data in m_data)
			{
			    if (data.IsLock)
					return true;
			}

			return false;
		}
		
	}

	/// <summary>
	/// A second DataSync logs an error and returns, leaving the first one's delegates and list
	/// untouched.
	/// </summary>
	private void Awake()
	{
		if (m_instance != null)
		{
			Debug.LogError("DataSync instance already exist");
			return;
		}

		m_instance = this;
		DontDestroyOnLoad(this);

		Base<UserStats>.RemoteGetData = DataSyncProxy.remoteInstance.GetUserStats;
		Base<UserStats>.RemoteSendData = DataSyncProxy.remoteInstance.CommitUserStats;

		Base<UnitCollection>.RemoteGetData = DataSyncProxy.remoteInstance.GetUnitCollection;
		Base<UnitCollection>.RemoteSendData = DataSyncProxy.remoteInstance.CommitUnitCollection;

		Base<UserStats>.AfterUpdate = AfterUpdateUserStats;
		Base<UserStats>.BeforeCommit = BeforeCommitUserStats;
		// Local saves run the same stamping as commits, so the file and the server get the same
		// stats fields.
		Base<UserStats>.BeforeLocalSave = BeforeCommitUserStats; // same as commit

		UserStats = new Base<UserStats>("stats.bin");
		UnitCollection = new Base<UnitCollection>("collection.bin");

		// The casts reach the private non-generic interface, so both generic types can share one
		// list.
		m_data.Add((IDataSync)UserStats);
		m_data.Add((IDataSync)UnitCollection);

		StartCoroutine(AutoSaveLoop());
		// Set last so the freshly started loop's commits do nothing until Init enables syncing.
		Enabled = false;
	}

	public static void Init()
	{
		// Set before the IsInit check so that a later Update or Commit is allowed even when data
		// is already loaded.
		Enabled = true;

		if (IsInit)
			return;

		foreach (IDataSync data in m_data)
		{
			// Online, Update loads the file first and then fetches the server copy. Offline,
			// LocalLoad only reads the file or creates a new instance.
			if (RemoteWebService.IsOnline)
				data.Update();
			else 
				data.LocalLoad();
		}

	}
	
	public static void UnlockAll()
	{
		if (!IsInit)
			return;
		
		foreach (IDataSync data in m_data)
		{
			data.Unlock();
		}
	}
	
	public static void UpdateAll()
	{
		if (!IsInit)
			return;
		
		foreach (IDataSync data in m_data)
		{
			data.Update();
		}
	}

	public static void CommitAll()
	{
		if(!IsInit)
			return;

		foreach (IDataSync data in m_data)
		{
			data.Commit();
		}
	}

	public static void LocalSaveAll()
	{
		// Has no IsInit guard. Each LocalSave skips an entry that has no working copy.
		foreach(IDataSync data in m_data)
		{
			data.LocalSave();
		}
	}
	
	public static void ResetAll(ResetMode mode)
	{
		if (!IsInit)
			return;
		
		foreach (IDataSync data in m_data)
		{
			data.Reset(mode);
		}

		// The tutorial is re-enabled after every reset, whatever the mode.
		GameTutorial.Enabled = true;
	}
	
	private IEnumerator AutoSaveLoop()
	{
		while (true)
		{
			yield return new WaitForSeconds(m_autoSaveDelay);

			// Skipped during a running battle or a resync. Commit itself still returns early when
			// disabled, locked or unchanged.
			if (Battle.State == Battle.StateType.Run || Resyncing)
				continue;

			for (int i = 0; i < m_data.Count; i++)
			{
				if(Testing.BotControl.BotEnabled)
					Debug.Log("Calling commit on tick");
				m_data[i].Commit();
			}
		}
	}

	/// <summary>
	/// Runs at most once at a time and only after the game is initialized.
	/// </summary>
	private static IEnumerator Resync()
	{
		if (s_resyncing || !GameCore.GameInitialized)
			yield break;

		s_resyncing = true;

		// Dropping the locks makes replies from requests already in flight ignored, and lets
		// UpdateAll take fresh locks.
		DataSync.UnlockAll();
		DataSync.UpdateAll();

		bool waitResync = true;
		UIImportantMessageBox restart = EoUIRoot.@get<UIImportantMessageBox>();
		restart.setContent(Veltelix.Common.TextStorage.GetText("resync_window_key"), string.Empty, () => { restart.hide(UIWindow.WindowMode.Animated); waitResync = false; });

		uint oldClientId = GameCore.clientId;
		GameCore.Session.TaskManager.addTask(new Logic.ShowWindowTask(restart));

		yield return null;

		// Blocks until the user dismisses the box, whose callback clears waitResync.
		while (waitResync) { yield return null; }

		Kontagent.DataSyncLog.OnResync();
		GameCore.PreRestart(false);
		GameCore.Instance.Restart(GameCore.RestartCause.Resync);

		// Cleared right after Restart is requested, before the new session exists.
		s_resyncing = false;

		// Waits for the restarted session so the log can pair the old client id with the new one.
		while (GameCore.Session == null) { yield return null; }
		Kontagent.DataSyncLog.OnResyncEnd(oldClientId, GameCore.clientId);
	}

	#region User Stats callbacks

	private void BeforeCommitUserStats()
	{
		// Server time is applied only when the cached request has already succeeded. Otherwise
		// only the local timestamps below change.
		Logic.ServerTimeRequestTask serverTimeRequestTask = Logic.ServerTimeRequestTask.getCachedRequestOrCreate();

		if (serverTimeRequestTask.state == Logic.ServerTimeRequestTask.State.Success)
		{
			UserData.Stats.lastSaveOnlineTime = serverTimeRequestTask.currentTime;

		    // FirstLoginTime is filled once, from the first successful server time.
		    if (UserData.Stats.FirstLoginTime == default(DateTime))
		    {
		        UserData.Stats.FirstLoginTime = SharedTypes.TimeManager.getDateTimeFromUnixTime(UserData.Stats.lastSaveOnlineTime);
		    }

			if (UserData.Stats.ThisSessionLoginServerTime == 0)
			   UserData.Stats.ThisSessionLoginServerTime = UserData.Stats.lastSaveOnlineTime;
		}

		UserData.Stats.LastSaveTime = DateTime.UtcNow;

		if (UserData.EtherWindTimer.IsActive)
			UserData.Stats.EtherWindCooldownTimeLeft = UserData.EtherWindTimer.TimeLeft;

		// A stored cooldown of zero or less is refilled to the full limit, so an expired timer
		// saves as TimeLimit rather than 0.
		if(UserData.Stats.EtherWindCooldownTimeLeft <= 0)
			UserData.Stats.EtherWindCooldownTimeLeft = UserData.EtherWindTimer.TimeLimit;

		UserData.SaveLocationData();
	}

	private void AfterUpdateUserStats()
	{
		UserData.LoadLocationData();
		UserData.OnStatsLoad();
	}

	#endregion

	#region Base

	/// <summary>
	/// Static members belong to each closed generic type, so Base&lt;UserStats&gt; and
	/// Base&lt;UnitCollection&gt; have separate delegates and hooks. m_repository holds the last
	/// state known to match the server.
	/// </summary>
	public class Base<T> : IDataSync, IDataSync<T> where T : class, SharedTypes.IDataSyncData, new()
	{
		private const int MaxCommitHistoryLength = 20;
		private string m_fileName = string.Empty;
		
		public static Action<Action<byte[], SharedConsts.ServerResponseCodes>> RemoteGetData;
		public static Action<byte[], Action<bool, SharedConsts.ServerResponseCodes>> RemoteSendData;

		public static Action BeforeUpdate;
		public static Action BeforeCommit;
		public static Action BeforeLocalSave;
		public static Action AfterUpdate;

		private T m_workingCopy;
		private T m_repository;

		/// <summary>
		/// Keyed by UtcNow ticks. TryLock admits a new key only when the set is empty, so at most
		/// one operation is pending. Unlock() clears the set, which makes any pending reply be
		/// ignored.
		/// </summary>
		private HashSet<long> m_lockTimes = new HashSet<long>();

		private byte[] m_lastFailedCommitData;

		public Base(string fileName)
		{
			m_fileName = fileName;
		}

		public string FullDataPath
		{
			get { return string.Format("{0}/{1}", GameCore.persistentDataPath, m_fileName); }
		}
		
		public string CheckpointFullDataPath
		{
			// The checkpoint uses the main file name plus "cp", e.g. "stats.bincp".
			get { return string.Format("{0}/{1}cp", GameCore.persistentDataPath, m_fileName); }
		}

		public T WorkingCopy
		{
			get { return m_workingCopy; }
		}
		
		public bool HasWorkingCopy
		{
			get { return m_workingCopy != null; }
		}

		public bool IsLock
		{
			get { return m_lockTimes.Count != 0; }
		}

		private bool HasLockTime(long lockTime)
		{
			return m_lockTimes.Contains(lockTime);
		}
		
		private bool TryLock(long lockTime)
		{
			if (IsLock)
			{
				Debug.LogError(string.Format("DataSync [{0}] already locked", m_fileName));
				return false;
			}
			
			m_lockTimes.Add(lockTime);
			return true;
		}
		
		private void Unlock(long lockTime)
		{
			m_lockTimes.Remove(lockTime);
		}
		
		public void Unlock()
		{
			m_lockTimes.Clear();
		}

		/// <summary>
		/// The working copy is loaded before the remote call so the reply has a revision to compare
		/// against. A clientId of uint.MaxValue skips the remote call entirely.
		/// </summary>
		public void Update()
		{
			if (!Enabled)
				return;

			long lockTime = DateTime.UtcNow.Ticks;
			
			if (!TryLock(lockTime))
				return;

			if (BeforeUpdate != null)
				BeforeUpdate();
			
			T instanceLoadedFromFile = null;

			if (!HasWorkingCopy)
			{
				instanceLoadedFromFile = Load();
				m_workingCopy = instanceLoadedFromFile;
			}

			if (RemoteGetData == null)
			{
				Debug.LogError(string.Format("RemoteGetData [{0}] is null", m_fileName));
				Unlock(lockTime);
				return;
			}

			if (GameCore.clientId == uint.MaxValue)
			{
				Unlock(lockTime);
				return;
			}
			
			RemoteGetData((data, result) => 
			{
				// A reply whose lock was cleared by Unlock(), Reset or a resync is dropped.
				if (!HasLockTime(lockTime))
					return;

				Unlock(lockTime);

				if (!HasWorkingCopy)
				{
					m_workingCopy = instanceLoadedFromFile;
				}

				if (result == SharedConsts.ServerResponseCodes.OK)
				{
					T newData = Spark.Deserialize<T>(data);

					if (newData == null)
					{
						Debug.LogError(string.Format("Received null reference [{0}]", m_fileName));
					}
					else if (newData.Revision == m_workingCopy.Revision)
					{
						Debug.Log(string.Format("Update [{0}]: local revision ({1}) = server revison ({2})",
							m_fileName, m_workingCopy.Revision, newData.Revision));
						
						m_repository = newData;
					}
					else if(newData.Revision < m_workingCopy.Revision)
					{
						Debug.LogError(string.Format("Update [{0}]: local revision ({1}) > server revison ({2})",
							m_fileName, m_workingCopy.Revision, newData.Revision));
						
						// A server revision of -1 with local work at a nonzero revision adopts -1
						// and recommits the local data. With local revision 0 nothing changes.
						if(newData.Revision == -1)
						{
							if(m_workingCopy.Revision != 0)
							{
								Debug.LogError(string.Format("m_workingCopy.Revision ({0})", m_workingCopy.Revision));
								
								m_repository = newData;
								m_workingCopy.Revision = m_repository.Revision;
								
								Commit();
							}
						}
						else
						{
							if(!Resyncing)
							{
								string messageText = string.Format("Update [{0}]: local revision ({1}) < server revison ({2})",
									m_fileName, m_workingCopy.Revision, newData.Revision);

								Debug.LogError(messageText);
								Kontagent.DataSyncLog.OnVersionMismatch(messageText);
								m_instance.StartCoroutine(DataSync.Resync());
							}
							else
							{
								m_repository = newData;
								m_workingCopy = Spark.Deserialize<T>(data);
								Save(Spark.Serialize(m_workingCopy));
							}
						}
					}
					else if (newData.Revision == m_workingCopy.Revision + 1 && newData.DeviceId == SystemInfo.deviceUniqueIdentifier)
					{
						Debug.Log(string.Format("Update [{0}]: local revision ({1}) < server revison ({2}), but it was made from this devise, so it's ok",
							m_fileName, m_workingCopy.Revision, newData.Revision));
						
						m_repository = newData;
						m_workingCopy.Revision = newData.Revision;
						Save(Spark.Serialize(m_workingCopy));
					}
					else
					{
						if (!Resyncing && GameCore.GameInitialized)
						{
							string messageText = string.Format("Update [{0}]: local revision ({1}) < server revison ({2})",
								m_fileName, m_workingCopy.Revision, newData.Revision);

							Debug.LogError(messageText);
							Kontagent.DataSyncLog.OnVersionMismatch(messageText);
							m_instance.StartCoroutine(DataSync.Resync());
						}
						else 
						{
							m_repository = newData;
							m_workingCopy = Spark.Deserialize<T>(data);
							Save(Spark.Serialize(m_workingCopy));
						}
					}
				}
			});
		}

		public void Commit()
		{
			if (!Enabled)
				return;

			long lockTime = DateTime.UtcNow.Ticks;
			
			if (!TryLock(lockTime))
				return;

			if (!HasWorkingCopy)
			{
				Unlock(lockTime);
				if(Testing.BotControl.BotEnabled == true)
					Debug.Log("Calling update becouse we don't have working copy");
				Update();
				return;
			}
			
			if (BeforeCommit != null)
				BeforeCommit();

			// The stamp happens before serializing, so the sent bytes carry this device's id. A
			// later Update can then recognise them.
			m_workingCopy.Ts = DateTime.UtcNow.Ticks;
			m_workingCopy.DeviceId = SystemInfo.deviceUniqueIdentifier;

			byte[] data = Spark.Serialize(m_workingCopy);
			byte[] repositoryData = null;
			
			if (m_repository != null)
			{
				// The repository is serialized with the working copy's timestamp and then
				// restored, so a new Ts alone never counts as a change.
				long tempTs = m_repository.Ts;
				m_repository.Ts = m_workingCopy.Ts;
				repositoryData = Spark.Serialize(m_repository);
				m_repository.Ts = tempTs;
			}
			
			// Also false when there is no repository yet, because AreEquals rejects null. The
			// first commit therefore always sends.
			if (AreEquals(data, repositoryData))
			{
				Unlock(lockTime);
				return;
			}
			
			// Saved before sending, so the change survives a failed or unanswered request.
			Save(data);

			if (RemoteSendData == null)
			{
				Debug.LogError(string.Format("RemoteSendData is null [{0}]", m_fileName));
				Unlock(lockTime);
				return;
			}

			if (GameCore.clientId == uint.MaxValue)
			{
				Unlock(lockTime);
				return;
			}

			RemoteSendData(data, (success, result) => 
			{
				if (!HasLockTime(lockTime))
					return;

				Unlock(lockTime);

				if (result == SharedConsts.ServerResponseCodes.OK)
				{
					if (success)
					{
						// The repository is rebuilt from the bytes actually sent, and both copies
						// advance one revision (5 becomes 6). The file is rewritten from the
						// repository, so edits made after sending reach the file only on a later
						// save.
						m_repository = Spark.Deserialize<T>(data);
						m_repository.Revision++;
						m_workingCopy.Revision++;
						data = Spark.Serialize(m_repository);
						Save(data);
					}
					else
					{
						Debug.Log("Calling update becouse revision mismatch. Client rev: " + m_workingCopy.Revision);
						Update();
					}
				}
			});
		}

		/// <summary>
		/// Takes no lock and ignores Enabled, so it can run while a remote request is pending.
		/// </summary>
		public void LocalSave()
		{
			if (!HasWorkingCopy)
				return;

			if (BeforeLocalSave != null)
				BeforeLocalSave();

			byte[] data = Spark.Serialize(m_workingCopy);
			Save(data);
		}
		
		/// <summary>
		/// Fails to load while any update or commit holds the lock.
		/// </summary>
		public void LocalLoad()
		{
			long lockTime = DateTime.UtcNow.Ticks;
			
			if (!TryLock(lockTime))
				return;
			
			if (BeforeUpdate != null)
				BeforeUpdate();
			
			T instanceLoadedFromFile = null;
			
			if (!HasWorkingCopy)
			{
				instanceLoadedFromFile = Load();
				m_workingCopy = instanceLoadedFromFile;
			}
			
			Unlock(lockTime);
		}

		/// <summary>
		/// Writes only the checkpoint file. The main file and the lock are untouched.
		/// </summary>
		public bool CreateCheckpoint()
		{
			if(!HasWorkingCopy)
				return false;

			if (BeforeLocalSave != null)
				BeforeLocalSave();

			byte[] data = Spark.Serialize(m_workingCopy);

			if(data.Length == 0)
			{
				Debug.LogWarning(string.Format("Save checkpoint [{0}] - Length 0", m_fileName));
			}

			using (FileStream file = System.IO.File.Create(CheckpointFullDataPath))
				file.Write(data, 0, data.Length);

			return true;
		}

		/// <summary>
		/// Drops pending locks and replaces the working copy in memory only. Nothing is written to
		/// disk here.
		/// </summary>
		public void Reset(ResetMode resetMode)
		{
			if(!HasWorkingCopy)
			{
				Debug.LogError(string.Format("Reset failed [{0}]", m_fileName));
				return;
			}

			Unlock();

			int revision = m_workingCopy.Revision;
			long ts = m_workingCopy.Ts;

			m_workingCopy = new T();

			// Checkpoint content, or a new instance if the checkpoint is missing or unreadable,
			// keeps the current revision and timestamp. The next commit is then not treated as
			// stale.
			if(resetMode == ResetMode.LoadCheckpointOrCreateNew)
			{
				T checkpoint = null;

				if(System.IO.File.Exists(CheckpointFullDataPath))
				{
					using (FileStream file = System.IO.File.OpenRead(CheckpointFullDataPath))
					{
						byte[] data = new byte[file.Length];
						file.Read(data, 0, data.Length);

						try
						{
							checkpoint = Spark.Deserialize<T>(data);
						}
						catch(Exception e)
						{
							Debug.LogError(string.Format("Deserialize checkpoint [{0}] failed: {1}. creating new instance", m_fileName, e.Message));
						}
					}
				}

				if(checkpoint != null)
					m_workingCopy = checkpoint;

				m_workingCopy.Revision = revision;
				m_workingCopy.Ts = ts;
			}
			else if(resetMode == ResetMode.SaveRevision)
			{
				m_workingCopy.Revision = revision;
				m_workingCopy.Ts = ts;
			}
		}
		
		private bool Save(byte[] workingCopy)
		{
			if (workingCopy == null)
			{
				Debug.LogError(string.Format("Save [{0}] failed", m_fileName));
				return false;
			}

			if (workingCopy.Length == 0)
			{
				Debug.LogWarning(string.Format("Save [{0}] - Length 0", m_fileName));
			}
			
			// File.Create truncates any existing file, so the file holds only the latest bytes.
			using (FileStream file = System.IO.File.Create(FullDataPath))
				file.Write(workingCopy, 0, workingCopy.Length);
			
			return true;
		}

		private T Load()
		{
			if (HasWorkingCopy)
			{
				Debug.LogError(string.Format("Data [{0}] already loaded", m_fileName));
				return m_workingCopy;
			}

			// A missing file, a null result or a deserialization error all yield a new default
			// instance rather than an exception.
			if (!System.IO.File.Exists(FullDataPath))
			{
				Debug.LogWarning(string.Format("Load data [{0}]: working copy not exist - create new instance", m_fileName));
				return new T();
			}

			using (FileStream file = System.IO.File.OpenRead(FullDataPath))
			{
				byte[] data = new byte[file.Length];
				file.Read(data, 0, data.Length);

				try
				{
					T instance = Spark.Deserialize<T>(data);

					if (instance != null)
						return instance;

					Debug.LogWarning("Deserializer returned null. creating new instance");
				}
				catch(Exception e)
				{
					Debug.LogError(string.Format("Deserialize [{0}] failed: {1}. creating new instance", m_fileName, e.Message));
				}
				
				return new T();
			}
		}

		/// <summary>
		/// Byte-for-byte comparison. A null on either side counts as different.
		/// </summary>
		private bool AreEquals(byte[] a1, byte[] a2)
		{
			if (a1 == null || a2 == null)
				return false;
			
			if (a1.Length != a2.Length)
				return false;
			
			for (int i = 0; i < a1.Length; i++)
			{
				if (a1[i] != a2[i])
					return false;
			}

			return true;
		}
	}

	#endregion

	/// <summary>
	/// Default starts from a new instance with its default revision. SaveRevision keeps the
	/// revision and timestamp. LoadCheckpointOrCreateNew also restores the checkpoint content.
	/// </summary>
	public enum ResetMode
	{
		Default,
		SaveRevision,
		LoadCheckpointOrCreateNew,
	}

	/// <summary>
	/// Private non-generic view that lets the static list and bulk methods drive both generic
	/// instances alike.
	/// </summary>
	private interface IDataSync
	{
		bool HasWorkingCopy { get; }
		bool IsLock { get; }

		void Unlock();
		void Update();
		void Commit();
		
		void LocalSave();
		void LocalLoad();

		void Reset(ResetMode mode);
	}
}
