using LorvoRa;
using Xunit;

namespace QUATEVOTests
{
    // The program's settings (zoom, connection, language) go through BaseRegistry; on Linux its
    // Advapi32 calls reach the stand-in in stubs/Win32, here kept in the test's own store.
    public class RegistryTests : ProgramTest
    {
        [Fact]
        public void BaseRegistryKeepsWhatItWrites()
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            uint hkcu = BaseRegistry.HKEY_CURRENT_USER;
            reg.SetString(hkcu, @"Software\Test\Comm", "Port", "COM3");
            reg.SetInt(hkcu, @"Software\Test\Homepage", "Zoom", 2);

            Assert.Equal("COM3", reg.GetString(hkcu, @"Software\Test\Comm", "Port"));
            Assert.Equal(2, reg.GetInt(hkcu, @"Software\Test\Homepage", "Zoom"));
            Assert.Equal(-1, reg.GetInt(hkcu, @"Software\Test\Homepage", "Missing"));

            Assert.Equal(0, reg.DeleteValue(hkcu, @"Software\Test\Comm", "Port"));
            Assert.Equal("", reg.GetString(hkcu, @"Software\Test\Comm", "Port"));

            uint key = reg.OpenKey(hkcu, @"Software\Test");
            Assert.Equal(new object[] { "Comm", "Homepage" }, reg.GetSubKeyNames((int)key).ToArray());
            reg.CloseKey(key);
        }
    }
}
