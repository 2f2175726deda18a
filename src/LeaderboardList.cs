/*
 * Shows a leaderboard as a scrolling list that loads records in chunks through the
 * requestLeaderboard delegate. requestFirstRecordsFromServer fetches the first chunk from position
 * 0. Once that context is Complete, onActiveNodesChanged asks for earlier or later chunks when the
 * visible nodes come near either end. Each of the three RequestContext objects allows one request
 * at a time, and while it is Pending a placeholder entry sits at its end of dataList. Every reply
 * goes through _onRequestCompleted, which strips Spinner entries from both ends, merges the
 * records in position order and rechecks whether another chunk is needed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using SharedTypes;
using System.Linq;
using Object = UnityEngine.Object;

public class LeaderboardList : ScrollableList<LeaderboardListRecord, LeaderboardListNode>
{
	public enum RequestStatus
	{
		Idle,
		Pending,
		HandlingData,
		Complete,
		NoData,
		Error,
	}

	/// <summary>
	/// Request state for one direction; data holds the last reply's records and is set to null on
	/// NoData or Error.
	/// </summary>
	public class RequestContext
	{
		public RequestStatus status;
		public List<LeaderboardRecord> data = new List<LeaderboardRecord>();
	}	
	
	[SerializeField] private UILabel _seasonEndedMessageLabel;

	public requestLeaderboardType requestLeaderboard;
	public int cycleEndTimeStamp;
	
	/// <summary>
	/// Replacing these instances in clearContexts is what makes callbacks from older requests get
	/// ignored, since those callbacks still hold the old objects.
	/// </summary>
	private RequestContext _firstRequestContext = new RequestContext();
	private RequestContext _topRequestContext = new RequestContext();
	private RequestContext _bottomRequestContext = new RequestContext();
	
	public static int FIRST_CHUNK_SIZE = 50;
	public static int CHUNK_SIZE = 50;

	/// <summary>
	/// Returns false without sending when the context is busy. A window ending at or before
	/// position 0 finishes synchronously as NoData: first position 0 gives skip -50, count 50, sum
	/// 0. Nothing here sets a NoData context back to Idle, so that direction stops loading.
	/// </summary>
	private bool _requestRecordsFromServer(RequestContext context, int skip, int count)
	{
		if (context.status != RequestStatus.Idle) {
			return false;
		}
		if (skip + count <= 0) {
			context.status = RequestStatus.NoData;
			_onRequestCompleted(context);
			return true;
		}
		// Set before the call so that a callback running synchronously leaves its own final status
		// in place.
		context.status = RequestStatus.Pending;
		requestLeaderboard(skip, count, (data, code) => {
			switch (code) {
			case SharedConsts.ServerResponseCodes.OK:
				context.status = RequestStatus.HandlingData;
				context.data = data;
				break;
			case SharedConsts.ServerResponseCodes.NoData:
				context.status = RequestStatus.NoData;
				context.data = null;
				break;
			default:
				context.status = RequestStatus.Error;
				context.data = null;
				break;
			}
			_onRequestCompleted(context);
		});
		return true;
	}
	
	private void _requestTopRecordsFromServer() 
	{
		if (_firstRequestContext.status != RequestStatus.Complete)
			return;
		if (dataList.isEmpty)
			return;
		if (_topRequestContext.status != RequestStatus.Idle)
			return;
		var firstPosition = dataList.first.Value.record.position;
		_requestRecordsFromServer(_topRequestContext, firstPosition - CHUNK_SIZE, CHUNK_SIZE);
		// The placeholder is added only if the request is still outstanding, so none is shown for
		// a request that already finished synchronously or as NoData.
		if (_topRequestContext.status == RequestStatus.Pending) {
			dataList.addFirst(new LeaderboardListRecord(firstPosition - 1));
			updateList();
		}
	}

	private void _requestBottomRecordsFromServer()
	{
		if (_firstRequestContext.status != RequestStatus.Complete)
			return;
		if (dataList.isEmpty)
			return;
		if (_bottomRequestContext.status != RequestStatus.Idle)
			return;
		var lastPosition = dataList.last.Value.record.position;
		_requestRecordsFromServer(_bottomRequestContext, lastPosition + 1, CHUNK_SIZE);
		if (_bottomRequestContext.status == RequestStatus.Pending) {
			dataList.addLast(new LeaderboardListRecord(lastPosition + 1));
			updateList();
		}
	}

	public void requestFirstRecordsFromServer()
	{
		if (_firstRequestContext.status != RequestStatus.Idle)
			return;
		_seasonEndedMessageLabel.gameObject.SetActive(false);
		_requestRecordsFromServer(_firstRequestContext, 0, FIRST_CHUNK_SIZE);
		if (_firstRequestContext.status == RequestStatus.Pending) {
			dataList.addLast(new LeaderboardListRecord(0));
			updateList();
		}
	}
	
	private void _onRequestCompleted(RequestContext context)
	{
		// Drops replies for contexts that clearContexts has replaced.
		if (context != _firstRequestContext && context != _topRequestContext && context != _bottomRequestContext)
			return;
		
		var anyDataWasUpdated = false;
		// Spinner entries are removed from both ends whichever context replied.
		while (dataList.last != null && dataList.last.Value.type == LeaderboardListRecord.Type.Spinner) {
			dataList.removeLast();
			anyDataWasUpdated = true;
		}
		while (dataList.first != null && dataList.first.Value.type == LeaderboardListRecord.Type.Spinner) {
			dataList.removeFirst();
			anyDataWasUpdated = true;
		}
		
		// An error puts the context back to Idle so the same request can run again; NoData keeps
		// its status.
		if (context.status == RequestStatus.Error) {
			if (anyDataWasUpdated)
				updateList();
			context.status = RequestStatus.Idle;
			return;
		}
		if (context.status != RequestStatus.HandlingData) {
			if (anyDataWasUpdated)
				updateList();
			return;
		}
		
		if (context == _firstRequestContext) {
			foreach (var record in context.data) {
				dataList.addLast(new LeaderboardListRecord(record));
			}
			anyDataWasUpdated = true;
			context.status = RequestStatus.Complete;
		}
		else if (context == _topRequestContext) {
			// Reversing before addFirst keeps ascending order: records at positions 10 to 59 are
			// inserted 59 first, which leaves 10 at the head.
			foreach (var record in context.data.Reverse<LeaderboardRecord>()) {
				dataList.addFirst(new LeaderboardListRecord(record));
			}
			anyDataWasUpdated = true;
			context.status = RequestStatus.Idle;
		}
		else if (context == _bottomRequestContext) {
			foreach (var record in context.data) {
				dataList.addLast(new LeaderboardListRecord(record));
			}
			context.status = RequestStatus.Idle;
			anyDataWasUpdated = true;
		}
		else {
			return;
		}
		if (anyDataWasUpdated && gameObject.activeInHierarchy) {
			updateList();
		}
		// Rechecks the visible range so another chunk follows if the view is still near an edge.
		onActiveNodesChanged();
	}

	protected override void onActiveNodesChanged()
	{
		if (_firstRequestContext.status != RequestStatus.Complete)
			return;
		if (dataList.isEmpty)
			return;
		if (activeNodes.First == null)
			return;
		if (!gameObject.activeInHierarchy)
			return;
		// Loads more once the count past the first or last visible node's data is 15 or less.
		if (dataList.getCountToTheLeft(activeNodes.First.Value.linkToData) <= 15) {
			_requestTopRecordsFromServer();			
		}
		if (dataList.getCountToTheRight(activeNodes.Last.Value.linkToData) <= 15) {
			_requestBottomRecordsFromServer();
		}
	}

	public void clearContexts()
	{
		// With data already shown, the first context stays Complete so paging can continue from
		// it. Otherwise it goes back to Idle so that requestFirstRecordsFromServer can run again.
		_firstRequestContext = !hasData ? new RequestContext() : new RequestContext {
			status = RequestStatus.Complete
		};
		_topRequestContext = new RequestContext();
		_bottomRequestContext = new RequestContext();
	}

	public void onSeasonEnded()
	{
		_seasonEndedMessageLabel.gameObject.SetActive(true);
		// Data is cleared before the contexts so that hasData is false and the first context
		// resets to Idle.
		clearData();
		clearContexts();
		updateList();
	}

	#region types
	
	public delegate void requestLeaderboardType(int skip,
	                                            int count,
	                                            Action<List<LeaderboardRecord>, SharedConsts.ServerResponseCodes> callback);
	#endregion types
}
