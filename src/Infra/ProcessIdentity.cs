using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// Hands the arguments of a later start to the running client over a per-user named pipe: the running client listens
// (StartAsync) and a later start turned away by MainApplication.CheckSingleInstancePolicy sends them (Send).
public class ProcessIdentity : IProcessIdentity
{
    private const int ConnectTimeoutMS = 2000;

    private static readonly string PipeName = $"EvteTo.Horizon.Client.{Environment.UserName}";

    private CancellationTokenSource? listening;

    // Receives each later start's arguments until Stop.
    public async Task StartAsync(Action<string[]> onArguments)
    {
        var token = (listening = new CancellationTokenSource()).Token;
        try
        {
            while (true)
            {
                using var pipe = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                await pipe.WaitForConnectionAsync(token);
                onArguments(await JsonSerializer.DeserializeAsync<string[]>(pipe, cancellationToken: token) ?? []);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public void Stop() => listening?.Cancel();

    // Hands the arguments to the running client (nothing happens when none listens).
    public static void Send(string[] args)
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            pipe.Connect(ConnectTimeoutMS);
            JsonSerializer.Serialize(pipe, args);
        }
        catch (Exception e) when (e is TimeoutException or IOException)
        {
        }
    }
}
