/*
 * Holds references to one colour swatch's sprites, tick and colour code.
 */
using UnityEngine;

public class ColorPickerScript : MonoBehaviour {

	public UISprite ColorImage;
	public UISprite ColorImageIcon;
	public string ColorCode;
	public UISprite TickImage;

}
