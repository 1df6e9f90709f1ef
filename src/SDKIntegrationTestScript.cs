using UnityEngine;

public class SDKIntegrationTestScript : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Identify runs 5 seconds after Start, and SendEvent 5 seconds after that.
		Invoke("Identify", 5f);
	}

	void Identify()
	{
		Util.Log("Starting segment identify");
		Invoke("SendEvent", 5f);
	}

	void SendEvent()
	{
		Util.Log("send event invoked");
	}

	void SendScreenEvent()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
