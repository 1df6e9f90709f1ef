/*
 * Wraps a downloaded data document with its DataType and persists it through a per-type handler
 * table. Persist looks up the handler for the type; each handler writes the document as JSON to a
 * file under Unity's persistent data path and, only after a successful write, records the current
 * version from DeviceSettings and reloads the matching manager. The two factory methods wrap a
 * JSON array under the key that also names its file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SimpleJson;
using Schema = NinjumpDash.APISchemas;

public class Data : BaseModel
{
	public Data(IDictionary<string,object> doc, Schema.Data.DataType dataType) : base(doc)
	{
        Type = dataType;
	}

    public IDictionary<string, object> DataDictionary
    {
        get { return _Record; }
    }

    public static bool Persist(Data data)
    {
        // A null Data gives false; a type with no handler makes the dictionary lookup throw
        // KeyNotFoundException.
        return data != null && DATA_HANDLERS[data.Type].Invoke(data);
    }

    public bool Save()
    {
        return Persist(this);
    }

    public Schema.Data.DataType Type { get; private set; }

    /// <summary>
    /// Only PlayerLevels and GameElements have handlers.
    /// </summary>
    private static readonly Dictionary<Schema.Data.DataType, System.Func<Data, bool>> DATA_HANDLERS = new Dictionary<Schema.Data.DataType, System.Func<Data, bool>>
    {
        { Schema.Data.DataType.PlayerLevels, PersistPlayerLevels },
        { Schema.Data.DataType.GameElements, PersistGameElements }
    };

    public static bool PersistGameElements(Data data)
    {
        var result = false;
        if (data.Type == Schema.Data.DataType.GameElements && data != null && data.DataDictionary != null)
        {
            Debug.Log("[Data] Persisting GameElements");
            result = PersistData("InGameElements", data.DataDictionary);
            // Version and reload follow only a successful write, so a failed write changes
            // neither.
            if (result)
            {
                NinjumpAPI.SetCurrentDataVersionForGameElements(NinjumpAPI.DeviceSettings.GameElementVersion);
                GameElementManager.Load();
            }
        }
        return result;
    }

    public static bool PersistPlayerLevels(Data data)
    {
        var result = false;
        if (data.Type == Schema.Data.DataType.PlayerLevels && data != null && data.DataDictionary != null)
        {
            Debug.Log("[Data] Persisting PlayerLevels");
            result = PersistData("PlayerLevel", data.DataDictionary);
            if (result)
            {
                NinjumpAPI.SetCurrentDataVersionForPlayerLevels(NinjumpAPI.DeviceSettings.PlayerLevelVersion);
                PlayerLevelManager.Load();
            }
        }
        return result;
    }

    private static bool PersistData(string fileName, IDictionary<string, object> data)
    {
        // The file name matches the factory key, so "PlayerLevel" is written to
        // persistentDataPath/PlayerLevel.
        string persistentFilePath = Path.Combine(Application.persistentDataPath, fileName);
        Debug.Log("[Data] Persisting to file: " + persistentFilePath);
        return Util.SerializeJsonDocToFile(persistentFilePath, data);
    }

	public static Data GetDataFromPlayerLevelResponse(JsonArray array)
	{
		IDictionary<string, object> doc = new Dictionary<string,object> {{ "PlayerLevel", array }};
		Data data = new Data(doc, Schema.Data.DataType.PlayerLevels);
		return data;
	}

	public static Data GetDataFromGameElementResponse(JsonArray array)
	{
		IDictionary<string, object> doc = new Dictionary<string,object> {{ "InGameElements", array }};
		Data data = new Data(doc, Schema.Data.DataType.GameElements);
		return data;
	}
}
