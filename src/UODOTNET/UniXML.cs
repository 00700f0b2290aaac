namespace PRIRITRO.UODOTNET{
	using System;
	using System.Data;
	using System.IO;
	/// <summary>
	/// The UniXML class encapsulates the behaviour of conersion of UniVerse records into XML documents 
	/// and generation of .Net DataSets .
	/// </summary>
	public class UniXML : UniRoot {

		/// <summary>
		/// Each server call overwrites Errmsg and Errcode, so they describe only the latest call.
		/// XMLString and XSDString also serve as input to GetDataSet and the one-argument
		/// UpdateDataUsingXmap.
		/// </summary>
		private UniSession		m_Session;
		// xmlstring containing the XML Document
		private	string			m_Xmlstr;
		// XML Schema of the XML Document
		private	string			m_Xsdstr;
		// Error Message
		private string			m_Errstr;
		// Return Error Code
		private int				m_Errorcode;
		
		// Property to get the generated XML Document.
		/// <summary>
		/// Gets or sets XML String Data.
		/// </summary>
		public string XMLString
		{
			get { return m_Xmlstr; }
			set { m_Xmlstr = value; }
		}
		// Property to get the XML Schema (XSD) of the XML Document. 
		/// <summary>
		/// Gets or sets XML Schema String Data.
		/// </summary>
		public string XSDString
		{
			get { return m_Xsdstr; }
			set { m_Xsdstr = value; }
		}
		/// <summary>
		/// Gets Error String for the current operation.
		/// </summary>
		public string Errmsg
		{
			get { return m_Errstr;}
		}
		/// <summary>
		/// Gets Error Code for the current operation.
		/// </summary>
		public int Errcode
		{
			get {return m_Errorcode;}
		}
		internal UniXML( UniSession us ) 
		{
			m_Session = us;
		}
		
		/// <summary>
		/// Generates an XML Document when an Encoding Profile name or UVOC Entry name is specified.
		/// For Encoding Profile one has to specify "Name." for UVOC "!Name" the Encoding Profile
		/// pertains to or the UVOC Entry. When an Encoding Profile name is specified, the Profile
		/// is automatcally attached to its Dictionary items.
		/// </summary>
		/// <param name="cmd">
		/// Profile or XOC name.
		/// </param>
		public void GenerateXML(string cmd){				
			// Same as the two-argument overload with empty options.
			string option = string.Empty;
			UniSubroutine uniSub;
			try{
			// Call the *GETXMLSUB subroutine on the Server.
				uniSub = m_Session.CreateUniSubroutine("*GETXMLSUB", 6);
				uniSub.SetArg(0,cmd);
				uniSub.SetArg(1, option);
				uniSub.Call();
			}
			catch(UniSubroutineException e){
				// Only UniSubroutineException is wrapped; other failures from creating or calling
				// the subroutine propagate as they are.
				string errorMsg = e.Message + UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_XMLSUBCALLERROR);
				UniRoot.UniLog(UniTraceLevel.UO_ERROR,errorMsg);
				throw new UniXMLException(errorMsg);
			}
			
			// Check whether the return code is correct or not.Zero represents success.
			

			m_Errstr = uniSub.GetArg(4);
			// Argument 4 holds the return code as text, and 0 means success. That text also stays
			// in Errmsg, so after success Errmsg holds the code rather than a message. Text that
			// is not an integer throws FormatException here, outside the catch above, unwrapped.
			m_Errorcode = System.Convert.ToInt32(m_Errstr);

			if(m_Errorcode == 0)
			{
				// Retrieve the generated XML Document,XML Schema and Error Message if any.
				m_Xmlstr = uniSub.GetArg(2);
				m_Xsdstr = uniSub.GetArg(3);
				return;
			}
			else
			{
				// Retrieve the generated Error message.
                m_Errstr = uniSub.GetArg(5);
				// Results are cleared on failure, so a later GetDataSet throws on empty data
				// instead of reading XML from an earlier call.
				m_Xmlstr = null;
				m_Xsdstr = null;
				UniXMLException ex = new UniXMLException(m_Errstr);
				String message = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
				UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
				throw ex;
			}

		}
		
		/// <summary>
		/// Generates an XML Document when an Encoding Profile name or UVOC Entry name and
		/// Options are specified.
		/// <p>Valid options also include...</p>
		/// <list type="bullet">
		///		<item>
		///			<description>
		///				Omi_F/O	-> Flatten of Form for XML Document
		///				F-> ~STARTLEVEL~ADD^(recordcountfield)~END|~REPEAT^multi^ONErecordfield^END|~RECORDNS^(fully qualified URL for targetNamespace)~END		
		///			</description>
		///		</item>
		/// </list>
		/// <example>
		///	This example shows how to use the GenerateXML function.
		///	<code>
		///		UniXML uxml = session.CreateUniXML();
		///		uxml.GenerateXML("!II","10.4.2i|omi ~STARTLEVEL~ADD^recounta^END|~REPEAT^multia^MEASfield^END");
		///		System.Data.DataSet ds = uxml.GetDataSet();
		///		Console.WriteLine(ds.GetXml());
		///	</code>
		/// </example>
		/// <param name="cmd">
		/// Profile or XOC name.
		/// </param>
		/// <param name="options">
		/// Options to pertain to the operation.
		/// </param> 
		public void GenerateXML(string cmd, string options){				
			UniSubroutine uniSub;
			try{
				// Call the *GETXMLSUB subroutine on the Server.
				uniSub = m_Session.CreateUniSubroutine("*GETXMLSUB", 6);
				uniSub.SetArg(0,cmd);
				uniSub.SetArg(1, options);
				uniSub.Call();
			}
			catch(UniSubroutineException e){
				string errorMsg = e.Message + UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_XMLSUBCALLERROR);
				UniRoot.UniLog(UniTraceLevel.UO_ERROR,errorMsg);
				throw new UniXMLException(errorMsg);
			}
			
			// Check whether the return code is correct or not.Zero represents success.
			m_Errstr = uniSub.GetArg(4);
			m_Errorcode = System.Convert.ToInt32(m_Errstr);

			if(m_Errorcode == 0)
			{
				// Retrieve the generated XML Document,XML Schema and Error Message if any.
				m_Xmlstr = uniSub.GetArg(2);
				m_Xsdstr = uniSub.GetArg(3);
				return;
			}
			else
			{
				// Retrieve the generated Error message.
                m_Errstr = uniSub.GetArg(5);
				m_Xmlstr = null;
				m_Xsdstr = null;
				UniXMLException ex = new UniXMLException(m_Errstr);
				String message = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
				UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
				throw ex;

			}
		}
		
		/// <summary>
		/// Generates a .Net DataSet with all the tables and relations defined.
		/// </summary>
		/// <example>
		///	This example shows how to use the GetDataSet function.
		///	<code>
		///	UniFile xmuniFile = session.CreateUniFile("XMAP.DS");
		///	xmuniFile.Lock(UniFile.READ_LOCKED_RELEASE);
		///	UniXMap uxmap = session.CreateUniXMap("xcustomer.xmap");
		///
		///	if(uxmap.Read(xmuniFile, "CB_USER_MASTER_CUSTOMER")){
		///	uxmap.Lock();
		///	uxmap.Xmap.Errtype = "a";
		///	uxmap.Xmap.Isnull = "-1";
		///	uxmap.Write();
		///	uxmap.Unlock();
		///	}
		///	
		///	uxmap.DbtoXML();
		///	
		///	UniXML uxml = session.CreateUniXML();
		///	uxml.XMLString = uxmap.GetData();
		///	System.Data.DataSet ds = uxml.GetDataSet();
		///	Console.WriteLine(ds.GetXml());
		///	uxmap.DestroyXMLNodeTables();
		///	}
		///	</code>
		/// </example>
		/// <returns>
		/// A .Net System.Data.DataSet.
		/// </returns>
		public System.Data.DataSet GetDataSet(){
			// Get The Dataset using the XML string .
			DataSet ds = new System.Data.DataSet();
			
			// XMLString must be set first, either by a Generate call or by assigning it directly.
			if((m_Xmlstr == null) || (m_Xmlstr.Length == 0))
			{
				m_Errstr = "Empty xml data.";
				// Log the Error and throw the XMLException if the input XML Data is Null or Empty.
				UniXMLException ex = new UniXMLException(m_Errstr);
				String message = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
				UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
				throw ex;
			}
			StringReader sr = new StringReader(m_Xmlstr);
			// XSDString is not applied here. Auto mode reads an inline schema or DiffGram when the
			// XML carries one and otherwise infers tables from the data. Malformed XML throws from
			// ReadXml unwrapped.
			ds.ReadXml(sr,System.Data.XmlReadMode.Auto);
			sr.Close();
			return ds;
		}
		/// <summary>
		/// Generates an XML Document using the XMap name passed. The XMAP has to reside in the client XMAP file.
		/// </summary>
		/// <param name="xmapname">
		/// UVOC Entry name
		/// </param>
		public void GenerateXMLUsingXmap(string xmapname){				
			string option = string.Empty;
			UniSubroutine uniSub;
			try{
				// Call the *DBTOXMLXMAP subroutine on the Server.
				uniSub = m_Session.CreateUniSubroutine("*DBTOXMLXMAP", 5);
				uniSub.SetArg(0,xmapname);
				uniSub.SetArg(1, option);
				uniSub.Call();
			}
			catch(UniSubroutineException e){
				string errorMsg = e.Message + UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_XMLSUBCALLERROR);
				UniRoot.UniLog(UniTraceLevel.UO_ERROR,errorMsg);
				throw new UniXMLException(errorMsg);
			}
			
			// Check whether the return code is correct or not.Zero represents success.
			m_Errstr = uniSub.GetArg(3);
			m_Errorcode = System.Convert.ToInt32(m_Errstr);

			if(m_Errorcode == 0)
			{
				// Retrieve the generated XML Document.
				m_Xmlstr = uniSub.GetArg(2);
				// Cleared so a schema from an earlier GenerateXML is not paired with this XML.
				m_Xsdstr = null;
				return;
			}
			else
			{
				// Retrieve the generated Error message.
                m_Errstr = uniSub.GetArg(4);
				m_Xmlstr = null;
				m_Xsdstr = null;
				UniXMLException ex = new UniXMLException(m_Errstr);
				String message = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
				UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts or Updates UniVerse data from an XML String using an XMap name passed.
		/// The XMAP has to reside in the client XMAP file.
		/// </summary>
		/// <param name="xmapname">
		/// UVOC Entry name
		/// </param>
		public void UpdateDataUsingXmap(string xmapname){				
		
			// Uses the XML held in XMLString; on failure it is left in place.
			if((m_Xmlstr == null) || (m_Xmlstr.Length == 0))
			{
				m_Errstr = "No xmldata to update server file";
				UniRoot.UniLog(UniTraceLevel.UO_ERROR,m_Errstr);
				throw new UniXMLException(m_Errstr);
			}
			UniSubroutine uniSub;
			try{
				// Call the *XMLTODBXMAP subroutine on the Server.
				uniSub = m_Session.CreateUniSubroutine("*XMLTODBXMAP", 4);
				uniSub.SetArg(0,xmapname);
				uniSub.SetArg(1, m_Xmlstr);
				// Slot 2 carries the mode in and the return code out. "1" says slot 1 holds XML
				// text, while the file-name overload passes "0" with a file name.
				uniSub.SetArg(2, "1");
				uniSub.Call();
			}
			catch(UniSubroutineException e){
				string errorMsg = e.Message + UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_XMLSUBCALLERROR);
				UniRoot.UniLog(UniTraceLevel.UO_ERROR,errorMsg);
				throw new UniXMLException(errorMsg);
			}
			
			// Check whether the return code is correct or not.Zero represents success.
			m_Errstr = uniSub.GetArg(2);
			// Slot 2 now holds the server's return code; slot 3 holds the error text on failure.
			m_Errorcode = System.Convert.ToInt32(m_Errstr);

			if(m_Errorcode == 0)
				return;
			else
			{
				// Retrieve the generated Error message.
                m_Errstr = uniSub.GetArg(3);
				UniXMLException ex = new UniXMLException(m_Errstr);
				String message = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
				UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts or Updates UniVerse data from a file specified in the XML Schema (XSD Files) using an XMap name passed.
		/// The XMAP has to reside in the client XMAP file.
		/// </summary>
		/// <param name="xmapname">
		/// UVOC Entry name
		/// </param>
		/// <param name="xmlname">
		/// XML file name
		/// </param>
		public void UpdateDataUsingXmap(string xmapname, string xmlname){				
		
			UniSubroutine uniSub;
			try{
				// Call the *XMLTODBXMAP subroutine on the Server.
				uniSub = m_Session.CreateUniSubroutine("*XMLTODBXMAP", 4);
				uniSub.SetArg(0,xmapname);
				uniSub.SetArg(1, xmlname);
				uniSub.SetArg(2, "0");
				uniSub.Call();
			}
			catch(UniSubroutineException e){
				string errorMsg = e.Message + UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_XMLSUBCALLERROR);
				UniRoot.UniLog(UniTraceLevel.UO_ERROR,errorMsg);
				throw new UniXMLException(errorMsg);
			}
			
			// Check whether the return code is correct or not.Zero represents success.
			m_Errstr = uniSub.GetArg(2);
			m_Errorcode = System.Convert.ToInt32(m_Errstr);

			if(m_Errorcode == 0)
				return;
			else
			{
				// Retrieve the generated Error message.
                m_Errstr = uniSub.GetArg(3);
				UniXMLException ex = new UniXMLException(m_Errstr);
				String message = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
				UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
				throw ex;
			}
		}

	}
}
