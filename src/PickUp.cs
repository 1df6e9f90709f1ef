/*
 * Base for collectible trigger objects: it requires a BoxCollider and gives subclasses three
 * overridable hooks whose defaults only log or do nothing.
 */
using UnityEngine;
 
[RequireComponent(typeof(BoxCollider))]
public class PickUp : MonoBehaviour
{
    protected virtual void PickupAnimation()
    {
        Util.Log("Animation is not implemented : " + gameObject.name);
    }

    protected virtual void SFX(GameObject sfxGameObject)
    {
        Util.Log("SFX object is not assigned : " + gameObject.name);
    }

    protected virtual void UpdateStat() { }
}
