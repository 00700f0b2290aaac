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
        private CounterCreationData m_Counter1 = null;
        private CounterCreationData m_Counter2 = null;
        private CounterCreationData m_Counter3 = null;

        private CounterCreationData m_Counter4 = null;
        private CounterCreationData m_Counter5 = null;
        private CounterCreationDataCollection m_CounterDatas = null;

        //^
        //^ * Constructor for UniPerfCounter,
        //^ */
        public UniPerfCounter()
        {
            try{

            PerformanceCounterCategory.Delete("UODOTNET Category");
               }
            catch( Exception e)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "UniPerfCounter::PerformanceCounterCategory.Delete() failed due to" + e.Message+ " This is an information, not an error");

            }

			if(PerformanceCounterCategory.Exists("UODOTNET Category") ==  false)
			{
			m_CounterDatas = new CounterCreationDataCollection();

			m_Counter1 = new CounterCreationData();
			m_Counter1.CounterName = "Current # pooled connections";
			m_Counter1.CounterHelp = "help string 1";
			m_Counter1.CounterType = PerformanceCounterType.NumberOfItems64;

			m_Counter2 = new CounterCreationData();
			m_Counter2.CounterName = "Current # connection pools";
			m_Counter2.CounterHelp = "help string 2";
			m_Counter2.CounterType = PerformanceCounterType.NumberOfItems64;

			m_Counter3 = new CounterCreationData();
			m_Counter3.CounterName = "Total # failed connects";
			m_Counter3.CounterHelp = "help string 3";
			m_Counter3.CounterType = PerformanceCounterType.NumberOfItems64;

			m_Counter4 = new CounterCreationData();
			m_Counter4.CounterName = "Average Wait Time";
			m_Counter4.CounterHelp = "help string 4";
			m_Counter4.CounterType = PerformanceCounterType.AverageTimer32;

			m_Counter5 = new CounterCreationData();
			m_Counter5.CounterName = "Average Wait Time Base";
			m_Counter5.CounterHelp = "help string 5";
			m_Counter5.CounterType = PerformanceCounterType.AverageBase;

			m_CounterDatas.Add(m_Counter1);
			m_CounterDatas.Add(m_Counter2);
			m_CounterDatas.Add(m_Counter3);
			m_CounterDatas.Add(m_Counter4);
			m_CounterDatas.Add(m_Counter5);

			PerformanceCounterCategory.Create("UODOTNET Category", "UODOTNET help", m_CounterDatas);
			}


            m_PooledConnections = new PerformanceCounter("UODOTNET Category",
                "Current # pooled connections", false);
            m_PooledConnections.RawValue = 0;

            m_ConnectionPools = new PerformanceCounter("UODOTNET Category",
                                                "Current # connection pools", false);
            m_ConnectionPools.RawValue = 0;

            m_FailedConnects = new PerformanceCounter("UODOTNET Category",
                                                 "Total # failed connects", false);
            m_FailedConnects.RawValue = 0;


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
