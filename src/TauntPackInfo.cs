using System.Collections.Generic;

/// <summary>
/// A pack of taunts for one moment (Greet, Win, Power Hit, ...). The player says a manual pack's
/// taunt by a tap; an auto pack's taunt is said by itself.
/// </summary>
public class TauntPackInfo
{
    public string Name;
    public bool IsAuto;
    public List<TauntInfo> Taunts;
}
