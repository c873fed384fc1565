/*
 * Declares the Win32 registry constants and two parallel sets of P/Invoke entry points for the
 * same registry functions. One set is bound to coredll.dll for Windows CE, and the other, with a
 * Full prefix, is bound to Advapi32.dll for the desktop. Each pair has matching signatures, so the
 * methods in BaseRegistryMethods choose a call with the single _fullFramework flag and otherwise
 * run identical code. The calls follow the usual handle order: open or create a key beneath a root
 * constant, then query, set, delete or enumerate through the returned handle, and finally close
 * it. Each function returns ERROR_SUCCESS or a Win32 error code.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LorvoRa
{
	/// <summary> 
	/// Summary description for BaseRegistry.
	/// </summary>
	public partial class BaseRegistry
	{
		#region Public Definitions
        // The following defines this application will use for registry access
        public const uint HKEY_CLASSES_ROOT      = 0x80000000;
        /// <summary>
        /// Predefined root key handles, passed as the hKey argument to open or create keys beneath
        /// them.
        /// </summary>
        public const uint HKEY_CURRENT_CONFIG    = 0x80000005;
        /// <summary>
        /// This is the only root that mainKey exposes under a second name.
        /// </summary>
        public const uint HKEY_CURRENT_USER      = 0x80000001;
        public const uint HKEY_DYN_DATA          = 0x80000006;
        public const uint HKEY_LOCAL_MACHINE     = 0x80000002;
        public const uint HKEY_PERFORMANCE_DATA  = 0x80000004;
        /// <summary>
        /// All root values are nonzero, so none of them can equal the 0 that OpenKey returns on
        /// failure and that CloseKey skips.
        /// </summary>
        public const uint HKEY_USERS             = 0x80000003;
        /// <summary>
        /// The nested class exposes only the current-user root. Its constant is taken from the
        /// outer one at compile time, so both names always hold the same value.
        /// </summary>
        public static class mainKey
        {
            public const uint HKEY_CURRENT_USER = BaseRegistry.HKEY_CURRENT_USER;
        }
        /// <summary>
        /// Access masks and value types follow the Win32 registry API definitions.
        /// </summary>
        public const uint KEY_ALL_ACCESS         = 0xF003F;
        /// <summary>
        /// The six single-bit masks from 0x0001 to 0x0020 add up to 0x3F, which is exactly the low
        /// part of KEY_ALL_ACCESS.
        /// </summary>
        public const uint KEY_CREATE_LINK        = 0x0020;
        public const uint KEY_CREATE_SUB_KEY     = 0x0004;
        public const uint KEY_ENUMERATE_SUB_KEYS = 0x0008;
        /// <summary>
        /// This mask has the same value as KEY_READ, so setting ACCESS to either one grants the
        /// same rights on desktop.
        /// </summary>
        public const uint KEY_EXECUTE            = 0x20019;
        public const uint KEY_NOTIFY             = 0x0010;
        public const uint KEY_QUERY_VALUE        = 0x0001;
        /// <summary>
        /// The value 0x20019 is 0x20000 plus KEY_QUERY_VALUE (0x1), KEY_ENUMERATE_SUB_KEYS (0x8)
        /// and KEY_NOTIFY (0x10). Passing it through ACCESS is enough for GetValue and for
        /// enumerating a key opened with OpenKey on desktop, while DeleteValue, SetString and
        /// SetInt still open with KEY_ALL_ACCESS.
        /// </summary>
        public const uint KEY_READ               = 0x20019;
        public const uint KEY_SET_VALUE          = 0x0002;
        /// <summary>
        /// The value 0x20006 is 0x20000 plus KEY_SET_VALUE (0x2) and KEY_CREATE_SUB_KEY (0x4), with
        /// no query bit. If ACCESS is set to it, the desktop query in GetValue can fail, byteLen
        /// stays 0, and GetValue returns null.
        /// </summary>
        public const uint KEY_WRITE              = 0x20006;
        /// <summary>
        /// GetValue returns the raw bytes of a value whatever type is stored, because it discards
        /// the type that the query reports.
        /// </summary>
        public const uint REG_BINARY             = 3; 
        /// <summary>
        /// SetInt stores the four bytes from BitConverter.GetBytes under this type, and GetInt
        /// rebuilds the number from the first four bytes it reads back.
        /// </summary>
        public const uint REG_DWORD              = 4; 
        /// <summary>
        /// SetString stores under this type and passes the encoded byte array's length as the data
        /// size. For example, "ab" is 2 bytes on desktop and 4 bytes on CE.
        /// </summary>
        public const uint REG_SZ                 = 1; 
        /// <summary>
        /// Disposition codes reported by RegCreateKeyEx; SetString and SetInt write a value only
        /// when one of these is returned.
        /// </summary>
        public const uint REG_CREATED_NEW_KEY    = 0x000000001;   
        /// <summary>
        /// Either code lets SetString and SetInt go on to write. Whether the key was new or already
        /// existed makes no difference to what they store.
        /// </summary>
        public const uint REG_OPENED_EXISTING_KEY= 0x000000002;
        /// <summary>
        /// Every registry call returns this code on success; anything else is a Win32 error code.
        /// </summary>
        public const uint ERROR_SUCCESS          = 0;
		#endregion

        #region Win32 API
        // Windows CE (Compact Framework) API calls done through P/Invoke
        // RegCreateKeyEx ----------------------------------------------------------------
        [DllImport("coredll.dll", EntryPoint="RegCreateKeyEx", SetLastError=true)]
        public static extern int RegCreateKeyEx(uint hKey
            , String lpSubKey
            , int reserved
            , StringBuilder keyClass
            , int ulOptions
            , int samDesired
            , IntPtr securityAttributes
            , ref UInt32 phkResult
            , ref UInt32 disposition);

        // RegDeleteKey ------------------------------------------------------------------*
        [DllImport("coredll.dll", EntryPoint="RegDeleteKey", SetLastError=true)]
        public static extern int RegDeleteKey(uint hKey 
            , String subKeyName );

        // RegOpenKeyEx ------------------------------------------------------------------*
        [DllImport("coredll.dll", EntryPoint="RegOpenKeyEx", SetLastError=true)]
        public static extern int RegOpenKeyEx(uint hKey
            , String lpSubKey
            , int ulOptions
            , int samDesired
            , ref UInt32 phkResult);

        // RegCloseKey -------------------------------------------------------------------*
        [DllImport("coredll.dll", EntryPoint="RegCloseKey", SetLastError=true)]
        public static extern int RegCloseKey(uint hKey);

        // RegQueryValueEx ---------------------------------------------------------------*
        [DllImport("coredll.dll", EntryPoint="RegQueryValueEx", SetLastError=true)]
        public static extern int RegQueryValueEx(uint hKey
            , String lpValueName
            , int lpReserved
            , out int lpType
            , byte [] lpData
            , ref int lpcbData);

        // RegSetValueEx -----------------------------------------------------------------*
        [DllImport("coredll.dll", EntryPoint="RegSetValueEx", SetLastError=true)]
        public static extern int RegSetValueEx(uint hKey
            , String lpValueName
            , uint Reserved
            , uint dwType
            , byte[] lpData
            , uint cbData);

        // RegDeleteValue ----------------------------------------------------------------*
        [DllImport("coredll.dll", EntryPoint="RegDeleteValue", SetLastError=true)]
        public static extern int RegDeleteValue(uint hKey
            , String valueName);
        #endregion

        #region Win32 API For Full Framework
        // Advapi32 RegCreateKeyEx
        [DllImport("Advapi32.dll", EntryPoint="RegCreateKeyEx", SetLastError=true)]
        public static extern int FullRegCreateKeyEx(uint hKey
            , String lpSubKey
            , int reserved
            , StringBuilder keyClass
            , int ulOptions
            , int samDesired
            , IntPtr securityAttributes
            , ref UInt32 phkResult
            , ref UInt32 disposition);

        // RegDeleteKey 
        [DllImport("Advapi32.dll", EntryPoint="RegDeleteKey", SetLastError=true)]
        public static extern int FullRegDeleteKey(uint hKey 
            , String subKeyName );

        // Advapi32 RegOpenKeyEx
        [DllImport("Advapi32.dll", EntryPoint="RegOpenKeyEx", SetLastError=true)]
        public static extern int FullRegOpenKeyEx(uint hKey
            , String lpSubKey
            , int ulOptions
            , int samDesired
            , ref UInt32 phkResult);

        // Advapi32 RegCloseKey 
        [DllImport("Advapi32.dll", EntryPoint="RegCloseKey", SetLastError=true)]
        public static extern int FullRegCloseKey(uint hKey);

        // Advapi32 RegQueryValueEx
        [DllImport("Advapi32.dll", EntryPoint="RegQueryValueEx", SetLastError=true)]
        public static extern int FullRegQueryValueEx(uint hKey
            , String lpValueName
            , int lpReserved
            , out int lpType
            , byte [] lpData
            , ref int lpcbData);

        // Advapi32 RegSetValueEx
        [DllImport("Advapi32.dll", EntryPoint="RegSetValueEx", SetLastError=true)]
        public static extern int FullRegSetValueEx(uint hKey
            , String lpValueName
            , uint Reserved
            , uint dwType
            , byte[] lpData
            , uint cbData);

        // Advapi32 RegDeleteValue
        [DllImport("Advapi32.dll", EntryPoint="RegDeleteValue", SetLastError=true)]
        public static extern int FullRegDeleteValue(uint hKey
            , String valueName);

        // Advapi32 RegEnumKeyEx
        [DllImport("Advapi32.dll", EntryPoint="RegEnumKeyEx", SetLastError=true)]
        public static extern int FullRegEnumKeyEx(int hKey, 
            int dwIndex, 
            StringBuilder lpName, 
            ref int lpcName, 
            int lpReserved, 
            int lpClass, 
            int lpcbClass, 
            int lpftLastWriteTime);
        // coredll RegEnumKeyEx
        [DllImport("coredll.dll", EntryPoint="RegEnumKeyEx")]
        public static extern int RegEnumKeyEx(int hKey, 
            int dwIndex, 
            StringBuilder lpName, 
            ref int lpcName, 
            int lpReserved, 
            int lpClass, 
            int lpcbClass, 
            int lpftLastWriteTime);

        // Advapi32 RegEnumValue
        [DllImport("advapi32.dll", EntryPoint="RegEnumValue")]
        public static extern int FullRegEnumValue (int hKey, 
            int dwIndex, 
            StringBuilder lpValueName, 
            ref int lpcbValueName, 
            int lpReserved, 
            ref int lpType, 
            byte lpData, 
            int lpcbData);
        // coredll RegEnumValue
        [DllImport("coredll.dll", EntryPoint="RegEnumValue")]
        public static extern int RegEnumValue (int hKey, 
            int dwIndex, 
            StringBuilder lpValueName, 
            ref int lpcbValueName, 
            int lpReserved, 
            ref int lpType, 
            byte lpData, 
            int lpcbData);
        #endregion
	}
}
