// Stand-in for 2D Toolkit's tk2dSpriteCollection: the editor-side collection asset; only referenced.
public class tk2dSpriteCollection : UnityEngine.Object { }
