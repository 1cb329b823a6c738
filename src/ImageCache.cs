using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public static class ImageCache
{

	static public string IMAGECACHE_PATH = Application.temporaryCachePath + "/unity";

	/// <summary>
	/// 有効な日本語をファイル名に含められます。
	/// </summary>
	static public string URLToFileName(string url)
	{
		byte[] data = Encoding.UTF8.GetBytes(url);
		SHA1 sha1 = new SHA1CryptoServiceProvider();
		byte[] hashBytes = sha1.ComputeHash(data);
		
		StringBuilder sb = new StringBuilder();
		
		for (int i = 0; i < hashBytes.Length; i++)
		{
			// SHA-1 yields 20 bytes at two hex digits each, so every name is 40 characters of 0-9
			// and A-F whatever the URL holds.
			sb.AppendFormat("{0:X2}", hashBytes[i]);
		}
		
		return sb.ToString();
	}

	static public bool ExistsURLImage(string imgName)
	{
		return ExistsImage (URLToFileName (imgName));
	}

	static public bool ExistsImage(string imgName)
	{
		string path=GetCachePath4FileIO(imgName);
		if(File.Exists(path)){
			return true;
		}
		return false;
	}

	static public byte[] GetCachedData(string filename)
	{
		string path = IMAGECACHE_PATH + "/" + filename;
		
		if (File.Exists(path))
		{
			return File.ReadAllBytes(path);
		}
		
		return null;
	}

	static public byte[] GetCachedDataFromURL(string url)
	{
		return GetCachedData(URLToFileName(url));
	}

	static public string GetCachePath(string imgName)
	{
		return string.Format ("file://{0}/{1}", IMAGECACHE_PATH, imgName);
	}

	static public string GetCachePathFromURL(string url)
	{
		return GetCachePath (URLToFileName (url));
	}

	static public void write2CacheImage(string imgName,byte[] bytes,System.Action action = null){
		System.IO.Directory.CreateDirectory (IMAGECACHE_PATH);

		// Empty bytes return after the directory is made, without calling action.
		if (bytes.Length <= 0) {
			return;
		}
		
		string path = GetCachePath4FileIO (imgName);
		if (File.Exists (path)) {
			if(action!=null){ action(); }
			return;
		}

		// Bytes go to a temporary name first so that the final name only appears once the write is
		// complete.
		string tmpName=Convert.ToString(Time.time*1000f)+"_"+UnityEngine.Random.Range(0,1000)+"_"+UnityEngine.Random.Range(0,1000);
		string tmpPath = GetCachePath4FileIO (tmpName);

		Texture2D texture=new Texture2D(4,4);
		texture.LoadImage(bytes);
		// Bytes that decode to an 8x8 texture are dropped without caching, and action is not
		// called.
		if(texture.width==8 && texture.height == 8){
			UnityEngine.Object.Destroy(texture);
			return;
		}
		UnityEngine.Object.Destroy(texture);
		texture=null;
		File.WriteAllBytes(tmpPath,bytes);
		//まだ実際のパスにファイルがなければ保存
		if(!ImageCache.ExistsImage(imgName)){
			File.Move(tmpPath,path);
		}else{
			File.Delete(tmpPath);
		}
		if(action!=null){ action(); }
	}

	static string GetCachePath4FileIO(string imgName){
		return string.Format ("{0}/{1}", IMAGECACHE_PATH, imgName);
	}

	static public void DeleteImageCacheAtPath(string imgName)
	{
		string path = string.Format ("{0}/{1}", IMAGECACHE_PATH, imgName);
		UnityEngine.Debug.LogWarning("Delete File:" + path);
		
		File.Delete(path);
	}
}
