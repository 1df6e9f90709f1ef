using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// A data file that the server has newer than the game's update number.
/// </summary>
public class FileUpdate : BaseModel
{
	public FileUpdate(IDictionary<string, object> doc) : base(doc)
	{
	}

	public static List<FileUpdate> GetFileUpdatesFromArray(JsonArray array)
	{
		List<FileUpdate> updates = new List<FileUpdate>();
		foreach (object item in array)
		{
			updates.Add(new FileUpdate((IDictionary<string, object>)item));
		}
		return updates;
	}
}
