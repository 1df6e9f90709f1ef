// Stand-in for 2D Toolkit's tk2dTextMesh: keeps its text; nothing is drawn, so Commit does nothing.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";

	public void Commit() { }
}
