/*
 * Measures wall-clock time spent inside a using-block, taking Time.realtimeSinceStartup when
 * constructed and again in Dispose. In the default mode each Dispose logs its own elapsed time
 * under a section name. If no name was given, the name of the calling method is taken from the
 * stack trace. In per-frame slice mode, time and call counts pile up in static fields shared by
 * all instances. They are logged and reset when the first slice instance of a new frame is
 * disposed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;




namespace DebugUtils
{
	internal class ScopedProfiler : IDisposable
	{
		private static bool PROFILER_ENABLED;


		private float startTime;
		/// <summary>
		/// -1 means no frame has been seen yet, so the very first slice instance registers its
		/// frame but does not dump.
		/// </summary>
		private static int prevRegisteredFrame = -1;
		
		private bool _usePerFrameSlices = false;
		private static float accumFrameTime;
		private static int accumCallCount ;
		private string _sectionName;
		
		
		/// <summary>
		/// Plain modes always log on Dispose; only slice mode can clear this.
		/// </summary>
		private bool needToDump = true;
		
		
		public ScopedProfiler(string sectionName)
		{
			_sectionName = sectionName;
			StartProfile();
			needToDump = true;
		}

		public ScopedProfiler()
		{			
			StartProfile();
			needToDump = true;
		}
		
		
		
		public ScopedProfiler(bool usePerFrameSlices)
		{
			if (!PROFILER_ENABLED)
			{
				return;
			}
			
		
			StartProfile();

			
			if (usePerFrameSlices)
			{
				_usePerFrameSlices = true;
				
				// Only the first slice instance created in a new frame dumps, and only if an
				// earlier frame was recorded. That dump covers everything accumulated since the
				// last one, including this instance's own time.
				needToDump = false;
			
				if (prevRegisteredFrame != Time.frameCount)
				{			
					if (prevRegisteredFrame != -1)
					{
						needToDump = true;
					
					}
					
					prevRegisteredFrame = Time.frameCount;
				}
			}
		}
		
		
		private void StartProfile()
		{
			if (!PROFILER_ENABLED)
			{
				return;
			}
			
			startTime = Time.realtimeSinceStartup;
		}
	
		public void Dispose()
		{
			if (!PROFILER_ENABLED)
			{
				return;
			}
			
			// Every instance adds to the shared totals, including plain-mode ones, so their time
			// also appears in the next per-frame dump.
			float deltaTime = Time.realtimeSinceStartup - startTime;
			accumFrameTime += deltaTime;
			
			accumCallCount++;
			
			if (needToDump)
			{
				if (_usePerFrameSlices)
				{
					Debug.LogWarning("==PROFILER===ScopedProfileTime: " + accumFrameTime);
					Debug.LogWarning("==PROFILER===ScopedProfileCalls: " + accumCallCount);
					
					
					accumFrameTime = 0;
					accumCallCount = 0;
				}
				else
				{
					if (_sectionName == null)
					{
						var stackTrace = new StackTrace();
						// Frame 1 is the method that called Dispose, which is the method that owns
						// the using-block; the name is cached for later disposals of the same
						// instance.
						var frame      = stackTrace.GetFrame(1);
						MethodBase          methodBase = frame.GetMethod();
						_sectionName = methodBase.ToString();
					}
				
					Debug.LogWarning("==PROFILER===" + _sectionName + " scopedProfileTime: " + deltaTime);
				
				}		
			}

		}
		
		
	}
}
