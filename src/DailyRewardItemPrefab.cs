/*
 * Holds the widgets and reward data of one daily-reward day; Start subscribes a tap handler, and
 * SetSelected and SetEquipped only activate their markers, since nothing here deactivates them.
 */
using UnityEngine;

public class DailyRewardItemPrefab : MonoBehaviour {

  public UILabel m_Day;
  public UISprite m_RewardIcon;
  public GameObject m_Selected;
  public GameObject m_Equipped;
  public GameObject m_Button;
  public DailyRewardItem m_RewardItem;
  private string RewardType;
  void Start() {

     UIEventListener.Get(m_Button).onClick += ButtonOnTap;
  }

  public void SetSelected() {

      m_Selected.SetActive(true);
  }

  public void SetEquipped() {

     m_Equipped.SetActive(true);
  }

  void ButtonOnTap(GameObject go) {

   }
}
