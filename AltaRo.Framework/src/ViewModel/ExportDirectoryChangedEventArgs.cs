/*
 * Event data carrying the new default export directory raised by ConfigurationViewModel.
 */
using System;

namespace AltaRo.Framework.ViewModel
{
    public class ExportDirectoryChangedEventArgs : EventArgs
    {
        public ExportDirectoryChangedEventArgs(string dir)
        {
            Directory = dir;
        }

        public string Directory { get; private set; }

    }
}
