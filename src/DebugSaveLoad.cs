/*
 * Shows a debug IMGUI window that treats each subfolder of Application.persistentDataPath as a
 * save slot. The text field and the folder list both set m_fileName, and the Save, Load and Delete
 * buttons act on that name. Save and Load are coroutines that first flush or reset DataSync and
 * wait for its locks, then copy the top-level files between persistentDataPath and the slot
 * folder. m_saving and m_loading keep Save and Load from overlapping, and m_error paints the name
 * red until it changes.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System;
using Testing;


public class DebugSaveLoad : MonoBehaviour 
{
	/// <summary>
	/// Passed to GUILayout.Window, and Unity needs it to differ from every other window id drawn at
	/// the same time.
	/// </summary>
	private const int WindowId = 412;

	public static bool GuiEnabled = true;
	public static bool Show = false;
	/// <summary>
	/// Covers the top 20 pixels at any practical width, so only the title strip drags the window.
	/// </summary>
	private static Rect DragWindowRect = new Rect(0, 0, 10000, 20);

	private bool m_error = false;
	private bool m_loading = false;
	private bool m_saving = false;
	
	private Rect m_windowRect = new Rect(200, 100, 300, 500);
	private string m_fileName = string.Empty;
	private Vector2 m_scrollPos = Vector2.zero;
	private int m_selected = -1;

	public void OnGUI()
	{
		if(Show == false) return;
		m_windowRect = GUILayout.Window(WindowId, m_windowRect, WindowFunc, "Save/Load");
	}
	
	/// <summary>
	/// Runs every frame and recomputes m_selected from the current name, so typing a slot name
	/// highlights its row and picking a row fills the field.
	/// </summary>
	private void WindowFunc(int id)
	{
        GUI.DragWindow(DragWindowRect);
        Color baseColor = GUI.contentColor;
        if (m_error)
            GUI.contentColor = Color.red;
		string newName = GUILayout.TextField(m_fileName);
		if(newName != m_fileName)
		{
			m_fileName = newName;
			m_error = false;
		}
        GUI.contentColor = baseColor;

        m_scrollPos = GUILayout.BeginScrollView(m_scrollPos);

        var dataFolders = Directory.GetDirectories(Application.persistentDataPath);
        m_selected = -1;
        for (int i = 0; i < dataFolders.Length; i++)
        {
            // Strips the root path and its separator: with root /data, the entry /data/slot1 loses
            // six characters and leaves slot1.
            dataFolders[i] = dataFolders[i].Remove(0, Application.persistentDataPath.Length + 1);
            if (dataFolders[i] == m_fileName)
                m_selected = i;
        }
        if (dataFolders.Length > 0)
        {
            // With m_selected at -1 no row is highlighted; a click returns the row index, and that
            // row's name becomes the file name.
            int selected = GUILayout.SelectionGrid(m_selected, dataFolders, 1);
            if (m_selected != selected)
            {
                m_selected = selected;
                m_fileName = dataFolders[selected];
                m_error = false;
            }
        }

        GUILayout.EndScrollView();

		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Save", GUILayout.Height(30f)))
		{
			StartCoroutine(Save(m_fileName));
		}
		
		if(GUILayout.Button("Load", GUILayout.Height(30f)))
		{
			StartCoroutine(Load(m_fileName));
		}
		
		if(GUILayout.Button("Delete", GUILayout.Height(30f)))
		{
			Delete(m_fileName);
		}
		GUILayout.EndHorizontal();

		if(GUILayout.Button("Close", GUILayout.Height(30f)))
		{
			Show = false;
		}
	}
	
	/// <summary>
	/// Sets m_error and stops when the name is empty or another save or load is running. DataSync
	/// is disabled while UserData is saved and committed, and each step waits until
	/// DataSync.IsAnyLock clears, so the files copied afterwards hold the flushed state.
	/// </summary>
	IEnumerator Save(string name)
	{
		//Check the corectness of the name
		if(string.IsNullOrEmpty(name) || m_saving || m_loading)
		{
			m_error = true;
			yield break;
		}

        DataSync.Enabled = false;
        m_saving = true;
		UserData.SaveAll();
		while(DataSync.IsAnyLock) yield return null;
		if(BotControl.BotEnabled)
			Debug.LogError("Eto ne ispolzuetsa!");

		DataSync.CommitAll();
		while(DataSync.IsAnyLock) yield return null;
        DataSync.Enabled = true;
        m_saving = false;
		
		//Open or create dir
		try
		{
			// An existing slot with the same name is deleted first, so saving overwrites the slot
			// rather than merging into it.
			string dataPath = Application.persistentDataPath + '/' + name;
			if(Directory.Exists(dataPath))
				Directory.Delete(dataPath, true);
			Directory.CreateDirectory(dataPath);
			
			//Copy files to target dir
			string[] currentData = Directory.GetFiles(Application.persistentDataPath);
			foreach(string data in currentData)
				File.Copy(data, data.Insert(Application.persistentDataPath.Length, Path.DirectorySeparatorChar + name));
		}
		catch(Exception ex)
		{
			Debug.LogError("DebugSaveLoad: " + ex.Message);
			m_error = true;
		}
	}
	
	IEnumerator Load(string name)
	{
		string dataPath;
		//Check the corectness of the name
		if(string.IsNullOrEmpty(name) || m_saving || m_loading)
		{
			m_error = true;
			yield break;
		}
		//Open dir
		dataPath = Application.persistentDataPath + Path.DirectorySeparatorChar + name;
		try
		{
			if(Directory.Exists(dataPath) == false)
			{
				m_error = true;
				yield break;
			}
		}
		catch(Exception ex)
		{
			Debug.LogError("DebugSaveLoad: " + ex.Message);
			m_error = true;
		}
        DataSync.Enabled = false;
        m_loading = true;

		while(DataSync.IsAnyLock) yield return null;
        Debug.Log("Reset All");
        DataSync.ResetAll(DataSync.ResetMode.Default);
		while(DataSync.IsAnyLock) yield return null;

		//Copy
		string[] currentData = Directory.GetFiles(dataPath);
		foreach(string data in currentData)
			File.Copy(data, data.Replace(Path.DirectorySeparatorChar + name, string.Empty), true);

        Debug.LogError("Update All (Eto ne ispolzuetsa!)");
		// UpdateAll and the location-finished callback run only after every file is in place.
		DataSync.UpdateAll();

        Debug.Log("On Location Finished");
        MetagameGui.onLocationFinished();
		DataSync.Enabled = true;
		m_loading = false; 
	}
	
	/// <summary>
	/// Removes the slot folder and everything in it; an empty name or a missing folder only sets
	/// m_error.
	/// </summary>
	void Delete(string name)
	{
		if(string.IsNullOrEmpty(name))
		{
			m_error = true;
			return;
		}
		
		try
		{
			string dataPath = Application.persistentDataPath + '/' + name;
			//Check current path
			if(Directory.Exists(dataPath) == false)
			{
				m_error = true;
				return;
			}
			//Delete
			Directory.Delete(dataPath, true);
		}
		catch(Exception ex)
		{
			Debug.LogError("DebugSaveLoad: " + ex.Message);
			m_error = true;
		}
	}
}
