/*
 * Pairs a player controller with a power-up type, with no logic.
 */
using UnityEngine;

public class NeutralizerObject
{
    public PlayerController m_Player;
    public PowerUpType      m_PowerType;
}
