// Part of the engine stand-in: WWW (a synchronous HttpClient request).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

		public string url { get; private set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			try
			{
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				foreach (var h in headers ?? new Dictionary<string, string>())
					if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
					{
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				if (req.Content != null && req.Content.Headers.ContentType == null) req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				// Send blocks, so the constructor returns only after the request has finished and
				// isDone is already true, whereas Unity's WWW returns at once and fills in while
				// the caller yields.
				using (HttpResponseMessage res = s_Client.Send(req))
				{
					using (var ms = new MemoryStream()) { res.Content.ReadAsStream().CopyTo(ms); bytes = ms.ToArray(); }
					if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
			isDone = true;
		}
	}
}
