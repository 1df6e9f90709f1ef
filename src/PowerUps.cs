/*
 * Handles power-up boxes placed in a level, plus the XML-serialized Power types that describe a
 * power and its weighting. In Awake a box subscribes to ManagerInitiated and computes a decision
 * point; Start then registers that point with AIManager as a PowerUp DecisionMakingPoint. When a
 * player, ghost or AI player enters the trigger, the pickup effect plays only if that player holds
 * no power, and GameManager may assign a new power. SpeedBoost is a separate trigger that applies
 * a speed boost to the same three tags.
 */
using System;
 
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

#region - Power Up system-
public class PowerUps : PickUp
{
    public PowerUpType m_PowerUpType = PowerUpType.None;
    public float m_fTime = 0.0f;   //for how much time the power will do the action.
    
    public float m_fDecisionMakingDistance; //From where to Choose the power; For AI; distance from p
    private Vector3 m_vDecisionPoint;


    public Color m_DesiredColorTint;
    public AudioClip m_PickupAudio;
    public GameObject m_SFX;

    private Power power = null;
    private tk2dSpriteAnimator m_ThisSprite;
    List<PowerStruct> m_PowerStructList;

    void Awake()
    {
        Messenger.AddListener<GameObject>("ManagerInitiated", ManagerInitiated);

        // Vector3.left points along -x, so a distance of 10 from a box at x=50 gives a decision
        // point at x=40.
        m_vDecisionPoint = this.transform.position + (Vector3.left * m_fDecisionMakingDistance);

        // On low-end devices, particle counts are adjusted on the parent object, so the box is
        // expected to have a parent.
        if (Settings.IsLowEndDevice)
        {
            GameManager.SetParticleCountForCurrentDevice(transform.parent.gameObject);
        }
    }
    

    // Use this for initialization
    void Start()
    {
        #region - Power system. -
        AIManager.instance.m_ListofDecisionMakingPoints.Add(new DecisionMakingPoint(m_vDecisionPoint, transform, ObjectType.PowerUp));
         
          m_PowerStructList = GameManager.Instance.m_PowerCollectionControlList;
        
        #endregion
    }

    #region - Collision -
    void OnTriggerEnter(Collider collision)
    {
        GameObject go = collision.gameObject;
        

        // The effect and the power grant are checked separately. A Ghost can trigger the effect,
        // but it gets a power only in Sinlge mode, while Player and AIPlayer tags always get one.
        if (collision.tag == "Player" || collision.tag == "Ghost" || collision.tag == "AIPlayer")
        {
            PlayerController collectingPlayerController = go.GetComponent<PlayerController>();
            if (collectingPlayerController.m_CurrentPower.m_PowerType == PowerUpType.None) //Only if the Player doesn't have any Powerup
            {
                SFX(m_SFX);
                PickupAnimation();
            }

            if ((GameManager.Instance.m_GameMode == GameMode.Sinlge) || (go.tag == "Player") || (go.tag == "AIPlayer"))
            {
                ChangeState(go);
            }

        }
    }

    /// <summary>
    /// Calls AssignNewPowerToPlayer with false and plays the pickup sound through CameraControl. On
    /// the tutorial map, only a Player-tagged pickup reports completion, and only when the handler
    /// exists.
    /// </summary>
    public void ChangeState(GameObject collidedObject)
    {
        PlayerController collidedGoPlayerController = collidedObject.GetComponent<PlayerController>();

        //Auto Collect power to amg.
        GameManager.Instance.AssignNewPowerToPlayer(collidedGoPlayerController, false);

        CameraControl.instance.PlaySoundEffect(m_PickupAudio);

        if (GameManager.Instance.m_IsPlayingTutorialMap && collidedObject.tag == "Player" && null != InGameTutorialMessageHandler.Instance)
        {
            InGameTutorialMessageHandler.Instance.PowerCollectionComplete();
        }
    }
    
    #endregion

    #region - Animation on Power-up collection -
    private void ManagerInitiated(GameObject go)
    {
    }

    protected override void PickupAnimation()
    {
    }

    private void CompleteDelegate(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
    }
    #endregion

    /// <summary>
    /// Plays the particle system on the given object, so m_SFX has to carry a ParticleSystem.
    /// </summary>
    protected override void SFX(GameObject sfxGameObject)
    {
        ParticleSystem powerupPickupVfx_PS = sfxGameObject.GetComponent<ParticleSystem>();
        powerupPickupVfx_PS.Play();
    }
}

/// <summary>
/// A power entry read from XML: type, decision and Waitage; m_fMin and m_fMax are excluded from
/// XML.
/// </summary>
[Serializable]
public class Power
{
    [XmlElement("PowerType")]
    public PowerUpType m_PowerType;
    [XmlElement("PowerDec")]
    public PowerDecision m_PowerDec;
    [XmlElement("Waitage")]
    public float m_fWaitage;

    [XmlIgnore]
    public int m_fMin;
    [XmlIgnore]
    public int m_fMax;


    public Power(PowerUpType type)
    {
        m_PowerType = type;
    }

    /// <summary>
    /// XmlSerializer needs this parameterless constructor; it starts the power at None.
    /// </summary>
    public Power()
    {
        m_PowerType = PowerUpType.None;
    }

    /// <summary>
    /// Maps the type to a short lowercase label, for example Shuriken to egg and Trap to punchbox;
    /// None and any unlisted type give none. It is declared without override, so it is chosen only
    /// when called through a Power-typed reference.
    /// </summary>
    public string ToString()
    {
        string powerString = "none";

        switch (m_PowerType)
        {
            case PowerUpType.Shield:
                powerString = "sheild";
                break;

            case PowerUpType.HomingRocket:
                powerString = "rocket";
                break;

            case PowerUpType.PortalGun:
                powerString = "portal";
                break;

            case PowerUpType.SuperRun:
                powerString = "superrun";
                break;

            case PowerUpType.Trap:
                powerString = "punchbox";
                break;

            case PowerUpType.TimeFreeze:
                powerString = "timefreeze";
                break;

            case PowerUpType.Shuriken:
                powerString = "egg";
                break;

        }

        return powerString;
    }
}

[Serializable]
public class PowerDecisonProbability
{
    [XmlElement("PowerType")]
    public PowerUpType m_PowerType;
    [XmlElement("PowerList")]
    public List<Power> m_PowerList;

}

/// <summary>
/// XML wrapper holding the powers under a PowerList element.
/// </summary>
[Serializable]
public class PowerStruct
{
    [XmlArray("PowerList")]
    public List<Power> m_PowerList = new List<Power>();
}
#endregion

public class SpeedBoost : MonoBehaviour
{
    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    #region - Collision -
    /// <summary>
    /// Expects the entering object to have a PlayerController; any of the three tags gets the
    /// boost, with no check on the player's current power.
    /// </summary>
    void OnTriggerEnter(Collider collision)
    {
        GameObject go = collision.gameObject;

        if (collision.tag == "Player" || collision.tag == "Ghost" || collision.tag == "AIPlayer")
        {
            PlayerController playerController = go.GetComponent<PlayerController>();
            playerController.ApplySpeedBoost();
        }
    }
    #endregion
}
