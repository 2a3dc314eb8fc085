/*
 * Runs a one-shot countdown on a background thread that sleeps one second per tick until the
 * remaining count reaches zero, then passes the callback the last message and the seconds value
 * from the latest accepted Update.
 */
using System;
using System.Threading;

public class CountdownHandler
{
    public delegate void CountdownEndCallback(string message);

    private CountdownEndCallback _callback;
    private Thread _thread = null;
    private int _secondsCount = 0;
    private int _latestSecondsCountUpdate = 0;
    private string _message;
    
    public void Start(int secondsCount, CountdownEndCallback countdownEndCallback)
    {
        if (_thread != null)
            throw new Exception("Timeout thread already started");
        
        // Rejecting zero or negative counts makes the thread sleep at least once before the
        // callback fires.
        if (secondsCount <= 0)
            throw new Exception($"{nameof(CountdownHandler)} can't be created with {nameof(secondsCount)} <= 0");

        if (countdownEndCallback == null)
            throw new ArgumentNullException(nameof(countdownEndCallback));

        _callback = countdownEndCallback;
        _secondsCount = secondsCount;

        _thread = new Thread(CountdownThread) {IsBackground = true};
        _thread.Start();
    }

    /// <summary>
    /// Update the countdown with a new message and a new seconds count (ignored unless the new seconds count is greater than the remaining seconds count)
    /// </summary>
    public void Update(int secondsCount, string message)
    {
        // Example: with 3 seconds left, Update(10, m) restarts from 10 and records 10, while
        // Update(2, m) is ignored.
        if (secondsCount > _secondsCount)
        {
            _message = message;
            _secondsCount = secondsCount;
            _latestSecondsCountUpdate = secondsCount;
        }
    }

    private void CountdownThread()
    {
        while (_secondsCount > 0)
        {
            Thread.Sleep(1000);
            Interlocked.Decrement(ref _secondsCount);
        }

        // Without an accepted Update, the message part is empty and the seconds read 0, giving "(
        // 0s )".
        _callback?.Invoke($"{_message}( {_latestSecondsCountUpdate}s )");
        // Clearing the reference lets Start be called again once the callback has returned.
        _thread = null;
    }
}
