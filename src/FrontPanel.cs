/// <summary>
/// A panel brought to the front and the depth to put it back to.
/// </summary>
public class FrontPanel
{
	public UIPanel m_Panel;
	public int m_PanelsOldDepth;

	public FrontPanel(UIPanel panel, int oldDepth)
	{
		m_Panel = panel;
		m_PanelsOldDepth = oldDepth;
	}
}
