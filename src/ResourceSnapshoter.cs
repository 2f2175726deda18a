/*
 * Records snapshots of the loaded Unity objects of six tracked types into a ring of 128 slots.
 * Each slot maps a type to a list of entries holding the object's name, owner hierarchy path,
 * runtime memory size and instance id. MakeSnapshotForType fills the current slot and can write a
 * per-type report sorted by memory size. It then advances the slot index and the snapshot counter.
 * DumpSnapshotTypedDifference compares the most recent slot with slot 0 and writes one file per
 * type listing objects whose instance ids are missing from slot 0. Files go under
 * persistentDataPath on Android and iOS, and under a relative directory elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ResourceSnapshoter
{
    /// <summary>
    /// Must stay a power of two, because slot indices wrap with a bitwise AND against
    /// MAX_SNAPSHOTS-1.
    /// </summary>
    private const int MAX_SNAPSHOTS = 128;

    /// <summary>
    /// Контейер одного снапшота
    /// </summary>
    private class SnapshotContainer
    {
        // type = TrackedValue
        public Dictionary<Type, List<TrackedValue>> smartStorage = new Dictionary<Type, List<TrackedValue>>();
    }

    /// <summary>
    /// Отслеживаемое значение
    /// </summary>
    private class TrackedValue
    {
        public string name;
        public string ownerName;
        public int consumedMemory;
        /// <summary>
        /// The diff matches objects across snapshots by this id alone.
        /// </summary>
        public int instanceId;
    }

    const string SNAPSHOTS_DIR = "ResourceSnapshots";
  
	const string DIFF_FILENAME_FMT = "diff_objects_{0}_{1}.txt";
	/// <summary>
	/// {0} is the running snapshot counter; no extension is added.
	/// </summary>
	const string DUMP_FILENAME_FMT = "resource_dump_{0}";


   

	static Type TRACKED_TYPE = typeof(Mesh);
		
    static Type[] trackedTypes = new Type[]{typeof(Texture2D), typeof(AudioClip), typeof(Mesh), typeof(Material), typeof(ParticleSystem),  typeof(AnimationClip)};
    
    

    static List<UnityEngine.Object>[] snapShots = new List<UnityEngine.Object>[MAX_SNAPSHOTS];
    /// <summary>
    /// Slots are created lazily on first use and reused after the ring wraps.
    /// </summary>
    static SnapshotContainer[] typedSnapshots = new SnapshotContainer[MAX_SNAPSHOTS];

	
	static int _curSnapShot = 0;
	/// <summary>
	/// _curSnapShot is the slot written next; _counter keeps growing past the ring size and is used
	/// in file names so wrapped slots do not reuse names.
	/// </summary>
	static int _counter = 0;
	
	
	public static void MakeSnapshotForType(bool dumpToDisk = true)
    {
        float snapShotBeginTime = Time.realtimeSinceStartup;
		

		
		
		 for (int i = 0; i < trackedTypes.Length; ++i)
         {
         	Type typeToTrack = trackedTypes[i];		
         	
         	UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(typeToTrack);
			
		
			
			if (typedSnapshots[_curSnapShot] == null)
			{
				typedSnapshots[_curSnapShot] = new SnapshotContainer();	
			}
			
			if (typedSnapshots[_curSnapShot].smartStorage.ContainsKey(typeToTrack) == false)
			{
				// A reused slot is cleared here so entries from the snapshot 128 calls earlier are
				// not mixed in.
				typedSnapshots[_curSnapShot].smartStorage[typeToTrack] = new List<TrackedValue>();
			}
			else
			{
				typedSnapshots[_curSnapShot].smartStorage[typeToTrack].Clear();
			}
			
			
			if (objs.Length > 0)
			{
				foreach(var mesh in objs)
				{
					TrackedValue trackVal = new TrackedValue();					
		            trackVal.name = mesh.name;
					
		            // GetRuntimeMemorySize returns a long, which is cast to int here.
		            trackVal.consumedMemory = (int)Profiler.GetRuntimeMemorySize(mesh);
		            trackVal.instanceId = mesh.GetInstanceID();
		            // Of the tracked types only ParticleSystem is a Component; the asset types get
		            // an empty owner.
		            if (mesh is Component)
		            {
						//If object has owner, create hierarchy string until we reach root.
		                GameObject owner = ((Component)mesh).gameObject;

		                while (owner != null)
		                {
		                    // The path is built from the object upward, so it reads leaf first: a
		                    // Fx object under Root gives "/Fx/Root".
		                    trackVal.ownerName += "/" + owner.name;

		                    var ownerParent = owner.transform.parent;
		                    if (ownerParent == null)
		                    {
		                        break;
		                    }
		                    owner = ownerParent.gameObject;
		                }
		            }
		            else
		            {
		                trackVal.ownerName = string.Empty;
		            }
									
		            typedSnapshots[_curSnapShot].smartStorage[typeToTrack].Add(trackVal);
				}
			 }
			
			
			
			    // Measured from the start of the whole snapshot, so each logged duration includes
			    // the types processed before it.
			    float interval = Time.realtimeSinceStartup - snapShotBeginTime;
            
				Debug.Log("Snapshot duration( seconds ) : " + interval + ", numObjects " + typedSnapshots[_curSnapShot].smartStorage[typeToTrack].Count);
			
			}
			
			if (dumpToDisk)
			{

				// сгруппировать по типу		
				string text = string.Empty;
				
				for (int i = 0; i < trackedTypes.Length; ++i)
				{
					Type typeToTrack = trackedTypes[i];	
					
					int memUsed = 0;
					TrackedValue[] objs = typedSnapshots[_curSnapShot].smartStorage[typeToTrack].ToArray();
					// forSort is the same array as objs, so the sort reorders objs in place. It
					// sorts in descending order of memory: for a=100 and b=300 the comparer
					// returns 200, which puts b first.
					TrackedValue[] forSort = objs;
					
					Array.Sort(forSort, ( TrackedValue a, TrackedValue b) => { return b.consumedMemory - a.consumedMemory; } );
										
					for(int j=0;j<objs.Length;++j)
					{
						var trackVal = objs[j];
						
						text += trackVal.consumedMemory + "," + trackVal.name + "," + trackVal.ownerName + "\r\n";
						memUsed += trackVal.consumedMemory;	
					}
					text += string.Format("Memused for type {0}, bytes : {1}\r\n", typeToTrack, memUsed);
					text += "==============================================================================\r\n";
				}
				
				
                string logFilename = String.Format(DUMP_FILENAME_FMT, _counter);
                
                
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
				{
					string path = Application.persistentDataPath + '/' + SNAPSHOTS_DIR;
                    if (!Directory.Exists(path))
                    {                    
                        Directory.CreateDirectory(path);
                    }
					logFilename = path + '/' + logFilename;
				}
				else
				{
					// CreateDirectory does nothing if the directory exists; the path is relative
					// to the process working directory.
					Directory.CreateDirectory(SNAPSHOTS_DIR);
					logFilename = SNAPSHOTS_DIR + '/' + logFilename;
				}
				
				Debug.Log("filename : " + logFilename);
				
                File.WriteAllText(logFilename, text);
			}
			
			
	
		// Runs after the dump, so the report above is written from the slot that was just filled.
		IncrementCounters();
	}
	
	
	static void IncrementCounters()
	{
		// With 128 slots, slot 127 goes to (128 & 127) = 0.
		_curSnapShot = (_curSnapShot+1)&(MAX_SNAPSHOTS-1);
		
		_counter++;		
	}
	
	
	public static void DumpSnapshotTypedDifference(int diff = 1)
	{
		for (int i = 0; i < trackedTypes.Length; ++i)
         {
         	Type typeToTrack = trackedTypes[i];		
         
		
			// The latest snapshot sits one slot before _curSnapShot; when that is 0 after a wrap,
			// -1 + 128 gives slot 127.
			int indexBeginning = _curSnapShot - 1;

			if (indexBeginning <0)
				indexBeginning = indexBeginning + MAX_SNAPSHOTS; //take from the bottom
			
			indexBeginning = (indexBeginning)&(MAX_SNAPSHOTS-1);
			
			
			// The baseline is slot 0, which holds the first snapshot until the ring wraps and
			// overwrites it.
			int indexEnding = 0;
			// Before any snapshot, slot 127 is empty and this returns. After exactly one snapshot,
			// both indices are 0, so the diff comes out empty.
			if (typedSnapshots[indexBeginning] == null || typedSnapshots[indexEnding] == null)
			{
				Debug.Log("At least 2 snapshot required...continue to play");
				return;
			}

			
			
            List<TrackedValue> snapShotObjs1 = typedSnapshots[indexBeginning].smartStorage[typeToTrack];                        

			
            List<TrackedValue> snapShotObjs2 = typedSnapshots[indexEnding].smartStorage[typeToTrack];                        

			
            // This return ends the loop over types as well, so later types get no file either.
            if (snapShotObjs2 == null || snapShotObjs2.Count == 0)
            {
              
                Debug.Log("At least 2 snapshot required...continue to play");
				return;
            }
	
			
            // Keeps entries of the latest snapshot whose ids are absent from the baseline. The
            // baseline ids are scanned again for every entry.
            var diff1 = snapShotObjs1.Where(s1 => snapShotObjs2.Select(s2 => s2.instanceId).Contains(s1.instanceId) == false);


            // Ascending by memory, the opposite order from the snapshot dump.
            IOrderedEnumerable<TrackedValue> ordered = diff1.OrderBy( a => a.consumedMemory);
            

			
            String text = String.Empty;
            int numLeaks = 0;
				int memLeak = 0;
			
				foreach(var obj in ordered)
				{
                    text += obj.name + "," + obj.consumedMemory + "," + obj.ownerName + "\r\n";
					memLeak += obj.consumedMemory;
				}
				
				
			string detailedText = string.Format("Memleaks for type {0}, mem leaked : {1}\r\n", typeToTrack, memLeak);
			
			
			// The header goes at the front only after the total is known from the loop.
			text = text.Insert(0 , detailedText);
			
			
			// _counter changes only when a snapshot is taken, so repeated diffs between snapshots
			// overwrite the same file for each type.
			string logFilename = String.Format(DIFF_FILENAME_FMT, typeToTrack.Name, _counter);
           
			
			
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				string path = Application.persistentDataPath + '/' + SNAPSHOTS_DIR;
                if (!Directory.Exists(path))
                {                    
                    Directory.CreateDirectory(path);
                }
				logFilename = path + '/' + logFilename;
			}
			else
			{
				Directory.CreateDirectory(SNAPSHOTS_DIR);
				logFilename = SNAPSHOTS_DIR + '/' + logFilename;
			}
			Debug.Log("filename : " + logFilename);
            File.WriteAllText(logFilename, text);
		} //for
	}
}
