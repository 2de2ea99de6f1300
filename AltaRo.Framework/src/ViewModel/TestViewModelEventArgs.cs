/*
 * Event data carrying one TestViewModel set by the constructor; TestVM has a private setter, so
 * only the class itself can replace it.
 */
using System;
using JallatixCommon;
using AltaRo.Common;
using System.Windows.Threading;
using System.Windows;
using NLog;
using System.Windows.Controls;
using AltaRo.Framework.Model;

namespace AltaRo.Framework.ViewModel
{
    public class TestViewModelEventArgs : EventArgs
    {
        public TestViewModelEventArgs(TestViewModel vm)
        {
            TestVM = vm;
        }

        public TestViewModel TestVM
        {
            get; private set;
        }
    }
}
