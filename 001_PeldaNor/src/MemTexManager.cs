/*
 * Shows textures in the img RawImage: LoadSmall asks the shared CacheManager for the next URL in a
 * fixed list, cycling round it, and OnLoad assigns the result. Other methods load from Resources
 * or over WWW, or empty the image and the cache's memory. Start must run before LoadSmall, since
 * it fills the list.
 */
using PeldaNor.Cache;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class MemTexManager : MonoBehaviour {

	public string CACHE_PATH;
	List<string> fileList;
	public RawImage img;

	Texture tex;
	/// <summary>
	/// Starts at -1 so the first GetFile call moves it to index 0.
	/// </summary>
	int n = -1;

	// Use this for initialization
	void Start () {
		CACHE_PATH = Application.temporaryCachePath;



		fileList = new List<string>();

		fileList.Add("http://api.toyshop.example/img/0/0/11408028.png/1.0");
		fileList.Add("http://api.toyshop.example/img/0/0/12710033.png/1.0");

		fileList.Add("http://api.toyshop.example/img/0/0/12716027.png/1.0");

		fileList.Add("http://api.toyshop.example/img/0/0/12758028.png/1.0");

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void LoadSmall(RawImage img){
		CacheManager.Instance.LoadResource( GetFile(), ResourceType.TEXTURE, OnLoad, null, null, false);
	}

	string GetFile(){
		n++;

		// Wraps round: with four URLs, the fifth call raises n to 4, which resets it to 0.
		if(n >= fileList.Count){
			n = 0;
		}





		return fileList[n];
	}

	private void OnLoad(ulong id, System.Object resource)
	{
		img.texture = (Texture2D)resource;

		img.texture.name = "tex dos infernos";
		
	}

	public void LoadResource(RawImage img, string resource){
	
		img.texture = Resources.Load(resource) as Texture;
	
	}

	IEnumerator Load(RawImage img, string resource){ 

		WWW www = new WWW(resource); 
		yield return www; 
		img.texture = www.textureNonReadable; 
		tex = img.texture;
		this.Log("Loaded resource with " + Profiler.GetRuntimeMemorySize(tex));
	}

	public void Clear(RawImage img){
		img.texture = null;

		CacheManager.Instance.ClearMemCache();
	}

}
