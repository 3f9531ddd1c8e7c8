// Stand-in for Caliburn.Micro 3.x (not served here), written from this program's calls only.
// The program registers the event aggregator but publishes and subscribes nothing through it.
namespace Caliburn.Micro
{
    /// <summary>
    /// イベント集約（Caliburn.Micro の代替。登録のみで使われない）
    /// </summary>
    public interface IEventAggregator
    {
    }

    /// <summary>
    /// イベント集約（Caliburn.Micro の代替。登録のみで使われない）
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
    }
}
