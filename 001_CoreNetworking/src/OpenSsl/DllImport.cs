/*
 * Chooses the 64-bit or 32-bit native binding once, by pointer size, and exposes it as the shared
 * Instance.
 */
using System;

namespace Core.Networking.OpenSsl
{
  internal class DllImport
  {
    public static readonly IDllImportCalls Instance;

    static DllImport()
    {
      IDllImportCalls instance;

      if (IntPtr.Size == 8) //64 bit mode
        instance = new DllImportCallsX64();
      else //32 bit mode
        instance = new DllImportCallsX86();
      Instance = instance;
    }
  }
}
