// Stand-in for the contract part of the maker's AgentModel library (not served by any registry):
// what an agent offers to those that send it messages.
namespace AgentModel.Contract;

public interface IAgent<in T>
{
    /// <summary>Queues the message; the task finishes once the agent has handled it.</summary>
    Task Send(T message);
}

/// <summary>An agent that also answers questions.</summary>
public interface IRepositoryAgent<T> : IAgent<object>
{
    Task<TResponse> Ask<TResponse>(object message);
}

public sealed record LogMessage(string Text);
