/*
 * Describes one dialog stored in StorageBase<DialogData>. Layout settings are kept here, and the
 * texts are fetched from TextStorage.Dialogs by the same id. DialogDataEntry holds an icon and the
 * right and top placement flags for one entry of the data list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TableSerializer;
using Veltelix.Common;
using UnityEngine;

[Serializable]
public class DialogData : IStorageData
{
	public DialogData() { }


	public static DialogData Get(int id)
	{
		return StorageBase<DialogData>.Instance.Get(id);
	}

	public static bool Exist(int id)
	{
		return StorageBase<DialogData>.Instance.Contains(id);
	}

	public int Id { get { return m_id; } }
    /// <summary>
    /// Name, CharNames and Texts index TextStorage.Dialogs by m_id on every read, so they rely on
    /// that text table containing this id.
    /// </summary>
    public string Name { get { return TextStorage.Dialogs[m_id].Name; } }
    public bool Blackout { get { return m_blackout; } }
    public bool ShowTapToContinueLabel { get { return m_showTapToContinueLabel; } }
    public ReadOnlyCollection<string> CharNames { get { return TextStorage.Dialogs[m_id].CharNames; } }
    public ReadOnlyCollection<string> Texts { get { return TextStorage.Dialogs[m_id].Texts; } }
    /// <summary>
    /// AsReadOnly wraps the live lists without copying, so later changes to them show through.
    /// </summary>
    public ReadOnlyCollection<bool> LeftRightPositions { get { return m_lrPositions.AsReadOnly(); } }
    public ReadOnlyCollection<DialogDataEntry> Data { get { return m_data.AsReadOnly(); } }


	[SerializeField]
	private int m_id = -1;

	/// <summary>
	/// Blackout and the tap-to-continue label are both on by default.
	/// </summary>
	[SerializeField]
	private bool m_blackout = true;

	[SerializeField]
	private bool m_showTapToContinueLabel = true;

	// Character on left side - false; Character on right side - true
	[SerializeField]
    private List<bool> m_lrPositions = new List<bool>();

	[SerializeField]
    private List<DialogDataEntry> m_data = new List<DialogDataEntry>();
}

[Serializable]
public class DialogDataEntry
{
	/// <summary>
	/// No parameterless constructor is declared, so code must supply all three values.
	/// </summary>
	public DialogDataEntry(string icon, bool isRightPosition, bool isTopPosition)
	{
		m_icon = icon;
		m_isRightPosition = isRightPosition;
		m_isTopPosition = isTopPosition;	
	}

	public string Icon { get { return m_icon; } set { m_icon = value; } }
	public bool IsRightPosition { get { return m_isRightPosition; } set { m_isRightPosition = value; } }
	public bool IsTopPosition { get { return m_isTopPosition; } set { m_isTopPosition = value;} }

	[SerializeField]
	private string m_icon;
	[SerializeField]
	private bool m_isRightPosition;
	[SerializeField]
	private bool m_isTopPosition;
}
