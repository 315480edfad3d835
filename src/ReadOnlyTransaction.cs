/*
 * Describes one server call: its service, method and arguments, its timestamps, and how it is
 * flushed and retried. queue hands it to ServiceLocator.TransactionManager. Subclasses override
 * onBatched and onHandleSuccess to react when the call is batched and when a response succeeds.
 */
using System.Collections.Generic;

/// <summary>
/// One call to the server, as ReadOnlyTransactionManager batches, retries and answers it.
/// </summary>
public class ReadOnlyTransaction
{
    public string Service;
    public string Method;
    public Dictionary<string, object> Args = new Dictionary<string, object>();

    public int TransactionId;
    public double EnqueueTime;
    public double BatchTime;
    public double ResponseTime;

    public bool HoldTheDoor = false;
    public bool FlushImmediately = false;
    /// <summary>
    /// By default a transaction is Fatal, may be retried up to 3 times, and uses a 1000 ms backoff.
    /// </summary>
    public bool Fatal = true;
    public int RetryCount = 0;
    public int RetryMax = 3;
    public double RetryBackoffMs = 1000;

    public ReadOnlyTransaction(string service, string method)
    {
        Service = service;
        Method = method;
    }

    public virtual void onBatched()
    {
    }

    public virtual void onHandleSuccess(Dictionary<string, object> data)
    {
    }

    public void queue()
    {
        // Only adds the transaction to the manager; nothing is sent from here.
        ServiceLocator.TransactionManager.addTransaction(this);
    }
}
