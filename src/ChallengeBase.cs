/*
 * Shared model for a challenge read from a key-value record. It exposes the stored fields through
 * short keys and lazily builds its condition and reward lists from JSON arrays. It also raises the
 * IsDirty and IsRecentlyCompleted flags as fields change. The self-referencing T parameter lets
 * the condition factory receive the concrete challenge type as its parent, while subclasses decide
 * how progress is computed and how statistics update it.
 */
using System;
using System.Collections.Generic;

public abstract class ChallengeBase<T, U> : BaseModel 
    where T : ChallengeBase<T, U> 
    where U : BaseModel
{
    /// <summary>
    /// Called once per condition document, with this challenge cast to T as the parent.
    /// </summary>
    private Func<IDictionary<string, object>, T, U> _ItemCtor;
    protected BaseCollection<U> _Conditions;
    public BaseCollection<RewardItem> _Rewards;

    // Evaluate the active percentage of the challenge
    public abstract float CompletionPercentage
    { 
        get;
    }

    public abstract bool UpdateStatus(Func<string, object> values);

    public ChallengeBase(Func<IDictionary<string, object>, T, U> ctor, IDictionary<string, object> doc)
        :base(doc)
    {
        _ItemCtor = ctor;
    }

    public bool IsDirty
    { 
        get;
        protected set; 
    }

    public bool IsRecentlyCompleted 
    { 
        get;
        protected set;
    }

    public string Id
    {
        get{ return GetString("id"); }
    }

    public string Name
    {
        get{ return GetString("nm"); }
    }

    public string Description
    {
        get{ return GetString("dc"); }
    }

    public string Image
    {
        get{ return GetString("img"); }
    }

    public int SortId
    {
        get{ return GetInt("sort"); }
    }

    public virtual bool IsComplete
    {
        get{ return GetBool("ic"); }
        set
        {
            // Any assignment marks the record dirty, even when the value is unchanged.
            IsDirty = true;
            // Only a false-to-true transition raises IsRecentlyCompleted, and this setter never
            // lowers it.
            if(GetBool("ic") == false && value)
            {
                IsRecentlyCompleted = true;
            }

            Set("ic", value);
        }
    }

    public virtual bool IsRewarded
    {
        get{ return GetBool("ir"); }
        // Unlike IsComplete and DataStr, setting this does not mark the record dirty.
        set{ Set("ir", value); }
    }

    public virtual string DataStr
    {
        get{ return GetString("data"); }
        set
        {
            string currVal = GetString("data");
            if(currVal != value)
            {
                IsDirty = true;
                Set("data", value);
            }
        }
    }

    public virtual BaseCollection<U> Conditions
    {
        get
        {
            if(_Conditions == null)
            {
                // Built on first access and cached, so later changes to the "cond" array are not
                // picked up.
                _Conditions = 
                    new BaseCollection<U>(
                        Get<SimpleJson.JsonArray>("cond"), 
                            (doc) => _ItemCtor(doc, (T)this));
            }
            return _Conditions;
        }
    }

    public virtual BaseCollection<RewardItem> Rewards
    {
        get
        {
            if(_Rewards == null)
            {
                _Rewards = 
                    new BaseCollection<RewardItem>(
                        Get<SimpleJson.JsonArray>("rwd"), 
                            (doc) => new RewardItem(doc));
            }
            return _Rewards;
        }
    }

    public override string ToString()
    {
        return string.Format("[ChallengeBase: Id={0}, Name={1}, Description={2}, IsComplete={3}, IsRewarded={4}, DataStr={5}, Conditions={6}, IsDirty={7}, IsRecentlyCompleted={8}]", 
                             Id, Name, Description, IsComplete, IsRewarded, DataStr, Conditions, IsDirty, IsRecentlyCompleted);
    }

    public virtual void Claim()
    {
        // Marks the challenge rewarded; like IsRewarded's setter, it leaves IsDirty unchanged.
        Set("ir", true);
    }
}
