/*
 * Runs batches of simulated battles on a background thread and writes their statistics to
 * semicolon-separated CSV reports. Run has AutoBattleModes fill the battle list through
 * ClearBattles and AddBattle, then starts a worker that drives each AutoBattle by polling IsDone
 * and calling Update, once per repeat. The main thread and the worker share m_abortThread,
 * m_isRun, m_thread and m_progress. Stop raises the abort flag, and the worker's finally block
 * clears the thread and run state. Each matchup's repeats are folded into an AutoBattleResult,
 * which AutoBattleReport writes out.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Veltelix.AutoBattle;
using Veltelix.BattleLogic;
using Veltelix.Common;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AutoBattleManager : MonoBehaviour
{
	/// <summary>
	/// Thrown only by the worker loop on an abort request, so Run's thread body logs a user stop as
	/// a plain message rather than as an error.
	/// </summary>
	private class AbortThreadException : System.SystemException
	{
		public AbortThreadException(string message) : base(message)
		{
		}
	}

	[SerializeField]
	private ModeType m_mode;

	/// <summary>
	/// Times each matchup is played; the progress total and the size of each AutoBattleResult scale
	/// with it.
	/// </summary>
	[SerializeField]
	private int m_repeatCount = 1;

	private bool m_isRun;

	/// <summary>
	/// Fraction from 0 to 1 of repeats finished, written by the worker; Stop resets it to 0.
	/// </summary>
	private float m_progress;

	/// <summary>
	/// Set while a worker exists and cleared only by that worker's finally block; Run will not
	/// start a new worker while it is set.
	/// </summary>
	private Thread m_thread;

	/// <summary>
	/// After every repeat its slot is replaced by a fresh copy, and the whole list is emptied when
	/// processing ends.
	/// </summary>
	private List<AutoBattle> m_battles = new List<AutoBattle>();

	private bool m_abortThread;

	private bool m_showBattleLog;

	private bool m_showExpression;

	/// <summary>
	/// Read once when processing starts; when set, results are collected and reports are written
	/// even after an abort.
	/// </summary>
	private bool m_writeReport;

	#region Main logic
	void OnEnable()
	{
		if (!DataLoader.IsDone)
		{
			DataLoader.Run();
		}
	}

	/// <summary>
	/// If an old worker still exists, this only requests its abort and returns without starting;
	/// call again after that worker has cleared m_thread.
	/// </summary>
	void Run()
	{
		if (m_isRun)
		{
			Debug.LogError("Auto Battle already running");
			return;
		}

		AutoBattleModes.Instance.InitBattles(m_mode, this);

		BattleCalculator.ShowLog = m_showBattleLog;
		BattleEventArgs.ShowLog = m_showBattleLog;
		BattlefieldLogic.ShowLog = m_showBattleLog;

		if (m_thread != null)
		{
			Debug.LogError("Thread not stopped");
			m_abortThread = true;
			return;
		}

		// Clears any stale request so the new worker does not stop on its first poll.
		m_abortThread = false;

		m_thread = new Thread(() =>
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();

			try
			{
				// Battle views are mocked only for the worker's lifetime and switched back in
				// finally, even after an exception.
				BattleViewContainer.Mock = true;
				ProccessBattles();
			}
			catch (AbortThreadException abortThreadException)
			{
				Debug.Log(abortThreadException.Message);
			}
			catch (System.Exception exception)
			{
				Debug.LogError(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
			}
			finally
			{
				stopwatch.Stop();
				Debug.Log("Elapsed time: " + stopwatch.Elapsed);

				// When the Milliseconds component of the elapsed time is under 200, sleeps for the
				// difference before resetting state; e.g. 150 gives a 50 ms sleep.
				if (stopwatch.Elapsed.Milliseconds < 200)
				{
					Thread.Sleep(200 - stopwatch.Elapsed.Milliseconds);
				}

				BattleViewContainer.Mock = false;

				m_thread = null;
				m_isRun = false;
			}
		});
		m_thread.Name = "Process Auto Battles";
		m_thread.Priority = System.Threading.ThreadPriority.Normal;
		m_thread.IsBackground = true;
		m_thread.Start();
		m_isRun = true;
	}

	/// <summary>
	/// Only requests the abort; the worker throws at its next poll and still writes any partial
	/// report. m_isRun clears at once, but m_thread stays set until the worker ends.
	/// </summary>
	void Stop()
	{
		if (!m_isRun)
		{
			return;
		}

		if (m_thread != null && m_thread.IsAlive)
		{
			m_abortThread = true;
		}

		m_progress = 0;
		m_isRun = false;
	}

	/// <summary>
	/// Plays each matchup m_repeatCount times, polling until IsDone, an abort, or more than 500 ms.
	/// A timed-out repeat is logged and kept but not counted as completed. Example: 4 matchups with
	/// 3 repeats give a total of 12, and after the second repeat of the second matchup m_progress
	/// is 5/12, about 0.42.
	/// </summary>
	void ProccessBattles()
	{
		int progressValue = 0;
		int progressMaxValue = m_battles.Count;
		int countOfAllCompletedBattles = 0;

		// Snapshots, so a change in the inspector mid-run does not change whether or which reports
		// are written.
		var mode = m_mode;
		var writeReport = m_writeReport;

		progressMaxValue = progressMaxValue * m_repeatCount;

		var stopwatch = new Stopwatch();
		var reportList = new List<AutoBattleResult>(m_battles.Count);

		try
		{
			for (int indexOfBattle = 0; indexOfBattle < m_battles.Count; indexOfBattle++)
			{
				var resultBattles = new AutoBattle[m_repeatCount];

				for (int indexOfRepeat = 0; indexOfRepeat < m_repeatCount; indexOfRepeat++)
				{
					progressValue++;

					stopwatch.Reset();
					stopwatch.Start();

					m_battles[indexOfBattle].Run();

					while (true)
					{
						if (m_battles[indexOfBattle].IsDone)
						{
							countOfAllCompletedBattles++;
							break;
						}

						if (m_abortThread)
						{
							m_abortThread = false;
							throw new AbortThreadException(string.Format("Abort: {0} / {1}", countOfAllCompletedBattles, progressMaxValue));
						}

						if (stopwatch.ElapsedMilliseconds > 500)
						{
							Debug.LogWarning(string.Format("{0}\n{1}\n{2}", "Battle Timeout",
								m_battles[indexOfBattle].GetHeroInfoAsString(UnitSide.Agressor),
								m_battles[indexOfBattle].GetHeroInfoAsString(UnitSide.Defender)
								));
							break;
						}

						m_battles[indexOfBattle].Update();
					}

					// The ended battle is kept for the report, and its slot gets MakeNew, so the
					// next repeat starts from a fresh battle.
					resultBattles[indexOfRepeat] = m_battles[indexOfBattle];
					m_battles[indexOfBattle] = m_battles[indexOfBattle].MakeNew();

					m_progress = Mathf.Clamp01(((float)progressValue) / progressMaxValue);
				}

				if (writeReport)
				{
					// One result per matchup, added only after all of its repeats ran.
					reportList.Add(new AutoBattleResult(resultBattles));
				}
			}
		}
		finally
		{
			// Runs on abort or exception too, so a partial report holds only fully played
			// matchups.
			if (writeReport)
			{
				AutoBattleReport.Write_OneBattleOneLine(m_mode.ToString(), reportList);
				if (mode == ModeType.PairVsPair)
				{
					AutoBattleReport.WritePairVsPair(m_mode + "_Frags", reportList);
				}
			}

			// The list is emptied in every case, so each Run must rebuild it through InitBattles.
			foreach (var item in m_battles)
			{
				item.Reset();
			}

			m_battles.Clear();
		}

		Debug.Log(string.Format("Done: {0} / {1}", countOfAllCompletedBattles, progressMaxValue));
	}

	#endregion

	/// <summary>
	/// Returns false with a warning if either hero's IsValid is false; nothing is added then.
	/// </summary>
	public bool AddBattle(HeroLogic agressorHero, HeroLogic defenderHero)
	{
		if (!agressorHero.IsValid)
		{
			Debug.LogWarning("Add Battle failed. Agressor Hero not valid");
			return false;
		}

		if (!defenderHero.IsValid)
		{
			Debug.LogWarning("Add Battle failed. Defender Hero not valid");
			return false;
		}

		m_battles.Add(new AutoBattle(agressorHero, defenderHero));
		return true;
	}

	public void ClearBattles()
	{
		m_battles.Clear();
	}
}

namespace Veltelix.AutoBattle
{
	/// <summary>
	/// Each static writer makes a private instance, opens one timestamped CSV, writes its rows and
	/// closes it.
	/// </summary>
	public class AutoBattleReport
	{
		const string path = "..\\balance_reports\\auto_battle\\";

		CsvWriter csvWriter;

		AutoBattleReport()
		{
		}

		/// <summary>
		/// Writes the agressor frag table and then the defender table into one file.
		/// </summary>
		public static void WritePairVsPair(string fileName, List<AutoBattleResult> results)
		{
			var report = new AutoBattleReport();
			report.OpenFile(fileName);

			// Agressor Table
			{
				var table = GetPairVsPairTable(results, true);
				WritePairVsPairTable(report, table);
			}

			// Defender Table
			{
				var table = GetPairVsPairTable(results, false);
				WritePairVsPairTable(report, table);
			}

			report.Close();
		}

		/// <summary>
		/// Swaps unit ids for Russian unit names: every int cell in the header row and the first
		/// cell of other rows. Frag counts stay numbers, and each table is followed by two
		/// separator rows.
		/// </summary>
		static void WritePairVsPairTable(AutoBattleReport report, List<List<object>> table)
		{
			// name conversion
			for (int i = 0; i < table.Count; i++)
			{
				if (i == 0)
				{
					for (int j = 0; j < table[i].Count; j++)
					{
						if (table[i][j].GetType() != typeof(int))
						{
							continue;
						}

						int unitId = (int)table[i][j];
						table[i][j] = TextStorage.Units[Language.Russian, unitId].Name;
					}
				}
				else if (table[i].Count != 0 && table[i][0] is int)
				{
					int unitId = (int)table[i][0];
					table[i][0] = TextStorage.Units[Language.Russian, unitId].Name;
				}
			}

			foreach (var arrayList in table)
			{
				report.csvWriter.WriteLine(arrayList);
			}

			report.WriteCsvLine();
			report.WriteCsvLine();
		}

		/// <summary>
		/// Builds one side's frag matrix. Row 0 holds the side label, then unit ids in order of
		/// first appearance, and each other row is keyed by a unit id in cell 0. The cell at [row
		/// of units[0], column of units[1]] sums frags, so every result needs at least two units.
		/// Example: units [5, 7] with 2 frags give header [label, 5, 7] and row [5, 0, 2].
		/// </summary>
		static List<List<object>> GetPairVsPairTable(List<AutoBattleResult> results, bool agressor)
		{
			var table = new List<List<object>>();

			var table0Row = new List<object>();
			table0Row.Add(agressor ? "AGRESSOR" : "DEFENDER");
			table.Add(table0Row);

			foreach (var autoBattleResult in results)
			{
				var units = agressor ? autoBattleResult.AgressorUntisIds : autoBattleResult.DefenderUnitsIds;

				// init column
				for (int i = 0; i < units.Count; i++)
				{
					if (!table0Row.Contains(units[i]))
					{
						table0Row.Add(units[i]);
					}
				}

				// init row
				for (int i = 0; i < units.Count; i++)
				{
					bool exist = false;
					for (int j = 0; j < table.Count; j++)
					{
						int index = table[j].IndexOf(units[i]);
						// Only a match at index 0 is a row key; the header row and frag values
						// equal to an id match later or not at all.
						if (index == 0)
						{
							exist = true;
							break;
						}
					}

					if (!exist)
					{
						table.Add(new List<object>());
						table[table.Count - 1].Add(units[i]);
					}
				}

				// add data
				int rowIndex = -1;
				int columnIndex = table0Row.IndexOf(units[1]);

				for (int j = 0; j < table.Count; j++)
				{
					int index = table[j].IndexOf(units[0]);
					if (index == 0)
					{
						rowIndex = j;
						break;
					}
				}

				// Rows are ragged; pad with zero frags so the target column exists before it is
				// read.
				while (table[rowIndex].Count <= columnIndex)
				{
					table[rowIndex].Add(0);
				}

				int value = (int)table[rowIndex][columnIndex];
				value += agressor ? autoBattleResult.AgressorFrags : autoBattleResult.DefenderFrags;
				table[rowIndex][columnIndex] = value;
			}

			return table;
		}

		/// <summary>
		/// One line per matchup holds the bracketed names, wins and losses. A final total compares
		/// completed with played battles, and draws show up only in that total.
		/// </summary>
		public static void Write_OneBattleOneLine(string name, List<AutoBattleResult> results)
		{
			var report = new AutoBattleReport();
			report.OpenFile(name);
			report.WriteCsvLine("Agressor", "Defender", "Win", "Lose");

			int countOfBattles = 0;
			int coutOfCompletedBattles = 0;

			foreach (var battle in results)
			{
				string agressorArmyInfo = string.Empty;
				string defenderArmyInfo = string.Empty;

				foreach (var unit in battle.AgressorUnits)
				{
					if (agressorArmyInfo != string.Empty)
					{
						agressorArmyInfo += " ";
					}
					agressorArmyInfo += string.Format("[{0}]", unit);
				}

				foreach (var unit in battle.DefenderUnits)
				{
					if (defenderArmyInfo != string.Empty)
					{
						defenderArmyInfo += " ";
					}
					defenderArmyInfo += string.Format("[{0}]", unit);
				}

				countOfBattles += battle.Count;
				// A repeat in which both sides still have living units is excluded from completed.
				coutOfCompletedBattles += battle.Count - battle.NotCompleted;

				report.WriteCsvLine(agressorArmyInfo, defenderArmyInfo, battle.Win, battle.Lose);
			}

			report.WriteCsvLine();
			report.WriteCsvLine(string.Format("Battles: {0} / {1}", coutOfCompletedBattles, countOfBattles));

			report.Close();
		}

		/// <summary>
		/// Closes any open writer, then names the file from the path, the zero-padded date and time
		/// parts of DateTime.Now, the given name and .csv.
		/// </summary>
		void OpenFile(string name)
		{
			if (csvWriter != null)
			{
				csvWriter.Close();
			}

			string fileName = string.Format("{0}[{1:0000}-{2:00}-{3:00}][{4:00}h{5:00}m{6:00}s] {7}" + ".csv", path,
				System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day,
				System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second, name);

			csvWriter = new CsvWriter(fileName);
			csvWriter.QuoteValues = false;
			csvWriter.Delimiter = CsvWriter.DelimiterType.Semicolon;
		}

		void WriteCsvLine(params object[] args)
		{
			csvWriter.WriteLine(args);
		}

		void Close()
		{
			if (csvWriter != null)
			{
				csvWriter.Close();
				csvWriter = null;
			}
		}
	}

	public class AutoBattleResult
	{
		int m_win;
		int m_lose;
		int m_draw;
		int m_notCompleted;
		int m_agressorFrags;
		int m_defenderFrags;

		List<string> m_agressorUnits = new List<string>(3);
		List<string> m_defenderUnits = new List<string>(3);
		List<int> m_agressorUnitsIds = new List<int>(3);
		List<int> m_defenderUnitsIds = new List<int>(3);

		/// <summary>
		/// A null or empty array leaves all counts at zero and the lineups empty. Lineups come from
		/// the first battle, with null slots skipped.
		/// </summary>
		public AutoBattleResult(Veltelix.BattleLogic.AutoBattle[] completedBattles)
		{
			if (completedBattles == null || completedBattles.Length == 0)
			{
				return;
			}

			var agressorUnits = completedBattles[0].Agressor.AllUnits;
			var defenderUnits = completedBattles[0].Defender.AllUnits;

			for (int i = 0; i < agressorUnits.Count; i++)
			{
				if (agressorUnits[i] != null)
				{
					m_agressorUnits.Add(agressorUnits[i].UnitData.Name);
					m_agressorUnitsIds.Add(agressorUnits[i].UnitData.Id);
				}
			}

			for (int i = 0; i < defenderUnits.Count; i++)
			{
				if (defenderUnits[i] != null)
				{
					m_defenderUnits.Add(defenderUnits[i].UnitData.Name);
					m_defenderUnitsIds.Add(defenderUnits[i].UnitData.Id);
				}
			}

			// statistic calc
			foreach (var completedBattle in completedBattles)
			{
				// The four checks are exclusive, so each battle lands in exactly one of
				// NotCompleted, Win, Lose or Draw, and Count equals the array length.
				if (completedBattle.Agressor.HasAliveUnits && completedBattle.Defender.HasAliveUnits)
				{
					m_notCompleted++;
				}

				if (completedBattle.Agressor.HasAliveUnits && !completedBattle.Defender.HasAliveUnits)
				{
					m_win++;
				}

				if (!completedBattle.Agressor.HasAliveUnits && completedBattle.Defender.HasAliveUnits)
				{
					m_lose++;
				}

				if (!completedBattle.Agressor.HasAliveUnits && !completedBattle.Defender.HasAliveUnits)
				{
					m_draw++;
				}

				// A dead defender unit is a frag for the agressor, and a dead agressor unit is one
				// for the defender.
				foreach (var item in completedBattle.Defender.AllUnits)
				{
					if (item != null && item.IsDead)
					{
						m_agressorFrags++;
					}
				}

				foreach (var item in completedBattle.Agressor.AllUnits)
				{
					if (item != null && item.IsDead)
					{
						m_defenderFrags++;
					}
				}
			}
		}

		public int Win { get { return m_win; } }

		public int Lose { get { return m_lose; } }

		public int Draw { get { return m_draw; } }

		public int NotCompleted { get { return m_notCompleted; } }

		public int Count { get { return Win + Lose + Draw + NotCompleted; } }

		public int AgressorFrags { get { return m_agressorFrags; } }

		public int DefenderFrags { get { return m_defenderFrags; } }

		public System.Collections.ObjectModel.ReadOnlyCollection<string> AgressorUnits
		{
			get { return m_agressorUnits.AsReadOnly(); }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<string> DefenderUnits
		{
			get { return m_defenderUnits.AsReadOnly(); }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<int> AgressorUntisIds
		{
			get { return m_agressorUnitsIds.AsReadOnly(); }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<int> DefenderUnitsIds
		{
			get { return m_defenderUnitsIds.AsReadOnly(); }
		}
	}
}
