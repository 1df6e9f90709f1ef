// Part of the engine stand-in: the UnityEditor and UnityEngine.SocialPlatforms namespaces that scripts name in using lines.
namespace UnityEditor
{
	public static class EditorApplication { public static bool isPlaying { get { return UnityEngine.EngineHost.IsPlaying; } } }
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { bool authenticated { get; } string id { get; } string userName { get; } }
}
