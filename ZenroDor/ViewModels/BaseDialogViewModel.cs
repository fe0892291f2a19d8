/*
 * Base for dialog view models: CloseDialog clears the Dialog of the MainViewModel taken from the
 * default Ioc container and then raises OnClosing, and OnLoad is an empty async hook that
 * subclasses can override.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using Validator = System.ComponentModel.DataAnnotations.Validator;

namespace ZenroDor.ViewModels
{
    class BaseDialogViewModel : ObservableValidator
    {
        /// <summary>
        /// Starts with an empty delegate, so CloseDialog can raise it without a null check even
        /// when no handler is attached.
        /// </summary>
        public event EventHandler OnClosing = delegate { };

        public virtual void CloseDialog() {
            var mainViewModel = Ioc.Default.GetService<MainViewModel>();
            mainViewModel.Dialog = null;

            OnClosing(this, new EventArgs());
        }

        public virtual async Task OnLoad(){
            await Task.CompletedTask;
        }
    }
}
