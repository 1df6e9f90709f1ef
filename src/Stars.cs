/*
 * A collectible star that, when the Player-tagged object enters its trigger, plays its clip
 * through CameraControl and sets its StarAnimation to animate.
 */
using UnityEngine;

public class Stars : PickUp
{
	public AudioClip clip;
	
	void OnTriggerEnter(Collider collision)
	{
        GameObject go = collision.gameObject;

        // Only the human Player counts, so AI players and ghosts pass through.
        if (go.tag == "Player")
        {
            UpdateStat();
            PickupAnimation();
        }
	}

    protected override void UpdateStat()
    {
        
    }

	protected override void PickupAnimation()
	{
        CameraControl.instance.PlaySoundEffect(clip);
        GetComponent<StarAnimation>().m_bTriggerAnimation = true;
	}
}
