using System.Collections.Generic;
using System.Windows.Input;
using AltaRo.Common;
using DevExpress.Mvvm;
using RALMEFEN.WPF.Common;
using Xunit;

namespace AltaRo.Common.Tests
{
    public class ViewModelTests
    {
        private class Dialogs : DialogHelperObservableObject
        {
            private string _name;
            public string Name { get => _name; set => SetProperty(ref _name, value); }
            public ICommand SaveCommand => new RelayCommand(p => Saved = p, p => !string.IsNullOrEmpty(Name));
            public object Saved { get; private set; }
        }

        private class MessageBox : IMessageBoxService
        {
            public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult) => defaultResult;
        }

        [Fact]
        public void ChangesAreAnnouncedOnceAndCommandsFollowThem()
        {
            var vm = new Dialogs();
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.Name = "Peel";
            vm.Name = "Peel";
            Assert.Equal(new[] { nameof(Dialogs.Name) }, raised);
            Assert.True(vm.SaveCommand.CanExecute(null));
            vm.SaveCommand.Execute(3);
            Assert.Equal(3, vm.Saved);
        }
    }
}
