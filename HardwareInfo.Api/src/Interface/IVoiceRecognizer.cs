/*
 * Declares a voice recognizer that is started and stopped and has an enable flag. It raises events
 * for recognized results, for a lost voice server, and for presses and releases of the speak
 * button.
 */
using System;

namespace HardwareInfo.Api.Interface
{
    public interface IVoiceRecognizer
    {
        bool IsEnable { get; set; }

        void Start();

        void Stop();

        event EventHandler<Tuple<string, int, string>> OnRecognized;

        event EventHandler OnVoiceServerLost;

        event EventHandler OnSpeakButtonPressed;

        event EventHandler OnSpeakButtonReleased;
    }
}
