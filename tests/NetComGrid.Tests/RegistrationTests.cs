/*
 * Checks that GridCom.RegisterClass adds a Control subkey and an InprocServer32 CodeBase value
 * under the class's CLSID key in the real HKEY_CLASSES_ROOT, and that UnregisterClass removes
 * both. The finally block deletes the whole CLSID tree, ignoring a missing key, so a failed
 * assertion leaves nothing behind.
 */
using Microsoft.Win32;
using Xunit;

namespace NetComGrid.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void RegisterAddsControlAndCodeBaseAndUnregisterRemovesThem()
        {
            string clsid = @"CLSID\{" + GridCom.ClassId + "}";
            // regasm writes the class key and its InprocServer32 before it calls RegisterClass
            Registry.ClassesRoot.CreateSubKey(clsid + @"\InprocServer32").Close();
            try
            {
                GridCom.RegisterClass(@"HKEY_CLASSES_ROOT\" + clsid);
                using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(clsid))
                {
                    Assert.NotNull(k.OpenSubKey("Control"));
                    Assert.NotNull(k.OpenSubKey("InprocServer32").GetValue("CodeBase"));
                }

                GridCom.UnregisterClass(@"HKEY_CLASSES_ROOT\" + clsid);
                using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(clsid))
                {
                    Assert.Null(k.OpenSubKey("Control"));
                    // The InprocServer32 key this test created stays; only its CodeBase value is
                    // expected to go.
                    Assert.Null(k.OpenSubKey("InprocServer32").GetValue("CodeBase"));
                }
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
            }
        }
    }
}
