// Stand-in for UnityEngine's WWW and WWWForm: a real HTTP request on a background task.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		static readonly List<Task> unsettled = new List<Task>();

		volatile bool done;
		byte[] data = new byte[0];
		string err;

		public string url { get; private set; }

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData) : this(url, postData ?? new byte[0], null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task t = Task.Run(() => Fetch(postData, headers));
			lock (unsettled) unsettled.Add(t);
		}

		// Game time is virtual (a fixed step a frame), so a request is given up to 10 s of real time to
		// answer before the next frame: to the game the network is as quick as a frame.
		internal static void Settle()
		{
			Task[] pending;
			lock (unsettled)
			{
				pending = unsettled.ToArray();
				unsettled.Clear();
			}
			if (pending.Length > 0) Task.WaitAll(pending, 10000);
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
						{
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using (HttpResponseMessage res = await client.SendAsync(req))
				{
					data = await res.Content.ReadAsByteArrayAsync();
					if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				err = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// Only ever 0 or 1 here; Unity's WWW reports fractional progress while it downloads.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text { get { return done ? Encoding.UTF8.GetString(data) : ""; } }

		public Texture2D texture
		{
			get
			{
				// Always an empty 0 by 0 texture named after the url, where Unity's WWW decodes
				// the downloaded image into the texture.
				Texture2D t = new Texture2D(0, 0);
				t.name = url;
				return t;
			}
		}

		/// <summary>
		/// Does nothing here; Unity's Dispose aborts a download still in progress.
		/// </summary>
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
		}
	}
}
