// Stand-in for UnityEngine (Unity engine): WWW, a real HTTP GET; a coroutine that yields it resumes when it is done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

		Task<HttpResponseMessage> request;
		string body, failure;
		bool finished;

		public WWW(string url)
		{
			try { request = client.GetAsync(url); }
			catch (Exception e) { failure = e.Message; finished = true; }
		}

		public bool isDone { get { return finished || request.IsCompleted; } }
		public string text { get { Finish(); return body; } }
		public string error { get { Finish(); return failure; } }

		// Waits for the answer; Unity gives an empty text and an error on failure.
		internal void Finish()
		{
			if (finished) return;
			finished = true;
			body = string.Empty;
			try
			{
				HttpResponseMessage r = request.GetAwaiter().GetResult();
				string content = r.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (r.IsSuccessStatusCode) body = content;
				else failure = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e)
			{
				failure = e.GetBaseException().Message;
			}
		}
	}
}
