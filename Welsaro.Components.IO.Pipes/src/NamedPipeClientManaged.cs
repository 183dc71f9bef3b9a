/*
 * Wraps a client stream for a local named pipe. Connect opens the stream in message read mode.
 * Connect must run before any SendMessage call, because until then the stream field is null. Each
 * SendMessage overload writes its bytes in one write, flushes, and then blocks until the server
 * has read them.
 */
using System.IO.Pipes;
using System.Text;

namespace Welsaro.Components.IO.Pipes
{
	public class NamedPipeClientManaged
	{
		private NamedPipeClientStream clientPipe;
		private int c_maxPipeMsgSize = 0;
		private string c_pipename = "welsaro_notify";

		public NamedPipeClientManaged(string pipeName, int messageSize)
		{
			c_pipename = pipeName;
			c_maxPipeMsgSize = messageSize;
		}

		public NamedPipeClientManaged()
		{ }

		public NamedPipeClientManaged(string pipeName)
		{
			c_pipename = pipeName;
		}

		public void Connect()
		{
			// With no timeout, this waits until a server instance named c_pipename accepts the
			// connection.
			clientPipe = new NamedPipeClientStream("localhost", c_pipename, PipeDirection.InOut, PipeOptions.None);
			clientPipe.Connect();
			clientPipe.ReadMode = PipeTransmissionMode.Message;
		}

		public void SendMessage(string message)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(message);
			// If the pipe cannot be written, the message is dropped and no error is raised.
			if (clientPipe.CanWrite)
			{
				clientPipe.Write(bytes, 0, bytes.Length);
				clientPipe.Flush();
				clientPipe.WaitForPipeDrain();
			}
		}

		public void SendMessage(byte[] messageBytes)
		{
			if (clientPipe.CanWrite)
			{
				clientPipe.Write(messageBytes, 0, messageBytes.Length);
				clientPipe.Flush();
				clientPipe.WaitForPipeDrain();
			}
		}

		public void SendMessage(byte[] messageBytes, int numBytes)
		{
			if (clientPipe.CanWrite)
			{
				clientPipe.Write(messageBytes, 0, numBytes);
				clientPipe.Flush();
				clientPipe.WaitForPipeDrain();
			}
		}
	}
}
