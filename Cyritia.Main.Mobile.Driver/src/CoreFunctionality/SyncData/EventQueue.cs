/*
 * Moves change lists and connection/sync status updates from producer threads onto one background
 * thread that raises DataUpdated and ConnectionOrSyncStatusChanged, so subscribers run on that
 * thread in enqueue order. The Queue methods add an item and signal an auto-reset event; the
 * worker drains the queue, fires each item, then waits on the event. Start must run before queued
 * items are fired. Stop and Disable set a shared stop flag, clear pending items and wake the
 * worker so it exits.
 */
using Microsoft.Extensions.Logging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;
using Cyritia.Main.Mobile.SyncData;
using SyncProxyType = Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2.MethodsSocketProxy;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;

public class ConnectionAndSyncStatusEventArgs(SyncProxyType.ConnectionStatusType connectionStatus,
        SynchronizeWorker.SyncStatuses syncStatus)
    : EventArgs
{
    public SyncProxyType.ConnectionStatusType ConnectionStatus { get; set; } = connectionStatus;

    public SynchronizeWorker.SyncStatuses SyncStatus { get; set; } = syncStatus;
}

public class EventQueue
{
    /// <summary>
    /// Serializes Start so two concurrent calls cannot each create a worker thread.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new(1, 1);
    /// <summary>
    /// Set by Stop and Disable. While it is true, the Queue methods drop new items and the worker
    /// loop ends after its current pass.
    /// </summary>
    private bool _stoppedSignaled;
    /// <summary>
    /// True while the worker loop runs; Stop polls it to learn when the thread has finished.
    /// </summary>
    private bool _threadWorkerRunning;
    /// <summary>
    /// Written by producer threads and drained by the worker thread under a lock on the queue.
    /// </summary>
    private Queue<EventArgs> _eventQueue = new();
    private AutoResetEvent _autoResetEvent = new(false);
    private Thread _thread;

    public event EventHandler<ChangeListEventArgs> DataUpdated;
    public event EventHandler<ConnectionAndSyncStatusEventArgs> ConnectionOrSyncStatusChanged;

    protected void OnDataUpdated(ChangeListEventArgs e)
    {
        try
        {
            if (DataUpdated != null)
            {
                // Runs on the worker thread. A handler that throws is logged here so the remaining
                // queued items still fire.
                DataUpdated(this, e);
            }
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    protected void OnConnectionOrSyncStatusChanged(ConnectionAndSyncStatusEventArgs e)
    {
        try
        {
            if (ConnectionOrSyncStatusChanged != null)
            {
                ConnectionOrSyncStatusChanged(this, e);
            }
        }
        catch (Exception ex) { Util.LogError(ex); }
    }

    public void QueueOnDataUpdated(List<SyncBase> changes, List<DataChange> dataChangesDuringDeserialize)
    {
        // Items arriving after a stop are dropped rather than queued.
        if (_stoppedSignaled)
        {
            return;
        }

        try
        {
            lock (_eventQueue)
            {
                _eventQueue.Enqueue(new ChangeListEventArgs(changes, dataChangesDuringDeserialize));
            }
            // Signalled after the lock is released, so a waiting worker wakes at once instead of
            // after its 10-second timeout.
            _autoResetEvent.Set();
        }
        catch (Exception ex) { Util.LogError(ex); }
    }

    public void QueueOnConnectionStatusChanged(SyncProxyType.ConnectionStatusType connectionStatus, SynchronizeWorker.SyncStatuses syncStatus)
    {
        if (_stoppedSignaled)
        {
            return;
        }

        try
        {
            lock (_eventQueue)
            {
                _eventQueue.Enqueue(new ConnectionAndSyncStatusEventArgs(connectionStatus, syncStatus));
            }
            _autoResetEvent.Set();
        }
        catch (Exception ex) { Util.LogError(ex); }
    }

    private void FireEvent(object o)
    {
        try
        {
            // Any other EventArgs type is dropped without raising an event.
            if (o is ConnectionAndSyncStatusEventArgs)
            {
                OnConnectionOrSyncStatusChanged((ConnectionAndSyncStatusEventArgs)o);
            }
            else if (o is ChangeListEventArgs)
            {
                OnDataUpdated((ChangeListEventArgs)o);
            }
        }
        catch (Exception ex) { Util.LogError(ex); }
    }

    private void EventQueueWorker()
    {
        try
        {
            _threadWorkerRunning = true;
            while (!_stoppedSignaled)
            {
                // Reset before draining: any item enqueued after this point sets the event again,
                // so WaitOne below returns at once and no item is left waiting.
                _autoResetEvent.Reset();
                while (true)
                {
                    EventArgs item;
                    lock (_eventQueue)
                    {
                        // The lock is held only for the dequeue, so handlers run without blocking
                        // producers.
                        if (_eventQueue.Count == 0)
                        {
                            break;
                        }

                        item = _eventQueue.Dequeue();
                    }

                    FireEvent(item);
                }

                // The timeout makes the loop recheck the stop flag at least every 10 seconds, even
                // without a signal.
                _autoResetEvent.WaitOne(10000, false);
            }

            _threadWorkerRunning = false;
        }
        catch (Exception ex) { Util.LogError(ex); }
    }

    public void Start()
    {
        _semaphoreSlim.Wait();
        try
        {
            // A live thread that was not told to stop is kept as is. A stopping one is joined
            // first, so a new worker does not start while the old one still runs.
            if (_thread != null && _thread.IsAlive)
            {
                if (!_stoppedSignaled)
                {
                    return;
                }

                _thread.Join();
            }

            _stoppedSignaled = false;
            _thread = new Thread(EventQueueWorker)
            {
                Name = "Event Queue", IsBackground = true
            };
            _thread.Start();
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    public bool Stop(int timeoutSeconds)
    {
        lock (_eventQueue)
        {
            // Pending items are discarded, not fired.
            _eventQueue.Clear();
        }
        _stoppedSignaled = true;
        _autoResetEvent.Set();

        int start = Environment.TickCount;
        // Polls every 50 ms. For example, timeoutSeconds 5 gives up after about 5000 ms and
        // returns false with _thread still set.
        while (_threadWorkerRunning)
        {
            Thread.Sleep(50);

            if (Math.Abs(Environment.TickCount - start) > (timeoutSeconds * 1000))
            {
                return false;
            }
        }

        if (_threadWorkerRunning)
        {
            _thread.Join(TimeSpan.FromSeconds(1));
        }

        _thread = null;

        return true;
    }

    /// <summary>
    /// Works like Stop but returns at once without waiting for the worker, and keeps _thread so a
    /// later Start joins it.
    /// </summary>
    public bool Disable()
    {
        lock (_eventQueue)
        {
            _eventQueue.Clear();
        }
        _stoppedSignaled = true;

        _autoResetEvent.Set();

        return true;
    }
}
