/*
 * Runs a local named-pipe server that raises OnReceivedMessage for each message a client sends.
 * Start queues a ReadFromPipe worker on the thread pool. Each worker opens its own server instance
 * and waits for a client, then queues the next worker so another instance listens while it reads.
 * Stop clears the shared volatile isRunning flag and connects once itself to release the waiting
 * worker.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Welsaro.Components.IO.Pipes
{
	public class NamedPipeServerManaged
	{
		private string pipeName;
		private int messageSize;
		private volatile bool isRunning;

		public event EventHandler<ReceivedMessageEventArgs> OnReceivedMessage;

		public NamedPipeServerManaged(string pipeName, int messageSize)
		{
			this.pipeName = pipeName;
			this.messageSize = messageSize;
			isRunning = true;
		}

		public void Start()
		{
			isRunning = true;
			for (int i = 0; i < 1; i++)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(ReadFromPipe));
			}
		}

		public void Stop()
		{
			isRunning = false;
			NamedPipeClientStream stopClientStream = new NamedPipeClientStream(pipeName);
			// Connecting wakes the worker blocked in WaitForConnection, which then sees isRunning
			// false and returns without queueing a successor. This call blocks until an instance
			// is listening.
			stopClientStream.Connect();
			stopClientStream.Close();
		}

		private void ReadStringFromPipe(object state)
		{
			Decoder decoder = UTF8Encoding.UTF8.GetDecoder();
			byte[] buffer = new byte[messageSize];
			using (NamedPipeServerStream serverPipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
								PipeTransmissionMode.Message, PipeOptions.None))
			{
				serverPipe.WaitForConnection();
				while (serverPipe.IsConnected && isRunning)
				{
					serverPipe.ReadMode = PipeTransmissionMode.Message;
					while (true)
					{
						int numBytesReceived = serverPipe.Read(buffer, 0, buffer.Length);
						if (serverPipe.IsMessageComplete)
						{
							string receivedMessage = System.Text.Encoding.UTF8.GetString(buffer);
							if (numBytesReceived == 0)
							{
								break;
							}
						}
					}
				}
			}
		}

		private void ReadFromPipe(object state)
		{
			byte[] buffer = new byte[messageSize];
			using (NamedPipeServerStream serverPipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
								PipeTransmissionMode.Message, PipeOptions.None))
			{
				serverPipe.WaitForConnection();
				if (!isRunning)
					return;
				ThreadPool.QueueUserWorkItem(new WaitCallback(ReadFromPipe));
				while (serverPipe.IsConnected && isRunning)
				{
					serverPipe.ReadMode = PipeTransmissionMode.Message;
					int numBytesReceived = 0;
					// Each Read fills buffer from index 0, so a message longer than messageSize
					// keeps only its last chunk. With messageSize 4, a 10-byte message reads 4, 4,
					// then 2 bytes, and handlers get 2 bytes.
					do
					{
						numBytesReceived = serverPipe.Read(buffer, 0, buffer.Length);
					}
					while (!serverPipe.IsMessageComplete);
					if (numBytesReceived > 0)
					{
						ThrowOnReceivedMessage(buffer, numBytesReceived);
					}
				}
			}
		}

		protected void ThrowOnReceivedMessage(string message)
		{
			if (OnReceivedMessage != null)
				OnReceivedMessage(this, new ReceivedMessageEventArgs(message));
		}

		protected void ThrowOnReceivedMessage(byte[] buffer, int numBytesReceived)
		{
			// Handlers run on the pool thread that read the message, so the next read waits until
			// they return.
			if (OnReceivedMessage != null)
				OnReceivedMessage(this, new ReceivedMessageEventArgs(buffer, numBytesReceived));
		}
	}
}
