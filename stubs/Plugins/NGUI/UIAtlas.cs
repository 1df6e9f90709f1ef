// Stand-in for NGUI's UIAtlas: a sprite atlas asset; only referenced, nothing is drawn.
public class UIAtlas : UnityEngine.Object { }
