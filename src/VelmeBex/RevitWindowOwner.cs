/*
 * Makes a WPF window a child of Revit's main window so that it centers on Revit and stays with it.
 * A zero handle falls back to the current process's main window. If that is also zero, the window
 * centers on screen without an owner. A null window is ignored.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace VelmeBex
{
    internal static class RevitWindowOwner
    {
        public static void Attach(Window window, IntPtr revitMainWindowHandle)
        {
            if (window == null)
            {
                return;
            }

            var ownerHandle = revitMainWindowHandle;
            if (ownerHandle == IntPtr.Zero)
            {
                ownerHandle = Process.GetCurrentProcess().MainWindowHandle;
            }

            if (ownerHandle == IntPtr.Zero)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ShowInTaskbar = true;
                return;
            }

            var helper = new WindowInteropHelper(window);
            helper.Owner = ownerHandle;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = true;
        }
    }
}
