// Stand-in for the maker's AgentModel library (not served by any registry): an agent handles its
// messages one at a time, in the order they arrive, with the handler registered for the message's
// type. An exception from a handler goes to the error handler and fails that ask. The log agent is
// taken and not used.
using System.Threading.Channels;
using AgentModel.Contract;

namespace AgentModel;

public abstract class BaseAgent : IAgent<object>
{
    private readonly record struct Envelope(object Message, bool IsAsk, TaskCompletionSource<object?> Done);

    private readonly Channel<Envelope> _inbox = Channel.CreateUnbounded<Envelope>(new() { SingleReader = true });
    private readonly Dictionary<Type, Func<object, Task<object?>>> _handlers = new();
    private readonly IAgent<Exception> _errorHandler;

    protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null)
    {
        _errorHandler = errorHandler;
        _ = Task.Run(HandleMessages);
    }

    protected void RegisterHandler<T>(Action<T> handler) =>
        _handlers[typeof(T)] = message =>
        {
            handler((T)message);
            return Task.FromResult<object?>(null);
        };

    protected void RegisterHandler<T>(Func<T, Task> handler) =>
        _handlers[typeof(T)] = async message =>
        {
            await handler((T)message);
            return null;
        };

    protected void RegisterAskHandler<T, TResponse>(Func<T, TResponse> handler) =>
        _handlers[typeof(T)] = message => Task.FromResult<object?>(handler((T)message));

    public Task Send(object message) => Enqueue(message, false);

    public async Task<TResponse> Ask<TResponse>(object message) => (TResponse)(await Enqueue(message, true))!;

    private Task<object?> Enqueue(object message, bool isAsk)
    {
        var done = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _inbox.Writer.TryWrite(new Envelope(message, isAsk, done));
        return done.Task;
    }

    private async Task HandleMessages()
    {
        await foreach (var envelope in _inbox.Reader.ReadAllAsync())
        {
            try
            {
                if (!_handlers.TryGetValue(envelope.Message.GetType(), out var handle))
                    throw new InvalidOperationException(
                        $"{GetType().Name} has no handler for {envelope.Message.GetType().Name}.");
                envelope.Done.SetResult(await handle(envelope.Message));
            }
            catch (Exception exception)
            {
                await _errorHandler.Send(exception);
                if (envelope.IsAsk)
                    envelope.Done.SetException(exception);
                else
                    envelope.Done.SetResult(null);
            }
        }
    }
}

/// <summary>An agent that keeps aggregates of type T, keyed by TKey, and answers questions on them.</summary>
public abstract class RepositoryAgent<T, TKey>(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null)
    : BaseAgent(errorHandler, logAgent), IRepositoryAgent<T>;
