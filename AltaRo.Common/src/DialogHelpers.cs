/*
 * Event argument types that carry settings for message boxes and for file and folder dialogs.
 * DialogEventArgs first sets every field to a default. Its constructors chain, so each longer
 * overload sets one more setting on top of the shorter one. The three file and folder types hold
 * only nullable or reference properties, so an option left unset stays null and is distinct from
 * an explicit false or zero.
 */
using DevExpress.Mvvm.POCO;
using Microsoft.Win32;
using System;
using System.Windows;

namespace AltaRo.Common
{
    public class DialogEventArgs : EventArgs
    {
        /// <summary>
        /// Text fields start as empty strings rather than null, so a caller that sets neither
        /// message nor caption still reads empty strings.
        /// </summary>
        private string _messageBoxText = string.Empty;
        private string _caption = string.Empty;
        private System.Windows.MessageBoxButton _button;
        private System.Windows.MessageBoxImage _icon;
        private System.Windows.MessageBoxResult _defaultResult;
        private System.Windows.MessageBoxOptions _options;
        /// <summary>
        /// No constructor sets these two fields; only the properties change them. A message box
        /// therefore keeps an empty icon source and font size 22 unless a caller assigns them.
        /// </summary>
        private string _customIconSource;
        private double _customFontSize;

        /// <summary>
        /// Defaults are an OK button, no icon, no default result, no options, no custom icon and
        /// font size 22. Every other constructor runs this one first through the chain.
        /// </summary>
        public DialogEventArgs()
        {
            _button = MessageBoxButton.OK;
            _icon = System.Windows.MessageBoxImage.None;
            _defaultResult = System.Windows.MessageBoxResult.None;
            // new on an enum yields its zero value, which for MessageBoxOptions is None.
            _options = new System.Windows.MessageBoxOptions();
            _customIconSource = string.Empty;
            _customFontSize = 22;
        }

        public DialogEventArgs(string message) : this()
        {
            _messageBoxText = message;
        }

        public DialogEventArgs(string message, string caption)
            : this(message)
        {
            _caption = caption;
        }

        public DialogEventArgs(string message, string caption, System.Windows.MessageBoxButton button)
            : this(message, caption)
        {
            _button = button;
        }

        public DialogEventArgs(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon)
            : this(message, caption, button)
        {
            _icon = icon;
        }

        public DialogEventArgs(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxResult defaultResult)
            : this(message, caption, button, icon)
        {
            _defaultResult = defaultResult;
        }

        /// <summary>
        /// This overload reaches the parameterless constructor through five chained calls. The
        /// fields are therefore assigned in order: defaults, message, caption, button, icon,
        /// result, options.
        /// </summary>
        public DialogEventArgs(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxResult defaultResult, System.Windows.MessageBoxOptions options)
            : this(message, caption, button, icon, defaultResult)
        {
            _options = options;
        }

        /// <summary>
        /// These properties are plain pass-throughs with no validation or change notification, so
        /// any value, including null text, is accepted.
        /// </summary>
        public string MessageBoxText
        {
            get { return _messageBoxText; }
            set { _messageBoxText = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public System.Windows.MessageBoxButton Button
        {
            get { return _button; }
            set { _button = value; }
        }

        public System.Windows.MessageBoxImage Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public System.Windows.MessageBoxResult DefaultResult
        {
            get { return _defaultResult; }
            set { _defaultResult = value; }
        }

        public System.Windows.MessageBoxOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        public string CustomIconSource
        {
            get { return _customIconSource; }
            set { _customIconSource = value; }
        }

        public double CustomFontSize
        {
            get { return _customFontSize; }
            set { _customFontSize = value; }
        }

    }

    public class SaveFileDialogEventArgs : EventArgs
    {
        public bool? AddExtension { get; set; }
        public bool? CheckFileExists { get; set; }
        public bool? CheckPathExists { get; set; }
        public bool? CreatePrompt { get; set; }
        public string DefaultExt { get; set; }
        public bool? DereferenceLinks { get; set; }
        public string FileName { get; set; }
        public string Filter { get; set; }
        public int? FilterIndex { get; set; }
        public string InitialDirectory { get; set; }
        public bool? OverwritePrompt { get; set; }
        public bool? ReturnSafeFileNames { get; set; }
        public string Title { get; set; }
        public bool? ValidateNames { get; set; }
    }

    public class OpenFileDialogEventArgs : EventArgs
    {
        public bool? AddExtension { get; set; }
        public bool? CheckFileExists { get; set; }
        public bool? CheckPathExists { get; set; }
        public string DefaultExt { get; set; }
        public bool? DereferenceLinks { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        public string Filter { get; set; }
        public int? FilterIndex { get; set; }
        public string InitialDirectory { get; set; }
        public bool? Multiselect { get; set; }
        public bool? ReadOnlyChecked { get; set; }
        public bool? ReturnSafeFileNames { get; set; }
        public bool? ShowReadOnly { get; set; }
        public string Title { get; set; }
        public bool? ValidateNames { get; set; }
    }

    /// <summary>
    /// RootFolder is nullable, so an unset root is null rather than the enum's zero member,
    /// Desktop.
    /// </summary>
    public class SelectFolderDialogEventArgs : EventArgs
    {
        public Environment.SpecialFolder? RootFolder { get; set; }
        public string Description { get; set; }
        public bool? ShowNewFolderButton { get; set; }
        public string SelectedPath { get; set; }
    }
}
