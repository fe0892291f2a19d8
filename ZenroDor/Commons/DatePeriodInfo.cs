/*
 * Holds the sent and received byte totals for one counter period. Interlocked.Add lets timer and
 * caller threads add to them at the same time without locks.
 */
using System.Threading;

namespace ZenroDor.Commons;

internal class DatePeriodInfo
{
    private long _totalSent;

    private long _totalReceived;

    public long TotalSent => _totalSent;

    public long TotalReceived => _totalReceived;

    public void AddTotalSent(long sent)
    {
        Interlocked.Add(ref _totalSent, sent);
    }

    public void AddTotalReceived(long received)
    {
        Interlocked.Add(ref _totalReceived, received);
    }
}
