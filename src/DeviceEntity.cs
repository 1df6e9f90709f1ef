/*
 * Read-only views over device documents, plus a collection that looks devices up by id, or by id
 * and type.
 */
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;
using System;

public class Device : BaseModel
{
	public Device(IDictionary<string,object> dev) : base(dev)
	{
	}

	public string Type
    {
        get { return GetString("dt"); }
    }
    
    /// <summary>
    /// Reads the id from "di", overriding the base Id.
    /// </summary>
    public override string Id
    {
        get { return GetString("di"); }
    }
    
    public string Token
    {
        get { return GetString("tk"); }
    }

    public string ARN
    {
        get { return GetString("arn"); }
    }

    public override string ToString()
    {
        return string.Format("[Device: Type={0}, Id={1}, Token={2}, ARN={3}]", Type, Id, Token, ARN);
    }

}

public class DeviceCollection : BaseCollection<Device>
{
	public DeviceCollection(JsonArray devices) : base(devices, (d) => new Device(d))
	{
	}

    /// <summary>
    /// Exact, case-sensitive id match.
    /// </summary>
    public bool IsDevicePresent(string deviceId)
    {
        return Util.Any(_Items, (d) => d.Id == deviceId);
    }

    public bool IsDevicePresent(string deviceType, string deviceId)
    {
        // Both id and type compare case-insensitively here, unlike the single-argument overload
        // and GetDeviceById.
        return Util.Any(_Items, (d) => string.Compare(d.Id, deviceId, true) == 0 && string.Compare(d.Type, deviceType, true) == 0);
    }

    public Device GetDeviceById(string deviceId)
    {
        return Util.FirstOrDefault(_Items, (d) => d.Id == deviceId);
    }

	public override string ToString()
	{
		var strValue = string.Format("[DeviceCollection: Count={0}]\n", Count);
		if (_Items != null)
		{
			// Lines are numbered from 1.
			for (var i = 0; i < _Items.Length; i++)
			{
				strValue += string.Format("{0}. {1}\n", i + 1, _Items[i].ToString());
			}
		}
		return strValue;
	}
}
