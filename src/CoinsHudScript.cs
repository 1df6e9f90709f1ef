/*
 * Shows the player's coin and jade totals from PlayerProfile in two HUD labels and sends the
 * add-currency button to the store scene. Start subscribes Refresh to
 * NinjumpAPI.OnSessionReceived, gated by m_AutoRefresh, and OnDestroy removes that handler from
 * the static event. AddCurrencyWithAnimation expects PlayerProfile to already hold the new total
 * and counts the label up from the old one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoinsHudScript : MonoBehaviour {
    public GameObject m_Target;
    public UILabel m_Coins;
    public UILabel m_Jades;
    public GameObject m_AddCurrencyButton;
    public GameObject m_Content;
    public AlertPopupScript m_Popup;
    public bool m_AutoRefresh = true;

    void Start() {
        UIEventListener.Get(m_AddCurrencyButton).onClick += AddCurrencyButtonOnTap;
        NinjumpAPI.OnSessionReceived += OnSessionReceived;
        if (m_AutoRefresh)
            Refresh();
    }

    void OnDestroy() {
        NinjumpAPI.OnSessionReceived -= OnSessionReceived;
    }

    public void Refresh() {
        m_Coins.text = PlayerProfile.Coins.ToString();
        m_Jades.text = PlayerProfile.Jades.ToString();
    }

    public void Clear() {
        m_Coins.text = string.Empty;
        m_Jades.text = string.Empty;
    }

    /// <summary>
    /// The checks run in order: a pending new version always wins. With no valid session, the
    /// no-connection popup is requested from m_Target through SendMessage. If m_Target is null, an
    /// invalid session falls through to the store path below.
    /// </summary>
    public void AddCurrencyButtonOnTap(GameObject go) {
        if (NinjumpAPI.IsNewVersionAvailable)
            GameManager.Instance.OnNewVersionAvailable();
        else if (!NinjumpAPI.IsSessionValid && null != m_Target)
            m_Target.SendMessage("ShowNoConnectionPopup");
        else {
            var screen = string.Empty;
            // Only MainMenu and Lobby map to a screen event. Any other scene leaves screen empty,
            // so the check below skips that log.
            switch (June.SceneManager.CurrentScene) {
                case "MainMenu":
                    screen = "Home-HUDStore";
                    break;
                case "Lobby":
                    GameEvents.LogEvent("Race-Lobby-Exit",
                        new Dictionary<string, string> { { "Exit", "HUDStore" }, { "Type", GameManager.Instance.m_RaceType } }, false);
                    screen = "Race-Lobby-HUDStore";
                    break;
            }

            if (screen != string.Empty)
                GameEvents.LogEvent(screen);

            GameEvents.ViaScreen = June.SceneManager.CurrentScene + "HUD";
            GoToStore();
        }
    }

    /// <summary>
    /// Leaves the networking room, destroys a "NetManager" object if one exists and drops any
    /// "GameInvite" scene attribute before popping back to the Store scene.
    /// </summary>
    private void GoToStore() {
        JuneNetworkingManager.LeaveRoom();

        var netMgrGO = GameObject.Find("NetManager");
        if (null != netMgrGO)
            Destroy(netMgrGO);

        if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
            June.SceneManager.SceneAttributes.Remove("GameInvite");

        June.SceneManager.PopSceneTo("Store", false);
    }

    public void AnimateOut() {
        m_Content.GetComponent<TweenPosition>().PlayReverse();
    }

    public void AnimateIn() {
        m_Content.GetComponent<TweenPosition>().PlayForward();
    }

    void OnSessionReceived() {
        if (m_AutoRefresh)
            Refresh();
    }

    /// <summary>
    /// The type is matched case-insensitively. Unknown types and amounts of zero or less do
    /// nothing. Example: Coins is 150 and amount is 50, so the label counts from 100 to 150.
    /// </summary>
    public void AddCurrencyWithAnimation(string currencyType, int amount) {
        if (0 == string.Compare(currencyType, "coin", true) && amount > 0)
            StartCoroutine(UpdateTextValue(m_Coins.transform.parent.gameObject, m_Coins, PlayerProfile.Coins - amount, PlayerProfile.Coins));
        else if (0 == string.Compare(currencyType, "jade", true) && amount > 0)
            StartCoroutine(UpdateTextValue(m_Jades.transform.parent.gameObject, m_Jades, PlayerProfile.Jades - amount, PlayerProfile.Jades));
    }

    IEnumerator UpdateTextValue(GameObject parent, UILabel label, int from, int to) {
        var seconds = 0.5f;
        float fps = 30.0f;
        // Steps are spread over 0.5 s at 30 fps, which is 15 steps. For 100 to 150 the increment
        // is 50 / 15 ≈ 3.33 per step, and the delay works out to 0.5 / 15 ≈ 0.033 s, that is
        // 1/fps.
        float increement = (to - from) / (fps * seconds);
        float delay = seconds / (fps * seconds);

        parent.GetComponent<TweenScale>().PlayForward();
        for (var i = (float)from; i <= to; i += increement) {
            yield return new WaitForSeconds(delay);
            var toPrint = Convert.ToInt32(i);
            label.text = toPrint.ToString();
        }

        // Float stepping can stop just short of `to`, so the exact final value is written after
        // the loop.
        label.text = to.ToString();
        parent.GetComponent<TweenScale>().PlayReverse();
    }
}
