/*
 * Shows a voice transcript with one text box per speaker and lets the user edit, copy, clear and
 * export it. Recognizer events carry text (Item1), a state (Item2) and a speaker name (Item3).
 * Item3 picks an entry through _spNameList, and the text is held in _tempText until it is
 * committed into _recordedText. State 1 commits the pending text at the caret, and any other state
 * only previews it. A show-all mode lays ShowAllTextBox over the list to edit one entry; copy,
 * clear and export use that box while it is open. Recognition results and a lost voice server
 * close it first, writing its text back. User actions are reported through Info.ReportEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cvte.Windows.Localization;
using Cvte.Windows.Threading;
using static HardwareInfo.Api.Service;
using HardwareInfo.UI.Module;
using SOLLEVO.InfoCollection;
using Info = SOLLEVO.InfoCollection.Info;
using Microsoft.Win32;

namespace HardwareInfo.UI.Sp06UI
{
    /// <summary>
    /// RecognizeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RecognizeWindow : Window
    {
        /// <summary>
        /// Maps each speaker name to its index in _listTextContent, assigned 0, 1, 2… in order of
        /// first appearance. The first speaker takes item 0 created in Window_Loaded, and later
        /// speakers get the item AddRecognizeTextBox appends, so the indices stay aligned.
        /// </summary>
        private readonly Dictionary<string, int> _spNameList;
        /// <summary>
        /// Bound as ItemsSource in Window_Loaded; each item drives one text box through its change
        /// notifications.
        /// </summary>
        private readonly ObservableCollection<ListItemText> _listTextContent;
        /// <summary>
        /// Per-speaker text of the phrase still being recognized; RecognizedText empties it once
        /// the phrase is committed.
        /// </summary>
        private readonly Dictionary<string, string> _tempText;
        /// <summary>
        /// Per-speaker committed transcript. It is also overwritten by user typing
        /// (RecognizeTextBox_KeyUp) and by leaving show-all mode (HidAllContent).
        /// </summary>
        private readonly Dictionary<string, StringBuilder> _recordedText;
        private readonly DispatcherTask _reportLongSpeakTask;
        private string _selectedText;
        /// <summary>
        /// Text typed into the first box before any speaker exists; it seeds the first speaker's
        /// recorded text.
        /// </summary>
        private string _editFirstText;
        private bool _isShowAll;
        /// <summary>
        /// List index of the entry ShowAllTextBox is editing while _isShowAll is true.
        /// </summary>
        private int _showItemIndex;
        /// <summary>
        /// True until the first speaker is registered, so that speaker reuses item 0 instead of
        /// adding a box.
        /// </summary>
        private bool _isFirstTextBox = true;

        public string SelectedText
        {
            get { return _selectedText; }
            // CONTENT_SELECTED is reported only when the value changes to a non-empty string;
            // selecting the same text twice reports once.
            set
            {
                var oldText = _selectedText;
                _selectedText = value;
                if (oldText != _selectedText && !string.IsNullOrEmpty(_selectedText))
                    Info.ReportEvent(FirdayEventId.CONTENT_SELECTED);
            }
        }

        public RecognizeWindow()
        {
            InitializeComponent();

            _spNameList = new Dictionary<string, int>();
            _listTextContent = new ObservableCollection<ListItemText>();
            _tempText = new Dictionary<string, string>();
            _recordedText = new Dictionary<string, StringBuilder>();
            // Started on speak-button press and stopped on release and after OnLongSpeak runs, so
            // OnLongSpeak fires only while the button stays held.
            _reportLongSpeakTask = new DispatcherTask(2000, OnLongSpeak);

            SpeakerButton.IsChecked = true;

            VoiceRecognizer.IsEnable = true;
            VoiceRecognizer.OnRecognized += VoiceRecognizer_OnRecognized;
            VoiceRecognizer.OnVoiceServerLost += VoiceRecognizer_OnVoiceServerLost;
            VoiceRecognizer.OnSpeakButtonPressed += VoiceRecognizer_OnSpeakButtonPressed;
            VoiceRecognizer.OnSpeakButtonReleased += VoiceRecognizer_OnSpeakButtonReleased;

            // Detaches every recognizer handler that the constructor attached, so a closed window
            // stops receiving results.
            Closing += (s, e) =>
            {
                VoiceRecognizer.IsEnable = false;
                VoiceRecognizer.OnRecognized -= VoiceRecognizer_OnRecognized;
                VoiceRecognizer.OnVoiceServerLost -= VoiceRecognizer_OnVoiceServerLost;
                VoiceRecognizer.OnSpeakButtonPressed -= VoiceRecognizer_OnSpeakButtonPressed;
                VoiceRecognizer.OnSpeakButtonReleased -= VoiceRecognizer_OnSpeakButtonReleased;
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MultiTextBoxList.ItemsSource = _listTextContent;
            // The initial entry is editable and has no button; the first recognized speaker takes
            // it over.
            var firstItem = new ListItemText
            {
                TextContent = "",
                IsReadOnly = false,
                ItemHeight = 310,
                MaxHeight = 270,
                BtnVisibility = Visibility.Collapsed
            };
            _listTextContent.Add(firstItem);
        }

        private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Info.ReportEvent(FirdayEventId.ONCLICK_CLOSE);
            Close();
        }

        private void CopyButton_OnClick(object sender, RoutedEventArgs e)
        {
            Info.ReportEvent(FirdayEventId.ONCLICK_COPY);

            // In show-all mode only the overlay text is copied; otherwise every entry, each
            // followed by CRLF.
            var text = _isShowAll ? ShowAllTextBox.Text : GetRecognizeText();
            if (string.IsNullOrEmpty(text))
                return;

            Clipboard.SetDataObject(text);
            SetCopyButtonText(Lang.Get("Lang.CopySuccess"));
            // Puts the normal label back after the "copy success" label has been shown.
            DispatcherTask.Start(1000, () => SetCopyButtonText(Lang.Get("Lang.Copy")));
        }

        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            Info.ReportEvent(FirdayEventId.ONCLICK_CLEAR);

            if (_isShowAll)
            {
                ShowAllTextBox.Text = "";
                return;
            }

            // An empty key writes empty text into every entry. The recorded buffers are then
            // cleared as well, so the next committed phrase does not bring the old text back.
            SetRecognizeText(string.Empty, string.Empty, 0);
            foreach (var spName in _recordedText.Keys)
                _recordedText[spName].Clear();
        }

        private void ExportButton_OnClick(object sender, RoutedEventArgs e)
        {
            Info.ReportEvent(FirdayEventId.ONCLICK_Export);

            // Export takes the overlay text in show-all mode, otherwise every entry followed by
            // CRLF.
            var content = string.Empty;
            if (_isShowAll)
            {
                content = ShowAllTextBox.Text;
            }
            else
            {
                foreach (var item in _listTextContent)
                    content = content + item.TextContent + "\r\n";
            }

            if (string.IsNullOrEmpty(content))
                return;

            var dialog = new SaveFileDialog
            {
                Filter = "TXT File (*.txt)|*.txt",
                DefaultExt = "txt",
                AddExtension = true,
                RestoreDirectory = true,
                FileName = "Audionote_" + DateTime.Now.ToString("yyyyMMdd_HHmmss")
            };

            if (dialog.ShowDialog() == true)
            {
                var fileName = dialog.FileName;
                if (File.Exists(fileName))
                    File.Delete(fileName);
                File.WriteAllText(fileName, content);

                // After a successful save, a modal window shows the saved path, then this window
                // closes.
                new SaveOverWindow { Owner = this, FilePathTextBox = { Text = fileName } }.ShowDialog();
                Close();
            }
        }

        #region 语音识别回调

        /// <summary>
        /// Handles one recognition result: it registers a new speaker, closes show-all mode, and
        /// then previews or commits the text at the caret of that speaker's box. Changes to
        /// controls go through the application dispatcher.
        /// </summary>
        private void VoiceRecognizer_OnRecognized(object sender, Tuple<string, int, string> e)
        {
            var spName = e.Item3;
            // First result for this speaker. Example: speaker A gets index 0 and item 0, seeded
            // with _editFirstText. Speaker B then gets index 1, an empty buffer and a new box.
            if (!_recordedText.ContainsKey(spName))
            {
                Application.Current.Dispatcher.Invoke(() => BtnPanel.Visibility = Visibility.Visible);

                _tempText.Add(spName, string.Empty);
                _spNameList.Add(spName, _tempText.Count - 1);
                if (!_isFirstTextBox)
                {
                    _recordedText.Add(spName, new StringBuilder());
                    Application.Current.Dispatcher.Invoke(() => AddRecognizeTextBox(spName));
                }
                else
                {
                    _recordedText.Add(spName, new StringBuilder(_editFirstText));
                }

                _isFirstTextBox = false;
            }

            // The result ends show-all mode first, so the overlay's edits are written back into
            // _recordedText before new text is inserted there.
            if (_isShowAll)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    HidAllContent(_showItemIndex);
                    var firstContainer = MultiTextBoxList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    var showAllButton = (Button)firstContainer?.Template.FindName("ShowAll", firstContainer);
                    if (showAllButton != null)
                        showAllButton.Content = Lang.Get("Lang.ShowAll");
                    _isShowAll = !_isShowAll;
                });
            }

            var recognizeState = e.Item2;
            _tempText[spName] = e.Item1;
            // The entry stays read-only while a phrase is pending, and RecognizedText unlocks it
            // on commit. The mouse-down handler then keeps the caret from moving mid-phrase.
            _listTextContent[_spNameList[spName]].IsReadOnly = true;

            var container = MultiTextBoxList.ItemContainerGenerator.ContainerFromIndex(_spNameList[spName]) as ListBoxItem;
            var textBox = (TextBox)container?.Template.FindName("RecognizeTextBox", container);
            if (textBox != null)
            {
                // New text is inserted at the caret, not appended. The user can place the caret in
                // the middle of the transcript to dictate there.
                // The caret may stand past the recorded text, in a preview or after a paste that
                // was not mirrored into it, so it is kept within the recorded text.
                var selectionStart = Math.Min(textBox.SelectionStart, _recordedText[spName].Length);
                // Example: recorded "abc", caret 1, pending "XY". A preview shows "aXYbc". A
                // commit stores "aXY。bc" and moves the caret to 1+2+1=4, just after the full stop.
                var recogText = recognizeState == 1
                    ? RecognizedText(spName, ref selectionStart)
                    : RecognizingText(selectionStart, spName);
                // The text and caret update is queued on the dispatcher rather than run inline.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetRecognizeText(spName, recogText, selectionStart);
                }));
            }
        }

        /// <summary>
        /// Builds a copy, so the recorded text is left unchanged by a preview.
        /// </summary>
        private string RecognizingText(int selectionStart, string spName)
        {
            var builder = new StringBuilder(_recordedText[spName].ToString());
            builder.Insert(selectionStart, _tempText[spName]);
            return builder.ToString();
        }

        /// <summary>
        /// Commits the pending phrase plus "。" into the recorded text at the caret. The caret is
        /// passed by ref so the caller places it after the inserted text.
        /// </summary>
        private string RecognizedText(string spName, ref int selectionStart)
        {
            _recordedText[spName].Insert(selectionStart, _tempText[spName] + "。");
            selectionStart = selectionStart + _tempText[spName].Length + 1;
            _tempText[spName] = string.Empty;
            var text = _recordedText[spName].ToString();
            _listTextContent[_spNameList[spName]].IsReadOnly = false;
            return text;
        }

        /// <summary>
        /// Splits a total height of 426 evenly across the entries. The new item uses Count+1
        /// because it is not added yet, then the loop resizes every item. Example: going from one
        /// entry to two gives each a height of 213 and a MaxHeight of 129. The loop also shows the
        /// button on the first item.
        /// </summary>
        private void AddRecognizeTextBox(string spName)
        {
            var newItem = new ListItemText
            {
                TextContent = _recordedText[spName].ToString(),
                IsReadOnly = true,
                ItemHeight = 426d / (_listTextContent.Count + 1),
                MaxHeight = 426d / (_listTextContent.Count + 1) - 84,
                BtnVisibility = Visibility.Visible,
                ItemBorderThickness = new Thickness(0, 1, 0, 0)
            };
            _listTextContent.Add(newItem);

            foreach (var item in _listTextContent)
            {
                item.ItemHeight = 426d / _listTextContent.Count;
                item.MaxHeight = 426d / _listTextContent.Count - 84;
                item.BtnVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// When the voice server is lost, show-all mode is closed and every speaker's pending text
        /// is committed as if it were final.
        /// </summary>
        private void VoiceRecognizer_OnVoiceServerLost(object sender, EventArgs e)
        {
            if (_isShowAll)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    HidAllContent(_showItemIndex);
                    var firstContainer = MultiTextBoxList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    var showAllButton = (Button)firstContainer?.Template.FindName("ShowAll", firstContainer);
                    if (showAllButton != null)
                        showAllButton.Content = Lang.Get("Lang.ShowAll");
                    _isShowAll = !_isShowAll;
                });
            }

            // The keys are copied first because RecognizedText assigns into _tempText, which would
            // break an enumeration of its live key collection.
            var spNames = new string[_tempText.Count];
            _tempText.Keys.CopyTo(spNames, 0);
            foreach (var spName in spNames)
            {
                if (string.IsNullOrEmpty(_tempText[spName]))
                    continue;

                var container = MultiTextBoxList.ItemContainerGenerator.ContainerFromIndex(_spNameList[spName]) as ListBoxItem;
                var textBox = (TextBox)container?.Template.FindName("RecognizeTextBox", container);
                if (textBox == null)
                    continue;

                var selectionStart = Math.Min(textBox.SelectionStart, _recordedText[spName].Length);
                var recogText = RecognizedText(spName, ref selectionStart);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetRecognizeText(spName, recogText, selectionStart);
                }));
            }
        }

        private void VoiceRecognizer_OnSpeakButtonPressed(object sender, EventArgs e)
        {
            // A press does not restart a task that is already running, so a held button is timed
            // from its first press.
            if (!_reportLongSpeakTask.HasStarted)
                _reportLongSpeakTask.Restart();
            SpeakerButton.IsChecked = true;
        }

        private void VoiceRecognizer_OnSpeakButtonReleased(object sender, EventArgs e)
        {
            _reportLongSpeakTask.Stop();
            SpeakerButton.IsChecked = false;
        }

        #endregion

        private void RecognizeTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
                SelectedText = textBox.SelectedText;
        }

        private void RecognizeTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
                e.Handled = textBox.IsReadOnly;
        }

        private string GetRecognizeText()
        {
            var text = string.Empty;
            foreach (var item in _listTextContent)
                text = text + item.TextContent + "\r\n";
            return text;
        }

        private void SetRecognizeText(string key, string text, int selectionStart)
        {
            // An empty key resets every entry to the given text. Otherwise only the speaker's
            // entry is updated and its caret placed, and an unknown key does nothing.
            if (key == string.Empty)
            {
                foreach (var item in _listTextContent)
                    item.TextContent = text;
                return;
            }

            int index;
            if (_spNameList.TryGetValue(key, out index))
            {
                _listTextContent[index].TextContent = text;
                var container = MultiTextBoxList.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                var textBox = (TextBox)container?.Template.FindName("RecognizeTextBox", container);
                if (textBox != null)
                {
                    textBox.SelectionStart = selectionStart;
                    textBox.ScrollToEnd();
                }
            }
        }

        private void SetCopyButtonText(string text)
        {
            CopyButton.Content = text;
        }

        private void OnLongSpeak()
        {
            // Reports the long-speak event once per hold, then stops the task.
            Info.ReportEvent(FirdayEventId.ONCLICK_LONGSPEAK);
            _reportLongSpeakTask.Stop();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Mirrors user edits of an editable box into the recorded text of the speaker that owns
        /// the box.
        /// </summary>
        private void RecognizeTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || textBox.IsReadOnly)
                return;

            var container = FindVisualParent<ListBoxItem>(textBox);
            if (container == null)
                return;

            var index = MultiTextBoxList.ItemContainerGenerator.IndexFromContainer(container);
            // Before any speaker exists, typing in the first box is kept in _editFirstText so the
            // first speaker starts from it.
            if (index == 0 && _spNameList.Count == 0)
                _editFirstText = textBox.Text;

            foreach (var spName in _spNameList.Keys)
            {
                if (_spNameList[spName] == index)
                {
                    _recordedText[spName].Clear();
                    _recordedText[spName].Append(textBox.Text);
                }
            }
        }

        #region 展开/收起全部内容

        /// <summary>
        /// Toggles show-all mode for the entry whose button was clicked. Entering records the
        /// index, fills the overlay and labels the first entry's button "HidAll". Leaving writes
        /// the overlay back and relabels the clicked button.
        /// </summary>
        private void ShowAll_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            if (!_isShowAll)
            {
                var container = FindVisualParent<ListBoxItem>(button);
                if (container == null)
                    return;

                _showItemIndex = MultiTextBoxList.ItemContainerGenerator.IndexFromContainer(container);
                ShowAllContent(_showItemIndex);
                if (_showItemIndex == 0)
                {
                    button.Content = Lang.Get("Lang.HidAll");
                }
                else
                {
                    var firstContainer = MultiTextBoxList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    var firstButton = (Button)firstContainer?.Template.FindName("ShowAll", firstContainer);
                    if (firstButton != null)
                        firstButton.Content = Lang.Get("Lang.HidAll");
                }
            }
            else
            {
                HidAllContent(_showItemIndex);
                button.Content = Lang.Get("Lang.ShowAll");
            }

            _isShowAll = !_isShowAll;
        }

        /// <summary>
        /// Loads the overlay with the recorded text of the speaker at the index, then puts the
        /// caret at the end. If no speaker maps to the index, the overlay keeps its earlier text.
        /// </summary>
        private void ShowAllContent(int index)
        {
            foreach (var spName in _spNameList.Keys)
            {
                if (_spNameList[spName] == index)
                {
                    ShowAllTextBox.Text = _recordedText[spName].ToString();
                    break;
                }
            }

            ShowAllTextBox.Visibility = Visibility.Visible;
            ShowAllTextBox.SelectionStart = ShowAllTextBox.Text.Length;
        }

        /// <summary>
        /// Writes the overlay text back into that speaker's recorded text and into the entry's text
        /// box, carries the caret position over and scrolls to it. If no speaker maps to the index,
        /// the text stays empty and that box is emptied.
        /// </summary>
        private void HidAllContent(int index)
        {
            var text = "";
            foreach (var spName in _spNameList.Keys)
            {
                if (_spNameList[spName] == index)
                {
                    text = ShowAllTextBox.Text;
                    _recordedText[spName].Clear();
                    _recordedText[spName].Append(text);
                    break;
                }
            }

            var container = MultiTextBoxList.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            var textBox = (TextBox)container?.Template.FindName("RecognizeTextBox", container);
            if (textBox != null)
            {
                textBox.Text = text;
                textBox.SelectionStart = ShowAllTextBox.SelectionStart;
                textBox.ScrollToLine(textBox.GetLineIndexFromCharacterIndex(textBox.SelectionStart));
            }

            ShowAllTextBox.Visibility = Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Walks up the visual tree recursively until it finds an ancestor of type T. It gives null
        /// at the root or on any exception, for example when the element is not a Visual.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            try
            {
                var parent = VisualTreeHelper.GetParent(child);
                var result = parent as T;
                if (result != null)
                    return result;

                return parent != null ? FindVisualParent<T>(parent) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reports Copy, Paste and Cut by the routed command's name; any other command is
            // ignored.
            switch (((RoutedCommand)e.Command).Name)
            {
                case "Copy":
                    Info.ReportEvent(FirdayEventId.ONCLICK_MENUCOPY);
                    break;
                case "Paste":
                    Info.ReportEvent(FirdayEventId.ONCLICK_MENUPASTE);
                    break;
                case "Cut":
                    Info.ReportEvent(FirdayEventId.ONCLICK_MENUCUT);
                    break;
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Row model for one speaker entry. Every setter raises PropertyChanged, even when the new
        /// value equals the old one.
        /// </summary>
        public class ListItemText : INotifyPropertyChanged
        {
            private string _textContent;
            private bool _isReadOnly;
            private double _itemHeight;
            private double _maxHeight;
            private Visibility _btnVisibility;
            private Thickness _itemBorderThickness;

            public string TextContent
            {
                get { return _textContent; }
                set
                {
                    _textContent = value;
                    OnPropertyChanged(nameof(TextContent));
                }
            }

            public bool IsReadOnly
            {
                get { return _isReadOnly; }
                set
                {
                    _isReadOnly = value;
                    OnPropertyChanged(nameof(IsReadOnly));
                }
            }

            public double ItemHeight
            {
                get { return _itemHeight; }
                set
                {
                    _itemHeight = value;
                    OnPropertyChanged(nameof(ItemHeight));
                }
            }

            public double MaxHeight
            {
                get { return _maxHeight; }
                set
                {
                    _maxHeight = value;
                    OnPropertyChanged(nameof(MaxHeight));
                }
            }

            public Visibility BtnVisibility
            {
                get { return _btnVisibility; }
                set
                {
                    _btnVisibility = value;
                    OnPropertyChanged(nameof(BtnVisibility));
                }
            }

            public Thickness ItemBorderThickness
            {
                get { return _itemBorderThickness; }
                set
                {
                    _itemBorderThickness = value;
                    OnPropertyChanged(nameof(ItemBorderThickness));
                }
            }

            protected internal virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
