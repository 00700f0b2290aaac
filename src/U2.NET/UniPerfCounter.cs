/*
 * Builds the "UODOTNET Category" performance counter category and opens writable handles to its
 * five counters, which UniPool updates for pooled connections, pool count, failed connects and
 * wait times. The constructor first tries to delete the category and recreates it from five
 * definitions whenever it is absent. It then binds each counter and resets the three plain counts
 * to zero, and callers reach the handles only through the read-only properties.
 */
using System;
using System.Security.Permissions;
using System.Diagnostics;


namespace PRIRITRO.UODOTNET
{
    //'
    //' * This class provides all of the Performance monitor counter functionality
    //' * for the UniPool class.
    internal sealed class UniPerfCounter : UniRoot
    {
        private PerformanceCounter	m_PooledConnections = null;
        private PerformanceCounter	m_ConnectionPools = null;
        private PerformanceCounter	m_FailedConnects = null;
        
        private PerformanceCounter	m_AverageWaitTime = null;
        private PerformanceCounter	m_AverageWaitTimeBase = null;
        private CounterCreationData m_PooledConnectionsData = null;
        private CounterCreationData m_ConnectionPoolsData = null;
        private CounterCreationData m_FailedConnectsData = null;

        private CounterCreationData m_AverageWaitTimeData = null;
        private CounterCreationData m_AverageWaitTimeBaseData = null;
        private CounterCreationDataCollection m_CounterDatas = null;

        //^
        //^ * Constructor for UniPerfCounter,
        //^ */
        public UniPerfCounter()
        {
            try{

            // Deleting first makes each construction rebuild the category from the definitions
            // below. If the category is missing or cannot be removed, the exception is only logged
            // at info level and setup continues.
            PerformanceCounterCategory.Delete("UODOTNET Category");
               }
            catch( Exception e)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPerfCounter::PerformanceCounterCategory.Delete() failed due to" + e.Message+ " This is an information, not an error");

            }

			// The category is still present here only when the delete failed; in that case its
			// existing counter definitions are reused as they are.
			if(PerformanceCounterCategory.Exists("UODOTNET Category") ==  false)
			{
			m_CounterDatas = new CounterCreationDataCollection();

			m_PooledConnectionsData = new CounterCreationData();
			m_PooledConnectionsData.CounterName = "Current # pooled connections";
			m_PooledConnectionsData.CounterHelp = "help string 1";
			m_PooledConnectionsData.CounterType = PerformanceCounterType.NumberOfItems64;

			m_ConnectionPoolsData = new CounterCreationData();
			m_ConnectionPoolsData.CounterName = "Current # connection pools";
			m_ConnectionPoolsData.CounterHelp = "help string 2";
			m_ConnectionPoolsData.CounterType = PerformanceCounterType.NumberOfItems64;

			m_FailedConnectsData = new CounterCreationData();
			m_FailedConnectsData.CounterName = "Total # failed connects";
			m_FailedConnectsData.CounterHelp = "help string 3";
			m_FailedConnectsData.CounterType = PerformanceCounterType.NumberOfItems64;

			m_AverageWaitTimeData = new CounterCreationData();
			m_AverageWaitTimeData.CounterName = "Average Wait Time";
			m_AverageWaitTimeData.CounterHelp = "help string 4";
			// An AverageTimer32 is read as elapsed time per operation: its growth over an interval
			// is divided by the growth of the AverageBase counter defined next, which UniPool
			// raises by one for each wait.
			m_AverageWaitTimeData.CounterType = PerformanceCounterType.AverageTimer32;

			m_AverageWaitTimeBaseData = new CounterCreationData();
			m_AverageWaitTimeBaseData.CounterName = "Average Wait Time Base";
			m_AverageWaitTimeBaseData.CounterHelp = "help string 5";
			m_AverageWaitTimeBaseData.CounterType = PerformanceCounterType.AverageBase;

			m_CounterDatas.Add(m_PooledConnectionsData);
			m_CounterDatas.Add(m_ConnectionPoolsData);
			m_CounterDatas.Add(m_FailedConnectsData);
			// The base counter must be added directly after the average counter it serves;
			// swapping these two or putting another counter between them makes Create reject the
			// collection.
			m_CounterDatas.Add(m_AverageWaitTimeData);
			m_CounterDatas.Add(m_AverageWaitTimeBaseData);

			PerformanceCounterCategory.Create("UODOTNET Category", "UODOTNET help", m_CounterDatas);
			}


            // The false argument opens the counter writable, so Increment and RawValue assignment
            // are allowed; this requires the category to exist.
            m_PooledConnections = new PerformanceCounter("UODOTNET Category",
                "Current # pooled connections", false);
            m_PooledConnections.RawValue = 0;

            m_ConnectionPools = new PerformanceCounter("UODOTNET Category",
                                                "Current # connection pools", false);
            m_ConnectionPools.RawValue = 0;

            m_FailedConnects = new PerformanceCounter("UODOTNET Category",
                                                 "Total # failed connects", false);
            m_FailedConnects.RawValue = 0;


            // Unlike the three counts above, the average pair is not reset and keeps whatever raw
            // values the category already holds.
            m_AverageWaitTime = new PerformanceCounter("UODOTNET Category",
			"Average Wait Time", false);


		m_AverageWaitTimeBase = new PerformanceCounter("UODOTNET Category",
			"Average Wait Time Base", false);
        }

        public PerformanceCounter ConnectionPools
        {
            get { return m_ConnectionPools; }
        }
        public PerformanceCounter AverageWaitTime
        {
            get { return m_AverageWaitTime; }
        }
        public PerformanceCounter AverageWaitTimeBase
        {
            get { return m_AverageWaitTimeBase; }
        }
        public PerformanceCounter PooledConnections
        {
            get { return m_PooledConnections; }
        }
        public PerformanceCounter FailedConnects
        {
            get { return m_FailedConnects; }
        }
    }
}
