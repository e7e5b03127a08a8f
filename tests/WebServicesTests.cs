/*
 * Tests the remote services layer with an in-memory queue in place of a network transport. A call
 * prepares a web message and the message goes to the queue, but answers reach the call's result or
 * error callback only during a TimedUpdate. EchoQueue answers each message with its own post data,
 * or fails it while Down. That lets the tests check headers, retries, connection messages, several
 * calls packed into one post and the message ids in each post. The last test starts the web server
 * on a free local port and reads a page over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GalsaNia.Core.Application;
using GalsaNia.Core.Messages;
using GalsaNia.Core.Service;
using GalsaNia.Core.WebServices;
using Newtonsoft.Json;
using Xunit;

namespace GalsaNia.Core.Tests
{
    /// <summary>
    /// Passes serializing straight to Newtonsoft.Json for the services under test.
    /// </summary>
    class NewtonsoftConverter : IJsonConverter
    {
        public string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public T DeserializeObject<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }
    }

    /// <summary>
    /// A missing key throws KeyNotFoundException from the dictionary indexer, so every key the
    /// services read must be configured.
    /// </summary>
    class DictionaryConfig : Dictionary<string, string>, IConfig
    {
        public string GetValue(string key)
        {
            return this[key];
        }
    }

    /// <summary>
    /// A transport that answers each message with its own post data, or fails it while Down.
    /// </summary>
    class EchoQueue : IWebMessageQueue
    {
        public readonly List<WebMessage> Sent = new List<WebMessage>();
        public readonly List<string> SentPostData = new List<string>();
        /// <summary>
        /// Messages wait here from Send until Receive takes them, oldest first, so answers come
        /// back in the order they were sent.
        /// </summary>
        readonly Queue<WebMessage> _answered = new Queue<WebMessage>();
        public bool Down;
        public int Resets;

        public int Timeout { get; set; }
        public int MaxTimeout { get; set; }
        public bool DebugSession { get; set; }
        public string SessionId { get; set; }

        public void Init()
        {
        }

        public void Send(WebMessage message)
        {
            Sent.Add(message);
            SentPostData.Add(message.postData);
            // While Down, the message fails with ConnectFailure and the error text down; otherwise
            // the result is the post data itself, so an answer shows exactly what was sent.
            message.status = Down ? WebExceptionStatus.ConnectFailure : WebExceptionStatus.Success;
            message.error = Down ? "down" : null;
            message.result = Down ? null : message.postData;
            _answered.Enqueue(message);
        }

        public bool HasNewMessages()
        {
            return _answered.Count > 0;
        }

        public WebMessage Receive()
        {
            return _answered.Dequeue();
        }

        /// <summary>
        /// Only counts calls, which the retry test checks after ResetQueueTries.
        /// </summary>
        public void Reset()
        {
            Resets++;
        }
    }

    /// <summary>
    /// A game's remote call: posts its method and parameters, led by a message id, and hands the
    /// answer text on.
    /// </summary>
    class EchoCall : AsyncCall<string>
    {
        public EchoCall(BaseService service) : base(service, service.BuildUrl("echo"))
        {
        }

        public override void PrepareMessage(WebMessage message, params object[] parameters)
        {
            // The message id goes first in params, ahead of the caller's parameters, so the first
            // caller value sits at index 1; BuildPostData then fills the postData that the queue
            // echoes.
            message.originalParameters = parameters;
            message.currentPostData = new WebMessagePostData
            {
                method = "echo",
                @params = new object[] { MultiAsyncCall.BASIC_MESSAGE_ID_PREFIX + message.requestId }.Concat(parameters).ToArray()
            };
            message.BuildPostData();
        }

        public override void HandleResult(WebMessage message, string resultText)
        {
            // Hands the echoed text to the call's result listeners unchanged.
            FireResult(resultText);
        }
    }

    public class WebServicesTests
    {
        readonly MessageBus _bus = new MessageBus();
        readonly EchoQueue _queue = new EchoQueue();
        readonly RemoteServices _remote;
        readonly List<bool> _connection = new List<bool>();

        public WebServicesTests()
        {
            // The bus goes into the shared ServiceLocator before RemoteServices is built; each
            // ServerTimeOutMessage adds its ConnectionEstablished flag to _connection, in order.
            ServiceLocator.Instance.AddService<IMessageBus>(_bus);
            _bus.Subscribe<ServerTimeOutMessage>(m => _connection.Add(m.ConnectionEstablished));
            _remote = new RemoteServices(new NewtonsoftConverter(), _queue);
        }

        void Configure(string credentials)
        {
            // maxRetries 3 shows up below as three sends before a failure is reported; the timeout
            // and debug values are copied onto the queue.
            _remote.Configure(new DictionaryConfig
            {
                { "remote/endpoint", "http://localhost/api/" },
                { "remote/credentials", credentials },
                { "maxRetries", "3" },
                { "timeout", "1000" },
                { "maxTimeout", "5000" },
                { "debug/debugsession", "true" },
                { "debug/sessionid", "s1" },
            });
        }

        [Fact]
        public void CallIsAnsweredThroughTheQueue()
        {
            Configure("user:secret");
            var call = new EchoCall(new BaseService(_remote, "echo"));
            string result = null;

            // The result stays null after Call and is set only once TimedUpdate hands the echoed
            // answer on.
            call.Call(r => result = r, null, "ping");
            Assert.Null(result);
            _remote.TimedUpdate(0.1f);

            var sent = _queue.Sent.Single();
            Assert.Equal("http://localhost/api/", sent.url);
            // The header is HTTP Basic: Basic followed by the Base64 of the UTF-8 credentials.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user:secret")), sent.headers["Authorization"]);
            Assert.Equal(sent.postData, result);
            Assert.Contains("\"ping\"", result);
            Assert.Equal(new object[] { 1000, 5000, true, "s1" },
                new object[] { _queue.Timeout, _queue.MaxTimeout, _queue.DebugSession, _queue.SessionId });
        }

        [Fact]
        public void TwoPendingCallsOnOneInstanceEachGetTheirOwnAnswer()
        {
            Configure("");
            var call = new EchoCall(new BaseService(_remote, "echo"));
            var answers = new List<string>();
            // Reads index 1 because index 0 of params holds the message id.
            string Param(string r) => (string)JsonConvert.DeserializeObject<WebMessagePostData>(r).@params[1];
            _queue.Down = true;
            call.Call(r => answers.Add("first " + Param(r)), e => answers.Add("first " + e.message), "a");
            call.Call(r => answers.Add("second " + Param(r)), e => answers.Add("second " + e.message), "b");
            // While Down, three updates use up the first call's three tries and report down to its
            // own error callback.
            for (int i = 0; i < 3; i++)
                _remote.TimedUpdate(0.1f);
            _queue.Down = false;
            for (int i = 0; i < 3; i++)
                _remote.TimedUpdate(0.1f);

            // The second call, made on the same instance, gets the answer holding its own
            // parameter b once the queue is back up.
            Assert.Equal(new[] { "first down", "second b" }, answers);
        }

        [Fact]
        public void CallWithoutCredentialsSendsNoAuthorization()
        {
            Configure("");
            // No update is run, yet the message is already in Sent; with empty credentials it has
            // no Authorization header.
            new EchoCall(new BaseService(_remote, "echo")).Call(null, null, "ping");

            Assert.False(_queue.Sent.Single().headers.ContainsKey("Authorization"));
        }

        [Fact]
        public void FailedCallIsRetriedThenReportedAndResentAfterReset()
        {
            Configure("");
            _queue.Down = true;
            var call = new EchoCall(new BaseService(_remote, "echo"));
            WebError error = null;
            call.Call(r => { }, e => error = e, "ping");

            // The first two failures are retried without a report; the third update reports the
            // error.
            _remote.TimedUpdate(0.1f);
            _remote.TimedUpdate(0.1f);
            Assert.Null(error);
            _remote.TimedUpdate(0.1f);

            Assert.Equal(3, _queue.Sent.Count);
            // The first post has no r_msg_ id, while each resend carries one.
            Assert.DoesNotContain("r_msg_", _queue.SentPostData[0]);
            Assert.All(_queue.SentPostData.Skip(1), p => Assert.Contains("r_msg_", p));
            Assert.Equal("down", error.message);
            // The failure publishes a single ServerTimeOutMessage with false.
            Assert.Equal(new[] { false }, _connection);

            _queue.Down = false;
            // After ResetQueueTries, the next update calls Reset on the queue once, sends the
            // message a fourth time and publishes true when it succeeds.
            _remote.ResetQueueTries();
            _remote.TimedUpdate(0.1f);

            Assert.Equal(1, _queue.Resets);
            Assert.Equal(4, _queue.Sent.Count);
            Assert.Equal(new[] { false, true }, _connection);
        }

        [Fact]
        public void SeveralCallsTravelAsOneAndEachGetsItsPart()
        {
            Configure("");
            var calls = new[] { new EchoCall(new BaseService(_remote, "a")), new EchoCall(new BaseService(_remote, "b")) };
            var results = new string[2];
            var multi = new MultiAsyncCall("http://localhost/multi/");
            for (int i = 0; i < 2; i++)
            {
                // The copy gives each handler its own index; the for variable itself is shared by
                // all closures and would hold 2 when they run.
                int index = i;
                calls[i].OnComplete += r => results[index] = r;
                // Each part message is prepared by its own call and added together with that call;
                // the multi call then prepares the outer message, which is queued directly.
                var part = _remote.CreateMessage();
                calls[i].PrepareMessage(part, "p" + i);
                multi.AddCall(calls[i], part);
            }
            var message = _remote.CreateMessage();
            multi.PrepareMessage(message);
            _remote.QueueMessage(multi, message);
            _remote.TimedUpdate(0.1f);

            // The single post is a JSON array of two parts, and each call's OnComplete gets the
            // part that holds its own parameter; text that isn't JSON makes HandleResult throw a
            // JsonException.
            Assert.Equal(2, JsonConvert.DeserializeObject<string[]>(_queue.SentPostData.Single()).Length);
            Assert.Contains("\"p0\"", results[0]);
            Assert.Contains("\"p1\"", results[1]);
            Assert.ThrowsAny<JsonException>(() => multi.HandleResult(message, "not json"));
        }

        [Fact]
        public void OneCallAloneGetsAMessageId()
        {
            Configure("");
            var call = new EchoCall(new BaseService(_remote, "a"));
            string result = null;
            call.OnComplete += r => result = r;
            var multi = new MultiAsyncCall("http://localhost/multi/");
            var part = _remote.CreateMessage();
            call.PrepareMessage(part, "p0");
            multi.AddCall(call, part);
            var message = _remote.CreateMessage();
            multi.PrepareMessage(message);
            _remote.QueueMessage(multi, message);
            _remote.TimedUpdate(0.1f);

            var posted = JsonConvert.DeserializeObject<WebMessagePostData>(result);
            // A lone part keeps a msg_ id at index 0 and its parameter at index 1.
            Assert.StartsWith("msg_", (string)posted.@params[0]);
            Assert.Equal("p0", posted.@params[1]);
        }

        [Fact]
        public void StubHandsResultsAndErrorsToItsListeners()
        {
            // The stub passes fired values straight to its listeners, with no queue or update
            // involved.
            var stub = new AsyncCallStub<int>("GET", "http://localhost/stub");
            var results = new List<int>();
            WebError error = null;
            stub.onComplete += results.Add;
            stub.onError += e => error = e;

            stub.FireResult(5);
            stub.FireError(new WebError { code = 500 });

            Assert.Equal(new[] { 5 }, results);
            Assert.Equal(500, error.code);
        }

        [Fact]
        public async Task DebugPageShowsTheEncodedRequest()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped so that
            // the web server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new WebServer(RemoteServices.SendResponse, "http://127.0.0.1:" + port + "/");
            server.Run();
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    // The page repeats the raw path with its query, and then the name value with <
                    // and > turned into HTML entities.
                    var page = await client.GetStringAsync("http://127.0.0.1:" + port + "/page?name=%3Cb%3E");
                    Assert.Equal("<HTML><BODY>My web page.<br>/page?name=%3Cb%3Ename: &lt;b&gt;</BODY></HTML>", page);
                }
            }
            finally
            {
                // Runs in finally so the server stops even when the request or an assertion fails.
                server.Stop();
            }
        }
    }
}
