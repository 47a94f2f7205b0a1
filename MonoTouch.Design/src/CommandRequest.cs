using System;
using System.Collections.Generic;

namespace MonoTouch.Design.Types
{
	/// <summary>
	/// A request to the design server: a verb and a path such as "/1/session", with optional parameters.
	/// </summary>
	[Serializable]
	public class CommandRequest
	{
		public RequestVerb Verb { get; set; }
		public string Path { get; set; }
		public IDictionary<string, string> Parameters { get; set; }
	}

	[Serializable]
	public class CommandRequest<T> : CommandRequest
	{
		public T Payload { get; set; }
	}

	/// <summary>
	/// The server's answer: an HTTP-like status, and the exception when the request failed.
	/// </summary>
	[Serializable]
	public class CommandResponse
	{
		public int Status { get; set; }
		public string ContentType { get; set; }
		public ProxiedException Exception { get; set; }
	}

	[Serializable]
	public class CommandResponse<T> : CommandResponse
	{
		public T Payload { get; set; }
	}
}
