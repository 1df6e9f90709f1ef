/// <summary>
/// An AI racer in a multiplayer race (GenericAINetworkPlayer, driven by its TinyAI). NetManager fills
/// its PlayerInfo before SetPlayer; it is tagged AIPlayer on the owning client.
/// </summary>
public class AINetworkedPlayerController : NetworkedPlayerController
{
}
