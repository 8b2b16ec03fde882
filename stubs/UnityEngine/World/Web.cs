// Stand-in for WWW and WWWForm: real HTTP to loopback hosts through one HttpClient (see README).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// The outcome of one HTTP exchange; error is null on success.
	internal class WebResult
	{
		public long code;
		public string error;
		public byte[] body = new byte[0];
	}

	internal static class WebTransport
	{
		/// <summary>
		/// Every exchange ends after 30 seconds and reports "Request timeout", unlike Unity's WWW,
		/// which sets no such limit.
		/// </summary>
		static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler {
			UseProxy = false,
			RequestHeaderEncodingSelector = (name, req) => Encoding.UTF8,
			ResponseHeaderEncodingSelector = (name, req) => Encoding.UTF8,
		}) { Timeout = TimeSpan.FromSeconds(30) };

		static bool IsLoopback(Uri uri)
		{
			IPAddress ip;
			return uri.IsLoopback || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip));
		}

		// Starts the exchange at once and registers it with the loop, so its answer is there by the next frame.
		internal static Task<WebResult> Start(string method, string url, byte[] body, string contentType, IDictionary<string, string> headers, int timeoutSeconds = 0)
		{
			Uri uri;
			Task<WebResult> task;
			// Only loopback hosts are contacted; any other host gets an error at once, unlike
			// Unity, which sends to any host.
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
				task = Task.FromResult(new WebResult { error = "Malformed URL" });
			else if (!IsLoopback(uri))
				task = Task.FromResult(new WebResult { error = "Cannot resolve destination host" });
			else
				task = Exchange(method, uri, body, contentType, headers, timeoutSeconds);
			EngineLoop.TrackRequest(task);
			return task;
		}

		static async Task<WebResult> Exchange(string method, Uri uri, byte[] body, string contentType, IDictionary<string, string> headers, int timeoutSeconds)
		{
			var result = new WebResult();
			try {
				var msg = new HttpRequestMessage(new HttpMethod(method), uri);
				if (body != null) {
					msg.Content = new ByteArrayContent(body);
					if (contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				}
				if (headers != null) {
					foreach (var h in headers) {
						if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
						if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
							if (msg.Content != null) { msg.Content.Headers.Remove("Content-Type"); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value ?? ""); }
							continue;
						}
						msg.Headers.TryAddWithoutValidation(h.Key, h.Value ?? "");
					}
				}
				using (var cts = new System.Threading.CancellationTokenSource(timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : System.Threading.Timeout.InfiniteTimeSpan))
				using (HttpResponseMessage resp = await s_Client.SendAsync(msg, cts.Token).ConfigureAwait(false)) {
					result.code = (int)resp.StatusCode;
					result.body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (result.code >= 400) result.error = result.code + " " + resp.ReasonPhrase;
				}
			} catch (OperationCanceledException) {
				result.error = "Request timeout";
			} catch (Exception e) {
				result.error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			return result;
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public Dictionary<string, string> headers { get { return m_Headers; } }

		public byte[] data
		{
			get {
				var sb = new StringBuilder();
				foreach (var f in m_Fields) {
					if (sb.Length > 0) sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Task<WebResult> m_Task;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		// No post data means GET, as the engine does.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Task = WebTransport.Start(postData == null ? "GET" : "POST", url, postData, postData == null ? null : "application/x-www-form-urlencoded", headers);
		}

		public bool isDone { get { return m_Task.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }
		WebResult Result { get { return isDone ? m_Task.Result : null; } }

		public string error { get { return Result != null ? Result.error : null; } }
		public byte[] bytes { get { return Result != null ? Result.body : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public void Dispose() { }
	}
}
