using System;

namespace PRIRITRO.UODOTNET
{
    /// <summary>
    /// Plain holder of three strings; no property checks or converts its value.
    /// </summary>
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

    /// <summary>Reads the [ErrorCode=n] of a UniErrorMessage text; -1 when there is none.</summary>
    internal static class UniErrorCode
    {
        /// <summary>
        /// Both branches capture into group 1: either a quoted value without its quotes, or an
        /// unquoted run of non-space text. Either must be followed by "]", and case is ignored. For
        /// example "[ErrorCode=12]" and "errorcode = \"12\"]" both yield 12.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex m_Pattern = new System.Text.RegularExpressions.Regex(@"ErrorCode\s*=\s*(?:""(?<1>[^""]*)""|(?<1>\S+))]", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        internal static int Parse(string message)
        {
            string anInt = "-1";
            // Each match overwrites the previous one, so the last ErrorCode tag in the text wins.
            // With no match the default stays and -1 is returned.
            for (System.Text.RegularExpressions.Match m = m_Pattern.Match(message); m.Success; m = m.NextMatch())
            {
                anInt = m.Groups[1].Value;
            }
            // Captured text that is not an integer makes Convert.ToInt32 throw FormatException,
            // and a null message makes Match throw. Either way, the exception constructors below
            // that call Parse throw in turn.
            return Convert.ToInt32(anInt);
        }
    }

    /// <summary>Class for UniRPCPacket exceptions.</summary>
    public class UniRPCPacketException : ApplicationException
    {
        /// <summary>Creates a new UniRPCPacketException instance.</summary>
        public UniRPCPacketException(string message) : base(message)
        {
            Source = UniRoot.NewLine + "UniRPCPacket Class";
            // ErrorCode is -1 unless the message carries an ErrorCode tag. The other exception
            // classes in this file fill it the same way.
            ErrorCode = UniErrorCode.Parse(message);
        }
        /// <summary>Property associated with ErrorCode.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>Class for UniSubroutine exceptions.</summary>
    public class UniSubroutineException : ApplicationException
    {
        /// <summary>Creates a new UniSubroutineException instance.</summary>
        public UniSubroutineException(string message) : base(message)
        {
            Source = UniRoot.NewLine + "UniSubroutine Class";
            ErrorCode = UniErrorCode.Parse(message);
        }
        /// <summary>Property associated with ErrorCode.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>Class for UniXML exceptions.</summary>
    public class UniXMLException : ApplicationException
    {
        /// <summary>Creates a new UniXMLException instance.</summary>
        public UniXMLException(string message) : base(message)
        {
            Source = UniRoot.NewLine + "UniXML Class";
            ErrorCode = UniErrorCode.Parse(message);
        }
        /// <summary>Property associated with ErrorCode.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>Class for UniNLSMap exceptions.</summary>
    public class UniNLSMapException : ApplicationException
    {
        /// <summary>Creates a new UniNLSMapException instance.</summary>
        public UniNLSMapException(string message) : base(message)
        {
            Source = UniRoot.NewLine + "UniNLSMap Class";
            ErrorCode = UniErrorCode.Parse(message);
        }
        /// <summary>Property associated with ErrorCode.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>Class for UniDynArray exceptions.</summary>
    public class UniDynArrayException : ApplicationException
    {
        /// <summary>Creates a new UniDynArrayException instance.</summary>
        public UniDynArrayException(string message) : base(message)
        {
            Source = UniRoot.NewLine + "UniDynArray Class";
            ErrorCode = UniErrorCode.Parse(message);
        }
        /// <summary>Property associated with ErrorCode.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>Class for UniCommand exceptions.</summary>
    public class UniCommandException : ApplicationException
    {
        /// <summary>Creates a new UniCommandException instance.</summary>
        public UniCommandException(string message) : base(message)
        {
            Source = UniRoot.NewLine + "UniCommand Class";
            ErrorCode = UniErrorCode.Parse(message);
        }
        /// <summary>Property associated with ErrorCode.</summary>
        public int ErrorCode { get; set; }
    }

    /// <summary>Class for UniDataSet exceptions.</summary>
    public class UniDataSetException : ApplicationException
    {
        /// <summary>Creates a new UniDataSetException instance.</summary>
        public UniDataSetException(string message) : base(message)
        {
            Source = UniRoot.NewLine + "UniDataSet Class";
            ErrorCode = UniErrorCode.Parse(message);
        }
        /// <summary>Property associated with ErrorCode.</summary>
        public int ErrorCode { get; set; }
    }
}
