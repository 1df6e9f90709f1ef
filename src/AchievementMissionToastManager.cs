/*
 * Listens for completed achievements and daily missions and spawns one toast per id. Each handler
 * skips ids already in m_DisplayedIds and counts the toasts now live. It then instantiates the
 * matching prefab under m_ToastParentTransform, gives it a staggered tween delay, alternates it
 * between the first and second slot, and raises its panel depth. Awake sets the static Instance;
 * Start subscribes to the MissionManager events and OnDestroy unsubscribes and clears Instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementMissionToastManager : MonoBehaviour
{
	public Transform m_ToastParentTransform;
	/// <summary>
	/// Ids are only added in this class and never removed here, so a later completion of an id
	/// still in this list is logged and skipped.
	/// </summary>
	public List<string> m_DisplayedIds = new List<string>(10);
	
	public static AchievementMissionToastManager Instance = null;

    void Awake()
    {
    	Instance = this;
    }
    
	void Start()
	{
		MissionManager.AchievementCompleted += OnAchievementCompleted;
        MissionManager.DailyMissionCompleted += OnMissionCompleted;
	}

	void OnDestroy()
	{
		Instance = null;
		MissionManager.AchievementCompleted -= OnAchievementCompleted;
        MissionManager.DailyMissionCompleted -= OnMissionCompleted;
	}

    void OnMissionCompleted(DailyMission mission)
    {
    	if(m_DisplayedIds.Contains(mission.Id))
    	{
    		Debug.Log("[ToastManager] Already showing mission toast: "+mission.Id);
    		return;
    	}
    	m_DisplayedIds.Add(mission.Id);
    	
    	int displayedToastsCount = DisplayedToastsCount();
    	// The count is taken before the new toast exists. With 0 live toasts it takes the first
    	// slot with delay 0. With 1 it takes the second slot with delay 1, and with 2 the first
    	// slot with delay 2. The expression count/2f*2 reduces to the count itself.
    	bool isSecondToast = displayedToastsCount % 2 == 1;
    	float delay = (displayedToastsCount/2f) * 2;
		// The prefab is loaded from Resources on every event, and the cast assumes the path
		// resolves to a GameObject.
		GameObject m_MissionToast = (GameObject)Resources.Load("Prefabs/MissionToast");
    	GameObject newMissionToast = GameObject.Instantiate(m_MissionToast, Vector3.zero, Quaternion.identity) as GameObject;
    	newMissionToast.transform.parent = m_ToastParentTransform;
    	newMissionToast.transform.localScale = Vector3.one * 1;
    	MissionToastScript missionToastScript = newMissionToast.GetComponent<MissionToastScript>();
    	missionToastScript.m_PositionTween.delay = delay;
    	missionToastScript.Populate(mission, isSecondToast);
    	
    	UIPanel panel = newMissionToast.GetComponent<UIPanel>();
    	// Adding the live count to the prefab's own depth draws each newer toast above the ones
    	// already showing.
    	panel.depth = panel.depth + displayedToastsCount;
    }

    void OnAchievementCompleted(Achievement achievement)
    {
    	if(m_DisplayedIds.Contains(achievement.Id))
    	{
    		Debug.Log("[ToastManager] Already showing achievement toast: "+achievement.Id);
    		return;
    	}
    	m_DisplayedIds.Add(achievement.Id);
    	
    	int displayedToastsCount = DisplayedToastsCount();
    	bool isSecondToast = displayedToastsCount % 2 == 1;
    	float delay = (displayedToastsCount/2f) * 2;
		GameObject m_AchieveToast = (GameObject)Resources.Load("Prefabs/AchievementToast");
    	GameObject newAchieveToast = GameObject.Instantiate(m_AchieveToast, Vector3.zero, Quaternion.identity) as GameObject;
    	newAchieveToast.transform.parent = m_ToastParentTransform;
    	newAchieveToast.transform.localScale = Vector3.one * 1;
    	AchievementToastScript achievementToastScipt = newAchieveToast.GetComponent<AchievementToastScript>();
    	achievementToastScipt.m_PositionTween.delay = delay;
    	achievementToastScipt.Populate(achievement, isSecondToast);
    	
    	UIPanel panel = newAchieveToast.GetComponent<UIPanel>();
    	panel.depth = panel.depth + displayedToastsCount;
    }

    /// <summary>
    /// Sums the mission and achievement toasts that FindObjectsOfType returns. It only finds active
    /// objects, so toasts already deactivated by their hide coroutine are not counted.
    /// </summary>
    int DisplayedToastsCount()
    {
    	int displayedToastsCount = 0;
    	MissionToastScript[] displayedMissionToast = GameObject.FindObjectsOfType<MissionToastScript>();
    	if(displayedMissionToast != null)
    	{
    		displayedToastsCount += displayedMissionToast.Length;
    	}
    	AchievementToastScript[] displayedAchievementToast = GameObject.FindObjectsOfType<AchievementToastScript>();
    	if(displayedAchievementToast != null)
    	{
    		displayedToastsCount += displayedAchievementToast.Length;
    	}
    	return displayedToastsCount;
    }
}
