/*
 * Declares the windows, dialogs, tips and overlays the app can show or hide, so that callers drive
 * the UI through one interface. The alert dialog takes an okAction callback. The shortcut menu and
 * the pen-picked-up window return a Task that callers can await. The pen-picked-up window is
 * closed with a WindowCloseWay, and the laser point window has a separate init call besides show
 * and hide.
 */
using System;
using System.Threading.Tasks;
using AppUtility;

namespace HardwareInfo.Api.Interface
{
    public interface IUIProvider
    {
        void ShowAlertDialog(string title, string content, string buttonContent, Action okAction);

        void CloseAlertDialog();

        void ShowRecognizeWindow();

        void ShowVoiceServerLostWindow();

        void ShowHint(bool isShowRepairGrid);

        void ShowConnected();

        void HideConnected();

        void ShowNewPen(ushort vid, ushort pid, string deviceId);

        void HideNewPen();

        void ShowTip(string text);

        void ShowRepair();

        Task ShowShortcutMenu(int position);

        Task ShowPenPickedUpWindow(int position);

        void ClosePenPickedUpWindow(WindowCloseWay windowCloseWay);

        void InitLaserPointWindow();

        void ShowLaserPoint();

        void HideLaserPoint();

        void ShowSp20_PairingWindow();

        void ShowSp20_InstructionWindow(bool isShowSuccessTip = false);

        void ShowSp20_LogoutWindow();

        void ShowSp20_PowerWindow();

        void ShowSp20_PairTipWindow();
    }
}
