/*
 * Wraps a key/value setting document and turns a JSON array of them into a lookup by key; the
 * typed accessors parse the string value anew on each read.
 */
using System.Collections.Generic;
using SimpleJson;
using Schema = NinjumpDash.APISchemas;

public class DeviceSetting : BaseModel
{
	public DeviceSetting(IDictionary<string,object> doc) : base(doc)
	{
	}
	
	public string Key
	{
		get { return GetString(Schema.DeviceSetting.Key); }
	}
	
	public string Value
	{
		get { return GetAsString(Schema.DeviceSetting.Value); }
	}
	
	public int ValueAsInt
	{
		get 
		{
			// Empty or unparsable values give 0.
			var value = 0;
			if (!string.IsNullOrEmpty(Value))
			{
				int.TryParse(Value, out value);
			}
			return value;
		}
	}

    public float ValueAsFloat
    {
        get
        {
            // As with ValueAsInt, an empty or unparsable value gives 0f.
            var value = 0f;
            if (!string.IsNullOrEmpty(Value))
            {
                float.TryParse(Value, out value);
            }
            return value;
        }
    }

	public bool ValueAsBool
	{
		get 
		{
			// bool.TryParse accepts only "true" or "false" in any letter case, so a value such as
			// "1" reads as false.
			var value = false;
			if (!string.IsNullOrEmpty(Value))
			{
				bool.TryParse(Value, out value);
			}
			return value;
		}
	}
	
	public override string ToString()
	{
		return string.Format("[DeviceSetting: Key={0}, Value={1}] {2}", Key, Value, SimpleJson.SimpleJson.SerializeObject(_Record));
	}
	
	public static Dictionary<string, DeviceSetting> GetDeviceSettingsFromJson(JsonArray array)
	{
		Dictionary<string, DeviceSetting> dictDeviceSetting = new Dictionary<string, DeviceSetting>();
		if (null != array)
		{
			foreach (object obj in array)
			{
				IDictionary<string, object> document = obj as IDictionary<string, object>;
				if (null != document)
				{
					DeviceSetting deviceSetting = new DeviceSetting(document);
					if (null != deviceSetting)
					{
						// The first setting with a given key wins; later duplicates are dropped
						// without logging.
						if (!dictDeviceSetting.ContainsKey(deviceSetting.Key))
						{
                            Util.Log(deviceSetting.ToString());
							dictDeviceSetting.Add(deviceSetting.Key, deviceSetting);
						}
					}
				}
			}
		}
		return dictDeviceSetting;
	}
}
