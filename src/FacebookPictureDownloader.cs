using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads a profile picture by URL into a texture; the callback gets null when it fails.
/// </summary>
public class FacebookPictureDownloader
{
	public static void DownloadPictureFromURL(string url, Action<Texture2D> callback)
	{
		Coroutiner.StartCoroutine(Download(url, callback));
	}

	private static IEnumerator Download(string url, Action<Texture2D> callback)
	{
		WWW www = new WWW(url);
		yield return www;

		Texture2D texture = null;
		if (string.IsNullOrEmpty(www.error))
		{
			texture = new Texture2D(2, 2);
			if (!texture.LoadImage(www.bytes)) { texture = null; }
		}
		if (callback != null) { callback(texture); }
	}
}
