namespace QUATEVOJobs
{
	/// <summary>
	/// Table-driven CRC-8 with polynomial 0x07, MSB first, initial value 0 and no final XOR.
	/// </summary>
	public class CRC
	{
		// - private representation
		private byte	_value;
		private byte[]	_crcArr;
		
		// Ctor
		public CRC(byte[] data)
		{
			// Reset value
			_value = 0;
			
			// Generate CRC8 table
			GenerateCrc8Table();
			
			// Generate CRC
			this.CalculateCRC(data);
		}

		// get - the value of the CRC
		public byte Value
		{
			// Valid only for the array passed to the constructor or the last CalculateCRC call.
			get { return _value; }
		}

		// Generates the CRC from the supplied byte stream
		public void CalculateCRC (byte[] arr)
		{
			// Starts from 0 for each call, so an empty array gives 0.
			byte crc=0;
			
			for (int i=0; i<arr.Length; i++)
				crc = CRC8(arr[i], crc);

			_value = crc;
		}
			
		// Calculates the Cyclical Redundancy Check for an array of bytes
		private byte CRC8(byte data, byte crc)
		{
			//get CRC by doing an XOR with the data and the current crc
			int	newCrc = data ^ crc;
		
			//Get the new CRC off the array
			crc = (byte)_crcArr[newCrc];
			
			return crc;
		}
		
		// Generate CRC8 table
		private void GenerateCrc8Table()
		{
			byte remainder;
			byte divPolynomial = 0x07;
			
			// Generate a CRC from 0 to 255
			_crcArr = new byte[256];
			// Each entry is the CRC of one byte, e.g. entry 1 is 0x07 and entry 0x80 is 0x89.
			for(int i = 0; i <= 255; i++)
			{
				remainder = (byte)i;
				{
					for(int j = 0; j < 8; j++)
						if((remainder & 128) != 0)
						{
							// The high bit is shifted out before the XOR, which keeps the
							// polynomial's implicit x^8 term implied.
							remainder <<= 1;
							remainder ^= divPolynomial;
						}
						else
							remainder = (byte)(remainder << 1);
				}
				_crcArr[i] = remainder;
			}
		}
	}
}
