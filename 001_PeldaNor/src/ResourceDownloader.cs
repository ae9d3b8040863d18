/*
 * On Start, sends one blocking HttpWebRequest to a fixed address with redirects disabled. The
 * response is closed unread, any exception is ignored, and the coroutine ends without yielding a
 * frame.
 */
using System.Collections;
using System.IO;
using System.Net;
using UnityEngine;

public class ResourceDownloader : MonoBehaviour
{
	public byte[] Data;

	void Start()
	{
		StartCoroutine(Download("http://static2.businessinsider.com/image/511d104a69bedd1f7c000012/grumpy-cat-still-hates-everyone-at-south-by-southwest.jpg"));
	}

	public IEnumerator Download(string url)
	{
		try
		{
			HttpWebRequest hRequest = WebRequest.Create(url) as HttpWebRequest;
			
			hRequest.AllowAutoRedirect = false;
			
			HttpWebResponse hResponse = hRequest.GetResponse() as HttpWebResponse;
			hResponse.Close();
		}
		catch
		{
		}
		
		yield break;
	}
}
