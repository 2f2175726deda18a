/*
 * Base for parameter blocks that correct their own values. Subclasses implement tryValidate and
 * call the protected helpers from it: the clamp helpers pull numbers back inside a bound, and
 * validate drops list ids that a storage does not contain. Each correction adds one to errorCount.
 * The count keeps growing across passes until resetErrorCount sets it back to zero, so a caller
 * that wants the count for one pass must reset first.
 */
using System;
using System.Collections.Generic;

public abstract class GameParamBase : IGameParam
{
	public abstract void tryValidate();
	int _errorCount;
	public int errorCount{ get { return _errorCount; } protected set{ _errorCount = value; } }

	public void resetErrorCount(){ errorCount = 0; }

	/// <summary>
	/// A null list is replaced by a new empty list. Each id not found in storage is removed and
	/// counted, and duplicates are counted once per occurrence. After a removal, i-- keeps the loop
	/// from skipping the next entry: for [3,7,9] with 7 missing, 7 is removed at i=1, i drops to 0
	/// and then steps back to 1, where 9 now sits.
	/// </summary>
	protected void validate<T>(ref List<int> list, StorageBase<T> storage) where T : class, IStorageData, new()
	{
		if(list == null)
			list = new System.Collections.Generic.List<int>();
		
		for(int i = 0; i < list.Count; i++)
			if(!storage.Contains(list[i]))
			{
				_errorCount++;
				list.RemoveAt(i--);
			}
	}

	/// <summary>
	/// Passing null for the other bound turns off that side of the check.
	/// </summary>
	protected void clampL(ref uint value, uint lb) { clamp(ref value, lb, null); }
	protected void clampR(ref uint value, uint rb) { clamp(ref value, null, rb); }
	/// <summary>
	/// A call applies at most one bound, and the lower bound is tested first. For lb=0 and rb=10,
	/// the value -3 becomes 0, 12 becomes 10 and 5 stays as it is, with one error counted for each
	/// change. The same logic is repeated below for int, float and double.
	/// </summary>
	protected void clamp(ref uint value, uint? lb, uint? rb)
	{
		if(lb != null && value < lb.Value)
		{
			value = lb.Value; errorCount++;
		}
		else if(rb != null && value > rb.Value)
		{
			value = rb.Value; errorCount++;
		}
	}

	protected void clampL(ref int value, int lb) { clamp(ref value, lb, null); }
	protected void clampR(ref int value, int rb) { clamp(ref value, null, rb); }
	protected void clamp(ref int value, int? lb, int? rb)
	{
		if(lb != null && value < lb.Value)
		{
			value = lb.Value; errorCount++;
		}
		else if(rb != null && value > rb.Value)
		{
			value = rb.Value; errorCount++;
		}
	}

	protected void clampL(ref float value, float lb) { clamp(ref value, lb, null); }
	protected void clampR(ref float value, float rb) { clamp(ref value, null, rb); }
	/// <summary>
	/// A NaN fails both comparisons, so it is left unchanged and no error is counted.
	/// </summary>
	protected void clamp(ref float value, float? lb, float? rb)
	{
		if(lb != null && value < lb.Value)
		{
			value = lb.Value; errorCount++;
		}
		else if(rb != null && value > rb.Value)
		{
			value = rb.Value; errorCount++;
		}
	}

	protected void clampL(ref double value, double lb) { clamp(ref value, lb, null); }
	protected void clampR(ref double value, double rb) { clamp(ref value, null, rb); }
	protected void clamp(ref double value, double? lb, double? rb)
	{
		if(lb != null && value < lb.Value)
		{
			value = lb.Value; errorCount++;
		}
		else if(rb != null && value > rb.Value)
		{
			value = rb.Value; errorCount++;
		}
	}
}
