/*
 * Reads one level reward item from its record: the item id and the quantity granted.
 */
using System.Collections;
using System.Collections.Generic;

using SimpleJson;

public class PlayerLevelRewardItem : BaseModel
{
  public PlayerLevelRewardItem(IDictionary<string, object> doc)
    : base(doc)
  {
  }

  public string Id
  {
    get { return GetString("i"); }
  }

  public int Quantity
  {
    get { return GetInt("q"); }
  }
}
