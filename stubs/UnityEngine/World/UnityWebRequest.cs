// Stand-in for UnityWebRequest and its handlers: real HTTP to loopback hosts through the WWW transport (see README).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Experimental.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_Data;
		public string text { get { return m_Data != null ? Encoding.UTF8.GetString(m_Data) : null; } }
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class UploadHandler : IDisposable
	{
		internal byte[] m_Data;
		public byte[] data { get { return m_Data; } }
		public string contentType { get; set; }
		public void Dispose() { }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { m_Data = data; }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
		public UnityWebRequest webRequest { get; private set; }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		volatile WebResult m_Result;
		UnityWebRequestAsyncOperation m_Operation;

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
		}

		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			var form = new WWWForm();
			foreach (var f in formFields) form.AddField(f.Key, f.Value);
			return Post(uri, form);
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var up = new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" };
			return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = up };
		}

		WebResult Result { get { return m_Result; } }
		public string error { get { return Result != null ? Result.error : null; } }
		public bool isNetworkError { get { return Result != null && Result.error != null && Result.code == 0; } }
		public bool isError { get { return isNetworkError; } }

		public UnityWebRequestAsyncOperation Send()
		{
			if (m_Operation != null) return m_Operation;
			byte[] body = uploadHandler != null ? uploadHandler.data : null;
			string type = uploadHandler != null ? uploadHandler.contentType : null;
			// A URL whose host is not loopback fails at once with code 0 and an error, so
			// isNetworkError reads true, unlike Unity, which would try to reach that host.
			Task<WebResult> task = WebTransport.Start(method, url, body, type, m_Headers, timeout);
			UnityWebRequestAsyncOperation op = m_Operation = new UnityWebRequestAsyncOperation(this);
			// The tracked continuation fills the handler before the request reads as done.
			EngineLoop.TrackRequest(task.ContinueWith(t => {
				if (downloadHandler != null) downloadHandler.m_Data = t.Result.body;
				m_Result = t.Result;
				op.MarkDone();
			}, TaskContinuationOptions.ExecuteSynchronously));
			return m_Operation;
		}

		public void Dispose() { }
	}
}
