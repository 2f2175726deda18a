/*
 * Holds a static random number generator and a list of the same 33 bot names as BotControl, both
 * set up once when the type is first used. The class exposes no members of its own.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Testing
{
	public class BotControlEx
	{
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
	}
}
