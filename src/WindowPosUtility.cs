/*
 * Finds, reads and moves the game's top-level window through user32 calls. GetHandle looks the
 * window up by a title equal to Application.productName, and Handle just carries the pointer for
 * the other two calls. GetPosition returns the window's top-left corner in screen coordinates,
 * which can lie outside the game's own resolution. SetPosition moves the window to a given corner.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;

using System.Globalization;

public static class WindowPosUtility {

    public class Handle {
         IntPtr windowHandle;

        public Handle(IntPtr windowHandle) {
            this.windowHandle = windowHandle;
        }

        public IntPtr GetPtr() {
            return windowHandle;
        }
    }

    // We need this struct because we also want position AND size, as well as position outside of "Screen" resolution
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT {
        /// <summary>
        /// Sequential layout in Left, Top, Right, Bottom order matches the native RECT that
        /// GetWindowRect fills.
        /// </summary>
        public Int32 Left;
        public Int32 Top;
        public Int32 Right;
        public Int32 Bottom;

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Left={0},Top={1},Right={2},Bottom={3}}}", Left, Top, Right, Bottom);
        }
    }


    // WindowRect gets the position and size values for the executables window
    [DllImport("user32.dll", EntryPoint = "GetWindowRect", SetLastError = true)]
    private static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

    [DllImport("user32.dll", EntryPoint = "FindWindow")]
    public static extern IntPtr FindWindow(string className, string windowName);


    public static Handle GetHandle() {
        // A null class name lets FindWindow match a window of any class.
        return new Handle(WindowPosUtility.FindWindow(null, Application.productName));
    }

    public static void SetPosition(Handle handle, int x, int y) {
        SetWindowPos(handle.GetPtr(), 0, x, y, 0, 0, 0x0001);
    }

    public static void GetPosition(Handle handle, out int x, out int y) {
        RECT rect;
        GetWindowRect(handle.GetPtr(), out rect);

        x = rect.Left;
        y = rect.Top;
    }
}
