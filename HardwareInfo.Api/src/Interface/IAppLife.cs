/*
 * Declares the application lifecycle contract: a ready flag, Ready, Closing and Exit events, and a
 * Raise method for each. The Raise methods let code outside the implementing class fire these
 * events, because C# events can only be invoked by the type that declares them.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace HardwareInfo.Api.Interface
{
    public interface IAppLife
    {
        #region function for any one -> {Implement in HardwareInfo}

        bool IsReady { get; set; }

        #endregion function for any one -> {Implement in HardwareInfo}

        #region Event Hanble

        event EventHandler Ready;

        event ExitEventHandler Exit;

        /// <summary>
        /// Handlers can set Cancel on the CancelEventArgs to ask that closing stop.
        /// </summary>
        event EventHandler<CancelEventArgs> Closing;

        #endregion Event Hanble

        #region function for any one -> {Implement in HardwareInfo}

        void RaiseReady(object sender, EventArgs args);

        void RaiseClosing(object sender, CancelEventArgs args);

        void RaiseExit(object sender, ExitEventArgs args);

        #endregion function for any one -> {Implement in HardwareInfo}
    }
}
