/*
 * Wraps Windows registry access in one class. A flag fixed at construction picks, on every call,
 * between two sets of native entry points: the Full-prefixed ones when it is true, the plain ones
 * otherwise. The key helpers work on handles the caller holds. The value readers, writers and
 * deleters each open or create the named key themselves, do one operation and close the handle in
 * a finally block. GetString and GetInt decode the raw bytes that GetValue returns, and SetString
 * writes bytes in the form GetString expects on the same branch. The two enumeration helpers take
 * a handle that is already open and walk indexes until a call does not succeed.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Text;

namespace LorvoRa
{
	public partial class BaseRegistry
	{
         /// <summary>
         /// Set only in the constructor and tested by every method, so one instance never mixes the
         /// two API sets.
         /// </summary>
         private bool _fullFramework;
         /// <summary>
         /// Access mask used only by the Full-branch opens in OpenKey and GetValue. The other
         /// branch passes 0, and DeleteValue, SetString and SetInt pass KEY_ALL_ACCESS instead of
         /// this field.
         /// </summary>
         private int _access;

         public BaseRegistry(bool fullFramework)
         {
             _fullFramework = fullFramework;
             _access = (int)KEY_ALL_ACCESS;
         }

         /// <summary>
         /// Write-only. It changes the mask for later OpenKey and GetValue calls, and only on the
         /// Full branch.
         /// </summary>
         public int ACCESS
         {
             set { _access = value; }
         }

		#region open/close registry keys
		// Public Methods **********************************
		// OpenKey
		public UInt32 OpenKey(uint rootKey, string keyName)
		{
            // Stays 0 unless the open succeeds, so a 0 result means the key was not opened.
            // CloseKey skips 0 for the same reason.
            uint hKey = 0;
            int retCode = -1;

            if( _fullFramework ) 
            {
                retCode = FullRegOpenKeyEx(rootKey, keyName, 0, _access, ref hKey );
            }
            else
            {                
                // This branch passes 0 as the access mask, so ACCESS has no effect here.
                retCode = RegOpenKeyEx(rootKey, keyName, 0, 0, ref hKey );
            }

			// make sure the function succeeded.
			if( retCode == (int)ERROR_SUCCESS )
				// Send back key handle
				return hKey;
			else
				// Error, maybe insufficient mem
				return 0;
		}
        // CloseKey
        public void CloseKey(UInt32 hKey)
        {
            // Zero is OpenKey's failure value, so no native close is attempted for it.
            if( hKey != 0 )
            {
                if( _fullFramework )
                {
                    FullRegCloseKey(hKey);
                }
                else
                {
                    RegCloseKey(hKey);
                }
            }
            return;
        }

        // DeleteKey
        public int DeleteKey(UInt32 hKey, string subKeyName)
        {
            if( _fullFramework )
            {
                // The native status code is returned unchanged. The subkey name is resolved
                // against the caller's handle, which stays open.
                return FullRegDeleteKey( hKey, subKeyName );
            }
            else
            {
                return RegDeleteKey( hKey, subKeyName );
            }
        }

		#endregion

		#region set registry values
		public string GetString(UInt32 rootKey, string keyName, string valueName)
		{
            // Starts empty, so a missing key, a missing value or an exception all yield an empty
            // string rather than null.
            string retVal = "";
            try
            {
		        // GetValue opens and closes its own handle, so nothing is left open here.
		        byte[] tempVal = GetValue(rootKey, keyName, valueName);
                if( tempVal != null )
                {
                    if( _fullFramework )
                    {
                        // On desktop, each byte becomes one char, and any terminator is trimmed
                        // below. On CE, the data is decoded as UTF-16, and any remaining
                        // nulls are trimmed below.
                        for( int i=0 ; i<tempVal.Length ; i++ )
                        {
                            // Each byte becomes the char with the same code. Example: bytes 41 42
                            // 00 give "AB\0", which the final trim turns into "AB".
                            retVal += (char)tempVal[i];
                        }
                    }
                    else
                    {
                        // Example: bytes 41 00 42 00 00 00 decode to "AB\0", which the trim below
                        // reduces to "AB".
                        retVal = System.Text.Encoding.Unicode.GetString(tempVal, 0, tempVal.Length);
                    }
                }
            }
            catch{}

            // Removes nulls at both ends only; nulls in the middle of the text stay.
            return retVal.Trim('\0');
		}
        public int GetInt(UInt32 rootKey, string keyName, string valueName)
		{
            // A stored -1 and a missing or unreadable value return the same result.
            int retVal = -1;
            try
            {
		        byte[] tempVal = GetValue(rootKey, keyName, valueName);
                if( tempVal != null )
                {
                    // Reads the first four bytes in the machine's byte order; example: 2A 00 00 00
                    // gives 42 on a little-endian host. Data shorter than four bytes throws, the
                    // catch ends up here, and -1 is kept.
                    retVal = BitConverter.ToInt32(tempVal,0);
                }
            }
            catch{}
		    return retVal;
        }

        // GetValue
        public byte[] GetValue(UInt32 rootKey, string keyName, string valueName)
        {
            // Null is returned when the key cannot be opened or the size query leaves byteLen at
            // 0.
            byte[] returnString = null;
            uint hKey = 0;
            int retCode = -1;

            try
            {
                if( _fullFramework ) 
                {
                    retCode = FullRegOpenKeyEx(rootKey, keyName, 0, _access, ref hKey );
                }
                else
                {                
                    retCode = RegOpenKeyEx(rootKey, keyName, 0, 0, ref hKey );
                }

                if( retCode == (int)ERROR_SUCCESS )
                {
                    // If the key exist, byte is then set
                    // to the byte value and will contain the data and string is set to point to   
                    // the byte value.                    
                    int	type;
                    // A size of 0 with a null buffer makes the first query report only the size
                    // the value needs.
                    int	byteLen = 0;

                    // First query the size of the value's data
                    if( _fullFramework )
                    {
                        // The status codes of both queries are not checked; byteLen alone decides
                        // whether a buffer is made.
                        FullRegQueryValueEx(hKey, valueName, 0, out type, null, ref byteLen );
                    }
                    else
                    {
                        RegQueryValueEx(hKey, valueName, 0, out type, null, ref byteLen );
                    }
                    // When the size query leaves byteLen at 0, no buffer is made and null is
                    // returned.
                    if( byteLen != 0 )
                    {
                        returnString = new byte[byteLen];
                        // This step is important. It is going to get the data from the key.       
                        if( _fullFramework )
                        {
                            // Fills the buffer sized by the first query. byteLen may be updated,
                            // but the array keeps the length it was created with.
                            FullRegQueryValueEx(hKey, valueName, 0, out type, returnString, ref byteLen );
                        }
                        else
                        {
                            RegQueryValueEx(hKey, valueName, 0, out type, returnString, ref byteLen );
                        }
                    }
                }
            }
            finally
            {
                // Runs even if a query throws, and only for a handle that was actually opened.
                if (hKey != 0)
                {
                    if (_fullFramework)
                    {
                        FullRegCloseKey(hKey);
                    }
                    else
                    {
                        RegCloseKey(hKey);
                    }
                }
            }
			
            return returnString;
        }
        
        // DeleteValue
        public int DeleteValue(UInt32 rootKey, string keyName, string valueName)
        {
            uint hKey = 0;
            int retCode = -1;

            try
            {
                if( _fullFramework ) 
                {
                    // Always asks for full access on this branch, whatever ACCESS was set to.
                    retCode = FullRegOpenKeyEx(rootKey, keyName, 0, (int)KEY_ALL_ACCESS, ref hKey );
                }
                else
                {                
                    retCode = RegOpenKeyEx(rootKey, keyName, 0, 0, ref hKey );
                }

                if( retCode == (int)ERROR_SUCCESS )
                {
                    if( _fullFramework )
                    {
                        // Returning from inside try still runs the finally below, so the handle is
                        // closed before the caller sees this code.
                        return FullRegDeleteValue(hKey, valueName);
                    }
                    else
                    {
                        return RegDeleteValue(hKey, valueName);
                    }
                }
                // Reached only when the open failed, so the caller gets the open's error code.
                return retCode;
            }
            finally
            {
                if (hKey != 0)
                {
                    if (_fullFramework)
                    {
                        FullRegCloseKey(hKey);
                    }
                    else
                    {
                        RegCloseKey(hKey);
                    }
                }
            }
        }

        // SetString
		public void SetString(UInt32 rootKey, string keyName, string valueName, string val)
		{
			// Key handle
			uint hKey = 0;
			// function return
			int retVal = -1;
            // Filled by the create call to say whether the key was new or already existed; either
            // one allows the write.
            uint disp = 0;

            try
            {
                if( _fullFramework ) 
                {
                    // Creates the whole key path if it is missing, so a value can be written under
                    // a key that did not exist.
                    retVal = FullRegCreateKeyEx(rootKey, keyName, 0, null, 0, (int)KEY_ALL_ACCESS, IntPtr.Zero, ref hKey, ref disp);
                }
                else
                {                
                    retVal = RegCreateKeyEx(rootKey, keyName, 0, null, 0, 0, IntPtr.Zero, ref hKey, ref disp);
                }

                if( retVal == (int)ERROR_SUCCESS )
                {
                    // If the key was just opened or already existed
                    if ((disp == REG_CREATED_NEW_KEY) || (disp == REG_OPENED_EXISTING_KEY)) 
                    {
                        byte[] result = null;

                        if( _fullFramework )
                        {
                            // Desktop writes ASCII with no terminating null, and CE writes UTF-16.
                            // GetString decodes each one to match and trims any trailing nulls.
                            // Non-ASCII characters are not preserved on desktop.
                            result = System.Text.Encoding.ASCII.GetBytes(val);
                        }
                        else
                        {
                            // Example: "AB" becomes 41 00 42 00, four bytes with no terminating
                            // null.
                            result = Encoding.Unicode.GetBytes(val);
                        }                        

                        if( _fullFramework )
                        {
                            // Length is the byte count of the encoded array: "AB" gives 2 here and
                            // 4 on the other branch. The result is kept in retVal, but the caller
                            // is not told whether the write worked.
                            retVal = FullRegSetValueEx(hKey, valueName, 0, REG_SZ, result, Convert.ToUInt32(result.Length));
                        }
                        else
                        {
                            retVal = RegSetValueEx(hKey, valueName, 0, REG_SZ, result, Convert.ToUInt32(result.Length));
                        }                        
                    }
                }
            }
            finally
            {
                if (hKey != 0)
                {
                    if (_fullFramework)
                    {
                        FullRegCloseKey(hKey);
                    }
                    else
                    {
                        RegCloseKey(hKey);
                    }
                }
            }
		}

        // SetInt
		public void SetInt(UInt32 rootKey, string keyName, string valueName, int val)
		{
			// Key handle
			uint hKey = 0;
			// function return
			int retVal = -1;
            uint disp = 0;

            try
            {
		        // Encoded in the machine's byte order, so 42 becomes 2A 00 00 00 on a
		        // little-endian host, and GetInt reads it back the same way.
		        byte[] result = BitConverter.GetBytes(val);
                if( _fullFramework ) 
                {
                    retVal = FullRegCreateKeyEx(rootKey, keyName, 0, null, 0, (int)KEY_ALL_ACCESS, IntPtr.Zero, ref hKey, ref disp);
                }
                else
                {                
                    retVal = RegCreateKeyEx(rootKey, keyName, 0, null, 0, 0, IntPtr.Zero, ref hKey, ref disp);
                }
                if( retVal == (int)ERROR_SUCCESS )
                {
                    // If the key was just opened or already existed
                    if ((disp == REG_CREATED_NEW_KEY) || (disp == REG_OPENED_EXISTING_KEY)) 
                    {
                        if( _fullFramework )
                        {
                            // Always exactly four bytes, stored as REG_DWORD.
                            retVal = FullRegSetValueEx(hKey, valueName, 0, REG_DWORD, result, Convert.ToUInt32(result.Length));
                        }
                        else
                        {
                            retVal = RegSetValueEx(hKey, valueName, 0, REG_DWORD, result, Convert.ToUInt32(result.Length));
                        }
                    }
                }
            }
            finally
            {
                if (hKey != 0)
                {
                    if (_fullFramework)
                    {
                        FullRegCloseKey(hKey);
                    }
                    else
                    {
                        RegCloseKey(hKey);
                    }
                }
            }
		}
		#endregion

		#region get arraylist of subkeys and values
        // GetSubKeyValueNames
        public ArrayList GetSubKeyValueNames(int key)
        {
            // Counts the values found and also serves as the index for the next enumeration call.
            int		    numValues       =0;
            StringBuilder  sb          = new StringBuilder(256);
            // In-out capacity. Each call may overwrite it with the name's length, so it is reset
            // to 256 after each success.
            int		    byteValLen      = 256;
            int         retCode         = 0; 
            int         type            = 0;

            ArrayList   valueNames      = new ArrayList();

            do 
            {
                if( _fullFramework )
                {
                    // key must be a handle that is already open. It is not closed here.
                    retCode = FullRegEnumValue(key,
                        numValues,
                        sb,
                        ref byteValLen,
                        0,
                        ref type,
                        0,
                        0);
                }
                else
                {
                    retCode = RegEnumValue(key,
                        numValues,
                        sb,
                        ref byteValLen,
                        0,
                        ref type,
                        0,
                        0);
                }

                // The first result other than success ends the loop, whatever the cause, so the
                // list holds the names read up to that point.
                if (retCode == ERROR_SUCCESS) 
                {
                    numValues++;
                    valueNames.Add( sb.ToString() );
                    // Without this reset, a short name would shrink the capacity passed to the
                    // next call.
                    byteValLen = 256;
                }
            } while (retCode == ERROR_SUCCESS);

            // An empty list means the very first call did not succeed.
            return valueNames;
        }
        
        // GetSubKeyNames
        public ArrayList GetSubKeyNames(int key)
		{
			// Index for the next call, and the count of subkey names found so far.
			int		    numSubKeys  = 0;
			int		    keyNameLen  = 256;
			StringBuilder  keyName     = new StringBuilder(256);
            int         retCode     = 0;

			ArrayList   keyNames  = new ArrayList();

			do 
			{
                if( _fullFramework )
                {
				    // Same pattern as the value enumeration: a fixed 256-char buffer and a
				    // capacity passed by reference.
				    retCode = FullRegEnumKeyEx(key, numSubKeys, keyName, ref keyNameLen, 0,0,0,0);
                }
                else
                {
                    retCode = RegEnumKeyEx(key, numSubKeys, keyName, ref keyNameLen, 0,0,0,0);
                }

				if (retCode == ERROR_SUCCESS) 
				{
					numSubKeys++;
					// Restores the capacity the next call may use; the name is read from the
					// buffer, not from this length.
					keyNameLen = 256;
                    keyNames.Add(keyName.ToString());
				} 
			} while (retCode == ERROR_SUCCESS);
			
			// Names come back in index order, stopping at the first call that does not succeed.
			return keyNames;
		}
        #endregion
    }
}
