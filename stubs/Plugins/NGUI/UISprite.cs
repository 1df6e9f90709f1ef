// Stand-in for NGUI's UISprite: keeps its sprite name, fill amount and flip.
public class UISprite : UIWidget
{
	public enum Flip { Nothing, Horizontally }

	public string spriteName;
	public float fillAmount = 1f;
	public Flip flip;
}
