/// <summary>
/// The main-thread dispatcher that the JobManager sets up. Every call of the game already runs on
/// the main thread, so there is nothing to dispatch.
/// </summary>
public static class Dispatcher
{
	public static void Initialize()
	{
	}
}
