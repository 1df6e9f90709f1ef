using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Shows an image from a URL on the UITexture of its object. Images are kept in the data folder
/// (ImageCache), so each URL is downloaded once.
/// </summary>
public class ImageDownloader : MonoBehaviour
{
	private static string CachePath(string url)
	{
		string folder = Path.Combine(Application.persistentDataPath, "ImageCache");
		Directory.CreateDirectory(folder);
		return Path.Combine(folder, Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))));
	}

	/// <summary>
	/// Null when the image is already cached, else the download to run as a job.
	/// </summary>
	public static IEnumerator DownloadOrGetCachedImage(string url)
	{
		return File.Exists(CachePath(url)) ? null : Download(url);
	}

	private static IEnumerator Download(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			File.WriteAllBytes(CachePath(url), www.bytes);
		}
	}

	public void LoadImage(string url, Action<bool> callback)
	{
		StartCoroutine(Load(url, callback));
	}

	/// <summary>
	/// As LoadImage, handing item back to the callback.
	/// </summary>
	public void LoadImage<T>(string url, T item, Action<bool, T> callback)
	{
		StartCoroutine(Load(url, (status) => callback(status, item)));
	}

	private IEnumerator Load(string url, Action<bool> callback)
	{
		string path = CachePath(url);
		if (!File.Exists(path))
		{
			yield return Download(url);
		}
		bool status = false;
		if (File.Exists(path))
		{
			Texture2D texture = new Texture2D(2, 2);
			status = texture.LoadImage(File.ReadAllBytes(path));
			if (status)
			{
				GetComponent<UITexture>().mainTexture = texture;
			}
		}
		if (null != callback)
		{
			callback(status);
		}
	}
}
