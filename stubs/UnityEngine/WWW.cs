// Part of the engine stand-in: WWW (a synchronous HttpClient request) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

		public string url { get; private set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public float progress { get { return isDone ? 1 : 0; } }
		public Texture2D texture { get { return new Texture2D(8, 8) { name = url }; } }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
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
				using (HttpResponseMessage res = s_Client.Send(req))
				{
					using (var ms = new MemoryStream()) { res.Content.ReadAsStream().CopyTo(ms); bytes = ms.ToArray(); }
					if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
			isDone = true;
		}

		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		readonly List<string> m_Fields = new List<string>();
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
		public void AddField(string fieldName, string value) { m_Fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields)); } }
	}
}
