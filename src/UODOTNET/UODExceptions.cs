namespace PRIRITRO.UODOTNET
{
    internal class ClientIPAddress
    {
        string m_IPAddress;
        string m_State;
        string m_WinStationName;

        public string IPAddress
        {
            get { return m_IPAddress; }
            set { m_IPAddress = value; }
        }

        public string State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public string WinStationName
        {
            get { return m_WinStationName; }
            set { m_WinStationName = value; }
        }
    }
}
