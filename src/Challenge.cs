/*
 * Tracks one challenge's progress from its stored record. UpdateStatus evaluates the conditions
 * built by GenericChallengeCondition against game statistics. The challenge is marked complete
 * once all of them hold, and progress is reported as the average of the per-condition percentages.
 * A free-form JSON dictionary in the "data" field holds extra per-challenge values, which
 * GetDataValue and SetDataValue read and write. GetUpdateDoc packs the id, that JSON, the
 * completion flag and the progress for sending back.
 */
using System;
using System.Collections.Generic;

using SimpleJson;

public class Challenge : ChallengeBase<Challenge, GenericChallengeCondition<Challenge>>
{
    private IDictionary<string, object> _Data;
    /// <summary>
    /// -1 means no cached percentage; UpdateStatus resets it to -1 before every evaluation.
    /// </summary>
    protected float _CompletionPercentage = -1;

    /// <summary>
    /// The factory passed to the base builds each condition from its sub-document, with this
    /// challenge as the parent.
    /// </summary>
    public Challenge(IDictionary<string, object> doc)
        : base(GenericChallengeCondition<Challenge>.GetChallengeCondition, doc) {}

    public float LastCompletionPercentage
    {
        get
        {
            // A completed or rewarded challenge always reports full progress, whatever its
            // conditions say.
            if(IsComplete || IsRewarded)
            {
                return 1;
            }

            float total = 0;
            // Dividing by at least 1 keeps an empty condition list from dividing by zero, so it
            // then reports 0; two conditions at 0.5 and 1 give 0.75.
            float condCount = Math.Max(Conditions.Count, 1);
            foreach(var cond in Conditions)
            {
                total += cond.LastCompletionPercentage;
            }
            
            return total / condCount;
        }
    }
	public override float CompletionPercentage
	{
		get
		{
            if(IsComplete || IsRewarded)
            {
                return 1;
            }

			float total = 0;
			float condCount = Math.Max(Conditions.Count, 1);
			foreach(var cond in Conditions)
			{
				total += cond.CompletionPercentage;
			}
			float percentage = total / condCount;

            // Should only recalculate the percentage if its called without a challenge update informationl.
            // This is necessary for the UI to be able to show challenge progress before event updates
            if(percentage == 0 && _CompletionPercentage != -1)
            {
                return _CompletionPercentage;
            }

			return percentage;
		}
	}

    public IDictionary<string, object> Data
    {
        get
        {
            // Parsed once from DataStr and cached; later direct assignments to DataStr do not
            // reparse it.
            if(_Data == null)
            {
                if(!string.IsNullOrEmpty(DataStr))
                {
                    _Data = (IDictionary<string, object>)SimpleJson.SimpleJson.DeserializeObject(DataStr);
                }
                else
                {
                    // An empty or missing data string yields an empty dictionary, so Data is never
                    // null.
                    _Data = new Dictionary<string, object>();
                }
            }

            return _Data;
        }
    }

    public bool UpdateStatus(GameStats raceStats)
    {
        return UpdateStatus(raceStats.GetFieldValue);
    }

	public override bool UpdateStatus(Func<string, object> getStats)
	{
		// Reset percentage calculation for future updates
		_CompletionPercentage = -1;

		bool isValid = true;
		foreach(var cond in Conditions)
		{
			// &= still calls UpdateCondition on every condition, so each one refreshes its value
			// and percentage even after an earlier one fails; with no conditions the result stays
			// true.
			isValid &= cond.UpdateCondition(getStats);
		}

        // Completion only moves from false to true here, and a later failing update never clears
        // it; because the setter runs only on the first success, IsRecentlyCompleted is raised
        // once.
        if(!IsComplete && isValid) 
        {
		    IsComplete = isValid;
        }

		return isValid;
	}

    public virtual object GetDataValue(string key)
    {
        if(Data != null && Data.ContainsKey(key))
        {
            return Data[key];
        }

        // Missing keys read as float 0 rather than null.
        return (float)0;
    }

    public virtual void SetDataValue(string key, object value)
    {
        if(Data != null && Data.ContainsKey(key))
        {
            // Assigning an equal value leaves IsDirty untouched.
            if(!Data[key].Equals(value))
            {
                IsDirty = true;
                Data[key] = value;
            }
        }
        else if(Data != null && !Data.ContainsKey(key))
        {
            IsDirty = true;
            Data.Add(key,value);
        }

        if(Data != null)
        {
            // The whole dictionary is re-serialized and written straight into the record's "data"
            // field, bypassing the DataStr setter, so DataStr and GetUpdateDoc see the new JSON.
            string json = SimpleJson.SimpleJson.SerializeObject(this.Data);
            
            if(_Record != null && _Record.ContainsKey("data"))
            {
                _Record["data"] = json;
            }
            else if(_Record != null && !_Record.ContainsKey("data"))
            {
                _Record.Add("data", json);
            }
        }
    }

    public virtual IDictionary<string, object> GetUpdateDoc()
    {
        // Short keys mirror the stored record's fields; "cp" carries the averaged
        // CompletionPercentage.
        return new Dictionary<string, object>
        { 
            { "id", Id },
            { "data", DataStr },
            { "ic", IsComplete },
            { "cp", CompletionPercentage }
        };
    }
}
