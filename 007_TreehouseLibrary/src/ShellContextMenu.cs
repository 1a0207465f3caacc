/*
 * Defines the library's shell-context-menu exception type, event data for hook callbacks, and
 * helpers that split a pointer-sized value into its low and high 16-bit words.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace TreehouseLibrary
{
    #region Exception Class

    public class ShellContextMenuException : Exception
    {
        public ShellContextMenuException() { }
        public ShellContextMenuException(string message) : base(message) { }
    }

    #endregion

    public class HookEventArgs : EventArgs
    {
        public int HookCode;
        public IntPtr wParam;
        public IntPtr lParam;
    }
    #region Helper Functions

    static class ShellHelper
    {
        public static UInt64 HiWord(IntPtr ptr)
        {
            // When bit 31 is set, the shifted value is returned without the 0xFFFF mask, so bits
            // above the word can remain; otherwise 0x00012345 yields 0x0001.
            if ((((UInt64)ptr) & 0x80000000) == 0x80000000)
                return ((UInt64)ptr) >> 16;
            else
                return (((UInt64)ptr) >> 16) & 0xffff;
        }

        public static UInt64 LoWord(IntPtr ptr)
        {
            // Keeps only bits 0–15, for example 0x00012345 yields 0x2345.
            return (UInt64)ptr & 0xFFFF;
        }
    }
    #endregion
}
