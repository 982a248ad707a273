/*
 * Holds the application's ready flag and three lifecycle events, and lets the host raise each
 * event through a matching Raise method that passes the sender and arguments on unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using HardwareInfo.Api.Interface;

namespace HardwareInfo.Business.Implement
{
    public class AppLife : IAppLife
    {
        /// <summary>
        /// Callers set this flag themselves; nothing in this class ties it to RaiseReady.
        /// </summary>
        public bool IsReady { get; set; }

        public event EventHandler Ready;

        public event ExitEventHandler Exit;

        public event EventHandler<CancelEventArgs> Closing;

        public void RaiseExit(object sender, ExitEventArgs args)
        {
            // With no subscribers, the null-conditional call does nothing.
            Exit?.Invoke(sender, args);
        }

        public void RaiseReady(object sender, EventArgs args)
        {
            Ready?.Invoke(sender, args);
        }

        public void RaiseClosing(object sender, CancelEventArgs args)
        {
            Closing?.Invoke(sender, args);
        }
    }
}
