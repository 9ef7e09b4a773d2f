namespace Core.Tools
{
    /// <summary>
    /// Hands out the one event object of each event type, so publishers and subscribers meet.
    /// </summary>
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }
}
