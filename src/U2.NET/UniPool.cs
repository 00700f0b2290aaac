using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Security;
using System.Security.Cryptography.X509Certificates;
namespace PRIRITRO.UODOTNET
{
    //'
    //' * This class provides all of the Connection pool related functionality for
    //' * the UniConnection class. You use the UniConnection class to implement this
    //' * connection pooling mechanism. The UniConnection class uses the UniPool
    //' * class to implement transparent connection pooling. To explicitly control
    //' * connection pooling the source code of the UniConnection class can be used
    //' * as an example.
    //' */
    //'
    internal sealed class UniPool : UniRoot
    {
        /// <summary>
        /// Skip count restored after a successful connect, so the next failure makes FindSession
        /// skip one call.
        /// </summary>
        private const int m_DefaultRetryNewInTimes = 1;
        private string m_Service = null;
        private string m_Userid = "";
        private string m_Password = "";
        private string m_Server = "";
        private string m_Account = "";
        private int m_PortNumber = UniRPCConnection.m_DEFAULT_PORT;
        /// <summary>
        /// Clamped in the constructor so it never exceeds m_MaxPoolSize.
        /// </summary>
        private int m_MinPoolSize = 0;
        private int m_MaxPoolSize = 0;
        /// <summary>
        /// Free sessions. New ones go in at the front and FindSession takes from the back, so the
        /// session freed longest ago is handed out first.
        /// </summary>
        private LinkedList<UniSession> m_AvailableConnections = null;
        /// <summary>
        /// Holds the UniRPCConnection of each session in use, not the session itself; removals go
        /// by that connection object.
        /// </summary>
        private ArrayList m_BusyConnections = null;
        /// <summary>
        /// Number of FindSession calls that still skip creating a connection after a failure. It is
        /// only honoured while the pool holds at least m_MinPoolSize connections.
        /// </summary>
        private int m_RetryNewInTimes = 0;
        /// <summary>
        /// Skip count to apply on the next failure. It doubles each time, so consecutive failures
        /// skip 1, 2, 4, 8 and so on calls.
        /// </summary>
        private int m_NextRetryNewInTimes = 1;

        //'
        //' * Creates an instance of UniPool.
        //' *
        //' * @param userid the userid required to create the connections.
        //' * @param password the password required to create connections.
        //' * @param account
        //' * @exception UniSessionOException
        //' */
        //'
        // <summary>
        // Creates an instance of UniPool.
        // </summary>
        // <param name="userid">the userid required to create connections.</param>
        // <param name="password">the password required to create connections.</param>
        // <param name="account">the account required to create connections.</param>
        // <param name="min_poolsize">the min_poolsize required to create connections.</param>
        // <param name="max_poolsize">the max_poolsize required to create connections.</param>
        // <param name="port_number">Port number at which UniRPC daemon is running.</param>
        // <param name="sslmode">Is the connection secured or not</param>
        // <param name="clientcertificate">Client X509 certificate</param>
        // <exception cref="UniSessionException"></exception>
        internal UniPool(string hostname, string userid, string password, string account, string service,
                      int min_poolsize, int max_poolsize, int port_number, Boolean sslmode, X509Certificate clientcertificate)
        {
            lock (this)
            {
                int sessionCount = 0;

                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::UniPool()");

                m_Userid = userid;
                m_Password = password;
                m_Server = hostname;
                m_Account = account;
                m_Service = service;
                m_PortNumber = port_number;

                if (m_AvailableConnections == null && m_BusyConnections == null)
                {
                    m_MinPoolSize = min_poolsize;
                    m_MaxPoolSize = max_poolsize;
                    // Clamps the minimum to the maximum, for example min 5 with max 3 gives min 3,
                    // so the prefill never passes the maximum.
                    if (m_MinPoolSize > m_MaxPoolSize)
                    {
                        m_MinPoolSize = m_MaxPoolSize;
                    }

                    m_AvailableConnections = new LinkedList<UniSession>();
                    m_BusyConnections = new ArrayList();

                    sessionCount = 0;
                    try
                    {
                        // Prefills the pool with m_MinPoolSize connected sessions; a minimum of
                        // zero makes no connection here.
                        for (sessionCount = 0; sessionCount < m_MinPoolSize; sessionCount++)
                        {
                            m_AvailableConnections.AddFirst(MakeNewConnection(sslmode, clientcertificate));
                        }
                    }
                    catch (Exception e)
                    {
                        // Sessions already made are disconnected before the exception leaves, so a
                        // failed construction leaves no open server connections behind.
                        foreach (UniSession us in m_AvailableConnections)
                        {
                            us.Disconnect();
                        }
                        // A partial prefill reports message 93. A failure on the very first
                        // connection rethrows the connect error itself.
                        if (sessionCount > 0 && sessionCount < m_MinPoolSize)
                        {
                            string msg = UniErrorMessage.GetErrorMessage(93);
                            Exception ex = new Exception(msg);
                            ex.Source = System.Environment.NewLine + "UniPool Class";
                            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::UniPool()" + msg);
                            throw ex;
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniPool::UniPool()");
            }
        }

        //'
        //' * Do necessary cleanup if there are no more references to this object
        //' */
        //'
        // <summary>
        // Do necessary cleanup if there are no more references to this object
        // </summary>
        ~UniPool()
        {
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::~UniPool()");
            // Each pool instance decrements the ConnectionPools counter when it is finalized.
            UniObjects.PerformanceCounter.ConnectionPools.Decrement();
            Dispose(false);
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniPool::~UniPool()");
        }

        //'
        //' * This method finds an connection from the pool of available sessions.
        //' * If none are available it creates a new one based upon available parameter.
        //' * If a new connection cannot be made it waits until one becomes available.
        //' * The method waits until the pTimeout period of time for a connection to
        //' * become available.
        //' *
        //' *                 @param the time to wait in seconds before giving up on
        //' * establishing a session.
        //' *
        //' * @return a UODOTNET session. If the method cannot find a session
        //' * null is returned.
        //' */
        //'
        // <summary>
        // This method finds an connection from the pool of available sessions.
        // If none are available it creates a new one based upon available parameter.
        // If a new connection cannot be made it waits until one becomes available.
        // The method waits until the pTimeout period of time for a connection to
        // become available.
        // </summary>
        /// <param name="pTimeout">the time to wait in seconds before giving up on
        /// establishing a session.</param>
        /// <param name="sslmode">is  connection secured or not</param>
        /// <param name="clientcertificate">client X509 certificate</param>
        /// <returns>a UODOTNET session.If the method cannot find a session
        /// null is returned.</returns>
        internal UniSession FindSession(int pTimeout, Boolean sslmode, X509Certificate clientcertificate)
        {
            // Every pool method locks this instance, and Monitor.Wait and PulseAll below use the
            // same object. The lock is reentrant, so the recursive calls below do not block
            // themselves.
            lock (this)
            {
                //UODOTNET: Adding a message to be thrown
                string failureReason = null;
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::FindSession()");
                UniSession result = null;

                /*
                 * If we have a free connection in the pool, let's return
                 * that after adding it to the busy list,
                 */
                if ((m_AvailableConnections.Count != 0))
                {
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession()AvailableConnections is "
                        + m_AvailableConnections.Count);
                    // Takes the oldest free session from the back of the list.
                    result = m_AvailableConnections.Last.Value;
                    m_AvailableConnections.RemoveLast();

                    // A session whose server has gone is closed and possibly replaced, then the
                    // search restarts with the same timeout.
                    if (result.UniRPCConnection.IsServerAlive == true)
                    {
                        // Only the RPC connection is tracked as busy; Free and
                        // CloseServerConnection remove by that same object.
                        m_BusyConnections.Add(result.UniRPCConnection);
                    }
                    else
                    {
                        CloseServerConnection(result);
                        // Wakes waiters because CloseServerConnection may have just added a
                        // replacement session.
                        Monitor.PulseAll(this);
                        result = FindSession(pTimeout, sslmode, clientcertificate);
                    }

                    return result;
                }

                /*
                 * If we can make a new connection (m_MaxPoolSize <
                 * (av_size+busy_size), then let's make one and return
                 * that. We do not add it to the list of busy connections until
                 * someone calls the List or CreateCommand() method.
                 */
                else if (TotalConnections() < m_MaxPoolSize)
                {
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession()AvailableConnections is "
                        + m_AvailableConnections.Count + "  TotalConnections()  < m_MaxPoolSize");
                    // Below the minimum a connect is always tried. Otherwise it is tried only when
                    // no skip count is pending from an earlier failure.
                    if (m_RetryNewInTimes == 0 || TotalConnections() < m_MinPoolSize)
                    {
                        try
                        {
                            UniSession session = MakeNewConnection(sslmode, clientcertificate);
                            // The new session counts as busy at once, so TotalConnections includes
                            // it straight away.
                            m_BusyConnections.Add(session.UniRPCConnection);
                            // Success resets the backoff to its starting value.
                            m_NextRetryNewInTimes = m_DefaultRetryNewInTimes;
                            return session;
                        }
                        catch (Exception e)
                        {
                            // Failure arms the backoff: the current skip count is applied and the
                            // next one doubled. Example: three failures in a row skip 1, then 2,
                            // then 4 later calls.
                            m_RetryNewInTimes = m_NextRetryNewInTimes;
                            m_NextRetryNewInTimes = m_NextRetryNewInTimes * 2;
                            // Kept so a later timeout in this same call can report why connecting
                            // failed.
                            failureReason = e.Message;
                            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession():MakeNewConnection() failed due to "
                                + e.Message);
                        }
                    }
                    else
                    {
                        // Uses up one skipped attempt; this call goes straight to waiting.
                        m_RetryNewInTimes--;
                    }
                }

                /*
                 * Managed to come here because we cannot make a new
                 * connection,so we need to wait until someone frees up a
                 * connection or we timeout.
                 */
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession()Before Calling Wait()");
                DateTime t1 = System.DateTime.Now;
                // Monitor.Wait takes milliseconds, releases the lock while waiting and returns
                // true only if pulsed before the timeout ends.
                Boolean b = Monitor.Wait(this, pTimeout);
                DateTime t2 = System.DateTime.Now;
                TimeSpan diffTime = t2 - t1;
                long ticks = diffTime.Ticks;

                // TimeSpan ticks are 100 ns units. The value is multiplied by 10 before adding,
                // and the base counter rises by one per wait, so the counter shows an average per
                // wait. A 250 ms wait is 2,500,000 ticks and adds 25,000,000.
                UniObjects.PerformanceCounter.AverageWaitTime.IncrementBy(ticks * (10));
                UniObjects.PerformanceCounter.AverageWaitTimeBase.Increment();
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession()After Calling Wait()");
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession()DiffTime" + diffTime.ToString() + "  Ticks " + diffTime.Ticks);

                // On a pulse the search restarts with the time already spent taken off.
                // Monitor.Wait treats -1 as no limit and rejects other negative values.
                if (b == true)
                {
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession()Wait() returned true");
                    /* After waking up, let's try again to find a connection */
                    return FindSession((pTimeout - (int)diffTime.TotalMilliseconds), sslmode, clientcertificate);
                }
                else
                {
                    /*
                     * Chances are that we timedout or the thread has been
                     * interrupted, but we need to raise an exception.
                     */
                    UniObjects.PerformanceCounter.FailedConnects.Increment();

                    /*UODOTNET: The possible reason for the exception is also added , if available*/

                    string msg = UniErrorMessage.GetErrorMessage(81015);
                    // failureReason is only set when this call itself tried and failed to connect.
                    if (failureReason != null)
                        msg = msg + "\r\nPossible reason:" + failureReason;

                    Exception ex = new Exception(msg);
                    ex.Source = System.Environment.NewLine + "UniPool Class";
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::FindSession()" + msg);
                    throw ex;
                }
            }
        }

        //'
        //' * This method frees the given connection. It removes it from the list busy
        //' * connections and adds it to the free list.
        //' *
        //' * @param us the UODOTNET session to be freed.
        //' * @exception UODOTNETSessionException if the command is active, if the
        //' * type of session passed in is not the same as used to create the pool.
        //' */
        //'
        // <summary>
        // This method frees the given connection. It removes it from the list busy
        // connections and adds it to the free list.
        // </summary>
        // <param name="us">the UODOTNET session to be freed.</param>
        // <exception cref="UODOTNETSessionException"></exception>
        internal void Free(UniSession us)
        {
            lock (this)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter  UniPool:: Free() ");
                /*
                 * check to see if this is already in the list of free
                 * connections, if it is return from here.
                 */
                if (m_AvailableConnections.Contains(us) == true)
                {
                    // Freeing a session that is already in the free list does nothing, so repeated
                    // frees have no effect.
                    return;
                }

                // An inactive session is returned from here without being pooled.
                if (us.IsActive == false)
                {
                    return;
                }

                /*
                 * This should be executed only if the underlying TCP/IP
                 * connection is closed for some reason and we reconnected to
                 * the server and got the new tcp/ip connection.
                 */
                if (us.IsActive == true && us.IsRPCError == true)
                {
                    // After an RPC error the session is closed and, if the pool drops below its
                    // minimum, replaced instead of being pooled.
                    CloseServerConnection(us);
                    return;
                }

                // Only a command waiting for a reply or for more output blocks freeing; other
                // unfinished statuses pass through.
                if (us.UniCommand != null && us.UniCommand.CommandStatus != UniObjectsTokens.UVS_COMPLETE)
                {
                    int command_status = us.UniCommand.CommandStatus;

                    /*
                     * exception should be thrown here if active command
                     * waiting for response (1) or waiting for ended response
                     * (2)
                     */
                    if (command_status == UniObjectsTokens.UVS_REPLY
                        || command_status == UniObjectsTokens.UVS_MORE)
                    {
                        string msgx = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE)
                            + " : Command Active";
                        Exception ex = new Exception(msgx);
                        ex.Source = System.Environment.NewLine + "UniPool Class";
                        UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::Free()" + msgx);
                        throw ex;
                    }
                }

                if (us.UniTransaction != null)
                {
                    // An open transaction also blocks freeing, and the session stays busy.
                    Boolean isActive = us.UniTransaction.IsActive();

                    if (isActive == true)
                    {
                        string msgx = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE)
                            + " : Transaction Active";
                        Exception ex = new Exception(msgx);
                        ex.Source = System.Environment.NewLine + "UniPool Class";
                        UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool::Free()" + msgx);
                        throw ex;
                    }
                }

                // Removing first drops the session from TotalConnections until its clone is added
                // below.
                m_BusyConnections.Remove(us.UniRPCConnection);

                // CloseIdleConnections measures idle time from this stamp.
                us.FreedTime = System.DateTime.Now;

                /* get the clone and instantiate in the pool */
                UniSession newUS = (UniSession)us.ClonePooled();

                //this piece of code has the same effect as Close()
                us.InitDefaultValues();

                //You have the clone, now instantiate in the pool.
                m_AvailableConnections.AddFirst(newUS);
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPool:: Free() Calling PulseAll()");

                // PulseAll rather than Pulse: every FindSession waiter wakes and retries, and
                // those that lose the race wait again with their remaining time.
                Monitor.PulseAll(this);  /* tell everybody to stop waiting, find
                                         * a conn.*/
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit  UniPool:: Free() ");
            }
        }

        //'
        //' * This method closes idle connections more than the already maintained
        //' * min_poolsize. A free connection counts as idle once it has been unused
        //' * longer than the configured idle remove threshold.
        //' */
        //'
        // <summary>
        // This method closes idle connections more than the already maintained
        // min_poolsize. A free connection counts as idle once it has been unused
        // longer than the configured idle remove threshold.
        // </summary>
        internal void CloseIdleConnections()
        {
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter  UniPool:: CloseIdleConnections() ");
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniPool:: CloseIdleConnections() There are "
                + m_AvailableConnections.Count + "free connections");
            ArrayList closed = new ArrayList();
            // The first free session's secure mode and certificate are used for any connections
            // made to restore the minimum. An empty free list skips that step.
            UniSession uniSession = m_AvailableConnections.First != null ? m_AvailableConnections.First.Value : null;
            if (uniSession != null)
            {
                // Broken free sessions are dropped and the pool is topped up to m_MinPoolSize
                // before idle ones are trimmed.
                MakesureConMinsizeAndGood(uniSession.IsSecure, uniSession.ClientCertificate);
            }
            lock (this)
            {
                /* We are synchronized */

                foreach (UniSession us in m_AvailableConnections)
                {
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniPool::CloseIdleConnections() FreedTime" + us.FreedTime);
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniPool::CloseIdleConnections() DateTime.Now" + System.DateTime.Now);
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniPool::CloseIdleConnections() CalculatedDateTime" + us.FreedTime.AddMilliseconds(UniObjects.IdleRemoveThreshold));
                    // A result of zero or more means IdleRemoveThreshold milliseconds have passed
                    // since FreedTime.
                    int diff = System.DateTime.Compare(System.DateTime.Now, us.FreedTime.AddMilliseconds(UniObjects.IdleRemoveThreshold));
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniPool::CloseIdleConnections() diff = " + diff);
                    // Subtracting those already closed keeps the total at or above m_MinPoolSize.
                    // Example: minimum 2, one busy and three idle free sessions. Two are closed (4
                    // > 2, 3 > 2) and the third is kept (2 is not > 2).
                    if (diff >= 0 && m_AvailableConnections.Count + m_BusyConnections.Count - closed.Count > m_MinPoolSize)
                    {
                        UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniPool::CloseIdleConnections() Calling Disconnect() for sessions "
                            + us.UserName + us.HostName + us.Account);
                        closed.Add(us);
                        /*
                         * IF it is more than IdleRemoveThreshold and
                         * Available connections are > minpoolsize, call
                         * disconnect. The connection will be removed from the
                         * availability list when this thread releases and
                         * grabs the lock again
                         */
                        us.Disconnect();
                    }
                    else
                    {
                        UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniPool::CloseIdleConnections() : Fail to disconnect()");
                    }
                }

                // Removal waits until the loop ends because changing a LinkedList while
                // enumerating it throws InvalidOperationException.
                foreach (object it in closed)
                {
                    m_AvailableConnections.Remove(it as UniSession);
                }

                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit  UniPool:: CloseIdleConnections() ");
            }
        }

        //'
        //' * This method closes the specfied us but adds back a new connection to
        //' * the pool as available.
        //' *
        //' * @param us the Session to be closed.
        //' */
        //'
        // <summary>
        // This method closes the specfied us but adds back a new connection to
        // the pool as available.
        // </summary>
        // <param name="us">The Session to be closed.</param>
        internal void CloseServerConnection(UniSession us)
        {
            Boolean isSecure = false;
            X509Certificate clientcertificate = null;

            lock (this)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter  UniPool:: CloseServerConnection() ");
                // Removed from busy first so TotalConnections no longer counts it when the minimum
                // is checked.
                m_BusyConnections.Remove(us.UniRPCConnection);
                // Secure mode and certificate are read before Disconnect and reused, so any
                // replacement connects the same way.
                isSecure = us.IsSecure;
                clientcertificate = us.ClientCertificate;
                us.Disconnect();
                // Adds at most one new free session, and only if the pool has fallen below
                // m_MinPoolSize. A failed connect throws from here.
                AdjustMinPoolSizeConnections(isSecure, clientcertificate);
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter  UniPool:: CloseIdleConnections() ");
            }
        }

        //'
        //' * This method closes all the free and busy connections.
        //' */
        //'
        // <summary>
        // This method closes all the free and busy connections.
        // </summary>
        internal void CloseAllConnections()
        {
            lock (this)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::CloseAllConnections()");
                // Free sessions are disconnected. Busy entries are RPC connections, so only those
                // are closed, and the sessions using them are left as they are.
                CloseConnections(m_AvailableConnections);
                m_AvailableConnections.Clear();
                CloseBusyConnections(m_BusyConnections);
                m_BusyConnections.Clear();
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniPool::CloseAllConnections()");
            }
        }

        //'
        //' * This method adds a new available connection to the pool when the pool
        //' * holds fewer connections than the min pool size.
        //' *
        //' */
        //'
        // <summary>
        // This method adds a new available connection to the pool when the pool
        // holds fewer connections than the min pool size.
        // </summary>
        // <param name="sslmode">is the connection secured or not</param>
        // <param name="clientcertificate">client X509 certificate</param>
        internal void AdjustMinPoolSizeConnections(Boolean sslmode, X509Certificate clientcertificate)
        {
            lock (this)
            {
                // Adds at most one session per call; callers needing several loop, as
                // MakesureConMinsizeAndGood does.
                if (TotalConnections() < m_MinPoolSize)
                {
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::AdjustMinPoolSizeConnections()");

                    UniSession us = null;
                    // If connecting throws, nothing is added and the exception reaches the caller.
                    us = MakeNewConnection(sslmode, clientcertificate);
                    m_AvailableConnections.AddFirst(us);
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::AdjustMinPoolSizeConnections()");
                }
            }
        }

        // check all the available connections are good, broken and try to make enough Conmin for the pool
        internal void MakesureConMinsizeAndGood(Boolean sslmode, X509Certificate clientcertificate)
        {
            // Broken sessions are collected first and removed after the loop, since the list
            // cannot change during enumeration.
            ArrayList removed = new ArrayList();
            lock (this)
            {
                foreach (UniSession us in m_AvailableConnections)
                {
                    if (us.UniRPCConnection.IsServerAlive == false)
                    {
                        UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Find a broken session: hashcode="
                            + us.UniRPCConnection.GetHashCode());
                        removed.Add(us);
                    }
                }

                foreach (object it in removed)
                {
                    (it as UniSession).Disconnect();
                    m_AvailableConnections.Remove(it as UniSession);
                }
            }
            // Keeps adding one connection per pass until the total, busy included, reaches the
            // minimum. A connect failure ends the loop by exception.
            while (TotalConnections() < m_MinPoolSize)
            {
                AdjustMinPoolSizeConnections(sslmode, clientcertificate);
                // Gives up the time slice between attempts so other threads can take the lock.
                Thread.Sleep(1);
            }
        }

        //'
        //' * This method calculates the current number of free connections plus
        //' * busy connections.
        //' *
        //' * @return the size of free connections plus busy connections.
        //' */
        //'
        // <summary>
        // This method calculates the current number of free connections plus
        // busy connections.
        // </summary>
        // <returns>The size of free connections plus busy connections.</returns>
        private int TotalConnections()
        {
            lock (this)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::TotalConnections()");
                int av_size = m_AvailableConnections.Count;
                int busy_size = m_BusyConnections.Count;
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniPool::TotalConnections()");

                // Free plus busy; this is the figure compared with both pool sizes.
                return (av_size + busy_size);
            }
        }

        //'
        //' * This method makel a new session and returns it after increasing the
        //' * performance monitor counter
        //' *
        //' * @return a new UniSession if possible.
        //' * @exception UODOTNETSessionException if the connection cannot be made.
        //' */
        //'
        // <summary>
        // This method makel a new session and returns it after increasing the
        // performance monitor counter
        // </summary>
        // <returns>A new UniSession if possible.</returns>
        // <param name="sslmode">is the connection secured or not</param>
        // <param name="clientcertificate">client X509 certificate</param>
        // <exception cref="UODOTNETSessionException"></exception>
        private UniSession MakeNewConnection(Boolean sslmode, X509Certificate clientcertificate)
        {
            lock (this)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::MakeNewConnection()");
                UniSession us = new UniSession();

                us.IsSecure = sslmode;
                us.ClientCertificate = clientcertificate;

                /*
                 * Need to set so that on close this session goes to the pool
                 * and is not closed.
                 */
                us.IsPooledSession = true;

                us.SetServiceType(m_Service);
                // Connect throws on failure. The session is then neither counted nor returned.
                us.Connect(m_Server, m_PortNumber, m_Userid, m_Password, m_Account);

                us.CreationTime = System.DateTime.Now;
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniPool::MakeNewConnection()");

                // Counted only after Connect has succeeded.
                UniObjects.PerformanceCounter.PooledConnections.Increment();
                return us;
            }
        }

        //'
        //' * This method closes all the available list passed in as the parameter
        //' * pUniSessions. It issues the Disconnect method on each active session.
        //' *
        //' * @param pUniSessions the list to walk and close the connections.
        //' */
        //'
        // <summary>
        // This method closes all the available list passed in as the parameter
        // pUniSessions. It issues the Disconnect method on each active session.
        // </summary>
        // <param name="pUniSessions">The list to walk and close the connections.</param>
        private void CloseConnections(LinkedList<UniSession> pUniSessions)
        {
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::CloseConnections()");
            // A null list is ignored.
            if (pUniSessions == null) return;

            foreach (UniSession us in pUniSessions)
            {
                // Sessions no longer active are skipped.
                if (us.IsActive)
                {
                    us.Disconnect();
                }
            }
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniPool::CloseConnections()");
        }

        //'
        //' * The RPCConnections close the underlying connection only. They do not
        //' * close the session objects. Sessions objects are disconnected by calling
        //' * the Disconnect() method which also calls the close method on the
        //' * UniRPCConnection.
        //' *
        //' * @param pRPCConnections the Vector to walk and close the connections.
        //' */
        //'
        // <summary>
        // The RPCConnections close the underlying connection only. They do not
        // close the session objects. Sessions objects are disconnected by calling
        // the Disconnect() method which also calls the close method on the
        // UniRPCConnection.
        // </summary>
        // <param name="pRPCConnections">The Vector to walk and close the connections.</param>
        private void CloseBusyConnections(ArrayList pRPCConnections)
        {
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniPool::CloseBusyConnections()");
            if (pRPCConnections == null) return;

            int i = 0;
            for (i = 0; i < pRPCConnections.Count; i++)
            {
                // Entries are UniRPCConnection objects, as FindSession adds them. Closing them
                // leaves the session objects themselves untouched.
                UniRPCConnection us = ((UniRPCConnection)pRPCConnections[i]);
                us.Close();
            }
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniPool::CloseBusyConnections()");
        }

        //'
        //' * A getter for the "User" attribute of the connection pool.
        //' *
        //' * @return the user id used to create the connections.
        //' */
        //'
        // <summary>
        // A getter for the "User" attribute of the connection pool.
        // </summary>
        // <returns>The user id used to create the connections.</returns>
        internal string User
        {
            get { return m_Userid; }
        }

        //'
        //' * A getter for the "Password" attribute of the connection pool.
        //' *
        //' * @return the password used to create the connections.
        //' */
        //'
        // <summary>
        // A getter for the "Password" attribute of the connection pool.
        // </summary>
        // <returns>The password used to create the connections.</returns>
        internal string Password
        {
            get { return m_Password; }
        }

        //'
        //' * A getter for the "Server" attribute of the connection pool.
        //' *
        //' * @return the string associated with the Server attribute.
        //' */
        //'
        // <summary>
        // A getter for the "Server" attribute of the connection pool.
        // </summary>
        // <returns>The string associated with the Server attribute.</returns>
        internal string Server
        {
            get { return m_Server; }
        }

        //'
        //' * A getter for the "Account" attribute of the connection pool.
        //' *
        //' * @return the string associated with the Account attribute.
        //' */
        //'
        // <summary>
        // A getter for the "Account" attribute of the connection pool.
        // </summary>
        // <returns>The string associated with the Account attribute.</returns>
        internal string Account
        {
            get { return m_Account; }
        }

        //'
        //' * A getter for the "max_poolsize" attribute of the connection pool.
        //' *
        //' * @return the number associated with the max pool size attribute.
        //' */
        //'
        // <summary>
        // A getter for the "max_poolsize" attribute of the connection pool.
        // </summary>
        // <returns>The number associated with the max pool size attribute.</returns>
        internal int MaxPoolSize
        {
            get { return m_MaxPoolSize; }
        }

        //'
        //' * A getter for the "min_poolsize" attribute of the connection pool.
        //' *
        //' * @return the number associated with the min pool size attribute.
        //' */
        //'
        // <summary>
        // A getter for the "min_poolsize" attribute of the connection pool.
        // </summary>
        // <returns>The number associated with the min pool size attribute.</returns>
        internal int MinPoolSize
        {
            // Reflects the constructor clamp, so it is never above MaxPoolSize.
            get { return m_MinPoolSize; }
        }
    }
}
