/*
 * Registers, at application startup, a handler that shows the message of any exception left
 * unhandled on the UI dispatcher in an error box.
 */
using System;
using System.Windows;
using System.Windows.Controls.Ribbon;
using Microsoft.Win32;
using System.Windows.Threading;

namespace ATStocks
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Only the exception's message text is shown, not its type or stack trace.
            MessageBox.Show(e.Exception.Message, "ERRO", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
