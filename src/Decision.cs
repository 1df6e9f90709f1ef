/// <summary>
/// What an AI runner does at a gap, jumper or obstacle; Missed when no choice was drawn.
/// </summary>
public enum Decision
{
    Missed,
    Jump,
    DoubleJump
}

/// <summary>
/// When an AI runner uses a power it collected.
/// </summary>
public enum PowerDecision
{
    UseNow,
    UseLater
}
