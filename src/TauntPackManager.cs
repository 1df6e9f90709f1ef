/*
 * Loads the taunt packs once, on first use, and serves lookups over them; ManualPacks and
 * AutoPacks split the packs by IsAuto.
 */
using System.Collections.Generic;

/// <summary>
/// The taunt packs of the "Taunts" resource (XML), each taunt pointing back to its pack.
/// </summary>
public class TauntPackManager
{
    private static List<TauntPackInfo> _Packs;

    private static List<TauntPackInfo> Packs
    {
        get
        {
            if (_Packs == null)
            {
                _Packs = Util.DeSerializeFromResource<List<TauntPackInfo>>("Taunts");
                // Each taunt is linked back to its pack before the list is first returned, so any
                // taunt reached from here has PackInfo set.
                _Packs.ForEach(p => p.Taunts.ForEach(t => t.PackInfo = p));
            }
            return _Packs;
        }
    }

    public static List<TauntPackInfo> ManualPacks
    {
        get { return Packs.FindAll(p => !p.IsAuto); }
    }

    public static List<TauntPackInfo> AutoPacks
    {
        get { return Packs.FindAll(p => p.IsAuto); }
    }

    public static TauntInfo GetTauntById(string id)
    {
        foreach (TauntPackInfo pack in Packs)
        {
            // The first pack holding the id wins; null when no pack has it.
            TauntInfo taunt = pack.Taunts.Find(t => t.Id == id);
            if (taunt != null)
            {
                return taunt;
            }
        }
        return null;
    }
}
