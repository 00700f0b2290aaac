/*
 * Holds a multivalued record in two forms kept in step by two flags. One form is a flat encoded
 * byte array (m_Value) in which marks 1, 2 and 3 separate fields, values and subvalues; the
 * examples below write these marks as F, V and S. The other is a three-level nested ArrayList of
 * fields, values and subvalue byte arrays (m_DynArray). Readers such as Extract, Count and Delete
 * call CheckArrayState(false) to parse the bytes on first use, while Insert and Replace call
 * CheckArrayState(true) so that the next ToByteArray rebuilds and caches the bytes. When a session
 * is attached and active, mark bytes and text conversion come from it; otherwise this object's own
 * encoding and mark table are used.
 */
using System.Collections;
using System;
using System.Text;
using System.Diagnostics;

namespace PRIRITRO.UODOTNET
{
	public class UniDynArray : UniRoot
	{
		/// <summary>
		/// Flat encoded form. It is current only while m_IsByteArrayActive is true, and ToByteArray
		/// then returns this same array instance.
		/// </summary>
		byte[] m_Value;

		/// <summary>
		/// Nested form: each element is a field ArrayList, each field holds value ArrayLists, and
		/// each value holds subvalue byte arrays. It is current only while m_IsArrayActive is true.
		/// </summary>
		ArrayList m_DynArray;

		/// <summary>
		/// Set once ConstructDynArray has parsed m_Value. The constructors clear it, so parsing
		/// waits until a method first needs the nested form.
		/// </summary>
		bool m_IsArrayActive;

		/// <summary>
		/// True while m_Value matches the content. Writers clear it only after CheckArrayState has
		/// built the nested list, so at least one form stays current after each method.
		/// </summary>
		bool m_IsByteArrayActive;

		/// <summary>
		/// Null for arrays built from an encoding. When it is set and IsActive, mark bytes and
		/// string conversion go through it instead of m_Encoding and m_UniMarkCharacters.
		/// </summary>
		UniSession m_Session;

		/// <summary>
		/// Copied from the session's EncryptionType, or set to 0 when the array is built without a
		/// session.
		/// </summary>
		private int m_FileEncryptionType;

		/// <summary>
		/// Used for all text conversion when no active session is attached. The session setup
		/// replaces it with the session's UOEncoding.
		/// </summary>
		private Encoding m_Encoding = Encoding.Default;

		/// <summary>
		/// Table indexed by mark number in GetMarkCharacter. The session setup and the encoding
		/// constructors given non-null marks replace this default.
		/// </summary>
		private char[] m_UniMarkCharacters=UniTokens.defaultMarkCharArray;

		/// <summary>
		/// Written only by the UseSession setter.
		/// </summary>
		private bool m_UseSession=true;

		/// <summary>
		/// Counts marks at the level picked by the first zero position, returning 0 for positions
		/// that do not exist (see CountMarks). On A V B F C, Count() is 1 (one field mark) and
		/// Count(1) is 1 (one value mark in field 1).
		/// </summary>
		public int Count(int aField, int aValue, int aSubValue)
		{
			int count = CountMarks(aField, aValue, aSubValue, 0);
			return count;
					
		}

		/// <summary>
		/// Empty array bound to the session. InitDefaultValues logs and throws UniDynArrayException
		/// if the session or its UniRPCConnection is null.
		/// </summary>
		public UniDynArray(UniSession aSession)
		{
			InitDefaultValues(aSession,String.Empty);
		}
		
		/// <summary>
		/// Session-less empty array that uses pEnc and the default mark table.
		/// </summary>
		private UniDynArray(System.Text.Encoding pEnc)
		{
			InitDefaultValues(pEnc,(char[])null, String.Empty);
		}

		/// <summary>
		/// Session-less array holding pString encoded with pEnc; a null Marks keeps the default
		/// table. Extract uses this for results when no active session is attached.
		/// </summary>
		private UniDynArray(System.Text.Encoding pEnc, char[] Marks, String pString)
		{
			InitDefaultValues(pEnc,Marks, pString);
		}

		/// <summary>
		/// Wraps bytes that are already encoded, without converting them. The session must exist
		/// and have a UniRPCConnection, otherwise the constructor logs the error and throws.
		/// </summary>
		public UniDynArray(UniSession aSession, byte[] pData)
		{
			if (aSession == null || aSession.UniRPCConnection == null) 
			{
				String err = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_NO_UNISESSION);

				UniDynArrayException myException = new UniDynArrayException(err);

				String msgStack = myException.Message
					+ " Source: " + myException.Source
					+ " Method: " + "UniCommand(UniSession aSession)";

				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, msgStack);
				throw myException;
			}

			m_Session=aSession;

			
			m_FileEncryptionType = aSession.EncryptionType;

			// pData must be non-null. Its bytes are copied into a new array, so later changes to
			// the caller's array do not reach m_Value.
			int datalen = pData.Length;
            int length = 0;

			byte[] tempByte = null;

			if (m_Value == null) tempByte = new byte[datalen + length];

			else
			{
				length = m_Value.Length;
				tempByte = new byte[datalen + length];
			}

			Array.Copy(pData, 0, tempByte, length, datalen);

			m_Value = tempByte;
		
			// Only the byte form is valid now; CheckArrayState parses the nested list on first
			// use.
			m_IsArrayActive = false;

			m_IsByteArrayActive = true;

			// m_UniMarkCharacters keeps its default table on this path; while the session is
			// active, mark bytes come from the session anyway.
			m_Encoding = m_Session.UOEncoding;
		}


		/// <summary>
		/// Session-less copy of pData that uses pEnc for conversion and the default mark table,
		/// with the encryption type set to 0.
		/// </summary>
		private UniDynArray(Encoding pEnc, byte[] pData)
		{
			m_Session = null;
			m_Encoding=pEnc;
			m_FileEncryptionType = 0;

			int datalen = pData.Length;
            int length = 0;

            byte[] tempByte = null;

			if (m_Value == null) tempByte = new byte[datalen + length];

			else
			{
				length = m_Value.Length;
				tempByte = new byte[datalen + length];
			}

			Array.Copy(pData, 0, tempByte, length, datalen);

			m_Value = tempByte;
			m_IsArrayActive = false;
			m_IsByteArrayActive = true;
			
			
		}

		/// <summary>
		/// Session-less copy of pData. Extract uses it so that results inherit this array's
		/// encoding and mark table; a null pMarks keeps the default table.
		/// </summary>
		private UniDynArray(Encoding pEnc, char[] pMarks , byte[] pData)
		{
			m_Session = null;
			if(pMarks!=null)
			{
				m_UniMarkCharacters=pMarks;
			}
			m_Encoding=pEnc;
			m_FileEncryptionType = 0;

			int datalen = pData.Length;
            int length = 0;

            byte[] tempByte = null;

			if (m_Value == null) tempByte = new byte[datalen + length];

			else
			{
				length = m_Value.Length;
				tempByte = new byte[datalen + length];
			}

			Array.Copy(pData, 0, tempByte, length, datalen);

			m_Value = tempByte;
			m_IsArrayActive = false;
			m_IsByteArrayActive = true;
			
			
		}

		/// <summary>
		/// Encodes pString through the session. It fails like the empty session constructor when
		/// the session or its connection is null.
		/// </summary>
		public UniDynArray(UniSession aSession, String pString)
		{
			InitDefaultValues(aSession,pString);
		}

		/// <summary>
		/// Session-less array from pString, with pEnc as its encoding and the default mark table.
		/// </summary>
		private UniDynArray(Encoding pEnc, String pString)
		{
			InitDefaultValues(pEnc,(char[])null, pString);
		}


		/// <summary>
		/// Counts subvalue marks when aValue is nonzero, or value marks in the field when aValue is
		/// 0.
		/// </summary>
		public int Count(int aField, int aValue)
		{
			
			int count = Count(aField,aValue, 0);
			return count;
		}

		/// <summary>
		/// Counts the value marks in field aField, or the field marks when aField is 0.
		/// </summary>
		public int Count(int aField)
		{
			int count = Count(aField,0, 0);
			
			return count;
		}

		/// <summary>
		/// Number of field marks, one less than the number of fields; empty content gives 0.
		/// </summary>
		public int Count()
		{
			int count = Count(0,0, 0);
			
			return count;

		}

		/// <summary>
		/// Counts elements rather than marks: it calls CountMarks with -1 for positions that do not
		/// exist and adds one, so those positions give 0. On A V B F C, Dcount() is 2, Dcount(1) is
		/// 2 and Dcount(3) is 0.
		/// </summary>
		public int Dcount(int aField, int aValue, int aSubValue)
		{
			byte[] bSearchString = ToByteArray();
			// Empty content counts as zero elements rather than one empty element.
			if (bSearchString.Length == 0) 
			{
				return 0;
			}

			else 
			{
				return CountMarks(aField, aValue, aSubValue, -1) +1;
			}
      
			      
		}

		public int Dcount(int aField, int aValue)
		{
			return Dcount(aField, aValue, 0);
		}

		public int Dcount(int aField)
		{
			return Dcount(aField, 0, 0);
		}

		/// <summary>
		/// Number of fields in the array.
		/// </summary>
		public int Dcount()
		{
			return Dcount(0, 0, 0);

		}



		/// <summary>
		/// Removes a field, value or subvalue in place, using 1-based positions; a zero lower
		/// position removes the whole higher element. Negative or past-the-end positions leave the
		/// content unchanged. Later elements shift down by one, so Delete(2) on A F B F C leaves A
		/// F C.
		/// </summary>
		public void Delete(int aField, int aValue, int aSubValue) 
		{

			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "Enter UniDynArray::Delete( int aField, int aValue, int aSubValue )");

			// Builds the nested list but keeps the byte cache valid, so a call that removes
			// nothing does not force the bytes to be rebuilt.
			CheckArrayState(false);

			// aField 0 counts as out of range here, unlike in Extract and Insert.
			if ((aField <= 0) || (aField > m_DynArray.Count)) 
			{
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE,"UniDynArray::Delete( int aField, int aValue, int aSubValue ) Return from ( aField <= 0 ) || ( aField > m_DynArray.Count )");
				return;
			}
			
			

			if (aValue == 0) 
			{
				m_DynArray.RemoveAt(aField-1);
				// The cached bytes no longer match once a whole field is removed.
				m_IsByteArrayActive = false;
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE,"UniDynArray::Delete( int aField, int aValue, int aSubValue ) Return from aValue == 0 ");
				return;
			}
			
			
			ArrayList fieldVector = (ArrayList) m_DynArray[aField-1];

			// aValue 0 was handled above, so only positions 1 to Count reach the removal below.
			if ((aValue < 0) || (aValue > fieldVector.Count)) 
			{
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE,"UniDynArray::Delete( int aField, int aValue, int aSubValue ) Return from ( aValue < 0 ) || ( aValue > fieldVector.Count)");
				return;
			}


			if (aSubValue == 0) 
			{
				fieldVector.RemoveAt(aValue-1);
				// Removing a whole value also makes the byte cache stale.
				m_IsByteArrayActive = false;
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE,"UniDynArray::Delete( int aField, int aValue, int aSubValue ) Return from aSubValue == 0");
				return;
			}
				

			ArrayList valueVector = (ArrayList) fieldVector[aValue - 1];
			
			// Subvalue positions are checked against this value's own count.
			if ((aSubValue < 0) || (aSubValue > valueVector.Count)) 
			{
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE,"UniDynArray::Delete( int aField, int aValue, int aSubValue ) Return from ( aSubValue < 0 ) || ( aSubValue > valueVector.Count )");
				return;
			}

			
			m_IsByteArrayActive = false;
			
			valueVector.RemoveAt(aSubValue-1);

			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "Exit UniDynArray::Delete( int aField, int aValue, int aSubValue )");

			
		}

		public void Delete(int aField, int aValue) {

			Delete(aField, aValue, 0);
		}

		public void Delete(int aField) {

			Delete(aField, 0, 0);
		}

		/// <summary>
		/// Returns a new array holding a copy of the addressed element, or an empty array when the
		/// position does not exist; this array is not changed. aField 0 with a nonzero lower
		/// position reads field 1, and aValue 0 with a nonzero aSubValue reads value 1.
		/// </summary>
		public UniDynArray Extract(int aField, int aValue, int aSubValue)
		{
			ArrayList fieldVector;
			ArrayList valueVector;

			// Collects the output bytes one at a time before they are copied into a byte array.
			ArrayList byteList = new ArrayList();

			if (aField == -1)
			{
				// aField -1 returns this instance itself, so later changes to the result also
				// change this array.
				return this;
			}

			// Read-only access: the nested list is built but the byte cache stays valid.
			this.CheckArrayState(false);

			// Positions past the last field, and negatives below -1, give an empty array rather
			// than an exception.
			if (aField > m_DynArray.Count || aField < -1)
			{
				UniDynArray retDyn;
                // The result follows this array's mode. With an active session it is bound to that
                // session; otherwise it gets this array's encoding and mark table and no session.
                // The same choice repeats for every result below.
                if (this.m_Session != null)
                {
                    if (this.m_Session.IsActive)
                    {
                        retDyn = new UniDynArray(this.m_Session, String.Empty);
                    }
                    else
                    {
                        retDyn = new UniDynArray(this.m_Encoding, this.m_UniMarkCharacters, String.Empty);
                    }
                }
                else
                {
                    retDyn = new UniDynArray(this.m_Encoding, this.m_UniMarkCharacters,String.Empty);
                }
				return retDyn;
			}

			if (aField == 0)
			{
				// Extract(0), Extract(0,0,0) and any extract from an array with no fields return
				// an empty array.
				if ((aValue == 0 && aSubValue == 0) || m_DynArray.Count == 0)
				{
					UniDynArray retDyn;
					if (this.m_Session != null)
					{
						if (this.m_Session.IsActive)
						{
							retDyn = new UniDynArray(this.m_Session, String.Empty);
						}
						else 
						{
							retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,String.Empty);
						}
					}
					else 
					{
						retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,String.Empty);
					}
					return retDyn;
				}

				aField = 1;
			}

			// aField is now between 1 and Count, so this index is in range.
			fieldVector = (ArrayList) m_DynArray[aField - 1];

			// Whole field: values are joined with mark 2 and their subvalues with mark 3, with no
			// mark after the last element. A field with values [A] and [B,C] gives A V B S C.
			if (aValue == 0 && aSubValue == 0)
			{

				int fieldVectorSize = fieldVector.Count;

				for (int i = 0; i < fieldVectorSize; i++)
				{
					valueVector = (ArrayList) fieldVector[i];

					int valueVectorSize = valueVector.Count;
					for (int j = 0; j < valueVectorSize; j++)
					{
						byte[] tempByte = (byte[]) valueVector[j];
						byteList.AddRange(tempByte);

						// Mark 3 is written only between subvalues, never after the last one.
						if (j != valueVectorSize - 1)
						{
							if (this.m_Session != null)
							{
								if (this.m_Session.IsActive)
								{
									byteList.AddRange(this.m_Session.GetMarkBytes(3));
								}
								else 
								{
									byteList.AddRange(this.GetMarkBytes(3));
								}
							}
							else 
							{
								byteList.AddRange(this.GetMarkBytes(3));
							}
						}
					}

					// Mark 2 is written only between values.
					if (i != fieldVectorSize - 1)
					{
						if (this.m_Session != null)
						{
							if (this.m_Session.IsActive)
							{
								byteList.AddRange(this.m_Session.GetMarkBytes(2));
							}
							else 
							{
								byteList.AddRange(this.GetMarkBytes(2));
							}
						}
						else 
						{
							byteList.AddRange(this.GetMarkBytes(2));
						}
					}
				}

				// The constructor copies retVal again, so the result owns its bytes.
				byte[] retVal = new byte[byteList.Count];
				byteList.CopyTo(retVal);
				
				UniDynArray retDyn;
				if (this.m_Session != null)
				{
					if (this.m_Session.IsActive)
					{
						retDyn = new UniDynArray(this.m_Session, retVal);
					}
					else 
					{
						retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,retVal);
					}
				}
				else 
				{
					retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,retVal);
				}

				return retDyn;
			}

			// A subvalue request without a value position reads from value 1.
			if (aValue == 0)
			{
				aValue = 1;
			}

			// Negative or past-the-end value positions give an empty array.
			if (aValue > fieldVector.Count || aValue < 0)
			{
				UniDynArray retDyn;
                if (this.m_Session != null)
                {
                    if (this.m_Session.IsActive)
                    {
                        retDyn = new UniDynArray(this.m_Session, String.Empty);
                    }
                    else
                    {
                        retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,String.Empty);
                    }
                }
                else
                {
                    retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,String.Empty);
                }
				return retDyn;
			}

			valueVector = (ArrayList) fieldVector[aValue - 1];

			// Whole value: its subvalues are joined with mark 3.
			if (aSubValue == 0)
			{
				int valueVectorSize = valueVector.Count;
				for (int j = 0; j < valueVectorSize; j++)
				{
					byte[] tempByte = (byte[]) valueVector[j];
					byteList.AddRange(tempByte);

					if (j != valueVectorSize - 1)
					{
						if (this.m_Session != null)
						{
							if (this.m_Session.IsActive)
							{
								byteList.AddRange(this.m_Session.GetMarkBytes(3));
							}
							else 
							{
								byteList.AddRange(this.GetMarkBytes(3));
							}
						}
						else 
						{
							byteList.AddRange(this.GetMarkBytes(3));
						}
					}
				}

				byte[] retVal = new byte[byteList.Count];
				byteList.CopyTo(retVal);
				UniDynArray retDyn;
				if (this.m_Session != null)
				{
					if (this.m_Session.IsActive)
					{
						retDyn = new UniDynArray(this.m_Session, retVal);
					}
					else 
					{
						retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,retVal);
					}
				}
				else 
				{
					retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,retVal);
				}
				return retDyn;
			}

			// Negative or past-the-end subvalue positions give an empty array.
			if (aSubValue > valueVector.Count || aSubValue < 0)
			{
				UniDynArray retDyn;
                if (this.m_Session != null)
                {
                    if (this.m_Session.IsActive)
                    {
                        retDyn = new UniDynArray(this.m_Session, String.Empty);
                    }
                    else
                    {
                        retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,String.Empty);
                    }
                }
                else
                {
                    retDyn = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,String.Empty);
                }
				return retDyn;
			}

			// A single subvalue. The constructor copies its bytes, so the result does not share
			// the stored array.
			byte[] tempRetVal = (byte[]) valueVector[aSubValue - 1];
			UniDynArray dynRetVal;
			if (this.m_Session != null)
			{
				if (this.m_Session.IsActive)
				{
					dynRetVal = new UniDynArray(this.m_Session, tempRetVal);
				}
				else 
				{
					dynRetVal = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,tempRetVal);
				}
			}
			else 
			{
				dynRetVal = new UniDynArray(this.m_Encoding,this.m_UniMarkCharacters,tempRetVal);
			}
			return dynRetVal;
			
		}
				
		public UniDynArray Extract(int aField, int aValue) 
		{
			return Extract(aField, aValue, 0);
		}

		public UniDynArray Extract(int aField) 
		{
			return Extract(aField, 0, 0);
		}



		/// <summary>
		/// Inserts insertString before the addressed position and shifts later elements down;
		/// positions past the end are padded with empty elements first. A negative aField appends a
		/// field and aField 0 prepends one. A negative aValue or aSubValue appends at that level.
		/// Replace overwrites where Insert shifts.
		/// </summary>
		public void Insert(int aField, int aValue, int aSubValue, string insertString)
		{
			// Empty input returns before any state changes, so the byte cache stays valid;
			// insertString must not be null.
			if (insertString.Length == 0)
			{
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE,"UniDynArray::Insert( int aField, int aValue, int aSubValue, string insertString ) Return from insertString.Equals(\"\") ");
				return;
			}

			// Builds the nested list and marks the bytes stale, since every path below changes the
			// content.
			this.CheckArrayState(true);

			ArrayList dyn;
			ArrayList values;
			// A negative field position makes the string a new last field with one value, whatever
			// aValue and aSubValue are.
			if (aField < 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();

				m_DynArray.Add(dyn);
				dyn.Add(values);
              
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        // The string is encoded once to store it and again for the mark check. If
                        // it contains mark 1, 2 or 3, RegenerateDynArray re-splits the content so
                        // those marks become real separators: appending A F B this way adds two
                        // fields.
                        values.Add(m_Session.UniCodeStringToByteArray(insertString));
                        if (HasMarkCharacters(m_Session.UniCodeStringToByteArray(insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
                        if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
                    if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                    {
                        RegenerateDynArray();
                    }
                }
                    
                
				return;
			}

			// Field 0 makes a new first field and moves the existing fields down by one; aValue
			// and aSubValue are ignored.
			if (aField == 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();
				m_DynArray.Insert(0, dyn);
				dyn.Insert(0, values);

                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        byte[] insertByteArray = m_Session.UniCodeStringToByteArray(insertString);
                        values.Add(insertByteArray);
                        if (HasMarkCharacters(m_Session.UniCodeStringToByteArray(insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        byte[] insertByteArray = UniCodeStringToByteArray(m_Encoding, insertString);
                        values.Add(insertByteArray);
                        if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    byte[] insertByteArray = UniCodeStringToByteArray(m_Encoding, insertString);
                    values.Add(insertByteArray);
                    if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                    {
                        RegenerateDynArray();
                    }
                }
                    
				return;
			}

			// For a position past the end, empty fields are added until there are aField-1 fields.
			// With 2 fields and aField 5, fields 3 and 4 are added, each holding one empty value.
			if (aField > m_DynArray.Count)
			{
				int startIndex = m_DynArray.Count;

				for (int i = startIndex; i < aField - 1; i++)
				{
					dyn = new ArrayList();
					values = new ArrayList();
					m_DynArray.Add(dyn);
					dyn.Add(values);                   
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
				}
                // When a value or subvalue is addressed, one more field with no values is appended
                // so that field aField exists for the code below.
                if((aValue!=0) || aSubValue!=0)
				{
					dyn = new ArrayList();
					m_DynArray.Add(dyn);
				}				
			}

			// Whole-field insert at index aField-1. The old field aField and later fields move
			// down; in the 2-field example above the new field lands as field 5.
			if (aValue == 0 && aSubValue == 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();             
				m_DynArray.Insert(aField - 1, dyn);
				dyn.Insert(0, values);
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(m_Session.UniCodeStringToByteArray(insertString));
                        if (HasMarkCharacters(m_Session.UniCodeStringToByteArray(insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
                        if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
                    if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                    {
                        RegenerateDynArray();
                    }
                }
				return;
			}

			// A subvalue insert without a value position goes into value 1.
			if (aValue == 0)
			{
				aValue = 1;
			}

			dyn = (ArrayList) m_DynArray[aField - 1];

			// A negative value position appends after the last value.
			if (aValue < 0)
			{
				aValue = dyn.Count + 1;
			}

			// Pads with empty values up to aValue-1. When a subvalue is addressed it also adds one
			// value with no subvalues, following the same pattern as the field padding.
			if (aValue > dyn.Count)
			{
				int startIndex = dyn.Count;
				for (int i = startIndex; i < aValue - 1; i++)
				{
					values = new ArrayList();
					dyn.Add(values);
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
				}

				if (aSubValue != 0)
				{
					values = new ArrayList();
					dyn.Add(values);
				}
			}

			// Whole-value insert at index aValue-1; later values shift down.
			if (aSubValue == 0)
			{
				values = new ArrayList();
				
				dyn.Insert(aValue - 1, values);
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(m_Session.UniCodeStringToByteArray(insertString));
                        if (HasMarkCharacters(m_Session.UniCodeStringToByteArray(insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
                        if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
                    if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                    {
                        RegenerateDynArray();
                    }
                }
                    
				return;
			}

			// The padding above makes aValue a valid position here.
			values = (ArrayList) dyn[aValue - 1];

		
			// Negative subvalue: a value holding only one subvalue whose length matches an encoded
			// empty string has that subvalue overwritten. Any other value gets the new subvalue
			// appended at the end.
			if (aSubValue < 0)
			{
			    byte[] convertedZeroString;
			    if (m_Session != null)
			    {
			        if (m_Session.IsActive)
			        {
			            convertedZeroString = m_Session.UniCodeStringToByteArray(String.Empty);
			        }
			        else
			        {
			            convertedZeroString = UniCodeStringToByteArray(m_Encoding, String.Empty);
			        }
			    }
			    else {
			        convertedZeroString = UniCodeStringToByteArray(m_Encoding, String.Empty);
			        }
			    byte[] byteValue = null;
			    if (values.Count > 0)
			    {
			        byteValue = (byte[])values[0];
			    }
			    if ((byteValue != null) && (values.Count == 1) &&
			        (convertedZeroString.Length == byteValue.Length))
			    {
				values[0] = (m_Session != null && m_Session.IsActive) ? m_Session.UniCodeStringToByteArray(insertString) : UniCodeStringToByteArray(m_Encoding, insertString);
				}
				else
				{
				    if (m_Session != null)
				    {
				        if (m_Session.IsActive)
				        {
				            values.Add(m_Session.UniCodeStringToByteArray(insertString));
				        }
				        else
				        {
				            values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
				        }
				    }
				    else
				    {

				        values.Add(UniCodeStringToByteArray(m_Encoding, insertString));
				    }
				}
			}
			else
			{
				// Pads with empty subvalues up to aSubValue-1, so aSubValue-1 is a valid insert
				// index.
				if (aSubValue > values.Count)
				{
					int startIndex = values.Count;
					for (int i = startIndex; i < aSubValue - 1; i++)
					{

					    if (m_Session != null)
					    {
					        if (m_Session.IsActive)
					        {
					            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
					        }
					        else
					        {

					            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
					        }
					    }
					    else
					    {
					        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
					    }
					}
				}
                // Same rule as for a negative position: a lone subvalue whose length matches an
                // encoded empty string is overwritten. Otherwise the new bytes go in at
                // aSubValue-1 and later subvalues shift down.
                if(m_Session!=null)
                {
                    if(m_Session.IsActive)
                    {
                        byte[] convertedZeroString=m_Session.UniCodeStringToByteArray(String.Empty);
                        byte[] byteValue = null;
						if (values.Count > 0)
						{
							byteValue = (byte[])values[0];
						}
                        if((byteValue != null)&&(values.Count == 1)&&(convertedZeroString.Length == byteValue.Length))
                        {
                            values[0] = m_Session.UniCodeStringToByteArray(insertString);
                        }
                        else
                        {
                            values.Insert(aSubValue - 1, m_Session.UniCodeStringToByteArray(insertString));
                        }
                    }
                    else
                    {
                        byte[] convertedZeroString=UniCodeStringToByteArray(m_Encoding,String.Empty);
                        byte[] byteValue = null;
						if (values.Count > 0)
						{
							byteValue = (byte[])values[0];
						}
                        if((byteValue != null)&&(values.Count == 1)&&(convertedZeroString.Length == byteValue.Length))
                        {
                            values[0] = UniCodeStringToByteArray(m_Encoding, insertString);
                        }
                        else
                        {
                            values.Insert(aSubValue - 1, UniCodeStringToByteArray(m_Encoding, insertString));
                        }
                    }
                }
                else
                {
                    byte[] convertedZeroString=UniCodeStringToByteArray(m_Encoding,String.Empty);
                    byte[] byteValue = null;
					if (values.Count > 0)
					{
						byteValue = (byte[])values[0];
					}
                    if((byteValue != null)&&(values.Count == 1)&&(convertedZeroString.Length == byteValue.Length))
                        {
                            values[0] = UniCodeStringToByteArray(m_Encoding, insertString);
                        }
                    else
                    {
                        values.Insert(aSubValue - 1, UniCodeStringToByteArray(m_Encoding, insertString));
                    }
                }
                    


			}
            // Shared ending for the subvalue paths: embedded marks 1 to 3 cause a re-split into
            // real elements.
            if(m_Session!=null)
            {
                if(m_Session.IsActive)
                {
                    if (HasMarkCharacters(m_Session.UniCodeStringToByteArray(insertString)))
                    {
                        RegenerateDynArray();
                    }
                }
                else
                {
                    if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                    {
                        RegenerateDynArray();
                    }
                }
            }
            else
            {
                if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, insertString)))
                {
                    RegenerateDynArray();
                }
            }
		}


		/// <summary>
		/// Follows the same position rules as the string overload but stores pByteArray as given,
		/// without encoding it. The caller's array is held by reference in the nested list until a
		/// re-split or rebuild copies its bytes.
		/// </summary>
		public void Insert(int aField, int aValue, int aSubValue, byte[] pByteArray)
		{
			// Empty input is ignored and pByteArray must not be null. The log text is the same as
			// in the string overload.
			if (pByteArray.Length == 0)
			{
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE,"UniDynArray::Insert( int aField, int aValue, int aSubValue, string insertString ) Return from insertString.Equals(\"\") ");
				return;
			}

			// Marks the byte cache stale before any change is made.
			this.CheckArrayState(true);

			ArrayList dyn;
			ArrayList values;
			// A negative field position appends a new last field. The three branches store the
			// bytes the same way and differ only in the session test.
			if (aField < 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();

				m_DynArray.Add(dyn);
				dyn.Add(values);

                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    values.Add(pByteArray);
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
                    
                
				return;
			}

			// Field 0 prepends a field holding the bytes.
			if (aField == 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();
				m_DynArray.Insert(0, dyn);
				dyn.Insert(0, values);

                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    values.Add(pByteArray);
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
                    
				return;
			}

			// Padding fields hold empty strings encoded by the session or by m_Encoding, as in the
			// string overload.
			if (aField > m_DynArray.Count)
			{
				int startIndex = m_DynArray.Count;

				for (int i = startIndex; i < aField - 1; i++)
				{
					dyn = new ArrayList();
					values = new ArrayList();
					m_DynArray.Add(dyn);
					dyn.Add(values);                   
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
				}
                // Appends one field with no values when a lower level is addressed, so that field
                // aField exists.
                if((aValue!=0) || aSubValue!=0)
				{
					dyn = new ArrayList();
					m_DynArray.Add(dyn);
				}				
			}

			// Whole-field insert at index aField-1, shifting later fields down.
			if (aValue == 0 && aSubValue == 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();             
				m_DynArray.Insert(aField - 1, dyn);
				dyn.Insert(0, values);
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    values.Add(pByteArray);
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
				return;
			}

			// The value and subvalue steps below follow the string overload step for step, using
			// the raw bytes.
			if (aValue == 0)
			{
				aValue = 1;
			}

			dyn = (ArrayList) m_DynArray[aField - 1];

			if (aValue < 0)
			{
				aValue = dyn.Count + 1;
			}

			// Pads with empty values up to aValue-1, plus a value with no subvalues when a
			// subvalue is addressed.
			if (aValue > dyn.Count)
			{
				int startIndex = dyn.Count;
				for (int i = startIndex; i < aValue - 1; i++)
				{
					values = new ArrayList();
					dyn.Add(values);
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
				}

				if (aSubValue != 0)
				{
					values = new ArrayList();
					dyn.Add(values);
				}
			}

			// Whole-value insert at index aValue-1.
			if (aSubValue == 0)
			{
				values = new ArrayList();
				
				dyn.Insert(aValue - 1, values);
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        values.Add(pByteArray);
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    values.Add(pByteArray);
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
                    
				return;
			}

			values = (ArrayList) dyn[aValue - 1];

		
			// Negative subvalue: a lone subvalue whose length matches an encoded empty string is
			// overwritten; otherwise the bytes are appended.
			if (aSubValue < 0)
			{
			    byte[] convertedZeroString;
			    if (m_Session != null)
			    {
			        if (m_Session.IsActive)
			        {
			            convertedZeroString = m_Session.UniCodeStringToByteArray(String.Empty);
			        }
			        else
			        {
			            convertedZeroString = UniCodeStringToByteArray(m_Encoding, String.Empty);
			        }
			    }
			    else {
			        convertedZeroString = UniCodeStringToByteArray(m_Encoding, String.Empty);
			        }
			    byte[] byteValue = null;
			    if (values.Count > 0)
			    {
			        byteValue = (byte[])values[0];
			    }
			    if ((byteValue != null) && (values.Count == 1) &&
			        (convertedZeroString.Length == byteValue.Length))
			    {
				values[0] = pByteArray;
				}
				else
				{
				    if (m_Session != null)
				    {
				        if (m_Session.IsActive)
				        {
				            values.Add(pByteArray);
				        }
				        else
				        {
				            values.Add(pByteArray);
				        }
				    }
				    else
				    {

				        values.Add(pByteArray);
				    }
				}
			}
			else
			{
				// Pads with empty subvalues up to aSubValue-1.
				if (aSubValue > values.Count)
				{
					int startIndex = values.Count;
					for (int i = startIndex; i < aSubValue - 1; i++)
					{

					    if (m_Session != null)
					    {
					        if (m_Session.IsActive)
					        {
					            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
					        }
					        else
					        {

					            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
					        }
					    }
					    else
					    {
					        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
					    }
					}
				}
                // Overwrites a lone empty-length subvalue; otherwise inserts at aSubValue-1 and
                // shifts later subvalues down.
                if(m_Session!=null)
                {
                    if(m_Session.IsActive)
                    {
                        byte[] convertedZeroString=m_Session.UniCodeStringToByteArray(String.Empty);
                        byte[] byteValue = null;
						if (values.Count > 0)
						{
							byteValue = (byte[])values[0];
						}
                        if((byteValue != null)&&(values.Count == 1)&&(convertedZeroString.Length == byteValue.Length))
                        {
                            values[0] = pByteArray;
                        }
                        else
                        {
                            values.Insert(aSubValue - 1, pByteArray);
                        }
                    }
                    else
                    {
                        byte[] convertedZeroString=UniCodeStringToByteArray(m_Encoding,String.Empty);
                        byte[] byteValue = null;
						if (values.Count > 0)
						{
							byteValue = (byte[])values[0];
						}
						if ((byteValue != null) && (values.Count == 1) && (convertedZeroString.Length == byteValue.Length))
                        {
                            values[0] = pByteArray;
                        }
                        else
                        {
                            values.Insert(aSubValue - 1, pByteArray);
                        }
                    }
                }
                else
                {
                    byte[] convertedZeroString=UniCodeStringToByteArray(m_Encoding,String.Empty);
                    byte[] byteValue = null;
					if (values.Count > 0)
					{
						byteValue = (byte[])values[0];
					}
                    if((byteValue != null)&&(values.Count == 1)&&(convertedZeroString.Length == byteValue.Length))
                        {
                            values[0] = pByteArray;
                        }
                    else
                    {
                        values.Insert(aSubValue - 1, pByteArray);
                    }
                }
                    


			}
            // Bytes that contain mark 1, 2 or 3 are re-split into real fields, values or
            // subvalues.
            if(m_Session!=null)
            {
                if(m_Session.IsActive)
                {
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
                else
                {
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
            }
            else
            {
                if (HasMarkCharacters(pByteArray))
                {
                    RegenerateDynArray();
                }
            }
		}

		/// <summary>
		/// Serializes aUniDynArray with its own marks and encoding, then inserts those bytes
		/// unchanged. Its separators are re-split here only if they match this array's mark bytes.
		/// </summary>
		public void Insert(int aField, int aValue, int aSubValue, UniDynArray aUniDynArray)
		{
			byte[] pByteArray = aUniDynArray.ToByteArray();
			Insert(aField, aValue, aSubValue, pByteArray);
		}

		//Insert methods with minimum 3 arguments

		public void Insert(int aField, int aValue, String aString)
		{
			// Inserts a whole value, or a whole field when aValue is 0.
			Insert(aField, aValue, 0, aString);
		}

		public void Insert(int aField, int aValue, UniDynArray aUniDynArray)
		{
			// The other array's bytes are inserted without being decoded and re-encoded.
			byte[] pByteArray = aUniDynArray.ToByteArray();
			Insert(aField, aValue, 0, pByteArray);
		}

		//Insert methods with minimum 2 arguments
		public void Insert(int aField, String aString)
		{ 
			// Inserts a whole field before field aField.
			Insert(aField, 0, 0, aString);
		}

		public void Insert(int aField, UniDynArray aUniDynArray)
		{
			byte[] pByteArray = aUniDynArray.ToByteArray();
			Insert(aField, 0, 0, pByteArray);
		}

		/// <summary>
		/// Decodes through the active session, or through m_Encoding otherwise; a null array gives
		/// an empty string.
		/// </summary>
		private string GetStringFromByteArray(byte[] pByteArray)
		{
			String retVal = String.Empty;
            if (pByteArray == null)
                return retVal;

            if (m_Session!=null)
            {
                if (m_Session.IsActive)
                {
                    retVal = m_Session.ByteArrayToUniCodeString(pByteArray);
                }
                else
                {
                    retVal = ByteArrayToUniCodeString(m_Encoding, pByteArray);
                }
            }
            else
            {
                retVal = ByteArrayToUniCodeString(m_Encoding, pByteArray);
            }
			return retVal;
		}

		/// <summary>
		/// Returns the character count of the decoded extract, so it counts UTF-16 chars rather
		/// than bytes. Negative fields give 0, and missing positions give 0 because Extract returns
		/// an empty array.
		/// </summary>
		public int Length(int aField, int aValue, int aSubValue)
		{
			if (aField < 0) 
			{
				return 0;
			}

			// Builds the nested list while keeping the byte cache valid.
			this.CheckArrayState(false);

			UniDynArray resultExtract = Extract(aField, aValue, aSubValue);
	
			return resultExtract.ToString().Length;
		}

		public int Length(int aField, int aValue)
		{
			return Length(aField, aValue, 0);
		}

		public int Length(int aField)
		{
			return Length(aField, 0, 0);
		}


		/// <summary>
		/// Returns a copy of the addressed element and then deletes it. Extract runs first, while
		/// the positions still refer to the unchanged content.
		/// </summary>
		public UniDynArray Remove(int aField, int aValue, int aSubValue)
		{
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Enter UniDynArray::Remove( int aField, int aValue, int aSubValue )");

			// Marks the byte cache stale even when Delete removes nothing, so the next ToByteArray
			// rebuilds from the nested list.
			this.CheckArrayState(true);
	
			UniDynArray retVal = Extract(aField, aValue, aSubValue);
			Delete(aField, aValue, aSubValue);

			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Remove( int aField, int aValue, int aSubValue )");
			return retVal;
		}

		public UniDynArray Remove(int aField, int aValue)
		{
			return Remove(aField, aValue, 0);
		}

		public UniDynArray Remove(int aField)
		{
			return Remove(aField, 0, 0);
		}

		/// <summary>
		/// Overwrites the addressed element, creating empty elements so that the position exists.
		/// Any negative position falls back to Insert, which appends. aValue 0 replaces the whole
		/// field with a single value, and aSubValue 0 replaces the whole value. An empty
		/// replaceString is stored rather than ignored.
		/// </summary>
		public void Replace(int aField, int aValue, int aSubValue, String replaceString)
		{
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Enter UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
			if (aField < 0 || aValue < 0 || aSubValue < 0) 
			{
				Insert(aField, aValue, aSubValue, replaceString);
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
				return;
			}

			// Field 0 inserts at field 1, so the old field 1 moves down rather than being
			// overwritten.
			if (aField == 0) 
			{
				Insert(1, aValue, aSubValue, replaceString);
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
				return;
			}

			this.CheckArrayState(true);

			ArrayList dyn;
			ArrayList values;
		
			// Pads through aField itself: with one field and aField 3, fields 2 and 3 are added as
			// empty fields, and field 3 is then overwritten.
			if (aField > m_DynArray.Count)
			{
				for (int i = m_DynArray.Count; i < aField; i++)
				{
					dyn = new ArrayList();
					values = new ArrayList();
					m_DynArray.Add(dyn);
					dyn.Add(values);
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
				}
			}

			dyn = (ArrayList) m_DynArray[aField - 1];

			// Whole field: a new field list takes the old one's slot, and the old values are
			// dropped.
			if (aValue == 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();

				m_DynArray[aField - 1] = dyn;
				dyn.Add(values);
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(m_Session.UniCodeStringToByteArray(replaceString));
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, replaceString));
                    }
                }
                else
                {
                    values.Add(UniCodeStringToByteArray(m_Encoding, replaceString));
                }
                    
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        if (HasMarkCharacters(m_Session.UniCodeStringToByteArray(replaceString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, replaceString)))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, replaceString)))
                    {
                        RegenerateDynArray();
                    }
                }
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
                return;
            }

            // Pads values through aValue, so index aValue-1 exists.
            if (aValue > dyn.Count)
            {
                for (int j = dyn.Count; j < aValue; j++)
                {
                    values = new ArrayList();
                    dyn.Add(values);
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
                }
            }

            // aValue is a valid position here because of the padding above.
            values = (ArrayList)dyn[aValue - 1];

            // Pads subvalues through aSubValue, so index aSubValue-1 exists for the overwrite.
            if (aSubValue > values.Count)
            {
                for (int k = values.Count; k < aSubValue; k++)
                {
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
                }
            }

            // aSubValue 0 replaces the whole value with a new list holding one subvalue.
            if (aSubValue == 0)
            {
                values = new ArrayList();
                dyn[aValue - 1] = values;
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(m_Session.UniCodeStringToByteArray(replaceString));
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, replaceString));
                    }
                }
                else
                {
                    values.Add(UniCodeStringToByteArray(m_Encoding, replaceString));
                }
            }
            else
            {
                // Overwrites one subvalue in place; the other subvalues keep their positions.
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values[aSubValue - 1] = m_Session.UniCodeStringToByteArray(replaceString);
                    }
                    else
                    {

                        values[aSubValue - 1] = UniCodeStringToByteArray(m_Encoding, replaceString);
                    }
                }
                else
                {
                    values[aSubValue - 1] = UniCodeStringToByteArray(m_Encoding, replaceString);
                }
            }
            // Replacement text that contains marks is re-split. Replace(1,2,0,"B V C") on A V X
            // turns field 1 into the three values A, B and C.
            if (m_Session != null)
            {
                if (m_Session.IsActive)
                {
                    if (HasMarkCharacters(m_Session.UniCodeStringToByteArray(replaceString)))
                    {
                        RegenerateDynArray();
                    }
                }
                else
                {
                    if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, replaceString)))
                    {
                        RegenerateDynArray();
                    }
                }
            }
            else
            {
                if (HasMarkCharacters(UniCodeStringToByteArray(m_Encoding, replaceString)))
                {
                    RegenerateDynArray();
                }
            }
                


            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
        }

		/// <summary>
		/// Follows the same rules as the string Replace, storing pByteArray by reference without
		/// encoding it. Its log lines carry the string overload's text.
		/// </summary>
		public void Replace(int aField, int aValue, int aSubValue, byte[] pByteArray)
		{
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Enter UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
			if (aField < 0 || aValue < 0 || aSubValue < 0) 
			{
				Insert(aField, aValue, aSubValue, pByteArray);
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
				return;
			}

			if (aField == 0) 
			{
				Insert(1, aValue, aSubValue, pByteArray);
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
				return;
			}

			this.CheckArrayState(true);

			ArrayList dyn;
			ArrayList values;
		
			// Pads through aField with empty encoded strings so the target field exists.
			if (aField > m_DynArray.Count)
			{
				for (int i = m_DynArray.Count; i < aField; i++)
				{
					dyn = new ArrayList();
					values = new ArrayList();
					m_DynArray.Add(dyn);
					dyn.Add(values);
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
				}
			}

			dyn = (ArrayList) m_DynArray[aField - 1];

			// Whole field: the old field list is replaced by one holding a single value with the
			// bytes.
			if (aValue == 0)
			{
				dyn = new ArrayList();
				values = new ArrayList();

				m_DynArray[aField - 1] = dyn;
				dyn.Add(values);
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(pByteArray);
                    }
                    else
                    {
                        values.Add(pByteArray);
                    }
                }
                else
                {
                    values.Add(pByteArray);
                }
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                    else
                    {
                        if (HasMarkCharacters(pByteArray))
                        {
                            RegenerateDynArray();
                        }
                    }
                }
                else
                {
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
                return;
            }

            // Pads values through aValue.
            if (aValue > dyn.Count)
            {
                for (int j = dyn.Count; j < aValue; j++)
                {
                    values = new ArrayList();
                    dyn.Add(values);
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
                }
            }

            values = (ArrayList)dyn[aValue - 1];

            // Pads subvalues through aSubValue.
            if (aSubValue > values.Count)
            {
                for (int k = values.Count; k < aSubValue; k++)
                {
                    if (m_Session != null)
                    {
                        if (m_Session.IsActive)
                        {
                            values.Add(m_Session.UniCodeStringToByteArray(String.Empty));
                        }
                        else
                        {
                            values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                        }
                    }
                    else
                    {
                        values.Add(UniCodeStringToByteArray(m_Encoding, String.Empty));
                    }
                }
            }

            // aSubValue 0 replaces the whole value; otherwise a single subvalue is overwritten.
            if (aSubValue == 0)
            {
                values = new ArrayList();
                dyn[aValue - 1] = values;
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values.Add(pByteArray);
                    }
                    else
                    {
                        values.Add(pByteArray);
                    }
                }
                else
                {
                    values.Add(pByteArray);
                }
            }
            else
            {
                if (m_Session != null)
                {
                    if (m_Session.IsActive)
                    {
                        values[aSubValue - 1] = pByteArray;
                    }
                    else
                    {

                        values[aSubValue - 1] = pByteArray;
                    }
                }
                else
                {
                    values[aSubValue - 1] = pByteArray;
                }
            }
            // Bytes that contain marks are re-split into real elements.
            if (m_Session != null)
            {
                if (m_Session.IsActive)
                {
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
                else
                {
                    if (HasMarkCharacters(pByteArray))
                    {
                        RegenerateDynArray();
                    }
                }
            }
            else
            {
                if (HasMarkCharacters(pByteArray))
                {
                    RegenerateDynArray();
                }
            }
                


            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO,"Exit UniDynArray::Replace( int aField, int aValue, int aSubValue, string  replaceString )");
        }
		/// <summary>
		/// Replaces the element with the other array's serialized bytes; they are re-split here
		/// only if its marks match this array's.
		/// </summary>
		public void Replace(int aField, int aValue, int aSubValue, UniDynArray aUniDynArray)
		{
			byte[] pByteArray = aUniDynArray.ToByteArray();
			Replace(aField, aValue, aSubValue, pByteArray);
		}

        public void Replace(int aField, int aValue, String aString)
		{
			// Replaces a whole value, or a whole field when aValue is 0.
			Replace(aField, aValue, 0, aString);
		}
		public void Replace(int aField, int aValue, UniDynArray aUniDynArray)
		{
			byte[] pByteArray = aUniDynArray.ToByteArray();
			Replace(aField, aValue, 0, pByteArray);
		}

		public void Replace(int aField, String aString)
		{
			// Replaces a whole field.
			Replace(aField, 0, 0, aString);
		}
		public void Replace(int aField, UniDynArray aUniDynArray)
		{
			byte[] pByteArray = aUniDynArray.ToByteArray();
			Replace(aField, 0, 0, pByteArray);
		}


		/// <summary>
		/// Returns the flat form, rebuilding it from the nested list only after an edit has marked
		/// it stale. Fields are joined with mark 1, values with mark 2 and subvalues with mark 3,
		/// with no trailing marks: fields [[A],[B,C]] and [[D]] give A V B S C F D. An array with
		/// no fields gives an empty array.
		/// </summary>
		public byte[] ToByteArray()
		{
			/* for Speed improvements *\
			\* ********************** */
			if (m_IsByteArrayActive) 
			{
				// Returns the cached array itself, not a copy.
				return m_Value;
			}


			ArrayList fieldVector, valueVector;

			ArrayList arrayList = new ArrayList();

			// A stale byte cache only arises after the nested list has been built, so this does
			// not re-parse.
			this.CheckArrayState(false);

			int dyn_size = m_DynArray.Count;
			for (int i = 0; i < dyn_size; i++)
			{
				fieldVector = (ArrayList) m_DynArray[i];

				int fieldVectorSize = fieldVector.Count;
				
				for (int j = 0; j < fieldVectorSize; j++)
				{
					valueVector = (ArrayList) fieldVector[j];

					
					int valueVectorSize = valueVector.Count;

					for (int k = 0; k < valueVectorSize; k++)
					{
						byte[] tempByte = (byte[]) valueVector[k];
						arrayList.AddRange(tempByte);

						// Mark 3 is written between subvalues but not after the last one.
						if (k != valueVectorSize - 1)
						{
							if (this.m_Session != null)
							{
								if (this.m_Session.IsActive)
								{
									arrayList.AddRange(this.m_Session.GetMarkBytes(3));
								}
								else 
								{
									arrayList.AddRange(this.GetMarkBytes(3));
								}
							}
							else 
							{
								arrayList.AddRange(this.GetMarkBytes(3));
							}
						}
					}

					// Mark 2 is written between values.
					if (j != fieldVectorSize - 1)
					{
						if (this.m_Session != null)
						{
							if (this.m_Session.IsActive)
							{
								arrayList.AddRange(this.m_Session.GetMarkBytes(2));
							}
							else 
							{
								arrayList.AddRange(this.GetMarkBytes(2));
							}
						}
						else 
						{
							arrayList.AddRange(this.GetMarkBytes(2));
						}
						
					}
				}

				// Mark 1 is written between fields, never after the last one.
				if (i < dyn_size - 1)
				{
					if (this.m_Session != null)
					{
						if (this.m_Session.IsActive)
						{
							arrayList.AddRange(this.m_Session.GetMarkBytes(1));
						}
						else 
						{
							arrayList.AddRange(this.GetMarkBytes(1));
						}
					}
					else 
					{
						arrayList.AddRange(this.GetMarkBytes(1));
					}
				}
			}

			byte[] retVal = new byte[arrayList.Count];
			arrayList.CopyTo(retVal);

			// Caches the result so later reads skip the rebuild.
			m_Value = retVal;
			m_IsByteArrayActive = true;

			return retVal;
		}

		
		/// <summary>
		/// Decodes the current bytes through the active session or through m_Encoding; the byte
		/// cache may be rebuilt first.
		/// </summary>
		public override string ToString() 
		{
			byte[] tempByteArray = ToByteArray();

			string retVal;
			if (m_Session != null)
			{
				if (m_Session.IsActive)
				{
					retVal = m_Session.ByteArrayToUniCodeString(tempByteArray);
				}
				else 
				{
					retVal = ByteArrayToUniCodeString(m_Encoding, tempByteArray);
				}
			}
			else 
			{
				retVal = ByteArrayToUniCodeString(m_Encoding, tempByteArray);
			}
			return retVal;
		}

		/// <summary>
		/// Converts from pEnc to UTF-16 bytes and then decodes them; ByteArray must not be null.
		/// </summary>
		private String ByteArrayToUniCodeString(Encoding pEnc, byte[] ByteArray)
		{
			byte[] unicodeBytes = System.Text.Encoding.Convert(pEnc, System.Text.Encoding.Unicode, ByteArray,0,ByteArray.Length);
			
			string retValue=System.Text.Encoding.Unicode.GetString(unicodeBytes);			
			// After a string has been built from more than 10485760 converted bytes, the local
			// reference is dropped and a full garbage collection is forced.
			if(unicodeBytes.Length>10485760)
			{
				unicodeBytes=null;
				GC.Collect();
			}
			return retValue;			
			
		}
		/// <summary>
		/// Splits the decoded text on pDelim. Empty content gives null rather than an empty array,
		/// so callers must check for null.
		/// </summary>
		internal String[] ToArrayString(char pDelim)
		{
			String[] retString = null;
			String resultString = ToString();
			int strLength = resultString.Length;
			if (strLength > 0)
			{
				retString = resultString.Split(pDelim);
			}
			return retString;
		}



		/// <summary>
		/// Writes each byte of m_Value with its index to the console and to the verbose log. It
		/// reads m_Value directly instead of calling ToByteArray, so it shows the last cached
		/// bytes.
		/// </summary>
		public void PrintByteArray()
		{
			int i = 0;
			foreach (byte b in m_Value)
			{
				string debug = string.Format("byte[{0}] = {1}",i,b);
				Console.WriteLine("byte[{0}] = {1}", i, b);
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, debug);
				i++;
			}
		}

		/// <summary>
		/// Gets the string value of the UniDynArray.
		/// </summary>
		public string StringValue
		{
			get
			{
				// Goes through ToString, so reading it may rebuild the byte cache.
				return this.ToString();
			}
		}

		/// <summary>
		/// this method regenerates the dynarray and byte[].
		/// Usually need to be called after each insert/replace method.
		/// </summary>
		private void RegenerateDynArray()
		{
			// Serializing first captures the nested list's edits, including any new element whose
			// bytes contain marks; parsing those bytes back splits them. A field whose only value
			// is A F B serializes to A F B and re-parses as two fields.
			m_Value = ToByteArray();
			// convert to dynamic array objects whenever use uses insert/replace method
			this.ConstructDynArray(m_Value);

			// Both forms now describe the same content.
			m_IsArrayActive = true;

			m_IsByteArrayActive = true;
		}

		/// <summary>
		/// Parses m_Value into the nested list the first time it is needed. Passing true also
		/// declares that the caller will edit the nested list, so the byte cache is dropped and
		/// ToByteArray rebuilds it later. Call it before touching m_DynArray.
		/// </summary>
		private void CheckArrayState(bool changeStringState) 
		{
			if (!m_IsArrayActive) 
			{
				this.ConstructDynArray(m_Value);
				m_IsArrayActive = true;
			}
			if (changeStringState) 
			{
				m_IsByteArrayActive = false;
			}
		}

		/// <summary>
		/// iterates through the UniDynarray to check presence of any mark characters.
		/// </summary>
		/// <param name="pByteArray">Byte Array which needs to be checked for mark characters</param>
		/// <returns>true if pByteArray contains a mark character else false</returns>
		private bool HasMarkCharacters(byte[] pByteArray)
		{
			// Checks only marks 1, 2 and 3, encoded either by the active session or by this
			// array's own table and encoding. Any match returns true.
			if (m_Session!=null)
			{
				if (m_Session.IsActive)
				{
					if(IndexOf(pByteArray,m_Session.GetMarkBytes(1),0)!=-1)
					{
						return true;
					}
					if(IndexOf(pByteArray,m_Session.GetMarkBytes(2),0)!=-1)
					{
						return true;
					}

					if(IndexOf(pByteArray,m_Session.GetMarkBytes(3),0)!=-1)
					{
						return true;
					}

					return false;
	
				}
				else
				{
					if(IndexOf(pByteArray,GetMarkBytes(1),0)!=-1)
					{
						return true;
					}
					if(IndexOf(pByteArray,GetMarkBytes(2),0)!=-1)
					{
						return true;
					}

					if(IndexOf(pByteArray,GetMarkBytes(3),0)!=-1)
					{
						return true;
					}

					return false;
				}
			}
		    if(IndexOf(pByteArray,GetMarkBytes(1),0)!=-1)
			{
				return true;
			}
			if(IndexOf(pByteArray,GetMarkBytes(2),0)!=-1)
			{
				return true;
			}

			if(IndexOf(pByteArray,GetMarkBytes(3),0)!=-1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds m_DynArray from itemArray by splitting on mark 1, then splitting each field on
		/// mark 2, then each value on mark 3. A trailing mark or two adjacent marks produce empty
		/// elements, so A F gives fields [[A]] and [[empty]]. Null or empty input gives no fields
		/// at all.
		/// </summary>
		private void ConstructDynArray(byte[] itemArray)
		{
			ArrayList fieldVector, valueVector;
			byte[] fm, vm, sm;

			int fm_len = -1;
			int start_fm = 0;
			int nextfm = 0;
			int start_vm = 0;
			int nextvm = 0;
			int start_sm = 0;
			int nextsm = 0;

			// The old nested list is discarded before parsing starts.
			this.m_DynArray = new ArrayList();

			if (itemArray == null || itemArray.Length == 0)
			{
				return;
			}

			while (start_fm != -1)
			{
				fieldVector = new ArrayList();
				m_DynArray.Add(fieldVector);

				if(m_Session!=null)
                {
                    if(m_Session.IsActive)
                    {
                        fm=m_Session.GetMarkBytes(1);
                        fm_len = fm.Length;
                        nextfm = IndexOf(itemArray,fm,start_fm);
                    }
                    else
                    {
                        fm=GetMarkBytes(1);
                        fm_len = fm.Length;
                        nextfm = IndexOf(itemArray,fm,start_fm);
                    }
                }
                else
                {
                    fm=GetMarkBytes(1);
                    fm_len = fm.Length;
                    nextfm = IndexOf(itemArray,fm,start_fm);
                }

				// Copies the current field's bytes, up to the next mark 1 or the end, into fm;
				// from here fm holds field data rather than the mark.
				if (nextfm != -1)
				{
					int dynByteSize = nextfm - start_fm;
					fm = new byte[dynByteSize];
					Array.Copy(itemArray, start_fm, fm, 0, dynByteSize);
				}
				else
				{
					int dynByteSize = itemArray.Length - start_fm;
					fm = new byte[dynByteSize];
					Array.Copy(itemArray, start_fm, fm, 0, dynByteSize);
				}

				// start_vm and start_sm are offsets into the current field and value copies, not
				// into itemArray.
				start_vm = 0;
				while (start_vm != -1)
				{
					valueVector = new ArrayList();
					fieldVector.Add(valueVector);

					if(m_Session!=null)
                    {
                        if(m_Session.IsActive)
                        {
                            nextvm = IndexOf(fm, m_Session.GetMarkBytes(2), start_vm);
                        }
                        else
                        {
                            nextvm = IndexOf(fm, GetMarkBytes(2), start_vm);
                        }
                    }
                    else
                    {
                        nextvm = IndexOf(fm, GetMarkBytes(2), start_vm);
                    }

					if (nextvm != -1)
					{
						int dynByteSize = nextvm - start_vm;
						vm = new byte[dynByteSize];
						Array.Copy(fm, start_vm, vm, 0, dynByteSize);
					}
					else
					{
						int dynByteSize = fm.Length - start_vm;
						vm = new byte[dynByteSize];
						Array.Copy(fm, start_vm, vm, 0, dynByteSize);
					}
					start_sm = 0;
					
					while (start_sm != -1)
					{
						if(m_Session!=null)
                        {
                            if(m_Session.IsActive)
                            {
                                nextsm = IndexOf(vm, m_Session.GetMarkBytes(3), start_sm);
                            }
                            else
                            {
                                nextsm = IndexOf(vm, GetMarkBytes(3), start_sm);
                            }
                        }
                        else
                        {
                            nextsm = IndexOf(vm, GetMarkBytes(3), start_sm);
                        }

						if (nextsm != -1)
						{
							int dynByteSize = nextsm - start_sm;
							sm = new byte[dynByteSize];
							Array.Copy(vm, start_sm, sm, 0, dynByteSize);
						}

						else
						{
							int dynByteSize = vm.Length - start_sm;
							sm = new byte[dynByteSize];
							Array.Copy(vm, start_sm, sm, 0, dynByteSize);
						}
						// Every subvalue, even an empty one, is stored, so each value holds at
						// least one byte array.
						valueVector.Add(sm);

						if (nextsm != -1)
						{
							// Steps past the mark by fm_len, the byte length of mark 1. Marks 2
							// and 3 use the same step, so the parse expects all three marks to
							// encode to the same number of bytes.
							nextsm = nextsm + fm_len;
						}
						// -1 ends the loop after the last subvalue.
						start_sm = nextsm;
					}

					if (nextvm != -1)
					{
						// Value marks are skipped using the same fm_len step.
						nextvm = nextvm + fm_len;
					}
					start_vm = nextvm;
				}

				if (nextfm != -1) nextfm = nextfm + fm_len;

				// -1 ends the loop after the last field. A mark at the very end sets start_fm to
				// the array length, which yields one more empty field.
				start_fm = nextfm;
			}
		}


		/// <summary>
		/// Finds the first position at or after srcStart where markbytes occurs in src, scanning
		/// for its first byte and then comparing the rest. Returns -1 when src is null or empty,
		/// srcStart lies outside src, or no full match exists; markbytes must hold at least one
		/// byte. For src A, M, B and a one-byte mark M, searching from 0 gives 1 and searching from
		/// 2 gives -1.
		/// </summary>
		internal static int IndexOf(byte[] src, byte[] markbytes, int srcStart) 
		{
			int index = -1;
			if (src == null || src.Length == 0 || srcStart < 0 || srcStart >= src.Length)
			{
				return -1;
			}
			index = Array.IndexOf<byte>(src, markbytes[0],srcStart);
			while(index >= 0)
			{
				int j = 1;
				for (; j < markbytes.Length; j++) 
				{
					// A partial match that runs past the end of src counts as no match.
					if (index + j >= src.Length || markbytes[j] != src[index + j]) 
					{
						break;
					}
				}
				if (j != markbytes.Length)
				{
					// Resumes one byte after the failed candidate, so overlapping candidates are
					// still tried.
					index = Array.IndexOf<byte>(src, markbytes[0] , index + 1);
				}
				else 
				{
					return index;
				}
			} 
			return -1;
		}

		/// <summary>
		/// The first zero position picks the level: aField 0 gives fields minus one, aValue 0 gives
		/// the field's values minus one, and aSubValue 0 gives the value's subvalues minus one.
		/// With all three positions set, it returns the value's subvalue count. Positions that do
		/// not exist, and a level holding a single empty element, return except_val, which is 0 for
		/// Count and -1 for Dcount.
		/// </summary>
		private int CountMarks(int aField, int aValue, int aSubValue, int except_val)
		{
			ArrayList fieldVector;
			ArrayList valueVector;
			int fieldVectorCount;
			int valueVectorCount;
			int subValueVectorCount;

			// Empty content returns 0 for both Count and Dcount.
			byte[] tempByteArray = ToByteArray();
			if (tempByteArray.Length == 0) 
			{
				return 0;
			}
		
			this.CheckArrayState(false);

			fieldVectorCount = m_DynArray.Count;

			if (aField < 0 || aField > fieldVectorCount)
			{
				return except_val;
			}

			if (aField == 0)
			{
				// Field marks are counted even when the fields are empty: F gives 1.
				return fieldVectorCount - 1;
			}

			fieldVector = (ArrayList) m_DynArray[aField - 1];
			valueVectorCount = fieldVector.Count;

			if (aValue < 0 || aValue > valueVectorCount)
			{
				return except_val;
			}

			// A field holding one empty value counts as having no value marks and, for Dcount, no
			// values: on F B, Count(1) and Dcount(1) are both 0, while Dcount(2) is 1.
			if (aValue == 0)
			{
				if (valueVectorCount == 1)
				{
					ArrayList element = (ArrayList) fieldVector[0];
					if (element.Count == 1 && ((byte[]) element[0]).Length == 0)
					{
						return except_val; 
					}
				}
				return valueVectorCount - 1;
			}
			
			valueVector = (ArrayList) fieldVector[aValue - 1];
			subValueVectorCount = valueVector.Count;

			if (aSubValue < 0 || aSubValue > subValueVectorCount)
			{
				return except_val;
			}
			
			if (aSubValue == 0)
			{
				// Same single-empty rule at the subvalue level.
				if (subValueVectorCount == 1)
				{
					byte[] element = (byte[]) valueVector[0];
					if (element.Length == 0)
					{
						return except_val;
					}
				}
				return subValueVectorCount - 1;
			}
			// With all positions set, this is the value's subvalue count: on A S B, Count(1,1,1)
			// is 2 and Dcount(1,1,1) is 3.
			return subValueVectorCount;
		}
		   
		/// <summary>
		/// Looks up the character at index aMarkChar in m_UniMarkCharacters. Indexes outside the
		/// UVMVK_IM to UVMVK_SQLNULL range of UniTokens.UVMVK_MARKID are logged and rejected with
		/// UniSessionException. GetMarkBytes calls it with 1, 2 and 3.
		/// </summary>
		internal char GetMarkCharacter(int aMarkChar) 
		{
			if ((aMarkChar < (int)UniTokens.UVMVK_MARKID.UVMVK_IM) || (aMarkChar > (int)UniTokens.UVMVK_MARKID.UVMVK_SQLNULL)) 
			{
				String err = "Mark Character  must be between IM-SQLNULL";
				err += UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);

				UniSessionException myException = new UniSessionException(err);

				String msgStack = myException.Message
					+ " Source: " + myException.Source
					+ " Method: " + "byte GetMarkCharacter( int aMarkChar )";

				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, msgStack);
				throw myException;
			}
			char ch=m_UniMarkCharacters[aMarkChar];
			
			return ch;
		}
		/// <summary>
		/// Shared setup for the session constructors: checks the session, stores pString encoded by
		/// the session as the only valid form, and takes the session's mark table and encoding.
		/// </summary>
		private void InitDefaultValues(UniSession aSession, String pString)
		{
			if (aSession == null || aSession.UniRPCConnection == null)
			{
				String err = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_NO_UNISESSION);

				UniDynArrayException myException = new UniDynArrayException(err);

				String msgStack = myException.Message
					+ " Source: " + myException.Source
					+ " Method: " + "UniCommand(UniSession aSession)";

				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, msgStack);
				throw myException;
			}

			m_Session = aSession;

			// The encoding step goes through the session before m_Encoding is set, so the session
			// decides the bytes.
			byte[] tempUniByte = m_Session.UniCodeStringToByteArray(pString);
			m_FileEncryptionType = aSession.EncryptionType;

			int datalen = tempUniByte.Length;
			int length = 0;

			byte[] tempByte = null;

			if (m_Value == null) tempByte = new byte[datalen + length];

			else
			{
				length = m_Value.Length;
				tempByte = new byte[datalen + length];
			}

			Array.Copy(tempUniByte, 0, tempByte, length, datalen);

			m_Value = tempByte;
			m_IsArrayActive = false;
			m_IsByteArrayActive = true;
			// Takes the session's table reference, so lookups made after the session becomes
			// inactive still use its characters.
			m_UniMarkCharacters=m_Session.m_UniMarkCharacters;
			m_Encoding=m_Session.UOEncoding;
		}

		/// <summary>
		/// Converts Unicode String to custom encoded (UVNET codepage) Byte Array
		/// </summary>
		public byte[] UniCodeStringToByteArray(System.Text.Encoding pEnc,string pStringVal)
		{
			// Encodes the string as UTF-16 and converts those bytes into pEnc. A null pStringVal
			// or pEnc raises ArgumentNullException, which is logged and rethrown as
			// UniSessionException with the stack text as its message.
			try
			{
				Encoding iSO = System.Text.Encoding.Unicode;
				byte[] unicodeBytes = iSO.GetBytes(pStringVal);
				//Convert that byte array into the specified Character Set (e.g. ISO-8859-3) as a byte array
				byte[] retValue =System.Text.Encoding.Convert(iSO,pEnc, unicodeBytes);
				return retValue;
			}
			catch (System.ArgumentNullException ex)
			{
				String msgStack = ex.Message
					+ " Source: " + ex.Source
					+ " Method: " + ex.TargetSite
					+ ex.StackTrace;
				UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, msgStack);
				throw new UniSessionException(msgStack);
			}
		}

		/// <summary>
		/// Encodes one mark character with m_Encoding and never consults the session; callers
		/// choose between this and the session's GetMarkBytes by IsActive. A multi-byte encoding
		/// yields a multi-byte mark, which IndexOf matches in full.
		/// </summary>
		internal byte[] GetMarkBytes(int aMarkChar) 
		{
			String s = Convert.ToChar(GetMarkCharacter(aMarkChar)) + ""; 
			return UniCodeStringToByteArray(m_Encoding, s);
		}
	

		/// <summary>
		/// Session-less setup: pEnc becomes the encoding for all conversion, a non-null pUniMarks
		/// replaces the default table, and the encoded pString becomes the byte form.
		/// </summary>
		private void InitDefaultValues( Encoding pEnc,char[] pUniMarks, String pString)
		{
			m_Session=null;
			m_Encoding=pEnc;
			if(pUniMarks!=null)
			{
				m_UniMarkCharacters=pUniMarks;
			}
		   byte[] tempUniByte = UniCodeStringToByteArray( pEnc, pString);
		    m_FileEncryptionType = 0;

			int datalen = tempUniByte.Length;
            int length = 0;

			byte[] tempByte = null;

			if (m_Value == null) tempByte = new byte[datalen + length];

			else
			{
				length = m_Value.Length;
				tempByte = new byte[datalen + length];
			}

			Array.Copy(tempUniByte, 0, tempByte, length, datalen);

			m_Value = tempByte;
			m_IsArrayActive = false;
			m_IsByteArrayActive = true;
		}
		/// <summary>
		/// Gets ArrayList object containing UniDynArray data
		/// </summary>
		internal ArrayList UniDynArrayList
		{
			get
			{
				// Serializes and re-parses before returning, so both forms match. The list itself
				// is returned, not a copy.
				this.RegenerateDynArray();
				return m_DynArray;
			}
		}

		/// <summary>
		/// Gets the current UniSession
		/// </summary>
		public UniSession CurrentSession
		{
			get
			{
				// Null for session-less arrays, including Extract results made without an active
				// session.
				return m_Session;
			}
		}

		/// <summary>
		/// Any assignment, true or false, copies the session's mark table and encoding into this
		/// array and then detaches the session, so later operations take the session-less paths.
		/// m_Session must be non-null when it is set.
		/// </summary>
		private bool UseSession
		{
			get 
			{ 
				return m_UseSession;
			}
			set 
			{
				m_UseSession=value;
				m_UniMarkCharacters=m_Session.m_UniMarkCharacters;
				m_Encoding=m_Session.UOEncoding;
				m_Session=null;
			}
		}
	}
}
