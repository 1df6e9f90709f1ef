// Stand-in for NGUI's UICamera: keeps which inputs it listens to.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public bool useMouse = true;
	public bool useTouch = true;
}
