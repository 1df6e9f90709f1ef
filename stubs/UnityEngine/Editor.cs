// Part of the engine stand-in: the UnityEditor and UnityEngine.SocialPlatforms namespaces that scripts name in using lines.
namespace UnityEditor
{
	public static class EditorApplication { }
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { }
}
