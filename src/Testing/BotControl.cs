/*
 * Static bot status read by Reporter. Every property returns a fixed value and every lifecycle
 * hook is empty, so the bot counts as disabled, Unregistered, chat-off, with an empty battle stat
 * and "n/a" names. Only GenerateDisplayName varies.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace Testing {
	public class BotControl {
		public const int TIME_SCALE = 10;

		#region Bot names

		private static System.Security.Cryptography.RNGCryptoServiceProvider rngCsp = new System.Security.Cryptography.RNGCryptoServiceProvider();
		private static readonly List<string> bot_names = new List<string>()
		{
			"WALL-E", "R2D2", "C3PO", "Bender", "GLaDOS", "Helios", "Icarus", "Daedalus", "JC Denton",
			"Anna Navarre", "Cyrax",
			"Sektor", "Hermann", "GERTY", "Mega Man", "Awesom-O", "HK-47", "Bishop", "Clank", "Johnny 5",
			"Marvin", "Optimus", "Roomba", "Terminator", "Wheatley", "T1000", "Sovereign", "EDI", "SHODAN", "Metal Gear",
			"Shagohod", "T800", "Siri"
		};

		#endregion

		public static readonly string PersistentDataPath = string.Empty;

		public static bool BotEnabled { get { return false; } }

		/// <summary>
		/// Because this is always Unregistered, Reporter's final report takes the CRASH_STATE
		/// branch and ReporterLoop never appends BattleStat.
		/// </summary>
		public static BotState BotState { get { return BotState.Unregistered; } }

		public static bool ChatDisabled { get { return true; } }

		public static string BattleStat { get { return string.Empty; } }

		public static string BotName { get { return "n/a"; } }

		public static string BotDisplayName { get { return "n/a"; } }

		public static string GenerateDisplayName
		{
			get
			{
				var bytes = new byte[1];
				rngCsp.GetBytes(bytes);
				// One random byte (0 to 255) taken modulo the 33 names gives the index; for
				// example, byte 40 gives 40 % 33 = 7, the eighth name.
				return bot_names[bytes[0] % bot_names.Count];
			}
		}

		public static bool customServerAddress { get { return false; } }

		public static bool customTimeScale
		{
			get
			{
				return false;
			}
		}

		public static void OnRegistration()
		{
		}

		public static void OnAuth()
		{
		}

		public static void OnNullLocation()
		{
		}

		public static void OnLocationLoad()
		{
		}
	}
}
