// Stand-in for the Windows message-mode System.IO.Pipes.NamedPipeServerStream, which Mono on Linux
// refuses: it supports neither message transmission mode nor a PipeSecurity (Linux pipes have no
// ACLs). It lies in the global namespace so that PipeServer's NamedPipeServerStream binds to it
// before the one of System.IO.Pipes. Each message travels over Mono's byte-mode pipe of the same name
// as a 4-byte little-endian Int32 byte count followed by the message's bytes.
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

/// <summary>Messages framed by their byte count over a byte-mode pipe</summary>
public abstract class MessagePipeStream : IDisposable
{
    protected readonly PipeStream pipe;

    /// <summary>Bytes of the current message not read yet</summary>
    private int messageLeft;

    protected MessagePipeStream(PipeStream pipe)
    {
        this.pipe = pipe;
    }

    public bool IsConnected
    {
        get { return pipe.IsConnected; }
    }

    /// <summary>True once all of the current message is read</summary>
    public bool IsMessageComplete
    {
        get { return messageLeft == 0; }
    }

    /// <summary>Reads up to count bytes of the current message, or of the next one when it is complete; 0 at the end of the stream</summary>
    public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        if (messageLeft == 0)
        {
            byte[] length = new byte[4];
            for (int read = 0, bytesRead; read < length.Length; read += bytesRead)
            {
                bytesRead = await pipe.ReadAsync(length, read, length.Length - read, cancellationToken);
                if (bytesRead == 0) { return 0; }
            }
            messageLeft = BitConverter.ToInt32(length, 0);
        }
        int messageRead = await pipe.ReadAsync(buffer, offset, Math.Min(count, messageLeft), cancellationToken);
        messageLeft -= messageRead;
        return messageRead;
    }

    /// <summary>Writes count bytes as one message</summary>
    public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        byte[] frame = new byte[4 + count];
        BitConverter.GetBytes(count).CopyTo(frame, 0);
        Array.Copy(buffer, offset, frame, 4, count);
        return pipe.WriteAsync(frame, 0, frame.Length, cancellationToken);
    }

    public Task FlushAsync(CancellationToken cancellationToken)
    {
        return pipe.FlushAsync(cancellationToken);
    }

    /// <summary>Forgets what is left of the current message</summary>
    protected void ResetMessage()
    {
        messageLeft = 0;
    }

    public void Close()
    {
        Dispose();
    }

    public void Dispose()
    {
        pipe.Dispose();
    }
}

/// <summary>Server end of a message-mode named pipe</summary>
public class NamedPipeServerStream : MessagePipeStream
{
    public NamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances, PipeTransmissionMode transmissionMode,
                                 PipeOptions options, int inBufferSize, int outBufferSize, PipeSecurity pipeSecurity)
        : base(new System.IO.Pipes.NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, PipeTransmissionMode.Byte, options, inBufferSize, outBufferSize))
    {
        InBufferSize = inBufferSize;
        OutBufferSize = outBufferSize;
    }

    public PipeTransmissionMode TransmissionMode
    {
        get { return PipeTransmissionMode.Message; }
    }

    /// <summary>Buffer size asked for; 0 means the default</summary>
    public int InBufferSize { get; private set; }

    /// <summary>Buffer size asked for; 0 means the default</summary>
    public int OutBufferSize { get; private set; }

    /// <summary>Waits for the next client, also after Disconnect; cancelled as on Windows, which Mono's wait ignores once it waits</summary>
    public async Task WaitForConnectionAsync(CancellationToken cancellationToken)
    {
        Task connection = ((System.IO.Pipes.NamedPipeServerStream)pipe).WaitForConnectionAsync(cancellationToken);
        TaskCompletionSource<bool> cancelled = new TaskCompletionSource<bool>();
        // the registration ends with the wait, so no callback stays on the token for each connection
        using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
        {
            await Task.WhenAny(connection, cancelled.Task);
        }
        cancellationToken.ThrowIfCancellationRequested();
        await connection;
    }

    public void Disconnect()
    {
        ((System.IO.Pipes.NamedPipeServerStream)pipe).Disconnect();
        ResetMessage();
    }
}

/// <summary>Client end of a message-mode named pipe</summary>
public class NamedPipeClientStream : MessagePipeStream
{
    public NamedPipeClientStream(string serverName, string pipeName)
        : base(new System.IO.Pipes.NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
    {
    }

    public void Connect(int timeout)
    {
        ((System.IO.Pipes.NamedPipeClientStream)pipe).Connect(timeout);
    }
}
