// Stand-in for the window-handle library Win32Interop.WinHandles, which no registry here serves.
// A small wrapper over user32 (EnumWindows, GetWindowText, GetClassName, IsWindowVisible,
// GetWindow): it works on Windows; elsewhere the user32 calls fail.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Win32Interop.WinHandles
{
    /// <summary>
    /// A window handle. The default value (IntPtr.Zero) stands for "no window": its text and class
    /// name are empty.
    /// </summary>
    public readonly struct WindowHandle
    {
        public WindowHandle(IntPtr rawPtr)
        {
            this.RawPtr = rawPtr;
        }

        public static WindowHandle Invalid
        {
            get { return new WindowHandle(IntPtr.Zero); }
        }

        public IntPtr RawPtr { get; }

        public bool IsVisible()
        {
            return this.RawPtr != IntPtr.Zero && NativeMethods.IsWindowVisible(this.RawPtr);
        }

        /// <summary>
        /// A visible window with no owner window.
        /// </summary>
        public bool IsMainWindow()
        {
            return this.IsVisible() && NativeMethods.GetWindow(this.RawPtr, NativeMethods.GwOwner) == IntPtr.Zero;
        }

        public string GetWindowText()
        {
            if (this.RawPtr == IntPtr.Zero)
            {
                return string.Empty;
            }

            int length = NativeMethods.GetWindowTextLength(this.RawPtr);
            if (length <= 0)
            {
                return string.Empty;
            }

            StringBuilder text = new StringBuilder(length + 1);
            NativeMethods.GetWindowText(this.RawPtr, text, text.Capacity);
            return text.ToString();
        }

        public string GetClassName()
        {
            if (this.RawPtr == IntPtr.Zero)
            {
                return string.Empty;
            }

            StringBuilder name = new StringBuilder(256);
            NativeMethods.GetClassName(this.RawPtr, name, name.Capacity);
            return name.ToString();
        }
    }

    public static class TopLevelWindowUtils
    {
        /// <summary>
        /// Returns the first top-level window the predicate accepts, or WindowHandle.Invalid.
        /// </summary>
        public static WindowHandle FindWindow(Predicate<WindowHandle> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            WindowHandle found = WindowHandle.Invalid;
            NativeMethods.EnumWindows((hwnd, param) =>
            {
                WindowHandle handle = new WindowHandle(hwnd);
                if (predicate(handle))
                {
                    found = handle;
                    return false;
                }

                return true;
            }, IntPtr.Zero);
            return found;
        }
    }

    internal static class NativeMethods
    {
        public const uint GwOwner = 4;

        public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc enumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hwnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hwnd, uint command);
    }
}
