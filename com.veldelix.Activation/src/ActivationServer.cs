using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using com.veldelix.activation.exceptions;

namespace com.veldelix.Activation
{
    /// <summary>
    /// An ActivationServer object represents an ActivationServer that clients
    /// may connect to in order to perform activation operations.
    /// </summary>
    public class ActivationServer
    {
        /// <summary>
        /// Sent in every request and compared exactly with the version attribute of the reply. Any
        /// other string in the reply raises UnsupportedActivationServerVersion.
        /// </summary>
        public const string ACTIVATION_VERSION = "1.0";

        public IWebProxy Proxy { get { return this.proxy; } set { this.proxy = value; } }

        /// <summary>
        /// Member names go on the wire as the root element name of the request, so renaming a
        /// member changes the protocol.
        /// </summary>
        private enum ActivationCommand
        {
            Activate,
            Release,
            CheckValid,
            Peek
        };

        /// <summary>
        /// The AES key and IV are 16 bytes each and the DES ones 8 bytes each. The providers reject
        /// other lengths, and the server must use the same values for both directions.
        /// </summary>
        private static byte[] _aesKey = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
        private static byte[] _aesInitVector = new byte[] { 74, 26, 37, 35, 93, 45, 76, 98, 98, 76, 45, 93, 35, 37, 26, 74 }; 
        private byte[] _key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        private byte[] _initVector = new byte[] { 74, 26, 37, 35, 93, 45, 76, 98 };

        private string _url;
        private int timeout;
        private IWebProxy proxy;

        /// <summary>
        /// Create a new ActivationServer object that connects to the given URL.
        /// </summary>
        /// <param name="url">URL of the activation server.</param>
        public ActivationServer(string url)
        {
            _url = url;
            // Zero means the value is never given to the request, so HttpWebRequest keeps its own
            // default of 100 seconds.
            this.timeout = 0;
            // Null leaves the request on its default proxy settings.
            this.proxy = null;
        }

        /// <summary>
        /// Gets or sets the Timeout property value, which is the number of milliseconds to wait 
        /// before the request times out. The default value is 100,000 milliseconds (100 seconds).
        /// </summary>
        /// <value>
        /// The number of milliseconds to wait before the request times out. The default value is 
        /// 100,000 milliseconds (100 seconds).
        /// </value>
        public int Timeout
        {
            set
            {
                this.timeout = value;
            }
            get
            {
                return this.timeout;
            }
        }

        /// <summary>
        /// Encrypt a string.
        /// </summary>
        /// <param name="str">The string to encrypt.</param>
        /// <param name="useAES">Use AES encryption</param>
        private string EncryptString(string str, bool useAES)
        {
            // Both sides must use UTF-8 because DecryptString reads the plaintext back with the
            // same encoding.
            byte[] inputByteArray = Encoding.UTF8.GetBytes(str);
            MemoryStream ms = new MemoryStream();
            SymmetricAlgorithm algorithm;
            if (useAES)
            {
                algorithm = new AesCryptoServiceProvider();
                algorithm.Key = _aesKey;
                algorithm.IV = _aesInitVector;
            }
            else
            {
                algorithm = new DESCryptoServiceProvider();
                algorithm.Key = _key;
                algorithm.IV = _initVector;
            }
            algorithm.Padding = PaddingMode.PKCS7;
            algorithm.Mode = CipherMode.CBC;
            // Disposing the CryptoStream also closes the MemoryStream, so the result has to be
            // read inside this block.
            using (CryptoStream cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // The final block, which holds the PKCS7 padding, is only written here, so the
                // length must not be read before this call. With AES, 20 input bytes become 32
                // bytes of ciphertext and 44 Base64 characters. With DES, they become 24 bytes and
                // 32 characters.
                cs.FlushFinalBlock();
                // GetBuffer returns the whole internal array, including unused capacity, so the
                // length must be limited to ms.Length.
                return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        /// <summary>
        /// Decrypt a string.
        /// </summary>
        /// <param name="str">The string to decyrpt.</param>
        /// <param name="useAES">Use AES Encryption</param>
        /// <param name="clearText">true if the string in not encrypted, false if is encrypted.</param>
        private string DecryptString(string str, bool useAES, bool clearText)
        {
            // A clear-text payload is only Base64 encoded. The useAES flag is ignored in this
            // case.
            if (clearText)
            {
                return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(str));
            }

            // Invalid Base64 raises FormatException, and wrong key or padding raises
            // CryptographicException. Neither is caught in SendActivationCommand.
            byte[] btStr = Convert.FromBase64String(str);
            SymmetricAlgorithm algorithm;
            if ( useAES )
            {
                algorithm = new AesCryptoServiceProvider();
                algorithm.Key = _aesKey;
                algorithm.IV = _aesInitVector;
            }
            else 
            {
                algorithm = new DESCryptoServiceProvider();
                algorithm.Key = _key;
                algorithm.IV = _initVector;
            }
            algorithm.Padding = PaddingMode.PKCS7;
            algorithm.Mode = CipherMode.CBC;

            MemoryStream ms = new MemoryStream(btStr);
            CryptoStream cs = new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs, System.Text.Encoding.UTF8);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Send an activation command to the server and return the result.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="customerActivationCode">Serial number issued by the vendor. Optional...Not required to unregister.</param>
        /// <param name="applicationName">Name of the application being registered. Optional...Not required to unregister.</param>
        /// <param name="clientMachineId">Machine ID to register.</param>
        /// <param name="activationCode">Activation code issued to this computer.</param>
        /// <param name="userEmail">User's email address. Optional...not required to unregister.</param>
        /// <param name="userValues">Dictionary containing name-value pairs that will be passed to the server. Optional.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        private ActivationData SendActivationCommand(ActivationCommand command, string customerActivationCode,
            string applicationName, string clientMachineId, string activationCode, 
            string userEmail, Dictionary<string,string> userValues, bool useAES, bool encrypt)
        {
            // A fresh GUID for each call. The decrypted reply must echo it, or ProcessResponseOk
            // throws RequestIdMismatch.
            string requestId = Guid.NewGuid().ToString();

            XmlDocument xmlDoc = CreateRequest( command, customerActivationCode, applicationName,
                clientMachineId, activationCode, userEmail, userValues, requestId);

            // Both wrappers put only Base64 text inside the element, so the payload never needs
            // XML escaping.
            StringBuilder xml = encrypt ? EncryptAndWrapRequest(xmlDoc, useAES) : WrapRequest(xmlDoc);

            // Write the http POST packet
            byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(xml.ToString());
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(_url);
            // Only a non-zero timeout is applied. See the constructor.
            if (this.timeout != 0)
                req.Timeout = this.timeout;
            if (this.proxy != null)
                req.Proxy = this.proxy;
            req.Method = "POST";
            req.ContentLength = formitembytes.Length;
            req.ContentType = "text/xml";

            try
            {
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(formitembytes, 0, formitembytes.Length);
                    reqStream.Flush();
                    reqStream.Close();
                    // The response is read only after the request body is fully written and
                    // closed.
                    using (WebResponse resp = req.GetResponse())
                    {
                        using (Stream respStream = resp.GetResponseStream())
                        {
                            using (XmlReader xmlReader = XmlReader.Create(respStream))
                            {
                                // The reader wraps the raw HTTP body. An empty or non-XML body
                                // surfaces as XmlException in the last catch.
                                return ProcessResponse(command, requestId, xmlReader, useAES);
                            }
                        }
                    }
                }
            }
            catch (ActivationException ae)
            {
                // Exceptions of this type leave the method as they are, without the network
                // wrapping used below.
                throw ae;
            }
            catch (ProtocolViolationException pve)
            {
                throw new ActivationException("Protocol Violation Exception", false, false, pve);
            }
            catch (NotSupportedException nse)
            {
                throw new ActivationException("HTTP not supported on this platform", false, false, nse);
            }
            catch (WebException webEx)
            {
                // Only a ProtocolError status carries a server response here. For the other
                // statuses, response is usually null.
                HttpWebResponse response = webEx.Response as HttpWebResponse;
                string message = "Unknown error";
                // A status not listed below keeps "Unknown error" as its message.
                switch (webEx.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        message = "Could not locate server.";
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        message = "Could not connect to remote server";
                        break;
                    case WebExceptionStatus.ReceiveFailure:
                        message = "A complete response was not received from the remote server.";
                        break;
                    case WebExceptionStatus.SendFailure:
                        message = "A complete request could not be sent to the remote server.";
                        break;
                    case WebExceptionStatus.PipelineFailure:
                        message = "The request was a piplined request and the connection was closed before the response was received.";
                        break;
                    case WebExceptionStatus.RequestCanceled:
                        message = "The request was canceled or an unknown error occurred.";
                        break;
                    case WebExceptionStatus.ProtocolError:
                        message = "Protocol error: " + (response != null ? response.StatusCode.ToString() : "Unknown");
                        break;
                    case WebExceptionStatus.ConnectionClosed:
                        message = "The connection was prematurely closed.";
                        break;
                    case WebExceptionStatus.TrustFailure:
                        message = "A server certificate could not be validated.";
                        break;
                    case WebExceptionStatus.SecureChannelFailure:
                        message = "An error occurred while establishing a connection using SSL.";
                        break;
                    case WebExceptionStatus.ServerProtocolViolation:
                        message = "The server response was not a valid HTTP response.";
                        break;
                    case WebExceptionStatus.KeepAliveFailure:
                        message = "The connection for a request that specifies the Keep-alive header was closed unexpectedly.";
                        break;
                    case WebExceptionStatus.Pending:
                        message = "An internal asynchronous request is pending.";
                        break;
                    case WebExceptionStatus.Timeout:
                        message = "Request timed out.";
                        break;
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        message = "Could not resolve proxy.";
                        break;
                }

                // Every network failure becomes an ActivationException, with the WebException kept
                // as the inner exception.
                throw new ActivationException( message, false, true, webEx );
            }
            catch (System.Xml.XmlException )
            {
                // Malformed reply XML is reported as no usable response. Exceptions from
                // ProcessResponseFailed, base64 decoding and decryption are not caught here and
                // pass through unchanged.
                throw new NoResponseOrUnknownResponseFromServer();
            }
        }

        /// <summary>
        /// Parse the server's resposne.
        /// </summary>
        /// <param name="command">Activation command that was sent.</param>
        /// <param name="requestId">requestId that was sent.</param>
        /// <param name="reder">XML reader object that represents the reply sent back by the server.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        private ActivationData ProcessResponse(ActivationCommand command, string requestId, XmlReader xmlReader, bool useAES)
        {
            // Skips every node until it finds the ActivationResponse start element. Only that
            // element's attributes are examined.
            while (xmlReader.Read())
            {
                if (xmlReader.Name == "ActivationResponse" && xmlReader.IsStartElement())
                {
                    if (xmlReader.GetAttribute("version").Equals(ACTIVATION_VERSION))
                    {
                        string result = xmlReader.GetAttribute("result");
                        // The comparison is case-sensitive, so any result other than exactly "ok"
                        // goes to the failure path.
                        if (result.Equals("ok"))
                            return ProcessResponseOk(command, requestId, xmlReader, useAES);
                        else
                            ProcessResponseFailed(xmlReader);
                    }
                    else
                        throw new UnsupportedActivationServerVersion();
                }
            }

            // Reached when the reply has no ActivationResponse element, or when the failure path
            // returns without throwing.
            throw new NoResponseOrUnknownResponseFromServer();
        }

        /// <summary>
        /// The server sent back an error...convert the error message into a .NET exception.
        /// </summary>
        /// <param name="xmlReader">XML reader object that represents the reply sent back by the server.</param>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        private static void ProcessResponseFailed(XmlReader xmlReader)
        {
            // A message of the form "TypeName:text" asks for that exception type. A message
            // without a colon, or one that starts with a colon, takes the generic path below.
            string errMsg = xmlReader.ReadElementContentAsString();

            // Check to see if the Exception Type is in the remote error message
            int colonPos = errMsg.IndexOf(':');
            if (colonPos > 0)
            {
                string assemblyName = errMsg.Substring(0, colonPos);

                Type exmType = null;
                // Any name that contains assembly, generic, array, pointer or by-ref syntax is not
                // looked up. This limits the lookup to a plain type name resolved in the assembly
                // named Exceptions.
                if (assemblyName.IndexOfAny(new char[] { ',', '[', ']', '&', '*' }) < 0)
                    exmType = Type.GetType(assemblyName + ",Exceptions", false);
                // The type must be a concrete Exception subtype. Otherwise a plain Exception
                // carrying the text after the colon is thrown.
                if (exmType == null || !typeof(Exception).IsAssignableFrom(exmType) || exmType.IsAbstract)
                    throw new Exception(errMsg.Substring(colonPos + 1));

                // check for the default constructor
                System.Reflection.ConstructorInfo construct = exmType.GetConstructor(new Type[] { });
                if (construct != null)
                    throw (Exception)construct.Invoke(null);

                // lets look for a (string) constructor
                construct = exmType.GetConstructor(new Type[] { typeof(String) });
                if (construct != null)
                    throw (Exception)construct.Invoke(new object[] { errMsg.Substring(colonPos + 1) });
            }
            else
            {
                // Could Not determine the remote error.
                throw new Exception((errMsg != null && errMsg.Length > 0) ? errMsg : "Activation Failed");
            }
        }

        /// <summary>
        /// Process the server's response and return a <see cref="ActivationData"/> instance.
        /// </summary>
        /// <param name="command">Activation command that was sent.</param>
        /// <param name="requestId">requestId that was sent.</param>
        /// <param name="xmlReader">XML reader object that represents the reply sent back by the server.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        private ActivationData ProcessResponseOk( ActivationCommand command, string requestId, XmlReader xmlReader, bool useAES)
        {
            // A missing attribute means the payload is encrypted. Boolean.Parse accepts "True" or
            // "true" in any case and throws on any other text.
            bool clearText =  (xmlReader.GetAttribute("clearText") != null) && Boolean.Parse(xmlReader.GetAttribute("clearText"));
            string encryptedString = xmlReader.ReadElementContentAsString();
            // Empty content is treated as a successful reply with no data. See the else branch.
            if (encryptedString != null && encryptedString.Length > 0)
            {
                // Build the response xml document and doDecrpt work on it.
                XmlDocument responseDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // decrypted document.
                responseDoc.XmlResolver = null;
                responseDoc.LoadXml(DecryptString(encryptedString,useAES, clearText));

                // Make sure this is the resposne we are expecting!
                if (requestId != responseDoc.DocumentElement.GetAttribute("requestId"))
                    throw new RequestIdMismatch();

                // These attributes and elements are required. If any one is absent,
                // SelectSingleNode returns null and reading it throws.
                string activationCode = responseDoc.SelectSingleNode("/ActivationResponse/@activation_code").Value;
                string activationValidUntil = responseDoc.SelectSingleNode("/ActivationResponse/@activationValidUntil").Value;
                string activationValidUntilUTC = responseDoc.SelectSingleNode("/ActivationResponse/@activationValidUntilUTC").Value;
                string userRightsXml = responseDoc.SelectSingleNode("/ActivationResponse/UserRights").OuterXml;
                string settingsXml = responseDoc.SelectSingleNode("/ActivationResponse/settings").OuterXml;

                string licenseExpires = responseDoc.SelectSingleNode("/ActivationResponse/@licenseExpires").Value;
                string licenseExpiresUTC = responseDoc.SelectSingleNode("/ActivationResponse/@licenseExpiresUTC").Value;

                // The local expiry keeps whatever Kind Parse gives it. The UTC copy is normalised
                // with ToUniversalTime, so a string without zone information is taken as local
                // time.
                DateTime licenseExpiresDT = DateTime.Parse(licenseExpires);
                DateTime licenseExpiresDTUTC = DateTime.Parse(licenseExpiresUTC).ToUniversalTime();

                // When no usable date arrives, the current time is stored and the flag stays
                // false. Callers should check ActivationValidUntilIsValid before trusting the
                // value.
                DateTime activationValidUntilDt = DateTime.Now;
                bool activationDateIsValid = false;
                if (activationValidUntil != null)
                {
                    try
                    {
                        activationValidUntilDt = DateTime.Parse(activationValidUntilUTC);
                        // The flag is set only if Parse succeeds. A parse failure is swallowed and
                        // leaves the defaults from above.
                        activationDateIsValid = true;
                    }
                    catch (Exception)
                    {
                    }
                }

                // -1 marks a reply without an activationsRemaining attribute. A present but
                // non-numeric value throws from Int32.Parse.
                int activationsRemaining = -1;
                if (responseDoc.SelectSingleNode("/ActivationResponse/@activationsRemaining") != null)
                {
                    string val = responseDoc.SelectSingleNode("/ActivationResponse/@activationsRemaining").Value;
                    if (val != null)
                        activationsRemaining = Int32.Parse(val);

                }
                
                return new ActivationData(activationCode, userRightsXml, settingsXml,
                    activationValidUntilDt,
                    activationDateIsValid,
                    activationsRemaining,
                    licenseExpiresDT,
                    licenseExpiresDTUTC
                );
            }
            else
            {
                // This is OK is we are doing a ReleaseActivationCode only!
                if (command == ActivationCommand.Activate || command == ActivationCommand.CheckValid)
                    throw new NoResponseOrUnknownResponseFromServer();
            }
            return null;
        }

        private StringBuilder EncryptAndWrapRequest(XmlDocument xmlDoc, bool useAES)
        {
            StringBuilder sb = new StringBuilder();
            // The server reads version and an optional AES flag from this element. If the AES
            // attribute is absent, the payload is DES encrypted.
            sb.Append("<ActivationRequest version='");
            sb.Append(ACTIVATION_VERSION);
            sb.Append("'");
            if (useAES)
            {
                sb.Append(" AES='true'");
            }
            sb.Append(">");

            // The XML is encrypted as one string, and the result is Base64 text that needs no
            // escaping.
            sb.Append(EncryptString(xmlDoc.OuterXml, useAES));
            sb.Append("</ActivationRequest>");

            return sb;
        }

        private StringBuilder WrapRequest(XmlDocument xmlDoc)
        {
            StringBuilder sb = new StringBuilder();
            // The clearText attribute tells the server the payload is Base64-encoded XML without
            // encryption.
            sb.Append("<ActivationRequest clearText ='True' version='");
            sb.Append(ACTIVATION_VERSION);
            sb.Append("'>");

            sb.Append(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xmlDoc.OuterXml)));
            sb.Append("</ActivationRequest>");

            return sb;
        }

        /// <summary>
        /// Create a request.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <param name="customerActivationCode">Serial number issued by the vendor. Optional...Not required to unregister.</param>
        /// <param name="applicationName">Name of the application being registered. Optional...Not required to unregister.</param>
        /// <param name="clientMachineId">Machine ID to register.</param>
        /// <param name="activationCode">Activation code issued to this computer.</param>
        /// <param name="userEmail">User's email address. Optional...not required to unregister.</param>
        /// <param name="userValues">Dictionary containing name-value pairs that will be passed to the server. Optional.</param>
        /// <param name="requestId">This ID must be returned back in the response.</param>
        private static XmlDocument CreateRequest(ActivationCommand command, string customerActivationCode,
            string applicationName, string clientMachineId, string activationCode,
            string userEmail, Dictionary<string, string> userValues, string requestId)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // The root element is named after the command, for example Activate or CheckValid.
            XmlElement root = (XmlElement)xmlDoc.CreateNode(XmlNodeType.Element, command.ToString(), null);
            xmlDoc.AppendChild(root);
            // Null arguments are left out as attributes. Empty strings would still be written, but
            // the public methods reject them first.
            if (clientMachineId != null)
                root.SetAttribute("clientId", clientMachineId);
            if (customerActivationCode != null)
                root.SetAttribute("customerActivationCode", customerActivationCode);
            if (activationCode != null)
                root.SetAttribute("activationCode", activationCode);
            if (userEmail != null)
                root.SetAttribute("userEmail", userEmail);
            if (applicationName != null)
                root.SetAttribute("applicationName", applicationName);
            // DocumentElement is the same node as root. The server must copy this id back into its
            // reply.
            xmlDoc.DocumentElement.SetAttribute("requestId", requestId);

            // Add the userValues
            XmlElement xmlUserValues = (XmlElement)xmlDoc.CreateNode(XmlNodeType.Element, "UserValues", null);
            root.AppendChild(xmlUserValues);
            if (userValues != null)
            {
                XmlElement xmlUserValue;
                // Each pair becomes its own UserValue element. Because the keys come from a
                // Dictionary, the names are unique.
                foreach (string key in userValues.Keys)
                {
                    xmlUserValue = (XmlElement)xmlDoc.CreateNode(XmlNodeType.Element, "UserValue", null);
                    xmlUserValue.SetAttribute("name", key);
                    xmlUserValue.SetAttribute("value", userValues[key]);
                    xmlUserValues.AppendChild(xmlUserValue);
                }
            }
            return xmlDoc;
        }

        /// <summary>
        /// Activate the software.
        /// </summary>
        /// <param name="customerActivationCode">Serial number issued by the vendor.</param>
        /// <param name="applicationName">Name of the application being activated.</param>
        /// <param name="clientMachineId">Machine ID to activate.</param>
        /// <param name="userEmail">User's email address.</param>
        /// <param name="userValues">Dictionary containing name-value pairs that will be passed to the server.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <returns><see cref="ActivationData"/> returned from server</returns>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public ActivationData ActivateSoftware( string customerActivationCode, string applicationName, string clientMachineId, string userEmail,
            Dictionary<string, string> userValues, bool useAES)
        {
            // Shortcut that always encrypts.
            return ActivateSoftware(customerActivationCode, applicationName, clientMachineId, userEmail, userValues, useAES, true);
        }

        /// <summary>
        /// Activate the software. Does not change the state of the Activation Server just a peek
        /// </summary>
        /// <param name="customerActivationCode">Serial number issued by the vendor.</param>
        /// <param name="applicationName">Name of the application being activated.</param>
        /// <param name="clientMachineId">Machine ID to activate.</param>
        /// <param name="userEmail">User's email address.</param>
        /// <param name="userValues">Dictionary containing name-value pairs that will be passed to the server.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <returns><see cref="ActivationData"/> returned from server</returns>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public ActivationData PeekActivateSoftware(string customerActivationCode, string applicationName, string clientMachineId, string userEmail,
            Dictionary<string, string> userValues, bool useAES)
        {
            // Shortcut that always encrypts. Because Peek allows an empty reply, this may return
            // null.
            return PeekActivateSoftware(customerActivationCode, applicationName, clientMachineId, userEmail, userValues, useAES, true);
        }

        /// <summary>
        /// Activate the software.
        /// </summary>
        /// <param name="customerActivationCode">Serial number issued by the vendor.</param>
        /// <param name="applicationName">Name of the application being activated.</param>
        /// <param name="clientMachineId">Machine ID to activate.</param>
        /// <param name="userEmail">User's email address.</param>
        /// <param name="userValues">Dictionary containing name-value pairs that will be passed to the server.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <param name="encrypt">Caller may turn off encryption for debug purposes.</param>
        /// <returns><see cref="ActivationData"/> returned from server</returns>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public ActivationData ActivateSoftware(string customerActivationCode, string applicationName, string clientMachineId, string userEmail,
            Dictionary<string, string> userValues, bool useAES, bool encrypt)
        {
            // Null or empty required arguments are rejected before any request is built or sent.
            if (customerActivationCode == null || customerActivationCode.Length == 0)
                throw new MissingParameter("customerActivationCode");
            if (applicationName == null || applicationName.Length == 0)
                throw new MissingParameter("applicationName");
            if (clientMachineId == null || clientMachineId.Length == 0)
                throw new MissingParameter("clientMachineId");
            if (userEmail == null || userEmail.Length == 0)
                throw new MissingParameter("userEmail");

            // No activation code exists yet, so null is passed and that attribute is left out.
            return SendActivationCommand(ActivationCommand.Activate, customerActivationCode, 
                applicationName, clientMachineId, null, userEmail, userValues, useAES, encrypt);
        }

        /// <summary>
        /// Activate the software. 
        /// </summary>
        /// <param name="customerActivationCode">Serial number issued by the vendor.</param>
        /// <param name="applicationName">Name of the application being activated.</param>
        /// <param name="clientMachineId">Machine ID to activate.</param>
        /// <param name="userEmail">User's email address.</param>
        /// <param name="userValues">Dictionary containing name-value pairs that will be passed to the server.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <param name="encrypt">Caller may turn off encryption for debug purposes.</param>
        /// <returns><see cref="ActivationData"/> returned from server</returns>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public ActivationData PeekActivateSoftware(string customerActivationCode, string applicationName, string clientMachineId, string userEmail,
            Dictionary<string, string> userValues, bool useAES, bool encrypt)
        {
            if (customerActivationCode == null || customerActivationCode.Length == 0)
                throw new MissingParameter("customerActivationCode");
            if (applicationName == null || applicationName.Length == 0)
                throw new MissingParameter("applicationName");
            if (clientMachineId == null || clientMachineId.Length == 0)
                throw new MissingParameter("clientMachineId");
            if (userEmail == null || userEmail.Length == 0)
                throw new MissingParameter("userEmail");

            // Same validation and arguments as ActivateSoftware, but under the Peek command. An
            // empty reply yields null here instead of an exception.
            return SendActivationCommand(ActivationCommand.Peek, customerActivationCode,
                applicationName, clientMachineId, null, userEmail, userValues, useAES, encrypt);
        }

        /// <summary>
        /// Release the given activation code.
        /// </summary>
        /// <param name="activationCode">Activation code to release.</param>
        /// <param name="clientMachineId">Machine ID the activation code was assigned to.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public void ReleaseActivationCode( string activationCode, string clientMachineId, bool useAES)
        {
            // Shortcut that always encrypts.
            ReleaseActivationCode(activationCode, clientMachineId, useAES, true);
        }

        /// <summary>
        /// Release the given activation code.
        /// </summary>
        /// <param name="activationCode">Activation code to release.</param>
        /// <param name="clientMachineId">Machine ID the activation code was assigned to.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <param name="encrypt">Caller may turn off encryption for debug purposes.</param>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public void ReleaseActivationCode(string activationCode, string clientMachineId, bool useAES, bool encrypt)
        {
            if (activationCode == null || activationCode.Length == 0)
                throw new MissingParameter("activationCode");
            if (clientMachineId == null || clientMachineId.Length == 0)
                throw new MissingParameter("clientMachineId");
            // Only the machine id and activation code are sent. Any returned data is ignored, and
            // an empty reply is accepted.
            SendActivationCommand(ActivationCommand.Release, null, null, clientMachineId, activationCode, null, null, useAES, encrypt);
        }

        /// <summary>
        /// Confirm that the given combination of customer activation code and activation code are valid.
        /// </summary>
        /// <param name="customerActivationCode">Customer activation code to validate.</param>
        /// <param name="activationCode">Activation code to validate.</param>
        /// <param name="clientMachineId">Machine ID to validate.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <returns><see cref="ActivationData"/> returned from server</returns>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public ActivationData ValidateActivationCode( string customerActivationCode, string activationCode, string clientMachineId, bool useAES)
        {
            // Shortcut that always encrypts.
            return ValidateActivationCode(customerActivationCode, activationCode, clientMachineId, useAES, true);
        }

        /// <summary>
        /// Confirm that the given combination of customer activation code and activation code are valid.
        /// </summary>
        /// <param name="customerActivationCode">Customer activation code to validate.</param>
        /// <param name="activationCode">Activation code to validate.</param>
        /// <param name="clientMachineId">Machine ID to validate.</param>
        /// <param name="useAES">True to use AES encryption, false to use DES encryption</param>
        /// <param name="encrypt">Caller may turn off encryption for debug purposes.</param>
        /// <returns><see cref="ActivationData"/> returned from server</returns>
        /// <exception cref="NoResponseOrUnknownResponseFromServer">Server did not send back a response, bad response, or unknown response.</exception>
        /// <exception cref="RequestIdMismatch">requestId mismatch between sent request and received response.</exception>
        /// <exception cref="ActivationException">Could not complete the request.</exception>
        /// <exception cref="UnsupportedActivationServerVersion">Activation server version is not supported by this code.</exception>
        public ActivationData ValidateActivationCode(string customerActivationCode, string activationCode, string clientMachineId,
            bool useAES, bool encrypt)
        {
            if (customerActivationCode == null || customerActivationCode.Length == 0)
                throw new MissingParameter("customerActivationCode");
            if (activationCode == null || activationCode.Length == 0)
                throw new MissingParameter("activationCode");
            if (clientMachineId == null || clientMachineId.Length == 0)
                throw new MissingParameter("clientMachineId");
            // The customer activation code is required by the check above but is not sent. The
            // request carries only the machine id and activation code.
            return SendActivationCommand(ActivationCommand.CheckValid, null, null, clientMachineId, activationCode, null, null, useAES, encrypt);
        }
    }
}
