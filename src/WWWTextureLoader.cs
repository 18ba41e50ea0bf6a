/*
 * Downloads images by URL on a small background thread pool, turns them into textures on the main
 * thread and caches one texture per URL. Load answers from the cache, joins a download already in
 * progress, or starts a coroutine. The coroutine checks the worker once per frame, then calls the
 * waiting handlers and removes the URL from the pending map. Unload destroys a cached texture.
 */
using UnityEngine;
using System.Collections;
using Amib.Threading;
using EvdaFen.Net.FileDownloader;
using System.IO;
using System.Linq;
using System.Collections.Generic;

public class WWWTextureLoader:MonoBehaviour {
	private static WWWTextureLoader mInstance;
	private static SmartThreadPool _stp;
	/// <summary>
	/// Created on first use with one to four lowest-priority workers; idle workers stop after the
	/// timeout, and worker exceptions go to the Unity log.
	/// </summary>
	private static SmartThreadPool STP
	{
		get
		{
			if (_stp == null)
			{
				STPStartInfo stpStartupInfo = new Amib.Threading.STPStartInfo();
				stpStartupInfo.IdleTimeout = 10000;
				stpStartupInfo.MaxWorkerThreads = 4;
				stpStartupInfo.MinWorkerThreads = 1;
				stpStartupInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;
				_stp = new SmartThreadPool(stpStartupInfo);
				_stp.ExceptionDelegate += Debug.LogException;
			}
			return _stp;
		}
	}
	public  static WWWTextureLoader Instance {
		get {
			if (mInstance == null) {
				GameObject obj=new GameObject("WWWTextureLoader");
				mInstance = obj.AddComponent<WWWTextureLoader>();
			}
			return mInstance;
		}
	}
	
	public List<Texture2D> TextureList;
	
	private Dictionary<string,Texture2D> LoadedImages;
	
	private Dictionary<string,System.Action<Texture2D>> LoadingImages;
	
	public void Load(string url,System.Action<Texture2D> completionHandler)
	{
		if (LoadedImages != null && LoadedImages.ContainsKey (url)) {
			completionHandler(LoadedImages[url]);
			return;
		}
		if (LoadingImages != null && LoadingImages.ContainsKey (url)) {
			// Later callers for the same URL are chained onto the pending delegate, so one
			// download serves them all.
			LoadingImages[url]+=completionHandler;
			return;		
		}
		if(LoadingImages==null)
		{
			LoadingImages = new System.Collections.Generic.Dictionary<string, System.Action<Texture2D>>();
		}
		LoadingImages.Add (url, completionHandler);
		
		StartCoroutine (fetchImageAtUrl (url));	
	}
	
	public IEnumerator fetchImageAtUrl(string url)
	{
		
		MemoryStream ms = new MemoryStream();
		HTTPRequestFileDownloader http=new HTTPRequestFileDownloader(url,ms);
		var res=STP.QueueWorkItem(()=>
		{
			long ms1=0;
			long ms2=0;
			var sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			http.Download();
			ms1 = sw.ElapsedMilliseconds;
			sw.Stop();
		});
		while (!res.IsCompleted)
		{
			yield return new WaitForEndOfFrame();
		}
		// An empty stream counts as a failed download: the handlers receive null and nothing is
		// cached.
		if (ms.Length == 0) {
			Debug.Log("Error attempting to load image: Test"); // Report what went wrong.
			if(LoadingImages.ContainsKey(url))
				LoadingImages[url](null);
			ms.Close();
		}
		else
		{
			if(LoadingImages.ContainsKey(url))
			{
				if(LoadedImages==null) {
					LoadedImages=new Dictionary<string, Texture2D>();
				}
				// LoadImage resizes the 2x2 texture to the image's size, and passing true makes it
				// non-readable afterwards.
				Texture2D t = new Texture2D(2,2);
				t.LoadImage(ms.ToArray(),true);
				LoadedImages.Add(url,t);
				LoadedImages[url].name=url;
				// TextureList mirrors the cache's values and is rebuilt after each add or remove.
				TextureList = LoadedImages.Select(x=>x.Value).ToList();
				LoadingImages[url](LoadedImages[url]);
			}
			ms.Close();
		}
		LoadingImages.Remove(url);
	}
	
	public void Unload(string url)
	{
		if (LoadedImages != null && LoadedImages.ContainsKey (url)) {
			Destroy(LoadedImages [url]);
			LoadedImages.Remove (url);
			TextureList = LoadedImages.Select(x=>x.Value).ToList();
		}
	}
}
