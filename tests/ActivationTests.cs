/*
 * Tests ActivationServer against local HTTP endpoints on free ports. One is
 * ActivationServerStandIn, one is a listener answering a single request with a chosen reply, and
 * one is a URL where nothing listens. Together they check four things: a server error naming an
 * exception type is recreated as that type; unexpected reply versions or shapes map to specific
 * exceptions; empty or null parameters are rejected by name before any request; and a failed
 * connection gives a retriable error.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using com.veldelix.Activation;
using com.veldelix.activation.exceptions;
using NUnit.Framework;
using StandIns;

namespace Tests
{
    [TestFixture]
    public class ActivationTests
    {
        /// <summary>
        /// HttpListener requires its prefixes to end with a slash, and the client posts to the same
        /// string.
        /// </summary>
        private static string FreeUrl()
        {
            return "http://127.0.0.1:" + Ports.FreeTcpPort() + "/";
        }

        [Test]
        public void EveryCallIsRefusedWithTheNamedExceptionFromTheExceptionsAssembly()
        {
            string url = FreeUrl();
            ActivationServerStandIn standIn = new ActivationServerStandIn(url);
            standIn.Start();
            try
            {
                ActivationServer server = new ActivationServer(url);
                // Two encrypt values times two useAES values, each run through all four calls,
                // means sixteen calls that must all throw the same refusal.
                foreach (bool encrypt in new[] { true, false })
                foreach (bool useAES in new[] { true, false })
                {
                    TestDelegate[] calls =
                    {
                        () => server.ActivateSoftware("C", "Datum", "M", "u@example.com", null, useAES, encrypt),
                        () => server.PeekActivateSoftware("C", "Datum", "M", "u@example.com", null, useAES, encrypt),
                        () => server.ValidateActivationCode("C", "A", "M", useAES, encrypt),
                        () => server.ReleaseActivationCode("A", "M", useAES, encrypt),
                    };
                    foreach (TestDelegate call in calls)
                    {
                        CustomerActivationCodeNotFound e = Assert.Throws<CustomerActivationCodeNotFound>(call);
                        // The reply names the type by namespace and type name only, yet the client
                        // must resolve it into the Exceptions assembly. The message must be the
                        // text after the colon in ActivationServerStandIn.Refusal.
                        Assert.That(e.GetType().Assembly.GetName().Name, Is.EqualTo("Exceptions"));
                        Assert.That(e.Message, Is.EqualTo("No licence is held by this activation server"));
                        // These two flags are what this exception type must report, in contrast to
                        // the connection failure at the end of the fixture.
                        Assert.That(e.ReactivationRequired, Is.True);
                        Assert.That(e.CanRetry, Is.False);
                    }
                }
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Test]
        public void AMissingParameterIsRefusedBeforeAnyRequest()
        {
            // nothing listens there: a request would fail with an ActivationException instead
            ActivationServer server = new ActivationServer(FreeUrl());
            // An empty string and a null are both rejected, and in each case the exception's
            // message is the rejected parameter's name.
            Assert.That(Assert.Throws<MissingParameter>(() => server.ActivateSoftware("C", "Datum", "M", "", null, true)).Message, Is.EqualTo("userEmail"));
            Assert.That(Assert.Throws<MissingParameter>(() => server.ValidateActivationCode("C", null, "M", true)).Message, Is.EqualTo("activationCode"));
            Assert.That(Assert.Throws<MissingParameter>(() => server.ReleaseActivationCode("A", "", false)).Message, Is.EqualTo("clientMachineId"));
        }

        /// <summary>
        /// Activates against a local listener that answers with the given reply.
        /// </summary>
        private static Exception ActivateAgainst(string reply)
        {
            string url = FreeUrl();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The thread serves exactly one request, so if the call under test made none,
                // GetContext would block and the Join below would not return.
                Thread answering = new Thread(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                answering.Start();
                // Assert.Catch accepts any exception type and returns it, so the caller's
                // assertions decide the exact type.
                Exception thrown = Assert.Catch(() => new ActivationServer(url).ActivateSoftware("C", "Datum", "M", "u@example.com", null, true));
                answering.Join();
                return thrown;
            }
        }

        [Test]
        public void ResponseErrorPaths()
        {
            // Version 2.0 is refused even with result ok. Text that is not XML, and a root element
            // other than ActivationResponse, both count as an unknown response.
            Assert.That(ActivateAgainst("<ActivationResponse version='2.0' result='ok'>x</ActivationResponse>"), Is.TypeOf<UnsupportedActivationServerVersion>());
            Assert.That(ActivateAgainst("this is not xml"), Is.TypeOf<NoResponseOrUnknownResponseFromServer>());
            Assert.That(ActivateAgainst("<Other version='1.0' result='ok'/>"), Is.TypeOf<NoResponseOrUnknownResponseFromServer>());

            // When the named type cannot be found, the client falls back to a plain Exception
            // carrying the text after the colon.
            Exception unknown = ActivateAgainst("<ActivationResponse version='1.0' result='error'>No.Such.Type:it went wrong</ActivationResponse>");
            Assert.That(unknown.GetType(), Is.EqualTo(typeof(Exception)));
            Assert.That(unknown.Message, Is.EqualTo("it went wrong"));

            // The expected message is the type's own default text, not the "ignored" text that was
            // sent, so the client builds this type without passing the server's message.
            Exception byDefaultConstructor = ActivateAgainst("<ActivationResponse version='1.0' result='error'>com.veldelix.activation.exceptions.LicenseNotActive:ignored</ActivationResponse>");
            Assert.That(byDefaultConstructor, Is.TypeOf<LicenseNotActive>());
            Assert.That(byDefaultConstructor.Message, Is.EqualTo("License is not active"));
        }

        [Test]
        public void NothingListeningGivesARetriableActivationException()
        {
            // Nothing is started on this URL, so the connection fails and is reported as an
            // ActivationException with retry allowed and no reactivation, the opposite flags of
            // the refusal above.
            ActivationException e = Assert.Throws<ActivationException>(() => new ActivationServer(FreeUrl()).ActivateSoftware("C", "Datum", "M", "u@example.com", null, false));
            Assert.That(e.CanRetry, Is.True);
            Assert.That(e.ReactivationRequired, Is.False);
        }
    }
}
