using UnityEngine;

/// <summary>
/// The offline or networked behaviour that a trap or portal hands its Start, Update and trigger to.
/// </summary>
public interface iBullet
{
	void Start(GameObject go);
	void Update();
	void OnTriggerEnter(Collider incoming);
}
