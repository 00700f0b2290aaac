/*
 * Builds, serializes and parses one RPC message made of a 24-byte header, an 8-byte descriptor per
 * argument (big-endian length, then big-endian type) and a payload area where each argument's
 * bytes follow the previous one's, with strings padded to four bytes. Callers fill a message with
 * the Write methods in index order starting at 0, where index 0 clears the old arguments. Send or
 * GetLength then pack descriptors and payload into one array, optionally XORed byte by byte with
 * the low byte of CurrentVersion, and stamp the length, argument count and masks into the header.
 * Receive does the reverse: it reads header and body from a stream, checks the sizes, and splits
 * the body back into descriptor and payload buffers. The Read methods then locate argument n by
 * summing the sizes of arguments 0 to n-1. The compression stages only hand the same array along
 * and set or read the compression mask.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PRIRITRO.UODOTNET
{
	
	/// <summary>
	/// Holds a single message in reusable buffers: m_HeaderBuffer for the fixed header,
	/// m_DataInfoBuffer for per-argument descriptors and m_DataBuffer for argument payloads; the
	/// encrypted and compressed arrays are transient stages between these buffers and the stream.
	/// </summary>
	internal class UniRPCPMessage:UniRPC
	{
		/// <summary>
		/// Allocates the three working buffers; the constructor calls it first because ResetHeader
		/// and ResetData index into them. The 16384 descriptor bytes hold exactly 2048 arguments of
		/// 8 bytes each, the m_UNIRPC_MAX_PACKET_ARGS limit.
		/// </summary>
		private void  InitBlock()
		{
			m_HeaderBuffer = new byte[m_UNIRPC_HEADER_SIZE];
			m_DataInfoBuffer = new byte[16384];
			m_DataBuffer = new byte[m_UNIRPC_DEFAULT_DATA_SIZE];
		}
		/// <summary>
		/// Written to header byte 0 by ResetHeader and SetVersionCurrent.
		/// </summary>
		private const byte m_UNIRPC_PATT_CHECK = 108;
		
		/// <summary>
		/// Fixed header length; Receive reads exactly this many bytes before the body, and
		/// GetLength and Size add it to the body length.
		/// </summary>
		private const int m_UNIRPC_HEADER_SIZE = 24;
		private const int m_UNIRPC_DEFAULT_PACKET_TYPE = 0;
		/// <summary>
		/// Caps argument indices on write and the argument count on receive; it must stay at most
		/// m_DataInfoBuffer.Length / 8.
		/// </summary>
		private const int m_UNIRPC_MAX_PACKET_ARGS = 2048;
		/// <summary>
		/// Initial size and growth step of m_DataBuffer; buffers grow in whole multiples of it, and
		/// ResetData shrinks a grown buffer back to it.
		/// </summary>
		private const int m_UNIRPC_DEFAULT_DATA_SIZE = 32768;
		/// <summary>
		/// Descriptor length stored for a single integer; DataItemOffset ignores it and advances 4
		/// bytes for this type.
		/// </summary>
		private const int m_UNIRPC_INT_LENGTH = (32 / 32); // in units of 4-bytes
		/// <summary>
		/// Descriptor length stored for a single double; the payload itself takes 8 bytes.
		/// </summary>
		private const int m_UNIRPC_DOUBLE_LENGTH = 1;
		/// <summary>
		/// Values for header bytes 13 (compression) and 14 (encryption mask slot, which Encrypt
		/// also fills with the encryption type).
		/// </summary>
		private const byte m_UNIRPC_UNCOMPRESSED = 0;
		private const byte m_UNIRPC_COMPRESSED = 1;
		
		private byte[] m_HeaderBuffer;
		private byte[] m_DataInfoBuffer;
		private byte[] m_DataBuffer;
		/// <summary>
		/// Descriptors followed by payload as one array, built by Encrypt when sending or taken
		/// from Decompress when receiving; Decrypt sets it back to null.
		/// </summary>
		private byte[] m_DataBufferEncrypted;
		/// <summary>
		/// The body exactly as it goes to or comes from the stream; Compress and Decompress pass
		/// the same array along without transforming it.
		/// </summary>
		private byte[] m_DataBufferCompressed;
		
		/// <summary>
		/// Bytes of m_DataBuffer in use, padding included; it is both the next write position and
		/// the payload length on send and receive.
		/// </summary>
		private int m_DataOffset;
		/// <summary>
		/// Number of arguments written or received; argument i's descriptor sits at
		/// m_DataInfoBuffer[i*8] through m_DataInfoBuffer[i*8+7].
		/// </summary>
		private int m_CurrentArgumentCount;
		/// <summary>
		/// Zero means the compressed mask is never set; a positive value sets it once the body
		/// reaches that many bytes.
		/// </summary>
		private int m_CurrentCompressionThreshold;
		
		/// <summary>
		/// Set after Compress and Encrypt run so that GetLength followed by Send encodes only once;
		/// Send and ResetData clear both.
		/// </summary>
		private bool m_IsCompressed;
		private bool m_IsEncrypted;
		
		/// <summary>
		/// Buffers are allocated before ResetHeader and ResetData touch them; the threshold starts
		/// at 0, which the IsCompressionSupported check never blocks.
		/// </summary>
		internal UniRPCPMessage():base()
		{
			InitBlock();
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniRPCPMessage::UniRPCPMessage()");
			
			ResetHeader();
			ResetData();
			m_CurrentCompressionThreshold = 0;
			
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniRPCPMessage::UniRPCPMessage()");
		}
		
		/// <summary>
		/// Zeroes all 24 header bytes and then sets only the fixed fields, so bytes 2-3, the
		/// length, the return code and the argument count start at zero. Byte 1 takes
		/// m_UNIRPC_VERSION_LOWEST, bytes 8-11 the default message type big-endian, byte 12
		/// m_UNIRPC_VERSION, and both masks start uncompressed.
		/// </summary>
		private void  ResetHeader()
		{
			for (int i = 0; i < m_HeaderBuffer.Length; i++)
			{
				m_HeaderBuffer[i] = 0;
			}
			
			m_HeaderBuffer[0] = m_UNIRPC_PATT_CHECK;
			// Version bytes keep only the low 8 bits of the base-class values.
			m_HeaderBuffer[1] = (byte) ((SupportClass.URShift(m_UNIRPC_VERSION_LOWEST, 0)) & 0xFF);
			m_HeaderBuffer[8] = (byte) ((SupportClass.URShift(m_UNIRPC_DEFAULT_PACKET_TYPE, 24)) & 0xFF);
			m_HeaderBuffer[9] = (byte) ((SupportClass.URShift(m_UNIRPC_DEFAULT_PACKET_TYPE, 16)) & 0xFF);
			m_HeaderBuffer[10] = (byte) ((SupportClass.URShift(m_UNIRPC_DEFAULT_PACKET_TYPE, 8)) & 0xFF);
			m_HeaderBuffer[11] = (byte) ((SupportClass.URShift(m_UNIRPC_DEFAULT_PACKET_TYPE, 0)) & 0xFF);
			
			m_HeaderBuffer[12] = (byte) ((SupportClass.URShift(m_UNIRPC_VERSION, 0)) & 0xFF);
			
			m_HeaderBuffer[13] = m_UNIRPC_UNCOMPRESSED;
			m_HeaderBuffer[14] = m_UNIRPC_UNCOMPRESSED;
		}
		
		/// <summary>
		/// Starts a new argument list: the write offset and argument count go to zero and both
		/// stage flags are cleared so the next Send re-encodes. The header is left alone, and old
		/// bytes in the buffers are not cleared; later writes overwrite them.
		/// </summary>
		private void  ResetData()
		{
			m_DataOffset = 0;
			m_CurrentArgumentCount = 0;
			
			m_IsCompressed = false;
			m_IsEncrypted = false;
			// A buffer grown for a large message is replaced by a fresh default-size one so its
			// memory can be reclaimed; a default-size buffer is kept.
			if (m_DataBuffer.Length > m_UNIRPC_DEFAULT_DATA_SIZE)
			{
				m_DataBuffer = new byte[m_UNIRPC_DEFAULT_DATA_SIZE];
			}
		}

        public int ArgumentCount
        {
            get
            {
                return (m_CurrentArgumentCount);
            }
        }

        /// <summary>
        /// Zero can always be set; any other value needs IsCompressionSupported from the base
        /// class, otherwise the setter throws and the old threshold stays.
        /// </summary>
        public int CompressionThreshold
		{
			get
			{
				return (m_CurrentCompressionThreshold);
			}
			
			set
			{
				if (IsCompressionSupported() || (value == 0))
				{
					m_CurrentCompressionThreshold = value;
				}
				else
				{
					throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81026));
				}
			}
		}
		
		/// <summary>
		/// Returns the byte count Send will write: 24 header bytes plus the encoded body. It runs
		/// Encrypt and Compress now if they have not run, so the header already holds the final
		/// length, count and masks. A following Send reuses that body, so anEncryptionType must
		/// already be the wanted one and all arguments must be written before this call. Example:
		/// two integers give 16 descriptor bytes plus 8 payload bytes, so 24 + 24 = 48.
		/// </summary>
		public int GetLength(byte anEncryptionType)
		{
			if (!m_IsEncrypted)
			{
				Encrypt(anEncryptionType);
				
				m_IsEncrypted = true;
			}
			
			if (!m_IsCompressed)
			{
				Compress();
				
				m_IsCompressed = true;
			}
			
			// The compressed array has 8*count + m_DataOffset bytes, since Compress only passes
			// the encrypted array on.
			return (m_UNIRPC_HEADER_SIZE + m_DataBufferCompressed.Length);
		}
		/// <summary>
		/// Packs the descriptors of m_CurrentArgumentCount arguments and the first m_DataOffset
		/// payload bytes into one new array of 8*count + offset bytes. Type 1 XORs every byte with
		/// the low byte of CurrentVersion, so the receiver needs the same version byte to undo it;
		/// any other type copies unchanged. In every case the type goes into header byte 14 and the
		/// count into bytes 20-21.
		/// </summary>
		private void  Encrypt(byte anEncryptionType)
		{
			m_DataBufferEncrypted = new byte[m_CurrentArgumentCount * 8 + m_DataOffset];
			
			if (anEncryptionType == 1)
			{
				// j is declared outside the first loop so it carries on into the payload loop,
				// placing payload byte i at 8*count + i.
				int j = 0;
				for (j = 0; j < (m_CurrentArgumentCount * 8); j++)
				{
					m_DataBufferEncrypted[j] = (byte) (m_DataInfoBuffer[j] ^ (byte) CurrentVersion);
				}
				for (int i = 0; i < m_DataOffset; i++, j++)
				{
					m_DataBufferEncrypted[j] = (byte) (m_DataBuffer[i] ^ (byte) CurrentVersion);
				}
			}
			else
			{
				// Without XOR the descriptor block and the used part of the payload are copied
				// back to back.
				System.Array.Copy(m_DataInfoBuffer, 0, m_DataBufferEncrypted, 0, m_CurrentArgumentCount * 8);
				System.Array.Copy(m_DataBuffer, 0, m_DataBufferEncrypted, m_CurrentArgumentCount * 8, m_DataOffset);
			}
			WriteEncryptionMask(anEncryptionType);
			
			// Only the low 16 bits fit in bytes 20-21; the 2048 argument cap keeps counts within
			// that.
			WriteArgumentCount(m_CurrentArgumentCount);
		}
		/// <summary>
		/// Sets the header length to the body length and picks the compression mask; the body array
		/// goes through untouched in both branches. Example: threshold 100 with 2 arguments and 96
		/// payload bytes gives 16 + 96 = 112, which is at least 100, so byte 13 becomes 1;
		/// threshold 0 gives 0 for any size.
		/// </summary>
		private void  Compress()
		{
			/* there is no compression that java supports that uopi clients 
			* recognize currently. so, we have to treat everything as
			* uncompressed at this point.
			*/
			if (m_CurrentCompressionThreshold > 0 && (m_CurrentArgumentCount * 8 + m_DataOffset >= m_CurrentCompressionThreshold))
			{
				m_DataBufferCompressed = m_DataBufferEncrypted;
				WriteHeaderLength(m_DataBufferCompressed.Length);
				WriteCompressionMask(m_UNIRPC_COMPRESSED);
			}
			else
			{
				m_DataBufferCompressed = m_DataBufferEncrypted;
				WriteHeaderLength(m_DataBufferCompressed.Length);
				WriteCompressionMask(m_UNIRPC_UNCOMPRESSED);
			}
		}
		
		/// <summary>
		/// Byte 13 is read back by Decompress and ReadCompressionMask.
		/// </summary>
		private void  WriteCompressionMask(byte aMask)
		{
			m_HeaderBuffer[13] = aMask;
		}
		
		/// <summary>
		/// Byte 14 is read back by Decrypt through ReadEncryptionMask.
		/// </summary>
		private void  WriteEncryptionMask(byte aMask)
		{
			m_HeaderBuffer[14] = aMask;
		}
		
		/// <summary>
		/// Stores the body length big-endian in bytes 4-7, the field Receive reads to know how many
		/// bytes follow the header. Example: 300 = 0x0000012C gives 00 00 01 2C.
		/// </summary>
		private void  WriteHeaderLength(int aLength)
		{
			m_HeaderBuffer[4] = (byte) ((SupportClass.URShift(aLength, 24)) & 0xFF);
			m_HeaderBuffer[5] = (byte) ((SupportClass.URShift(aLength, 16)) & 0xFF);
			m_HeaderBuffer[6] = (byte) ((SupportClass.URShift(aLength, 8)) & 0xFF);
			m_HeaderBuffer[7] = (byte) ((SupportClass.URShift(aLength, 0)) & 0xFF);
		}
		
		/// <summary>
		/// Writes the count big-endian into bytes 20-21, matching ReadArgumentCount; a count above
		/// 65535 would lose its upper bits.
		/// </summary>
		private void  WriteArgumentCount(int aArgumentCount)
		{
			m_HeaderBuffer[20] = (byte) ((SupportClass.URShift(aArgumentCount, 8)) & 0xFF);
			m_HeaderBuffer[21] = (byte) ((SupportClass.URShift(aArgumentCount, 0)) & 0xFF);
		}

        /// <summary>
        /// Computed from the current buffers without encoding, so unlike GetLength it leaves the
        /// header alone; the encoded body has exactly 8*count + offset bytes, so both give the same
        /// number for the same arguments.
        /// </summary>
        public int Size
        {
            get
            {
                return (m_UNIRPC_HEADER_SIZE + (m_CurrentArgumentCount * 8) + m_DataOffset);
            }
        }

        /// <summary>
        /// Returns a char argument without its terminating zero byte, because the stored length
        /// counts only the characters. An index past the count, a type other than char, or a range
        /// outside the payload all throw the same packet exception.
        /// </summary>
        public char[] ReadCharArray(int anIndex)
		{
			if (anIndex >= m_CurrentArgumentCount)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			int dataOffset = DataItemOffset(anIndex);
			
			// Descriptor layout: bytes 0-3 hold the big-endian length and bytes 4-7 the big-endian
			// type.
			int length = ((m_DataInfoBuffer[anIndex * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 3] & 0xFF);
			int type = ((m_DataInfoBuffer[anIndex * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 7] & 0xFF);
			
			char[] value;
			if (type == UniRPCPacket.m_UNIRPC_CHAR)
			{
				CheckDataRange(dataOffset, length);
				// The String constructor takes length chars starting at dataOffset from the array
				// SupportClass.ToCharArray returns for the whole data buffer, and the result is
				// copied into a new char array.
				value = new System.String(SupportClass.ToCharArray(m_DataBuffer), dataOffset, length).ToCharArray();
			}
			else
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			return value;
		}
		
		/// <summary>
		/// Finds where argument anIndex begins in m_DataBuffer by walking the descriptors of every
		/// earlier argument and adding each one's payload size, including the padding the Write
		/// methods add, so the cost grows with the index. Example: an integer, then the string
		/// "hello", then a double puts the double at 4 + (5+3) = 12.
		/// </summary>
		private int DataItemOffset(int anIndex)
		{
			int t, tt, dataOffset = 0;
			
			for (int i = 0; i < anIndex; i++)
			{
				// t is the type field, bytes 4-7 of descriptor i.
				t = ((m_DataInfoBuffer[i * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 7] & 0xFF);
				switch (t)
				{
					
					case UniRPCPacket.m_UNIRPC_INT :  {
							dataOffset += 4;
							break;
						}
					
					case UniRPCPacket.m_UNIRPC_DOUBLE :  {
							dataOffset += 8;
							break;
						}
					
					case UniRPCPacket.m_UNIRPC_CHAR :
					// Char arguments store their character count but occupy one more byte for the
					// terminator, then padding to a multiple of 4. Example: length 4 gives tt = 5
					// and a pad of ((5+3)&~3)-5 = 3, so 8 bytes.
					case UniRPCPacket.m_UNIRPC_FUNCNAME :  {
							int length = ((m_DataInfoBuffer[i * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 3] & 0xFF);
							tt = length + 1;
							dataOffset += tt;
							dataOffset += (((tt + 3) & ~3) - tt);
							
							break;
						}
					
					// Here the length counts elements of 4 bytes each, so no padding is needed.
					case UniRPCPacket.m_UNIRPC_INT_PTR :  {
							int length = ((m_DataInfoBuffer[i * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 3] & 0xFF);
							dataOffset += (4 * (length));
							break;
						}
					
					// Element count times 8 bytes, also needing no padding.
					case UniRPCPacket.m_UNIRPC_DOUBLE_PTR :  {
							int length = ((m_DataInfoBuffer[i * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 3] & 0xFF);
							dataOffset += (8 * (length));
							break;
						}
					
					// Byte count rounded up to a multiple of 4: "hello" with 5 bytes takes 8.
					case UniRPCPacket.m_UNIRPC_STRING :  {
							int length = ((m_DataInfoBuffer[i * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 3] & 0xFF);
							dataOffset += length;
							dataOffset += (((length + 3) & ~3) - (length));
							break;
						}
					
					// Any other type is sized like a string: its length in bytes rounded up to a
					// multiple of 4.
					default : 
						{
							int length = ((m_DataInfoBuffer[i * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 3] & 0xFF);
							dataOffset += length;
							dataOffset += (((length + 3) & ~3) - (length));
							break;
						}
					
				}
			}
			
			return dataOffset;
		}
		
		/// <summary>
		/// Ensures the bytes from anOffset up to anOffset + aLength lie within both the used
		/// payload and the allocated buffer. The sum is formed in long so it cannot wrap: an offset
		/// of 2,000,000,000 plus a length of 500,000,000 exceeds int.MaxValue and in int arithmetic
		/// would turn negative and pass.
		/// </summary>
		private void  CheckDataRange(int anOffset, long aLength)
		{
			if (anOffset < 0 || aLength < 0 || (long) anOffset + aLength > m_DataOffset || (long) anOffset + aLength > m_DataBuffer.Length)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
		}
		
		/* methods to extract values from the packet */
		
		public byte ReadCompressionMask()
		{
			return m_HeaderBuffer[13];
		}
		
		/// <summary>
		/// Reads the 8-byte double at the argument's offset; a type other than the double type
		/// throws the packet exception.
		/// </summary>
		public double ReadDouble(int anIndex)
		{
			if (anIndex >= m_CurrentArgumentCount)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			int dataOffset = DataItemOffset(anIndex);
			
			int type = ((m_DataInfoBuffer[anIndex * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 7] & 0xFF);
			
			if (type != UniRPCPacket.m_UNIRPC_DOUBLE)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			CheckDataRange(dataOffset, 8);
			byte[] byteArray = new byte[8];
			System.Array.Copy(m_DataBuffer, dataOffset, byteArray, 0, 8);
			System.Array.Reverse(byteArray, 0, 8);
			return System.BitConverter.ToDouble(byteArray, 0);
		}
		
		/// <summary>
		/// The descriptor's length field is the element count, so the range check covers count*8
		/// bytes. It runs before the array is allocated, so a negative or oversized count from a
		/// received packet throws the packet exception instead of allocating.
		/// </summary>
		public double[] ReadDoubleArray(int anIndex)
		{
			if (anIndex >= m_CurrentArgumentCount)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			int dataOffset = DataItemOffset(anIndex);
			
			int length = ((m_DataInfoBuffer[anIndex * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 3] & 0xFF);
			int type = ((m_DataInfoBuffer[anIndex * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 7] & 0xFF);
			
			// The multiplication is done in long so a count near int.MaxValue / 8 does not wrap.
			CheckDataRange(dataOffset, (long) length * 8);
			double[] value = new double[length];
			if (type == UniRPCPacket.m_UNIRPC_DOUBLE_PTR)
			{
				for (int i = 0; i < length; i++)
				{
					byte[] byteArray = new byte[8];
					System.Array.Copy(m_DataBuffer, dataOffset, byteArray, 0, 8);
					dataOffset += 8;
					System.Array.Reverse(byteArray, 0, 8);
					value[i] = System.BitConverter.ToDouble(byteArray, 0);
				}
			}
			else
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			return value;
		}
		
		public byte ReadEncryptionMask()
		{
			return m_HeaderBuffer[14];
		}
		
		/// <summary>
		/// Byte 1, set by ResetHeader, by SetVersionCurrent, or by a received header.
		/// </summary>
		public int ReadHeaderVersion()
		{
			return (m_HeaderBuffer[1] & 0xFF);
		}
		
		/// <summary>
		/// Byte 12, set by ResetHeader from m_UNIRPC_VERSION or taken from a received header.
		/// </summary>
		public int ReadHeaderVersionHighest()
		{
			return (m_HeaderBuffer[12] & 0xFF);
		}
		
		
		/// <summary>
		/// Assembles four big-endian bytes at the argument's offset into an int: 00 00 01 2C reads
		/// as 300, and FF FF FF FF as -1 because the top byte shifted left by 24 sets the sign bit.
		/// </summary>
		public int ReadInteger(int anIndex)
		{
			if (anIndex >= m_CurrentArgumentCount)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			int dataOffset = DataItemOffset(anIndex);
			
			int type = ((m_DataInfoBuffer[anIndex * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 7] & 0xFF);
			
			int value;
			if (type == UniRPCPacket.m_UNIRPC_INT)
			{
				CheckDataRange(dataOffset, 4);
				// Each term's dataOffset++ reads the next byte; C# evaluates the operands left to
				// right, so the high byte comes first.
				value = ((m_DataBuffer[dataOffset++] & 0xFF) << 24) + ((m_DataBuffer[   dataOffset++] & 0xFF) << 16) + ((m_DataBuffer[dataOffset++] & 0xFF) << 8) + (m_DataBuffer[dataOffset++] & 0xFF);
			}
			else
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			return value;
		}
		
		/// <summary>
		/// Works like ReadDoubleArray but with 4-byte big-endian elements; the range check on
		/// count*4 precedes the allocation, and dataOffset advances 4 per element.
		/// </summary>
		public int[] ReadIntegerArray(int anIndex)
		{
			if (anIndex >= m_CurrentArgumentCount)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			int dataOffset = DataItemOffset(anIndex);
			
			int length = ((m_DataInfoBuffer[anIndex * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 3] & 0xFF);
			int type = ((m_DataInfoBuffer[anIndex * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 7] & 0xFF);
			
			CheckDataRange(dataOffset, (long) length * 4);
			int[] value = new int[length];
			if (type == UniRPCPacket.m_UNIRPC_INT_PTR)
			{
				for (int i = 0; i < length; i++)
				{
					value[i] = ((m_DataBuffer[dataOffset++] & 0xFF) << 24) + 
						((m_DataBuffer[dataOffset++] & 0xFF) << 16) + ((m_DataBuffer[dataOffset++] & 0xFF) << 8) + (m_DataBuffer[dataOffset++] & 0xFF);
				}
			}
			else
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			return value;
		}

        /// <summary>
        /// Big-endian bytes 8-11, as written by ResetHeader, WriteMessageType or a received header.
        /// </summary>
        public int ReadMessageType()
        {
            return ((m_HeaderBuffer[8] & 0xFF) << 24) + ((m_HeaderBuffer[9] & 0xFF) << 16) + ((m_HeaderBuffer[10] & 0xFF) << 8) + (m_HeaderBuffer[11] & 0xFF);
        }

        /// <summary>
        /// Big-endian bytes 16-19, as written by WriteReturnCode or a received header.
        /// </summary>
        public int ReadReturnCode()
        {
            return ((m_HeaderBuffer[16] & 0xFF) << 24) + ((m_HeaderBuffer[17] & 0xFF) << 16) + ((m_HeaderBuffer[18] & 0xFF) << 8) + (m_HeaderBuffer[19] & 0xFF);
        }

        /// <summary>
        /// Returns the raw payload bytes of a string or char argument without padding. For a char
        /// argument the stored length leaves out the terminator, so the zero byte is not returned.
        /// </summary>
        public byte[] ReadByteArray(int anIndex)
		{
			if (anIndex >= m_CurrentArgumentCount)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			int dataOffset = DataItemOffset(anIndex);
			
			int length = ((m_DataInfoBuffer[anIndex * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 3] & 0xFF);
			int type = ((m_DataInfoBuffer[anIndex * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 7] & 0xFF);
			
			if (type == UniRPCPacket.m_UNIRPC_STRING || type == UniRPCPacket.m_UNIRPC_CHAR)
			{
				CheckDataRange(dataOffset, length);
				byte[] value = new byte[length];
				System.Array.Copy(m_DataBuffer, dataOffset, value, 0, length);
				return value;
			}
			else
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
		}
		
		/// <summary>
		/// Returns the descriptor's type field without touching the payload, so a caller can choose
		/// which Read method to use.
		/// </summary>
		public int ReadType(int anIndex)
		{
			if (anIndex >= m_CurrentArgumentCount)
			{
				throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81004));
			}
			
			int type = ((m_DataInfoBuffer[anIndex * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[anIndex * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[anIndex * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[anIndex * 8 + 7] & 0xFF);
			return type;
		}
		
		/* methods to read and write the entire packet to/from the
		* appropriate input/output streams
		*/
		
		public void  Receive(BinaryReader aDataIn)
		{
			// A missing reader is reported as a packet exception before any state changes.
			if (aDataIn == null)
			{
				String strMsg = "The DataInputStream is dead.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81002);
				throw new UniRPCPacketException(strMsg);
			}
			
			try
			{
				// Reads one whole message: a 24-byte header, then exactly as many body bytes as
				// the header's length field says. BinaryReader.ReadBytes returns fewer bytes at
				// end of stream, so each read is checked against the count asked for.
				byte[] byteBuffer = aDataIn.ReadBytes(m_UNIRPC_HEADER_SIZE);
				if (byteBuffer.Length != m_UNIRPC_HEADER_SIZE)
				{
					throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81009));
				}
				// The received array replaces the header buffer before validation, so after a
				// rejected packet the header holds the rejected bytes.
				m_HeaderBuffer = byteBuffer;
				
				int headerLength = ReadHeaderLength();
				int argumentCount = ReadArgumentCount();
				
				// Rejects headers whose counts cannot fit: a negative length, more than 2048
				// arguments (the descriptor buffer holds 16384 / 8), or more descriptor bytes than
				// the body has. Example: 3 arguments need 24 descriptor bytes, so a length of 20
				// is refused.
				if (headerLength < 0 || argumentCount > m_UNIRPC_MAX_PACKET_ARGS || (long) argumentCount * 8 > headerLength)
				{
					throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81009));
				}
				
				m_CurrentArgumentCount = argumentCount;
				
				byte[] tempBuffer;
				// Bodies over 10 * 1024 * 1024 = 10,485,760 bytes are read in pieces of that size
				// into one preallocated array. Example: a body of 2.5 pieces takes two full reads
				// and one half-size remainder.
				int Threshold = 10 * 1024 * 1024;
				if (headerLength > Threshold)
				{
					m_DataBufferCompressed = new Byte[headerLength];
					
					int readLength = 0;
					int s = headerLength / Threshold;
					
					for (int i = 0; i < s; i++)
					{
						tempBuffer = aDataIn.ReadBytes(Threshold);
						if (tempBuffer.Length != Threshold)
						{
							throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81009));
						}
						// Copies the piece into place; readLength is the number of bytes already
						// stored.
						for (int aa = readLength; aa < (readLength + Threshold); aa++)
						{
							m_DataBufferCompressed[aa] = tempBuffer[aa - readLength];
						}
						readLength += Threshold;
					}
					
					int remainder = headerLength - readLength;
					if (remainder > 0)
					{
						tempBuffer = aDataIn.ReadBytes(remainder);
						if (tempBuffer.Length != remainder)
						{
							throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81009));
						}
						for (int aa = readLength; aa < (readLength + remainder); aa++)
						{
							m_DataBufferCompressed[aa] = tempBuffer[aa - readLength];
						}
					}
				}
				else
				{
					tempBuffer = aDataIn.ReadBytes(headerLength);
					if (tempBuffer.Length != headerLength)
					{
						throw new UniRPCPacketException(UniRPCErrorMessage.GetErrorMessage(81009));
					}
					m_DataBufferCompressed = tempBuffer;
				}
				
				// Order matters: Decompress moves the body into m_DataBufferEncrypted, which
				// Decrypt then reads.
				Decompress();
				Decrypt();
			}
			catch (System.IO.IOException e)
			{
				// Stream failures keep their own message with the packet error text appended.
				String strMsg = e.Message + UniRPCErrorMessage.GetErrorMessage(81009);
				throw new UniRPCPacketException(strMsg);
			}
            catch (Exception Ex)
            {
                // Exceptions that reach this handler are rewrapped with the receive error text,
                // losing their original type.
                throw new UniRPCPacketException(" Error on Socket Receive. " + Ex.Message);
            }
		}
		
		/// <summary>
		/// Big-endian bytes 4-7; with the top bit set the value reads as negative, which Receive
		/// rejects.
		/// </summary>
		private int ReadHeaderLength()
		{
			return ((m_HeaderBuffer[4] & 0xff) << 24) + ((m_HeaderBuffer[5] & 0xff) << 16) + ((m_HeaderBuffer[6] & 0xff) << 8) + (m_HeaderBuffer[7] & 0xff);
		}
		
		/// <summary>
		/// Big-endian bytes 20-21, so 0 to 65535; Receive caps it at 2048.
		/// </summary>
		private int ReadArgumentCount()
		{
			return ((m_HeaderBuffer[20] & 0xff) << 8) + (m_HeaderBuffer[21] & 0xff);
		}
		/// <summary>
		/// Hands the received body to the decryption stage unchanged whatever byte 13 says, then
		/// drops the reference held in m_DataBufferCompressed.
		/// </summary>
		private void  Decompress()
		{
			if ((m_HeaderBuffer[13]) == m_UNIRPC_COMPRESSED)
			{
				/* there is no compression that java supports that uopi clients 
				* recognize currently. so, we have to treat everything as
				* uncompressed at this point.
				*/
				m_DataBufferEncrypted = m_DataBufferCompressed;
			}
			else
			{
				m_DataBufferEncrypted = m_DataBufferCompressed;
			}
			m_DataBufferCompressed = null;
		}
		/// <summary>
		/// Splits m_DataBufferEncrypted into the first 8*count descriptor bytes and the remaining
		/// payload bytes. It XORs each byte with the low byte of CurrentVersion when header byte 14
		/// is 1 and copies otherwise. Example: a 40-byte body with 3 arguments gives 24 descriptor
		/// bytes and m_DataOffset = 16.
		/// </summary>
		private void  Decrypt()
		{
			byte encryptionMask = ReadEncryptionMask();
			// The bytes after the descriptors are payload; Receive's length check keeps this from
			// going negative.
			int bufferLength = m_DataBufferEncrypted.Length - m_CurrentArgumentCount * 8;
			
			// Grows m_DataBuffer if the payload is larger than it; a smaller payload reuses the
			// buffer.
			ResizeDataBuffer(bufferLength);
			
			m_DataOffset = bufferLength;
			
			if (encryptionMask == 1)
			{
				int j = 0;
				for (j = 0; j < (m_CurrentArgumentCount * 8); j++)
				{
					m_DataInfoBuffer[j] = (byte) (m_DataBufferEncrypted[j] ^ (byte) CurrentVersion);
				}
				for (int i = 0; i < m_DataOffset; i++, j++)
				{
					m_DataBuffer[i] = (byte) (m_DataBufferEncrypted[j] ^ (byte) CurrentVersion);
				}
			}
			else
			{
				System.Array.Copy(m_DataBufferEncrypted, 0, m_DataInfoBuffer, 0, m_CurrentArgumentCount * 8);
				System.Array.Copy(m_DataBufferEncrypted, m_CurrentArgumentCount * 8, m_DataBuffer, 0, m_DataOffset);
			}
			// Rewrites bytes 4-7 with 8*count + offset, which equals the received body length, so
			// the header describes the decoded body.
			WriteHeaderLength(m_CurrentArgumentCount * 8 + m_DataOffset);
			
			// Dropping the combined array leaves m_DataInfoBuffer and m_DataBuffer as the only
			// copy of the message.
			m_DataBufferEncrypted = null;
			
			// After a body over 10,485,760 bytes the large intermediate arrays are unreferenced,
			// and a collection is forced to reclaim them.
			if (bufferLength > (10 * 1024 * 1024))
			{
				System.GC.Collect();
			}
		}
		
		/// <summary>
		/// Only grows the buffer and does not keep old contents, since Decrypt overwrites it next.
		/// The new size is the next multiple of 32768 strictly above aLength: 40000 gives 2*32768 =
		/// 65536, and 65536 gives 98304.
		/// </summary>
		private void  ResizeDataBuffer(int aLength)
		{
			if (aLength <= m_DataBuffer.Length && m_DataBuffer.Length == m_UNIRPC_DEFAULT_DATA_SIZE)
			{
				return ;
			}
			
			if (aLength <= m_DataBuffer.Length)
			{
				return ;
			}
			else if (aLength > m_DataBuffer.Length)
			{
				m_DataBuffer = new byte[(aLength / m_UNIRPC_DEFAULT_DATA_SIZE + 1) * m_UNIRPC_DEFAULT_DATA_SIZE];
			}
			else
			{
				m_DataBuffer = new byte[m_UNIRPC_DEFAULT_DATA_SIZE];
			}
		}
		
		/// <summary>
		/// Writes the 24-byte header followed by the encoded body. Encoding runs only if GetLength
		/// has not already done it. Afterwards both flags are cleared, so sending the same instance
		/// again re-encodes from the unchanged descriptor and payload buffers, possibly with a
		/// different mask. Only IOException is converted here; other failures propagate.
		/// </summary>
		public void  Send(BinaryWriter aDataOut, byte anEncryptionMask)
		{
			if (aDataOut == null)
			{
				String strMsg = "The DataOutputStream is dead.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81002);
				throw new UniRPCPacketException(strMsg);
			}
			
			try
			{
				/* if we are seying a second time, then it has already been
				* encrypted and compressed. */
				if (!m_IsEncrypted)
				{
					Encrypt(anEncryptionMask);
					
					m_IsEncrypted = true;
				}
				if (!m_IsCompressed)
				{
					Compress();
					
					m_IsCompressed = true;
				}
				
				// The trace level comes from UniObjects.Trace; Dump runs only above 3 and prints
				// more detail at higher levels.
				int debugLevel = UniObjects.Trace.RPCDUMP;
				
				if (debugLevel > 3)
				{
					Dump(debugLevel);
				}
				
				// Header first, then body, the order Receive reads them in.
				byte[] buffer = m_HeaderBuffer;
				aDataOut.Write(buffer);
				
				byte[] buffer2 = m_DataBufferCompressed;
				aDataOut.Write(buffer2);
				
				/* reset in case we use the packet again */
				m_IsEncrypted = false;
				m_IsCompressed = false;
			}
			catch (System.IO.IOException e)
			{
				String strMsg = e.Message + UniRPCErrorMessage.GetErrorMessage(81009);
				throw new UniRPCPacketException(strMsg);
			}
		}
		
		/// <summary>
		/// Same rule as the CompressionThreshold setter, but the thrown message adds a fixed
		/// explanation before the error text.
		/// </summary>
		public void  SetCompressionThreshold(int aThreshold)
		{
			if (IsCompressionSupported() || (aThreshold == 0))
			{
				m_CurrentCompressionThreshold = aThreshold;
			}
			else
			{
				String strMsg = "Compression is not supported on this connection.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81026);
				throw new UniRPCPacketException(strMsg);
			}
		}
		
		/// <summary>
		/// Sets CurrentVersion and rewrites header bytes 0 and 1. The low byte of CurrentVersion is
		/// also the byte Encrypt and Decrypt XOR with, so set it before GetLength or Send for the
		/// body to match what the peer expects.
		/// </summary>
		public void  SetVersionCurrent(int aVersion)
		{
			CurrentVersion = aVersion;
			m_HeaderBuffer[0] = m_UNIRPC_PATT_CHECK;
			m_HeaderBuffer[1] = (byte) ((SupportClass.URShift(CurrentVersion, 0)) & 0xFF);
		}
		
		/// <summary>
		/// Appends argument anIndex as a byte string tagged with the string type. Index 0 clears
		/// earlier arguments; any other index must equal the current count, so arguments go in
		/// order 0, 1, 2, and a gap or a rewrite throws. The descriptor length is the byte count
		/// without padding.
		/// </summary>
		public void  WriteString(int anIndex, String aString)
		{
			if (anIndex == 0)
			{
				ResetData();
			}
			else if (anIndex != m_CurrentArgumentCount)
			{
				String strMsg = "All packet arguments must be inserted in order, starting with zero.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			// Checked after the order rule, so this fires at index 2048, the first one the
			// descriptor buffer cannot hold.
			if (anIndex >= m_UNIRPC_MAX_PACKET_ARGS)
			{
				String strMsg = "A maximum of " + m_UNIRPC_MAX_PACKET_ARGS + " packet arguments are supported.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			// SupportClass.ToByteArray decides how characters become bytes; the stored length is
			// the length of its result, not of aString.
			byte[] byteArray = SupportClass.ToByteArray(aString);
			
			m_DataInfoBuffer[anIndex * 8] = (byte) ((SupportClass.URShift(byteArray.Length, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 1] = (byte) ((SupportClass.URShift(byteArray.Length, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 2] = (byte) ((SupportClass.URShift(byteArray.Length, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 3] = (byte) ((SupportClass.URShift(byteArray.Length, 0)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 4] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 5] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 6] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 7] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 0)) & 0xFF);
			
			/* up the current argument count */
			m_CurrentArgumentCount++;
			
			// The 3 extra bytes leave room for the padding added below. Example: 5 bytes pad to 8,
			// and 5 + 3 covers that.
			if ((byteArray.Length + 3) > (m_DataBuffer.Length - m_DataOffset))
			{
				IncreaseDataBuffer(byteArray.Length + 3);
			}
			/* write the bytes of the string into the data buffer */
			for (int i = 0; i < byteArray.Length; i++)
			{
				m_DataBuffer[m_DataOffset++] = byteArray[i];
			}
			
			/* pad the buffer out to an integer length [as a potential
			* optimization we can just pad the buffer anytime we have
			* filled near the end of it instad of on all strings.]
			*/
			m_DataOffset += (((byteArray.Length + 3) & ~3) - (byteArray.Length));
		}
		
		/// <summary>
		/// Stores raw bytes in the same layout and with the same string type tag as WriteString, so
		/// the receiver reads them with ReadByteArray and ReadType reports a string.
		/// </summary>
		public void  WriteByteArray(int anIndex, byte[] bArray)
		{
			if (anIndex == 0)
			{
				ResetData();
			}
			else if (anIndex != m_CurrentArgumentCount)
			{
				String strMsg = "All packet arguments must be inserted in order, starting with zero.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			if (anIndex >= m_UNIRPC_MAX_PACKET_ARGS)
			{
				String strMsg = "A maximum of " + m_UNIRPC_MAX_PACKET_ARGS + " packet arguments are supported.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			m_DataInfoBuffer[anIndex * 8] = (byte) ((SupportClass.URShift(bArray.Length, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 1] = (byte) ((SupportClass.URShift(bArray.Length, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 2] = (byte) ((SupportClass.URShift(bArray.Length, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 3] = (byte) ((SupportClass.URShift(bArray.Length, 0)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 4] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 5] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 6] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 7] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_STRING, 0)) & 0xFF);
			
			/* up the current argument count */
			m_CurrentArgumentCount++;
			
			if ((bArray.Length + 3) > (m_DataBuffer.Length - m_DataOffset))
			{
				IncreaseDataBuffer(bArray.Length + 3);
			}
			/* write the bytes of the byte[] into the data buffer */
			for (int i = 0; i < bArray.Length; i++)
			{
				m_DataBuffer[m_DataOffset++] = bArray[i];
			}
			
			/* pad the buffer out to an integer length [as a potential
			* optimization we can just pad the buffer anytime we have
			* filled near the end of it instad of on all strings.]
			*/
			m_DataOffset += (((bArray.Length + 3) & ~3) - (bArray.Length));
		}
		
		/// <summary>
		/// Grows by whole 32768-byte steps, enough to add more than length bytes, and copies the
		/// old contents so written arguments survive. Example: a 32768-byte buffer asked for 40000
		/// gains 2*32768 and becomes 98304 bytes.
		/// </summary>
		private void  IncreaseDataBuffer(int length)
		{
			byte[] newBuffer = new byte[m_DataBuffer.Length + ((length / m_UNIRPC_DEFAULT_DATA_SIZE + 1) * m_UNIRPC_DEFAULT_DATA_SIZE)];
			System.Array.Copy(m_DataBuffer, 0, newBuffer, 0, m_DataBuffer.Length);
			
			m_DataBuffer = newBuffer;
		}
		/// <summary>
		/// Writes each char's low 8 bits followed by a zero byte, tagged with the char type. The
		/// descriptor length is the character count without the terminator, which is why
		/// DataItemOffset adds one. Example: "abcd" takes 5 bytes plus 3 pad bytes, 8 in all; "abc"
		/// takes 4 bytes and no padding.
		/// </summary>
		public void  WriteCharArray(int anIndex, char[] aCharArray)
		{
			if (anIndex == 0)
			{
				ResetData();
			}
			else if (anIndex != m_CurrentArgumentCount)
			{
				String strMsg = "All packet arguments must be inserted in order, starting with zero.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			if (anIndex >= m_UNIRPC_MAX_PACKET_ARGS)
			{
				String strMsg = "A maximum of " + m_UNIRPC_MAX_PACKET_ARGS + " packet arguments are supported.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			byte[] byteArray = new byte[aCharArray.Length + 1];
			for (int i = 0; i < aCharArray.Length; i++)
			{
				// Characters above 0xFF lose their high byte here.
				byteArray[i] = (byte) ((aCharArray[i]) & 0xff);
			}
			byteArray[aCharArray.Length] = 0;
			
			// byteArray.Length - 1 leaves the terminator out of the stored length.
			m_DataInfoBuffer[anIndex * 8] = (byte) ((SupportClass.URShift((byteArray.Length - 1), 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 1] = (byte) ((SupportClass.URShift((byteArray.Length - 1), 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 2] = (byte) ((SupportClass.URShift((byteArray.Length - 1), 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 3] = (byte) ((SupportClass.URShift((byteArray.Length - 1), 0)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 4] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_CHAR, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 5] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_CHAR, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 6] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_CHAR, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 7] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_CHAR, 0)) & 0xFF);
			
			/* up the current argument count */
			m_CurrentArgumentCount++;
			
			if ((byteArray.Length + 3) > (m_DataBuffer.Length - m_DataOffset))
			{
				IncreaseDataBuffer(byteArray.Length + 3);
			}
			/* write the bytes of the string into the data buffer */
			for (int i = 0; i < byteArray.Length; i++)
			{
				m_DataBuffer[m_DataOffset++] = byteArray[i];
			}
			
			/* pad the buffer out to an integer length [as a potential
			* optimization we can just pad the buffer anytime we have
			* filled near the end of it instad of on all strings.]
			*/
			m_DataOffset += (((byteArray.Length + 3) & ~3) - (byteArray.Length));
		}
		
		/// <summary>
		/// Appends a double as its IEEE 754 bit pattern in big-endian order: 8 bytes, no padding
		/// since 8 is already a multiple of 4, and descriptor length 1. Example: 1.0 has bits
		/// 0x3FF0000000000000 and is written 3F F0 00 00 00 00 00 00.
		/// </summary>
		public void  WriteDouble(int anIndex, double aDouble)
		{
			if (anIndex == 0)
			{
				ResetData();
			}
			else if (anIndex != m_CurrentArgumentCount)
			{
				String strMsg = "All packet arguments must be inserted in order, starting with zero.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			if (anIndex >= m_UNIRPC_MAX_PACKET_ARGS)
			{
				String strMsg = "A maximum of " + m_UNIRPC_MAX_PACKET_ARGS + " packet arguments are supported.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			m_DataInfoBuffer[anIndex * 8] = (byte) ((SupportClass.URShift(m_UNIRPC_DOUBLE_LENGTH, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 1] = (byte) ((SupportClass.URShift(m_UNIRPC_DOUBLE_LENGTH, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 2] = (byte) ((SupportClass.URShift(m_UNIRPC_DOUBLE_LENGTH, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 3] = (byte) ((SupportClass.URShift(m_UNIRPC_DOUBLE_LENGTH, 0)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 4] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 5] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 6] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 7] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE, 0)) & 0xFF);
			
			/* up the current argument count */
			m_CurrentArgumentCount++;
			
			if (8 > (m_DataBuffer.Length - m_DataOffset))
			{
				IncreaseDataBuffer(8);
			}
			
			// DoubleToInt64Bits gives the raw bits regardless of machine byte order; the shifts
			// then emit the highest byte first.
			long longDouble = System.BitConverter.DoubleToInt64Bits(aDouble);
			
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 56)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 48)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 40)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 32)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 24)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 16)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 8)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 0)) & 0xFF);
		}
		
		/// <summary>
		/// The descriptor length is the element count, and each element is written like
		/// WriteDouble, 8 bytes big-endian. An empty array adds a descriptor with length 0 and no
		/// payload.
		/// </summary>
		public void  WriteDoubleArray(int anIndex, double[] aDouble)
		{
			if (anIndex == 0)
			{
				ResetData();
			}
			else if (anIndex != m_CurrentArgumentCount)
			{
				String strMsg = "All packet arguments must be inserted in order, starting with zero.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			if (anIndex >= m_UNIRPC_MAX_PACKET_ARGS)
			{
				String strMsg = "A maximum of " + m_UNIRPC_MAX_PACKET_ARGS + " packet arguments are supported.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			m_DataInfoBuffer[anIndex * 8] = (byte) ((SupportClass.URShift(aDouble.Length, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 1] = (byte) ((SupportClass.URShift(aDouble.Length, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 2] = (byte) ((SupportClass.URShift(aDouble.Length, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 3] = (byte) ((SupportClass.URShift(aDouble.Length, 0)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 4] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE_PTR, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 5] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE_PTR, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 6] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE_PTR, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 7] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_DOUBLE_PTR, 0)) & 0xFF);
			
			/* up the current argument count */
			m_CurrentArgumentCount++;
			
			if (aDouble.Length * 8 > (m_DataBuffer.Length - m_DataOffset))
			{
				IncreaseDataBuffer(aDouble.Length * 8);
			}
			long longDouble;
			for (int i = 0; i < aDouble.Length; i++)
			{
				longDouble = System.BitConverter.DoubleToInt64Bits(aDouble[i]);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 56)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 48)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 40)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 32)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 24)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 16)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 8)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((int) (SupportClass.URShift(longDouble, 0)) & 0xFF);
			}
		}
		
		/// <summary>
		/// Appends a 4-byte big-endian integer with descriptor length 1. Example: 300 is written 00
		/// 00 01 2C, and -1 as FF FF FF FF.
		/// </summary>
		public void  WriteInteger(int anIndex, int anInteger)
		{
			if (anIndex == 0)
			{
				ResetData();
			}
			else if (anIndex != m_CurrentArgumentCount)
			{
				String strMsg = "All packet arguments must be inserted in order, starting with zero.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			if (anIndex >= m_UNIRPC_MAX_PACKET_ARGS)
			{
				String strMsg = "A maximum of " + m_UNIRPC_MAX_PACKET_ARGS + " packet arguments are supported.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			m_DataInfoBuffer[anIndex * 8] = (byte) ((SupportClass.URShift(m_UNIRPC_INT_LENGTH, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 1] = (byte) ((SupportClass.URShift(m_UNIRPC_INT_LENGTH, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 2] = (byte) ((SupportClass.URShift(m_UNIRPC_INT_LENGTH, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 3] = (byte) ((SupportClass.URShift(m_UNIRPC_INT_LENGTH, 0)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 4] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 5] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 6] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 7] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT, 0)) & 0xFF);
			
			/* up the current argument count */
			m_CurrentArgumentCount++;
			
			if (4 > (m_DataBuffer.Length - m_DataOffset))
			{
				IncreaseDataBuffer(4);
			}
			m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger, 24)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger, 16)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger, 8)) & 0xFF);
			m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger, 0)) & 0xFF);
		}
		
		/// <summary>
		/// Stores the element count as descriptor length, then each element as 4 big-endian bytes,
		/// the layout ReadIntegerArray reads back.
		/// </summary>
		public void  WriteArrayInteger(int anIndex, int[] anInteger)
		{
			if (anIndex == 0)
			{
				ResetData();
			}
			else if (anIndex != m_CurrentArgumentCount)
			{
				String strMsg = "All packet arguments must be inserted in order, starting with zero.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			if (anIndex >= m_UNIRPC_MAX_PACKET_ARGS)
			{
				String strMsg = "A maximum of " + m_UNIRPC_MAX_PACKET_ARGS + " packet arguments are supported.";
				strMsg += UniRPCErrorMessage.GetErrorMessage(81010);
				throw new UniRPCPacketException(strMsg);
			}
			
			m_DataInfoBuffer[anIndex * 8] = (byte) ((SupportClass.URShift(anInteger.Length, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 1] = (byte) ((SupportClass.URShift(anInteger.Length, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 2] = (byte) ((SupportClass.URShift(anInteger.Length, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 3] = (byte) ((SupportClass.URShift(anInteger.Length, 0)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 4] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT_PTR, 24)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 5] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT_PTR, 16)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 6] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT_PTR, 8)) & 0xFF);
			m_DataInfoBuffer[anIndex * 8 + 7] = (byte) ((SupportClass.URShift(UniRPCPacket.m_UNIRPC_INT_PTR, 0)) & 0xFF);
			
			/* up the current argument count */
			m_CurrentArgumentCount++;
			
			if (anInteger.Length * 4 > (m_DataBuffer.Length - m_DataOffset))
			{
				IncreaseDataBuffer(anInteger.Length * 4);
			}
			for (int i = 0; i < anInteger.Length; i++)
			{
				m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger[i], 24)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger[i], 16)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger[i], 8)) & 0xFF);
				m_DataBuffer[m_DataOffset++] = (byte) ((SupportClass.URShift(anInteger[i], 0)) & 0xFF);
			}
		}
		/// <summary>
		/// Big-endian into header bytes 8-11, replacing the default from ResetHeader; ResetData
		/// leaves the header alone, so the type persists across argument lists.
		/// </summary>
		public void  WriteMessageType(int aType)
		{
			m_HeaderBuffer[8] = (byte) ((SupportClass.URShift(aType, 24)) & 0xFF);
			m_HeaderBuffer[9] = (byte) ((SupportClass.URShift(aType, 16)) & 0xFF);
			m_HeaderBuffer[10] = (byte) ((SupportClass.URShift(aType, 8)) & 0xFF);
			m_HeaderBuffer[11] = (byte) ((SupportClass.URShift(aType, 0)) & 0xFF);
		}
		
		/// <summary>
		/// Big-endian into bytes 16-19; like the message type, it stays until overwritten or
		/// replaced by a received header.
		/// </summary>
		public void  WriteReturnCode(int aReturnCode)
		{
			m_HeaderBuffer[16] = (byte) ((SupportClass.URShift(aReturnCode, 24)) & 0xFF);
			m_HeaderBuffer[17] = (byte) ((SupportClass.URShift(aReturnCode, 16)) & 0xFF);
			m_HeaderBuffer[18] = (byte) ((SupportClass.URShift(aReturnCode, 8)) & 0xFF);
			m_HeaderBuffer[19] = (byte) ((SupportClass.URShift(aReturnCode, 0)) & 0xFF);
		}
		
		
		/// <summary>
		/// Traces the message at rising detail: above 3 the argument list with decoded values,
		/// above 5 the header fields, above 7 raw hex of the header, descriptors and payload, and
		/// above 8 the encrypted and compressed arrays. Send calls it after encoding, so those
		/// arrays are set and the header holds the final length and masks.
		/// </summary>
		private void  Dump(int debugLevel)
		{
			/* pretty print out the header for debugging. */
			if (debugLevel > 5)
			{
				Trace.WriteLine("Packet Header Detail:");
				
				if (debugLevel > 7)
				{
					Trace.WriteLine(" headerBuffer=0x");
					
					for (int i = 0; i < m_HeaderBuffer.Length; i++)
					{
						// Each byte is printed as two hex digits on its own trace line, with a
						// blank separator after every 4 bytes.
						String hex = System.Convert.ToString(m_HeaderBuffer[i] & 0xFF, 16);
						
						if (hex.Length == 1)
							Trace.WriteLine("0" + hex);
						else
							Trace.WriteLine(hex);
						
						if (((i + 1) % 4) == 0)
							Trace.WriteLine(" ");
					}
					Trace.WriteLine("");
				}
				
				Trace.WriteLine(" Version=" + (m_HeaderBuffer[1] & 0xFF));
				
				Trace.WriteLine(" Sequence=" + (((m_HeaderBuffer[2] & 0xff) << 8) + (m_HeaderBuffer[3] & 0xff)));
				
				// Send sets both flags before calling Dump, so there the combined label is
				// printed.
				if (m_IsEncrypted && m_IsCompressed)
				{
					Trace.WriteLine(" Encrypted & Compressed Length=");
				}
				else if (m_IsEncrypted)
				{
					Trace.WriteLine(" Encrypted Length=");
				}
				else
				{
					Trace.WriteLine(" Data Length=");
				}
				Trace.WriteLine(((m_HeaderBuffer[4] & 0xff) << 24) + ((m_HeaderBuffer[5] & 0xff) << 16) + ((m_HeaderBuffer[6] & 0xff) << 8) + (m_HeaderBuffer[7] & 0xff));
				
				Trace.WriteLine(" Type=" + (((m_HeaderBuffer[8] & 0xff) << 24) + ((m_HeaderBuffer[9] & 0xff) << 16) + ((m_HeaderBuffer[10] & 0xff) << 8) + (m_HeaderBuffer[11] & 0xff)));
				
				Trace.WriteLine(" Highest Supported Version=" + (m_HeaderBuffer[12] & 0xFF));
				
				Trace.WriteLine(" Compression Mask=0x" + Convert.ToString((m_HeaderBuffer[13] & 0xFF), 16));
				
				Trace.WriteLine(" Encryption Mask=0x" + Convert.ToString((m_HeaderBuffer[14] & 0xFF), 16));
				
				Trace.WriteLine(" Return Code=" + (((m_HeaderBuffer[16] & 0xff) << 24) + ((m_HeaderBuffer[17] & 0xff) << 16) + ((m_HeaderBuffer[18] & 0xff) << 8) + (m_HeaderBuffer[19] & 0xff)));
				
				Trace.WriteLine(" Argument Count=" + (((m_HeaderBuffer[20] & 0xff) << 8) + (m_HeaderBuffer[21] & 0xff)));
				
				Trace.WriteLine(" Proc Length=" + (((m_HeaderBuffer[22] & 0xff) << 8) + (m_HeaderBuffer[23] & 0xff)));
			}
			
			if (debugLevel > 3)
			{
				/* pretty print out the data for debugging. */
				int type, length;
				
				Trace.WriteLine("Packet Data Detail:");
				
				if (debugLevel > 7)
				{
					Trace.WriteLine(" dataInfoBuffer=0x");
					// Only the descriptors of existing arguments are printed, with a new prefix
					// line after every 24 bytes, which is three descriptors.
					for (int i = 0; i < m_CurrentArgumentCount * 8; i++)
					{
						String hex = System.Convert.ToString(m_DataInfoBuffer[i] & 0xFF, 16);
						if (hex.Length == 1)
							Trace.WriteLine("0" + hex);
						else
							Trace.WriteLine(hex);
						if (((i + 1) % 4) == 0)
							if (((i + 1) % 24) == 0 && ((i + 1) < (m_CurrentArgumentCount * 8)))
							{
								Trace.WriteLine("");
								Trace.WriteLine("                0x");
							}
							else
								Trace.WriteLine(" ");
					}
					Trace.WriteLine("");
					
					Trace.WriteLine(" dataBuffer=0x");
					for (int i = 0; i < m_DataOffset; i++)
					{
						String hex = System.Convert.ToString(m_DataBuffer[i] & 0xFF, 16);
						if (hex.Length == 1)
							Trace.WriteLine("0" + hex);
						else if (hex.Length == 2)
							Trace.WriteLine("" + hex);
						else
							Trace.WriteLine("(" + hex + ")");
						
						if (((i + 1) % 4) == 0)
							if (((i + 1) % 24) == 0)
							{
								Trace.WriteLine("");
								Trace.WriteLine("            0x");
							}
							else
								Trace.WriteLine(" ");
					}
					Trace.WriteLine("");
					
					if (debugLevel > 8)
					{
						Trace.WriteLine(" dataBufferEncrypted=0x");
						for (int i = 0; i < m_DataBufferEncrypted.Length; i++)
						{
							String hex = System.Convert.ToString(m_DataBufferEncrypted[i] & 0xFF, 16);
							if (hex.Length == 1)
								Trace.WriteLine("0" + hex);
							else if (hex.Length == 2)
								Trace.WriteLine("" + hex);
							else
								Trace.WriteLine("(" + hex + ")");
							
							if (((i + 1) % 4) == 0)
								if (((i + 1) % 24) == 0)
								{
									Trace.WriteLine("");
									Trace.WriteLine("                     0x");
								}
								else
									Trace.WriteLine(" ");
						}
						Trace.WriteLine("");
						
						Trace.WriteLine(" dataBufferCompressed=0x");
						for (int i = 0; i < m_DataBufferCompressed.Length; i++)
						{
							String hex = System.Convert.ToString(m_DataBufferCompressed[i] & 0xFF, 16);
							if (hex.Length == 1)
								Trace.WriteLine("0" + hex);
							else if (hex.Length == 2)
								Trace.WriteLine("" + hex);
							else
								Trace.WriteLine("(" + hex + ")");
							
							if (((i + 1) % 4) == 0)
								if (((i + 1) % 24) == 0)
								{
									Trace.WriteLine("");
									Trace.WriteLine("                      0x");
								}
								else
									Trace.WriteLine(" ");
						}
						Trace.WriteLine("");
					}
				}
				
				// Values are decoded through the public Read methods, so a malformed argument is
				// reported by the catch below and the loop continues with the next one.
				for (int i = 0; i < m_CurrentArgumentCount; i++)
				{
					Trace.Write(" Argument[" + i + "]");
					length = ((m_DataInfoBuffer[i * 8] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 1] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 2] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 3] & 0xFF);
					Trace.Write("=Length=" + length);
					type = ((m_DataInfoBuffer[i * 8 + 4] & 0xFF) << 24) + ((m_DataInfoBuffer[i * 8 + 5] & 0xFF) << 16) + ((m_DataInfoBuffer[i * 8 + 6] & 0xFF) << 8) + (m_DataInfoBuffer[i * 8 + 7] & 0xFF);
					Trace.Write("=Type=" + type);
					Trace.Write("=Value=");
					
					try
					{
						switch (type)
						{
							
							case UniRPCPacket.m_UNIRPC_INT : 
								{
									Trace.Write(ReadInteger(i));
									break;
								}
							
							
							case UniRPCPacket.m_UNIRPC_DOUBLE : 
								{
									Trace.Write(ReadDouble(i));
									break;
								}
							
							
							case UniRPCPacket.m_UNIRPC_CHAR : 
								{
									String s = new System.String(ReadCharArray(i));
									Trace.Write(s);
									break;
								}
							
							
							case UniRPCPacket.m_UNIRPC_INT_PTR : 
								{
									int[] array = ReadIntegerArray(i);
									foreach (int j in array)
									{
										Trace.Write(j + ",");
									}
									break;
								}
							
							case UniRPCPacket.m_UNIRPC_DOUBLE_PTR : 
								{
									double[] array = ReadDoubleArray(i);
									foreach (double j in array)
									{
										Trace.Write(j + ",");
									}
									break;
								}
							
							
							// String arguments print no value.
							case UniRPCPacket.m_UNIRPC_STRING : 
								{
									break;
								}
							
							
							default : 
								{
									Trace.Write("Unrecognized Data Type");
									break;
								}
							
						}
					}
					catch (UniRPCPacketException ex)
					{
						Trace.WriteLine("UniRPCMessage.dump():PacketException:" + ex.ToString());
					}
					Trace.WriteLine("");
				}
				
				Trace.WriteLine("");
			}
		}
    }
}
