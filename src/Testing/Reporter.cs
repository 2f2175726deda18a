/*
 * Reports this process's status to a monitoring server over TCP. Init finds the ErrorReporter and
 * sets needReport. StartReporter then runs ReporterLoop on its own thread, sending the status with
 * the profiler summary that ProfilerCoroutine refreshes, and answering "logs" or "gui" requests.
 * StartReportException runs one final report on another thread. That report clears needReport,
 * which ends both loops, sends an exit or crash marker, and then terminates the process.
 */
using System;
using System.Threading;
using UnityEngine;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;

namespace Testing
{
	class Reporter
	{
		#region Static methods

		private static string _reportadress = string.Empty;

		public static string ReportAdress
		{
			get { return _reportadress; }
			set
			{
				// Accepts "host" or "host:port". For example, "host:14000" sets the address to
				// "host" and the port to 14000. A value with two or more colons clears the
				// address. A non-numeric port is swallowed, and the previous port stays.
				if (value.Contains(":"))
				{
					var parsed = value.Split(':');
					if (parsed.Length != 2)
					{
						_reportadress = string.Empty;
						return;
					}

					_reportadress = parsed[0];

					try
					{
						_port = Convert.ToInt32(parsed[1]);
					}
					catch
					{
					}
				}
				else
					_reportadress = value;
			}
		}

		/// <summary>
		/// Used whenever ReportAdress has supplied no valid port.
		/// </summary>
		private static int _port = 13370;
		private static ErrorReporter errorReporter;

		#endregion

		#region Member variables

		private const string SERVER_COMMAND_GUI = "gui";
		private const string SERVER_COMMAND_LOG = "logs";
		private const string SERVER_COMMAND_NOTHING = "at ease";
		private const string CRASH_STATE = "WASTED";
		private const string EXIT_STATE = "EXITED";
		/// <summary>
		/// Pause between status reports and between profiler samples.
		/// </summary>
		private const int REPORT_CD = 10; //seconds
		/// <summary>
		/// Failed final-report attempts allowed before the process exits with -1.
		/// </summary>
		private const int NUM_REPORT_TRIES = 10;

		/// <summary>
		/// Written by ProfilerCoroutine and appended to every status message by ReporterLoop.
		/// </summary>
		private static string ProfilerMsg = string.Empty;

		private static Thread m_threadForReporter = null;
		private static Thread m_threadForErrReporter = null;
		/// <summary>
		/// Set by Init and cleared by the first final report. Both loops check it only at the top
		/// of each pass.
		/// </summary>
		private static bool needReport = false;

		#endregion

		#region Member methods

		/// <summary>
		/// Must run before StartReporter and StartReportException; otherwise ReporterLoop ends at
		/// once and the final report returns without sending.
		/// </summary>
		public static void Init()
		{
			errorReporter = (ErrorReporter)UnityEngine.Object.FindObjectOfType(typeof(ErrorReporter));
			needReport = true;
		}

		public static void StartReportException()
		{
			m_threadForErrReporter = new Thread(ReportExitOrException);
			m_threadForErrReporter.Start();
		}

		public static IEnumerator ProfilerCoroutine()
		{
			while (needReport)
			{
				ProfilerMsg = string.Format(" Heap: {0}, MonoUsed: {1}, MonoHeap: {2} ", UnityEngine.Profiler.usedHeapSize, UnityEngine.Profiler.GetMonoUsedSize(),
				UnityEngine.Profiler.GetMonoHeapSize());
				yield return new WaitForSeconds(REPORT_CD);
			}

			// Cleared once reporting stops, so a later status message carries no stale numbers.
			ProfilerMsg = string.Empty;
			yield break;
		}

		private static void ReportExitOrException()
		{
			// Only the first call reports. Clearing the flag also stops ReporterLoop and
			// ProfilerCoroutine after their current pass.
			if (!needReport)
				return;
			needReport = false;
			bool isReporting = true;
			int numtryrep = NUM_REPORT_TRIES;
			while (isReporting)
			{
				try
				{
					// connect to the client server
					TcpClient client = new TcpClient(ReportAdress, _port);
					// Message shape is "MACHINE;1234;EXITED" or "MACHINE;1234;WASTED".
					String responseData = System.Environment.MachineName.ToUpper() + ";" + System.Diagnostics.Process.GetCurrentProcess().Id + ";";
					if (BotControl.BotState == BotState.Exitting)
						responseData += EXIT_STATE;
					else
					{
						responseData += CRASH_STATE;
					}

					Byte[] sendData = System.Text.Encoding.ASCII.GetBytes(responseData);
					// get a stream object for reading and writing
					NetworkStream stream = client.GetStream();
					stream.Write(sendData, 0, sendData.Length);


					String glob_resp = "";

					// The reply is read into the send buffer, so it can be no longer than the
					// message just sent.
					Int32 bytes = stream.Read(sendData, 0, sendData.Length);
					glob_resp = System.Text.Encoding.ASCII.GetString(sendData, 0, bytes);

					// Only an exact "logs" reply sends more data; any other reply closes the
					// connection.
					switch (glob_resp)
					{
						case SERVER_COMMAND_LOG:
							Byte[] buf = System.Text.Encoding.UTF8.GetBytes(errorReporter.debugText.ToString());
							stream.Write(buf, 0, buf.Length);
							break;

						case SERVER_COMMAND_NOTHING:
							// just do nothing
							break;
					}
					stream.Close();
					// Shutdown and end connection
					client.Close();
					isReporting = false;
					// Ends the process with code 0 once the report has been delivered.
					System.Environment.Exit(0);

				}
				catch (ArgumentNullException e)
				{
					UnityEngine.Debug.Log("ArgumentNullException: " + e.Message);
				}
				catch (SocketException e)
				{
					UnityEngine.Debug.Log("SocketException: " + e.Message);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.Log("SocketException: " + e.Message);
				}
				// Attempts follow each other with no pause. After 10 failures the process exits
				// with code -1.
				numtryrep--;
				if (numtryrep <= 0)
				{
					System.Environment.Exit(-1);
				}
			}
		}

		public static void StartReporter()
		{
			m_threadForReporter = new Thread(ReporterLoop);
			m_threadForReporter.Start();
		}

		private static void ReporterLoop()
		{
			while (needReport)
			{
				TcpClient client = null;
				NetworkStream stream = null;
				try
				{
					// connect to the client server
					client = new TcpClient(ReportAdress, _port);
					// For example, "MACHINE;1234;Unregistered", followed by the battle stat when
					// in Battle, then the profiler text.
					String responseData = System.Environment.MachineName.ToUpper() + ";" +
					System.Diagnostics.Process.GetCurrentProcess().Id + ";" +
					BotControl.BotState.ToString();
					if (BotControl.BotState == BotState.Battle)
						responseData += BotControl.BattleStat;

					responseData += ProfilerMsg;

					Byte[] sendData = System.Text.Encoding.ASCII.GetBytes(responseData);
					// get a stream object for reading and writing
					stream = client.GetStream();
					stream.Write(sendData, 0, sendData.Length);


					String glob_resp = "";

					Int32 bytes = stream.Read(sendData, 0, sendData.Length);
					glob_resp = System.Text.Encoding.ASCII.GetString(sendData, 0, bytes);

					switch (glob_resp)
					{
						case SERVER_COMMAND_LOG:
							Byte[] buf = System.Text.Encoding.UTF8.GetBytes(errorReporter.debugText.ToString());
							stream.Write(buf, 0, buf.Length);
							break;
						// Sends every active window's ToString. Message and dialog boxes also send
						// their label text. Each entry ends with a dashed separator line.
						case SERVER_COMMAND_GUI: //gui display
							StringBuilder sb = new StringBuilder();
							foreach (var win in EoUIRoot._activeWindows)
							{
								sb.AppendLine(win.ToString());
								if (win is UIMessageBox)
								{
									sb.AppendLine((win as UIMessageBox).GetLabelText());
								}
								else if (win is UIDialogBox)
								{
									sb.AppendLine((win as UIDialogBox).GetLabelText());
								}
								sb.AppendLine("-------------------------------------------------------");
							}
							Byte[] buff = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
							stream.Write(buff, 0, buff.Length);
							break;

						case SERVER_COMMAND_NOTHING:
							// just do nothing
							break;
					}
					stream.Close();
				}
				catch (ArgumentNullException e)
				{
					UnityEngine.Debug.Log("ArgumentNullException: " + e.Message);
				}
				catch (SocketException e)
				{
					UnityEngine.Debug.Log("SocketException: " + e.Message);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.Log("SocketException: " + e.Message);
				}
				finally
				{
					if (stream != null)
						stream.Close();
					// Shutdown and end connection
					if (client != null)
						client.Close();
				}
				// REPORT_CD * 1000 = 10000 ms between reports. A cleared needReport takes effect
				// only after this sleep.
				Thread.Sleep(REPORT_CD * 1000);
			}
		}

		#endregion
	}
}
