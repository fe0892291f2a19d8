/*
 * Keeps a rolling window of 100 byte counters, each covering one 0.2-second tick, so transfer
 * rates can be sampled. Start fills the window and starts a timer that adds a fresh current cell
 * on each tick and drops the oldest one. SetReceived and SetSend add to whichever cell is current.
 * The speed methods take the busiest cell in the window and divide it by 0.2 s, giving a peak rate
 * over roughly the last 20 s: a cell holding 50,000 received bytes reports 250,000 per second.
 * Stop only halts the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace ZenroDor.Commons;

internal class DataCounter
{
    private ConcurrentQueue<DatePeriodInfo> _statistic = new ConcurrentQueue<DatePeriodInfo>();

    private DatePeriodInfo _currentCell = new DatePeriodInfo();

    private const int BINS_NUMBER = 100;

    private static TimeSpan TickInterval => TimeSpan.FromSeconds(0.2);

    private Timer _timer;

    private DateTime _lastEraseDate;

    public void Start()
    {
        _statistic.Clear();
        // Adds 99 empty cells, and the current cell makes 100, so Max in the speed methods always
        // has cells to scan after Start.
        for (int i = 1; i < BINS_NUMBER; i++)
        {
            _statistic.Enqueue(new DatePeriodInfo());
        }

        _currentCell = new DatePeriodInfo();
        _statistic.Enqueue(_currentCell);
        _timer = new Timer(TimerTick);
        _lastEraseDate = DateTime.Now;
        _timer.Change(TickInterval, TickInterval);
    }

    private void TimerTick(object _)
    {
        // Ticks that arrive less than one interval after the last rotation are ignored.
        if (DateTime.Now - _lastEraseDate < TickInterval)
        {
            return;
        }

        _lastEraseDate = DateTime.Now;
        _currentCell = new DatePeriodInfo();
        _statistic.Enqueue(_currentCell);
        if (_statistic.Count > BINS_NUMBER)
        {
            _statistic.TryDequeue(out var _);
        }
    }

    public void SetReceived(long received)
    {
        _currentCell.AddTotalReceived(received);
    }

    public void SetSend(long sent)
    {
        _currentCell.AddTotalSent(sent);
    }

    public double GetDownloadSpeed()
    {
        return _statistic.Max(x => x.TotalReceived) / TickInterval.TotalSeconds;
    }

    public double GetUploadSpeed()
    {
        return _statistic.Max(x => x.TotalSent) / TickInterval.TotalSeconds;
    }

    public void SetError(long errors)
    {
    }

    public void Stop()
    {
        _timer?.Change(-1, -1);
    }
}
