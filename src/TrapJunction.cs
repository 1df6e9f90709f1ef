/*
 * On start, adds this object's transform to the AI manager's trap-junction list.
 */
using UnityEngine;

public class TrapJunction : MonoBehaviour {
    void Start() {
        AIManager.instance.m_TrapJunction.Add(this.transform);
    }
}
