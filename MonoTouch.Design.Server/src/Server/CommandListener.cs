/*
 * Runs the design server's request loop. A listener receives a serialized CommandRequest over a
 * Unix socket or HTTP, deserializes it with a shared BinaryFormatter and passes it to
 * HandleRequest. HandleRequest builds a Router that tries each route by verb and path prefix, then
 * runs the handler that matches and stores its response. Handlers create sessions, load XML,
 * images or assemblies into a SessionController, or convert XML with ibtool. The stored response
 * is sent when the Router is disposed.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MonoTouch.UIKit;
using MonoTouch.Foundation;
using MonoTouch.Design;
using MonoTouch.Design.Types;
using Mono.Unix;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace MonoTouch.Design.Server
{
	public abstract class CommandListener
	{
		/// <summary>
		/// All requests on every thread share this formatter, so each Serialize and Deserialize
		/// call below takes a lock on it.
		/// </summary>
		protected static readonly BinaryFormatter serializer = new BinaryFormatter { Binder = new RequestBinder () };
		/// <summary>
		/// Maps a session id to its controller. CreateSession adds entries and HandleRequest reads
		/// them to build routes, and both do so under a lock on this dictionary.
		/// </summary>
		private Dictionary<string, SessionController> sessions;

		public abstract void Listen ();

		public CommandListener ()
		{
			sessions = new Dictionary<string, SessionController> ();
		}

		/// <summary>
		/// Every route is checked against the same request. A handler runs only when the route's
		/// verb equals the request verb and its path is a prefix of the request path. If a later
		/// route also matched, its response would replace the earlier one.
		/// </summary>
		protected void HandleRequest (IRequestContext ctx)
		{
			using (var router = new Router (ctx)) {
				router.Route<DesignSession> (RequestVerb.Put, "/1/session", CreateSession);

				router.Route<string> (RequestVerb.Post, "/1/convert", ConvertXml);

				// Each known session gets its own xml, image and assembly routes built from its
				// id, so /1/session/{id}/xml reaches that session's controller.
				lock (sessions) {
					foreach (var kvp in sessions) {
						string id = kvp.Key;
						var controller = kvp.Value;

						router.Route<SessionController, object[] > (RequestVerb.Post, string.Format ("/1/session/{0}/xml", id), LoadXml, controller);
						router.Route<SessionController, object> (RequestVerb.Post, string.Format ("/1/session/{0}/image", id), PostImage, controller);
						router.Route<SessionController, SerializableDictionary<CustomClassInfo>> (RequestVerb.Post, string.Format ("/1/session/{0}/assembly", id), LoadAssembly, controller);
					}
				}

				// RouteFound is set as soon as a route matches, even if its handler then throws,
				// so only unmatched requests get a 404.
				if (!router.RouteFound) {
					LoggingService.LogError ("Unrecognized request: {0} {1}", ctx.Request.Verb, ctx.Request.Path);
					router.ErrorResponse (404, string.Format ("Couldn't {0} {1}", ctx.Request.Verb, ctx.Request.Path));
				}
			}
		}

		/// <summary>
		/// Draws GUIDs until one is not already a key, registers a new controller under it and
		/// returns that controller's session. Holding the lock keeps the key check and the Add
		/// together.
		/// </summary>
		DesignSession CreateSession (CommandRequest request, object unused)
		{
			lock (sessions) {
				string id;
				do {
					id = Guid.NewGuid ().ToString ();
				} while (sessions.ContainsKey (id));

				var controller = new SessionController (id);
				sessions.Add (id, controller);
				return controller.Session;
			}
		}

		object[] LoadXml (CommandRequest untypedRequest, SessionController controller)
		{
			CommandRequest<string> request = untypedRequest as CommandRequest<string>;
			if (request == null) {
				LoggingService.LogError ("Invalid request: {0}", untypedRequest);
				throw new HttpException (400, "Bad request");
			}

			// viewstohide is a comma-separated list with empty entries dropped, so "a,,b" gives
			// two names. Without the parameter, null is passed on.
			string[] viewsToHide = null;
			if (request.Parameters != null && request.Parameters.ContainsKey ("viewstohide")) {
				viewsToHide = request.Parameters["viewstohide"].Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
			}

			XElement root;
			try {
				root = XDocument.Parse (request.Payload).Root;
			} catch (XmlException xe){
				LoggingService.LogError ("Invalid XML posted to LoadXml:", xe);
				throw new HttpException (400, "Bad request");
			}

			// A batch root is loaded child by child, with results in element order. Any other root
			// is loaded once and still returned as a one-item array, so the caller always receives
			// an array.
			if (root.Name.LocalName == "batch")
				return root.Elements ().Select (e => controller.LoadXml (e, viewsToHide)).ToArray ();
			else
				return new object[] { controller.LoadXml (root, viewsToHide) };
		}

		object PostImage (CommandRequest untypedRequest, SessionController controller)
		{
			var request = untypedRequest as CommandRequest<ImageResource[]>;
			if (request == null) {
				LoggingService.LogError ("Invalid request: {0}", untypedRequest);
				throw new HttpException (400, "Bad request");
			}
			// Returning null makes the Router answer 204 with no payload.
			controller.PostImageResource (request.Payload);
			return null;
		}

		SerializableDictionary<CustomClassInfo> LoadAssembly (CommandRequest untypedRequest, SessionController controller)
		{
			var request = untypedRequest as CommandRequest<AssemblyResource[]>;
			if (request == null) {
				LoggingService.LogError ("Invalid request: {0}", untypedRequest);
				throw new HttpException (400, "Bad request");
			}
			controller.LoadAssemblies (request.Payload);

			return controller.CustomClassManager.Classes;
		}

		string ConvertXml (CommandRequest untypedRequest, object unused)
		{
			var request = untypedRequest as CommandRequest<string>;
			if (request == null) {
				LoggingService.LogError ("Invalid request: {0}", untypedRequest);
				throw new HttpException (400, "Bad request");
			}
			string xml = request.Payload;

			XElement root;
			try {
				root = XDocument.Parse (xml).Root;
			} catch (XmlException xe){
				LoggingService.LogError ("Invalid XML posted to ConvertXml:", xe);
				throw new HttpException (400, "Bad request");
			}

			string formatTypeName;
			FileFormat format;
			Type formatType;
			// The from parameter is used only when it names a loadable type deriving from
			// FileFormat. Otherwise the format is detected from the root element. An exception
			// from Activator.CreateInstance reaches the Router and becomes a 500.
			if (request.Parameters != null && request.Parameters.TryGetValue ("from", out formatTypeName) && (formatType = Type.GetType (formatTypeName, false)) != null && typeof (FileFormat).IsAssignableFrom (formatType))
				format = (FileFormat) Activator.CreateInstance (formatType);
			else
				format = FileFormat.GetFormat (root);

			// The ibtool path is built under the Xcode developer root. A null result from
			// TryConvert is answered with 204.
			return format.TryConvert (Path.Combine (SessionController.XcodeDeveloperRoot, "usr", "bin", "ibtool"), xml);
		}

		// Requests come from the network, so only the request types and the framework types they hold are read from
		// them; any other type is refused before an object of it is made.
		class RequestBinder : SerializationBinder
		{
			/// <summary>
			/// The comparer entry is the runtime type of the default string comparer, which a
			/// serialized Dictionary with string keys carries along with its entries.
			/// </summary>
			static readonly HashSet<Type> allowed = new HashSet<Type> {
				typeof (CommandRequest), typeof (CommandRequest<>), typeof (RequestVerb), typeof (string),
				typeof (ImageResource), typeof (AssemblyResource), typeof (Dictionary<,>), typeof (KeyValuePair<,>),
				EqualityComparer<string>.Default.GetType (),
			};

			public override Type BindToType (string assemblyName, string typeName)
			{
				// Passing true makes an unknown type name throw, so deserialization fails instead
				// of binding to null.
				var type = Type.GetType (typeName + ", " + assemblyName, true);
				if (!IsAllowed (type))
					throw new SerializationException ("A request cannot hold a " + type);
				return type;
			}

			/// <summary>
			/// Checks recursively. Primitives and listed types pass, an array passes if its element
			/// type does, and a generic passes if its definition is listed and each argument
			/// passes. For example, CommandRequest&lt;ImageResource[]&gt; passes through
			/// CommandRequest&lt;&gt;, then ImageResource[], then ImageResource.
			/// </summary>
			static bool IsAllowed (Type type)
			{
				if (type.IsPrimitive || allowed.Contains (type))
					return true;
				if (type.IsArray)
					return IsAllowed (type.GetElementType ());
				return type.IsGenericType && allowed.Contains (type.GetGenericTypeDefinition ()) && type.GetGenericArguments ().All (IsAllowed);
			}
		}

		/// <summary>
		/// Carries a status out of a handler, and Router.Route turns it into an error response with
		/// that status instead of a 500.
		/// </summary>
		class HttpException : Exception
		{
			public int StatusCode { get; private set; }

			public HttpException (int statusCode, string message) : base (message)
			{
				StatusCode = statusCode;
			}
		}

		/// <summary>
		/// One transport exchange, consisting of a request that is already deserialized and a way
		/// to send back a single response.
		/// </summary>
		protected interface IRequestContext
		{
			CommandRequest Request { get; }
			void SendResponse (CommandResponse response);
		}

		class Router : IDisposable
		{
			IRequestContext ctx;
			CommandResponse response;

			public bool RouteFound { get; private set; }

			public Router (IRequestContext ctx)
			{
				this.ctx = ctx;
			}

			public void Route<TReturn> (RequestVerb method, string path, Func<CommandRequest, object, TReturn> action)
				where TReturn : class
			{
				Route<object, TReturn> (method, path, action, null);
			}

			public void Route<TSession, TReturn> (RequestVerb method, string path, Func<CommandRequest, TSession, TReturn> action, TSession session)
				where TSession : class
				where TReturn : class
			{
				if (ctx.Request.Verb != method)
					return;

				if (!ctx.Request.Path.StartsWith (path))
					return;

				try {
					RouteFound = true;
					var result = action (ctx.Request, session);
					// A non-null result becomes a 200 that carries it, and null becomes a 204 with
					// no payload.
					if (result != null) {
						response = new CommandResponse<TReturn> {
							ContentType = "application/octet-stream",
							Status = 200,
							Payload = result,
						};
					} else {
						response = new CommandResponse {
							Status = 204,
						};
					}
				} catch (HttpException he) {
					ErrorResponse (he.StatusCode, he.Message);
				} catch (Exception e) {
					// Any other exception is logged and answered with a 500 that wraps it.
					LoggingService.LogError ("UNHANDLED EXCEPTION:", e);
					ExceptionResponse (500, e);
				}
			}

			public void ErrorResponse (int code, string message)
			{
				response = new CommandResponse<string> {
					Status = code,
					Exception = new ProxiedException(new ApplicationException (message)),
					Payload = message,
				};
			}

			public void ExceptionResponse (int code, Exception e)
			{
				response = new CommandResponse {
					Status = code,
					Exception = new ProxiedException(e),
				};
			}

			/// <summary>
			/// Sends the last stored response, if any. Send failures are swallowed, so disposing
			/// never throws out of HandleRequest.
			/// </summary>
			public void Dispose ()
			{
				try {
					if (response != null)
						ctx.SendResponse (response);
				} catch {
				}
			}
		}
	}

	public class UnixCommandListener : CommandListener
	{
		UnixListener listener;

		public UnixCommandListener (string socketPath)
		{
			LoggingService.LogInfo ("Listener setup on end point: {0}", socketPath);
			listener = new UnixListener (socketPath);
		}

		public override void Listen ()
		{
			listener.Start ();
			ThreadPool.QueueUserWorkItem (AcceptLoop);
		}

		void AcceptLoop (object state)
		{
			// Clients are served one at a time. Each connection carries one request and one
			// response and is closed by the using block, and any failure is logged before the loop
			// goes on.
			while (true) {
				try {
					using (UnixClient client = listener.AcceptUnixClient ()) {
						var ctx = new UnixContext (client);
						HandleRequest (ctx);
					}
				} catch (Exception e) {
					LoggingService.LogError ("Failed to retrieve request", e);
				}
			}
		}

		class UnixContext : IRequestContext
		{
			UnixClient client;

			public CommandRequest Request { get; private set; }

			public UnixContext (UnixClient client)
			{
				this.client = client;
				lock (serializer) {
					// The request is read in the constructor, so an unreadable payload throws
					// before HandleRequest builds a Router.
					Request = (CommandRequest) serializer.Deserialize (new RobustifiedStream (client.GetStream ()));
				}
			}

			public void SendResponse (CommandResponse response)
			{
				lock (serializer) {
					serializer.Serialize (client.GetStream (), response);
				}
			}
		}
	}

	public class HttpCommandListener : CommandListener
	{
		HttpListener listener;

		public HttpCommandListener (string port)
		{
			listener = new HttpListener ();
			// The + wildcard accepts any host name on the given port.
			listener.Prefixes.Add ("http://+:" + port + "/");
		}

		public override void Listen ()
		{
			listener.Start ();
			listener.BeginGetContext (HandleRequest, null);
		}

		void HandleRequest (IAsyncResult iar)
		{
			HttpListenerContext context = null;
			try {
				context = listener.EndGetContext (iar);
			} catch (Exception e) {
				LoggingService.LogError ("Failed to retrieve request", e);
			}
			// The next accept is started before this request is handled, even after a failed
			// EndGetContext, so the listener keeps accepting. As a result, requests may be handled
			// on several threads at once.
			listener.BeginGetContext (HandleRequest, null);
			if (context == null)
				return;

			try {
				base.HandleRequest (new HttpContext (context));
			} catch (Exception e) {
				// A body that holds no request is answered as a bad request.
				LoggingService.LogError ("Failed to retrieve request", e);
				context.Response.StatusCode = 400;
				context.Response.Close ();
			}
		}

		class HttpContext : IRequestContext
		{
			HttpListenerContext ctx;

			public CommandRequest Request { get; private set; }

			public HttpContext (HttpListenerContext ctx)
			{
				this.ctx = ctx;
				lock (serializer) {
					Request = (CommandRequest) serializer.Deserialize (new BufferedStream (ctx.Request.InputStream));
				}
			}

			public void SendResponse (CommandResponse response)
			{
				// The response is serialized into memory first so that ContentLength64 can be set
				// before the body is written, and the lock is held only during serialization.
				// Disposing the BufferedStream flushes it and closes the response output stream.
				using (MemoryStream ms = new MemoryStream ()) {
					
					lock (serializer) {
						serializer.Serialize (ms, response);
					}

					ctx.Response.ContentType = "application/octet-stream";
					ctx.Response.ContentLength64 = ms.Length;

					using (var o = new BufferedStream (ctx.Response.OutputStream)) {
						ms.WriteTo (o);
					}
				}
			}
		}
	}
}
