/*
 * Holds auto-run settings entered in a dialog and counts down the allowed runs. Show creates a
 * DevExpress POCO instance, shows it with a single OK command, and returns null unless OK closes
 * the dialog. CanRun loads RunCount on its first call; with RunCount 2 its first three calls
 * return true, true, false. RunInfinite makes it always true.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using AltaRo.Common;

namespace AltaRo.Framework.ViewModel
{
	public class AutoRunViewModel : ExtendedViewModelBase
	{
		public int RunCount { get; set; } = 1;
		public int DelayInSeconds { get; set; } = 3;
		public bool RunInfinite { get; set; }

        /// <summary>
        /// -1 marks the count as not yet loaded from RunCount.
        /// </summary>
        private int _counter = -1;

        protected AutoRunViewModel()
		{
		}

        public bool CanRun()
        {
            if (_counter == -1)
            {
                _counter = RunCount;
            }

            if (!RunInfinite)
            {
                return _counter-- > 0;
            }

            return true;
        }    

		public static AutoRunViewModel Show(DevExpress.Mvvm.IDialogService service)
		{
			var vm = Create();
			var okCommand = new UICommand()
			{
				Caption = "OK",
				IsDefault = true,
				Command = new DelegateCommand(() => { })
			};

			if (service.ShowDialog(new[] { okCommand }, "Auto Test Run", vm) != okCommand)
			{
				return null;
			}

			return vm;
		}

		private static AutoRunViewModel Create()
		{
			return ViewModelSource.Create(() => new AutoRunViewModel());
		}
	}
}
