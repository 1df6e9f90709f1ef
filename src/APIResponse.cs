/*
 * Exposes a response document's error flag, message and result map as typed properties read from
 * the keys "error", "msg" and "result", and IsResultValid reports whether a result map was found.
 */
using System.Collections.Generic;

public class APIResponse : BaseModel
{
    public bool IsError { get { return GetBool ("error"); } }
    public string Message { get { return GetString ("msg"); } }

    public IDictionary<string,object> Result { get { return Get<IDictionary<string, object>>("result");} }

    public bool IsResultValid { get { return null != Result; } }

	public APIResponse(IDictionary<string, object> doc) : base(doc) {}

	/// <summary>
	/// Builds a document holding only the "error" and "msg" keys, with no "result" entry, and
	/// passes it to the main constructor.
	/// </summary>
	public APIResponse(bool isError, string message) : this( new Dictionary<string, object> { { "error", isError }, { "msg", message } }) { }

    public override string ToString ()
    {
        return string.Format ("[APIResponse: IsError={0}, Message={1}, Result={2}, IsResultValid={3}]", IsError, Message, Result, IsResultValid);
    }

	
}
