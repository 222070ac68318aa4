/*
 * Writes values under HKEY_LOCAL_MACHINE, creating keys as needed. Each write records the
 * outermost key it creates, so Dispose can delete that whole tree while leaving keys that existed
 * before alone.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;

namespace HwCntlLib.Tests
{
    /// <summary>
    /// Registry keys under HKEY_LOCAL_MACHINE that a test writes and removes afterwards.
    /// </summary>
    public sealed class TestRegistry : IDisposable
    {
        private readonly List<string> createdKeys = new List<string>();

        public void Write(string path, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            // Remember the outermost key that this write creates.
            string[] parts = path.Split('\\');
            // The loop tries prefixes from shortest to longest, and the first missing one is the
            // outermost new key. For A\B\C where only A exists, A\B is recorded. If every level
            // exists, nothing is recorded.
            for (int count = 1; count <= parts.Length; count++)
            {
                string prefix = string.Join("\\", parts, 0, count);
                if (Registry.LocalMachine.OpenSubKey(prefix) == null)
                {
                    createdKeys.Add(prefix);
                    break;
                }
            }
            // CreateSubKey creates every missing level of the path in one call.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
            }
        }

        public void Dispose()
        {
            foreach (string path in createdKeys)
            {
                // Passing false lets a recorded key that is already gone be skipped. For example,
                // after A\B and then A\B\C\D were written, A\B\C was recorded as well, and
                // deleting the A\B tree first removes it.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }
    }
}
