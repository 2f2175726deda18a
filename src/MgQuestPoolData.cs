/*
 * Two parameter blocks. The quest pool keeps quest ids and prunes any that the QuestData storage
 * lacks. The mission extension holds a limit and a price table and has no checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;


[Serializable]
public class MgQuestPoolParam : GameParamBase
{
    [SerializeField] private List<int> _questIds = new List<int>();

    /// <summary>
    /// AsReadOnly builds a new wrapper on each call. The wrapper sees later changes to the list but
    /// cannot change it.
    /// </summary>
    public ReadOnlyCollection<int> questIds { get { return _questIds.AsReadOnly(); } }

    public override void tryValidate()
    {
		// Ids missing from the storage are removed and each adds to errorCount. A null list
		// becomes empty.
		validate(ref _questIds, StorageBase<QuestData>.Instance);
    }
}

[Serializable]
public class MgMissionExtension : GameParamBase
{
	[SerializeField] int _maxTimes = 5;
	[SerializeField] Common.LinearTableFunction _seqToPrice = new Common.LinearTableFunction("Seq", "Price coeff.");

	public int maxTimes{ get{ return _maxTimes; } }
	public Common.LinearTableFunction seqToPrice{ get{ return _seqToPrice; } }

	public override void tryValidate(){}
}
