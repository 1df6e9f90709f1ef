/*
 * Reads integer reward amounts per position from a record, through four fixed properties and a
 * bounds-checked lookup by position.
 */
using System.Collections;
using System.Collections.Generic;

using SimpleJson;
using Schema = NinjumpDash.APISchemas;

public class CurrencyPositionRewards : BaseModel
{
  public CurrencyPositionRewards(IDictionary<string, object> doc)
    : base(doc)
  {
  }

  public int First
  {
    get { return GetInt("1"); }
  }

  public int Second
  {
    get { return GetInt("2"); }
  }

  public int Third
  {
    get { return GetInt("3"); }
  }

  public int Fourth
  {
    get { return GetInt("4"); }
  }

  /// <summary>
  /// Position is one-based: position 1 reads the key at index 0 of the schema key list, and
  /// anything outside 1 to the list's length gives 0.
  /// </summary>
  public int GetRewardValue(int position)
  {
    int value = 0;
    if (position >= 1 && position <= Schema._1234._All.Length)
    {
      value = GetInt(Schema._1234._All[position - 1]);
    }

    return value;
  }
}
