/*
 * Serves an HTTP remote-inspection endpoint that receives requests on a background thread and runs
 * the requested scene commands on Unity's main thread. Awake starts an HttpListener, and
 * ListenerCallback handles each incoming request through HandleRequest. HandleRequest turns the
 * URL path into a command and stores it in commandWaitingToBeExecuted. Update then runs that
 * command and stores its string result in responseWaitingToBeReplied. Meanwhile the request thread
 * polls both fields until the result appears, then writes it back and clears it. Because the
 * listener waits for the next request only after the current one finishes, the two fields only
 * ever hold one request's data.
 */
using System;
using System.IO;
using System.Net;
using UnityEngine;

namespace RemoteInspector
{
    public class RemoteInspectorServer : MonoBehaviour
    {
        /// <summary>
        /// When true, Awake destroys this object in non-debug builds, so the listener is never
        /// created there.
        /// </summary>
        public bool DevelopmentBuildsOnly = true;
        public int port = 51004;

        public class HTTPContext
        {
            public HttpListenerContext context;
            public string path;

            public HTTPContext(HttpListenerContext inContext)
            {
                context = inContext;
            }

            /// <summary>
            /// The URL's decoded absolute path, without the query string; for example,
            /// "/GetSceneHierarchy" is matched in HandleRequest.
            /// </summary>
            public string Command { get { return WWW.UnEscapeURL(context.Request.Url.AbsolutePath); } }
            public HttpListenerRequest Request { get { return context.Request; } }
            public HttpListenerResponse Response { get { return context.Response; } }

            /// <summary>
            /// Sets 200 OK, and adds a UTF-8 text/plain body only for a non-empty string. The
            /// stream is left open because HandleRequest closes it.
            /// </summary>
            public void RespondWithString(string inString)
            {
                Response.StatusDescription = "OK";
                Response.StatusCode = (int)HttpStatusCode.OK;
                if (!string.IsNullOrEmpty(inString))
                {
                    Response.ContentType = "text/plain";
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(inString);
                    // The content length must be set before the body is written, because writing
                    // to the stream starts sending the response.
                    Response.ContentLength64 = bytes.Length;
                    Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Written by the Enqueue methods on the listener thread, and read and cleared by
        /// ProcessWaitingCommand on the main thread.
        /// </summary>
        IRemoteInspectorCommand commandWaitingToBeExecuted;
        /// <summary>
        /// Set from Execute on the main thread, then read and reset to null by HandleRequest after
        /// it replies.
        /// </summary>
        string responseWaitingToBeReplied;
		
        void Awake()
        {
            if (DevelopmentBuildsOnly && !Debug.isDebugBuild)
            {
                Destroy(gameObject);
                return;
            }

            // Keeps the server, and its running listener, alive across scene loads.
            DontDestroyOnLoad(gameObject);
            Debug.Log("Starting Remote Inspector server on port : " + port);
            listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            listener.BeginGetContext(new System.AsyncCallback(ListenerCallback), null);
        }

        /// <summary>
        /// Runs on the main thread, so commands can safely touch scene objects here.
        /// </summary>
        void Update()
        {
            ProcessWaitingCommand();
        }

        void EnqueueGetSceneHierarchyCommand()
        {
            commandWaitingToBeExecuted = new GetSceneHierarchyCommand();
        }
		
		void EnqueueActivateGameObjectCommand(HttpListenerRequest request)
        {
            commandWaitingToBeExecuted = GetObjectFromRequestBody<ActivateGameObjectCommand>(request);
        }
		
		void EnqueueDeactivateGameObjectCommand(HttpListenerRequest request)
        {
			commandWaitingToBeExecuted = GetObjectFromRequestBody<DeactivateGameObjectCommand>(request);
        }

        /// <summary>
        /// Reads the whole body in the request's encoding and parses it with JsonUtility. Any
        /// exception rises through HandleRequest to ListenerCallback, which answers 400.
        /// </summary>
        T GetObjectFromRequestBody<T>(HttpListenerRequest request)
        {
            string stringResponse;
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
                stringResponse = reader.ReadToEnd();
            return JsonUtility.FromJson<T>(stringResponse);
        }

        void ProcessWaitingCommand()
        {
            if (commandWaitingToBeExecuted != null)
            {
                responseWaitingToBeReplied = commandWaitingToBeExecuted.Execute();
                // Clearing the command is what ends the wait loop in HandleRequest, even when
                // Execute returned null.
                commandWaitingToBeExecuted = null;
            }
        }

        HttpListener listener;

        /// <summary>
        /// Runs on a thread-pool thread once a request arrives. Any exception from handling
        /// produces a 400 reply and closes the response.
        /// </summary>
        void ListenerCallback(IAsyncResult result)
        {
            var context = new HTTPContext(listener.EndGetContext(result));

            try
            {
                HandleRequest(context);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                context.Response.StatusDescription = "Bad Request";
                context.Response.Close();
            }
            finally
            {
                // Waiting for the next request is re-armed only here, after this request is done,
                // so requests are served one after another.
                listener.BeginGetContext(new System.AsyncCallback(ListenerCallback), null);
            }
        }

        void HandleRequest(HTTPContext context)
        {            
            bool CommandIsValid = false;
            Debug.Log("Handle request with command " + context.Command);
            switch (context.Command)
            {
                case "/GetSceneHierarchy":
                    CommandIsValid = true;
                    EnqueueGetSceneHierarchyCommand();
                    break;
                case "/ActivateGameObject":
                    CommandIsValid = true;
                    EnqueueActivateGameObjectCommand(context.Request);
                    break;
                case "/DeactivateGameObject":
                    CommandIsValid = true;
                    EnqueueDeactivateGameObjectCommand(context.Request);
                    break;
                default:
                    break;
            }

            // An unknown path gets a 404 with no body.
            if(CommandIsValid == false)
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                context.Response.StatusDescription = "Not Found";
            }
            else
            {
                // Blocks this listener thread, checking every 500 ms, until Update has executed
                // the command and cleared it.
                while(responseWaitingToBeReplied == null && commandWaitingToBeExecuted != null)
                {
                    System.Threading.Thread.Sleep(500);
                }
                // The command ran but Execute returned null, so the reply is a 400.
                if (responseWaitingToBeReplied == null)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    context.Response.StatusDescription = "Bad Request";
                }
                else
                    context.RespondWithString(responseWaitingToBeReplied);

                responseWaitingToBeReplied = null;
            }

            // Closing the output stream finishes the response and sends it to the client.
            context.Response.OutputStream.Close();

        }
    }
}
