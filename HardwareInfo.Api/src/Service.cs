using Cvte;
using Cvte.Composition;
using Cvte.Windows.Notifications;
using HardwareInfo.Api.Interface;

namespace HardwareInfo.Api
{
    /// <summary>
    ///     Provide a static access point for this library.
    /// This is an implementaion of service locater pattern.
    /// </summary>
    public static class Service
    {
        /// <summary>
        ///     Get information of application.
        /// </summary>
        public static IAppInfo Info => Container.Current.Get<IAppInfo>();

        /// <summary>
        ///     Gets the path representation of this library.
        /// </summary>
        /// <value>
        ///     The path.
        /// </value>
        public static IAppPath Path => Container.Current.Get<IAppPath>();

        /// <summary>
        ///     Gets the representing of configuration.
        /// </summary>
        /// <value>
        ///     The configuration.
        /// </value>
        public static IConfig Config => Container.Current.Get<IConfig>();

        /// <summary>
        ///     Gets the representing of application life code.
        /// </summary>
        /// <value>
        ///     The application life.
        /// </value>
        public static IAppLife AppLife => Container.Current.Get<IAppLife>();

        /// <summary>
        ///     Gets the representation of dialog.
        /// </summary>
        /// <value>
        ///     The dialog.
        /// </value>
        public static IDialogProvider Dialog => Container.Current.Get<IDialogProvider>();

        /// <summary>
        /// Each access resolves from the current container again, so callers see whatever
        /// implementation is registered at that moment rather than a cached one.
        /// </summary>
        public static IStartArgsParser StartArgs => Container.Current.Get<IStartArgsParser>();

        /// <summary>
        /// Resolved on every read; the recognizer instance is only stable if the container
        /// registers it as a single shared object.
        /// </summary>
        public static IVoiceRecognizer VoiceRecognizer => Container.Current.Get<IVoiceRecognizer>();

        #region SP05 Moudle

        /// <summary>
        /// Pairing state lives on the resolved monitor, so code that sets IsPairing and code that
        /// reads it must resolve the same registered instance.
        /// </summary>
        public static ISp05Monitor Sp05Monitor => Container.Current.Get<ISp05Monitor>();

        #endregion SP05 Moudle

        #region UI Provider

        /// <summary>
        /// Window methods on this provider are reached through the container; nothing here marshals
        /// calls to the UI thread.
        /// </summary>
        public static IUIProvider UIProvider => Container.Current.Get<IUIProvider>();

        #endregion UI Provider
    }
}
