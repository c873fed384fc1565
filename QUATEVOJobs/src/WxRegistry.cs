/*
 * Wraps the Win32 registry API with P/Invoke: it calls coredll.dll on Windows CE and Advapi32.dll
 * everywhere else, with FullFramework choosing the library on every call. Each helper opens or
 * creates a key under a root handle, reads, writes or deletes one value, and closes the key in a
 * finally block. Strings are written as ASCII on the desktop and as UTF-16 on Windows CE; integers
 * are written as four-byte REG_DWORD values. The read helpers swallow exceptions and return "" or
 * -1 instead.
 */
namespace QUATEVOJobs
{
public class WxRegistry
{
	#region Registry Hives

		/// <summary>
		/// Predefined root key handles, passed as the rootKey or hKey argument.
		/// </summary>
		internal const uint HKEY_CLASSES_ROOT		= 0x80000000;
		internal const uint HKEY_CURRENT_CONFIG		= 0x80000005;
		internal const uint HKEY_CURRENT_USER		= 0x80000001;
		internal const uint HKEY_DYN_DATA			= 0x80000006;
		internal const uint HKEY_LOCAL_MACHINE		= 0x80000002;
		internal const uint HKEY_PERFORMANCE_DATA	= 0x80000004;
		internal const uint HKEY_USERS				= 0x80000003;

	#endregion

	#region Access Rights

		/// <summary>
		/// Access masks for samDesired. Only KEY_ALL_ACCESS is used in this class, and only on the
		/// desktop path.
		/// </summary>
		internal const uint KEY_ALL_ACCESS			= 0x000F003F;
		internal const uint KEY_CREATE_LINK			= 0x00000020;
		internal const uint KEY_CREATE_SUB_KEY		= 0x00000004;
		internal const uint KEY_ENUMERATE_SUB_KEYS	= 0x00000008;
		internal const uint KEY_EXECUTE				= 0x00020019;
		internal const uint KEY_NOTIFY				= 0x00000010;
		internal const uint KEY_QUERY_VALUE			= 0x00000001;
		internal const uint KEY_READ					= 0x00020019;
		internal const uint KEY_SET_VALUE			= 0x00000002;
		internal const uint KEY_WRITE				= 0x00020006;

	#endregion

	#region Data Types

		internal const uint REG_BINARY = 0x00000003;
		internal const uint REG_DWORD = 0x00000004;
		internal const uint REG_SZ = 0x00000001;

	#endregion

	#region Disposition3

		/// <summary>
		/// Disposition codes reported by the create call. The setters write their value only when
		/// one of these two comes back.
		/// </summary>
		internal const uint REG_CREATED_NEW_KEY = 0x00000001;
		internal const uint REG_OPENED_EXISTING_KEY = 0x00000002;

	#endregion

	#region Errors

		/// <summary>
		/// The registry functions return zero on success and an error code otherwise.
		/// </summary>
		internal const uint ERROR_SUCCESS = 0x00000000;

	#endregion

	#region P/Invoke

	/// <summary>
	/// Windows CE imports. The Full-prefixed imports below bind the same entry points in
	/// Advapi32.dll for the desktop.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
	public static extern int RegCreateKeyEx(
		uint hKey, string lpSubKey, int reserved, 
		System.Text.StringBuilder keyClass, int ulOptions, int samDesired, 
		System.IntPtr securityAttributes, ref uint phkResult, ref uint disposition);

	[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegDeleteKey", SetLastError = true)]
	public static extern int RegDeleteKey(uint hKey, string subKeyName);

	[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
	public static extern int RegOpenKeyEx(
		uint hKey, string lpSubKey, int ulOptions, int samDesired, ref uint phkResult);

	[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
	public static extern int RegCloseKey(uint hKey);

	[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
	public static extern int RegQueryValueEx(
		uint hKey, string lpValueName, int lpReserved, 
		out int lpType, byte[] lpData, ref int lpcbData);

	[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegSetValueEx", SetLastError = true)]
	public static extern int RegSetValueEx(
		uint hKey, string lpValueName, uint Reserved, 
		uint dwType, byte[] lpData, uint cbData);

	[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "RegDeleteValue", SetLastError = true)]
	public static extern int RegDeleteValue(uint hKey, string valueName);

	[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
	public static extern int FullRegCreateKeyEx(
		uint hKey, string lpSubKey, int reserved,
		System.Text.StringBuilder keyClass, int ulOptions, int samDesired,
		System.IntPtr securityAttributes, ref uint phkResult, ref uint disposition);

	[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegDeleteKey", SetLastError = true)]
	public static extern int FullRegDeleteKey(uint hKey, string subKeyName);

	[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
	public static extern int FullRegOpenKeyEx(
		uint hKey, string lpSubKey, int ulOptions, int samDesired, ref uint phkResult);

	[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
	public static extern int FullRegCloseKey(uint hKey);

	[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx", SetLastError = true)]
	public static extern int FullRegQueryValueEx(
		uint hKey, string lpValueName, int lpReserved,
		out int lpType, byte[] lpData, ref int lpcbData);

	[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegSetValueEx", SetLastError = true)]
	public static extern int FullRegSetValueEx(
		uint hKey, string lpValueName, uint Reserved,
		uint dwType, byte[] lpData, uint cbData);

	[System.Runtime.InteropServices.DllImport("Advapi32.dll", EntryPoint = "RegDeleteValue", SetLastError = true)]
	public static extern int FullRegDeleteValue(uint hKey, string valueName);

	#endregion

	#region Methods

	/// <summary>
	/// Only a WinCE platform ID counts as Windows CE; every other platform takes the Advapi32.dll
	/// path.
	/// </summary>
	public bool FullFramework()
	{
		if (System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
			return false;
		return true;
	}

	/// <summary>
	/// The native result code is returned unchanged, so ERROR_SUCCESS signals that the key was
	/// deleted.
	/// </summary>
	public int DeleteKey(uint hKey, string subKeyName)
	{
		if (FullFramework())
			return FullRegDeleteKey(hKey, subKeyName);
		else
			return RegDeleteKey(hKey, subKeyName);
	}

	/// <summary>
	/// Returns "" when the value is missing or empty, or when reading throws. On the desktop each
	/// byte becomes one char.
	/// </summary>
	public string GetString(uint rootKey, string keyName, string valueName)
	{
		string str = "";

		try
		{
			byte[] bytes = GetValue(rootKey, keyName, valueName);
			if (bytes != null)
			{
				if (FullFramework())
				{
					// Desktop strings are read one byte per char, stopping at a string terminator
					// if one is stored. Windows CE values are decoded as UTF-16 in full.
					for (int i = 0; i < bytes.Length && bytes[i] != 0; i++)
						str += ((char)bytes[i]).ToString();
				}
				else
					str = System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
			}
		}
		catch
		{
		}

		return str;
	}

	/// <summary>
	/// Returns -1 when the value is missing or empty. ToInt32 reads the first four bytes and throws
	/// on fewer, which the catch also turns into -1, so a stored -1 cannot be told apart from a
	/// failure.
	/// </summary>
	public int GetInt(uint rootKey, string keyName, string valueName)
	{
		int result = -1;

		try
		{
			byte[] bytes = GetValue(rootKey, keyName, valueName);
			if (bytes != null)
				result = System.BitConverter.ToInt32(bytes, 0);
		}
		catch
		{
		}

		return result;
	}

	/// <summary>
	/// Uses the usual two-call pattern: a query with a null buffer reports the value's size in
	/// bytes, then a buffer of that size is filled. Returns null when the key cannot be opened or
	/// the size comes back as zero.
	/// </summary>
	public byte[] GetValue(uint rootKey, string keyName, string valueName)
	{
		byte[] value = null;
		uint key = 0;

		int result = -1;

		try
		{
			// The Windows CE call passes 0 as the access mask, while the desktop call asks for
			// KEY_ALL_ACCESS.
			if (FullFramework())
				result = FullRegOpenKeyEx(rootKey, keyName, 0, (int)KEY_ALL_ACCESS, ref key);
			else
				result = RegOpenKeyEx(rootKey, keyName, 0, 0, ref key);

			if (result == ERROR_SUCCESS)
			{
				int type;
				int size = 0;
			
				if (FullFramework())
					FullRegQueryValueEx(key, valueName, 0, out type, null, ref size);
				else
					RegQueryValueEx(key, valueName, 0, out type, null, ref size);

				// A missing value and a zero-length value both leave size at 0, so both give null.
				if (size != 0)
				{
					value = new byte[size];

					if (FullFramework())
						FullRegQueryValueEx(key, valueName, 0, out type, value, ref size);
					else
						RegQueryValueEx(key, valueName, 0, out type, value, ref size);
				}
			}
		}
		finally
		{
			// The key is nonzero only if the open succeeded, so only opened handles are closed.
			if (key != 0)
			{
				if (FullFramework())
					FullRegCloseKey(key);
				else
					RegCloseKey(key);
			}
		}
		return value;
	}

	/// <summary>
	/// Returns the delete's result when the key opens; otherwise it returns the open's error code.
	/// </summary>
	public int DeleteValue(uint rootKey, string keyName, string valueName)
	{
		uint key = 0;
		int result = -1;

		try 
		{
			if (FullFramework())
				result = FullRegOpenKeyEx(rootKey, keyName, 0, (int)KEY_ALL_ACCESS, ref key);
			else
				result = RegOpenKeyEx(rootKey, keyName, 0, 0, ref key);

			if (result == ERROR_SUCCESS)
			{
				// Returning from inside try still runs the finally block, so the key is closed
				// after the delete.
				if (FullFramework())
					return FullRegDeleteValue(key, valueName);
				else
					return RegDeleteValue(key, valueName);
			}
		}
		finally
		{
			if (key != 0)
			{
				if (FullFramework())
					FullRegCloseKey(key);
				else
					RegCloseKey(key);
			}
		}
		return result;
	}

	/// <summary>
	/// Creates the key if it is missing, then writes val as REG_SZ. No terminator is appended:
	/// "abc" is written as 3 bytes on the desktop and 6 bytes on Windows CE. Failures are not
	/// reported to the caller.
	/// </summary>
	public void SetString(uint rootKey, string keyName, string valueName, string val)
	{
		uint key = 0;
		int result = -1;
		uint disposition = 0;

		try
		{
			if (FullFramework())
				result = FullRegCreateKeyEx(rootKey, keyName, 0, null, 0, (int)KEY_ALL_ACCESS, System.IntPtr.Zero, ref key, ref disposition);
			else
				result = RegCreateKeyEx(rootKey, keyName, 0, null, 0, 0, System.IntPtr.Zero, ref key, ref disposition);

			if (result == ERROR_SUCCESS)
			{
				// Nothing is written unless the create call reports that it made a new key or
				// opened an existing one.
				if (disposition == REG_CREATED_NEW_KEY || disposition == REG_OPENED_EXISTING_KEY)
				{
					byte[] bytes;

					if (FullFramework())
						bytes = System.Text.Encoding.ASCII.GetBytes(val);
					else
						bytes = System.Text.Encoding.Unicode.GetBytes(val);

					if (FullFramework())
						result = FullRegSetValueEx(key, valueName, 0, REG_SZ, bytes, (uint)bytes.Length);
					else
						result = RegSetValueEx(key, valueName, 0, REG_SZ, bytes, (uint)bytes.Length);
				}
			}
		}
		finally
		{
			if (key != 0)
			{
				if (FullFramework())
					FullRegCloseKey(key);
				else
					RegCloseKey(key);
			}
		}
	}

	/// <summary>
	/// Writes val as a REG_DWORD using BitConverter's byte order; on a little-endian machine 5
	/// becomes 05 00 00 00. The key is created if it does not exist.
	/// </summary>
	public void SetInt(uint rootKey, string keyName, string valueName, int val)
	{
		uint key = 0;
		int result = -1;
		uint disposition = 0;

		try
		{
			if (FullFramework())
				result = FullRegCreateKeyEx(rootKey, keyName, 0, null, 0, (int)KEY_ALL_ACCESS, System.IntPtr.Zero, ref key, ref disposition);
			else
				result = RegCreateKeyEx(rootKey, keyName, 0, null, 0, 0, System.IntPtr.Zero, ref key, ref disposition);

			if (result == ERROR_SUCCESS)
			{
				if (disposition == REG_CREATED_NEW_KEY || disposition == REG_OPENED_EXISTING_KEY)
				{
					byte[] bytes = System.BitConverter.GetBytes(val);

					if (FullFramework())
						result = FullRegSetValueEx(key, valueName, 0, REG_DWORD, bytes, (uint)bytes.Length);
					else
						result = RegSetValueEx(key, valueName, 0, REG_DWORD, bytes, (uint)bytes.Length);
				}
			}
		}
		finally
		{
			if (key != 0)
			{
				if (FullFramework())
					FullRegCloseKey(key);
				else
					RegCloseKey(key);
			}
		}
	}

	#endregion
}
}
