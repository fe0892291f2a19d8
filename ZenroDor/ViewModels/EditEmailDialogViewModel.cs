/*
 * Runs a two-step email change dialog: the user enters a name and an email and requests a code,
 * then enters the six-character code to confirm it. SendVerificationCode keeps the hash that
 * RemoteService returns, and Continue sends that hash back along with the code, name and email. On
 * success, Continue passes the returned token to UpdateJwt, sets ChangesApplied and closes the
 * dialog. Validation attributes on the fields decide whether each command can run, through its
 * CanExecute method.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenroDor.Commons.Helpers;
using ZenroDor.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ZenroDor.ViewModels
{
    partial class EditEmailDialogViewModel : BaseDialogViewModel
    {
        private RemoteService _remoteService;
        /// <summary>
        /// Null until a send succeeds; after that it holds the Result of the most recent successful
        /// send.
        /// </summary>
        private string? _sendVerificationCodeHash;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
        [NotifyCanExecuteChangedFor(nameof(SendVerificationCodeCommand))]
        [Required]
        [Length(1, 300)]
        private string name;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [NotifyCanExecuteChangedFor(nameof(SendVerificationCodeCommand))]
        [Required]
        [Length(8, 300)]
        [EmailAddress]
        private string email;

        /// <summary>
        /// Without NotifyDataErrorInfo, this field's errors are not added to HasErrors, so they
        /// only block CanContinue.
        /// </summary>
        [ObservableProperty]
        [Required]
        [Length(6, 6)]
        [NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
        private string? verificationCode;

        [ObservableProperty]
        private bool isVerificationCodeVisible;

        [ObservableProperty]
        private bool isEmailEditable = true;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasErrorMessage))]
        private string? errorMessage;

        public EditEmailDialogViewModel(RemoteService remoteService) {
            _remoteService = remoteService;
        }

        public bool ChangesApplied { get; set; }

        public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Enabled when every rule passes except those on VerificationCode; e.g. with a valid name
        /// and email and an empty code, the only failure is Required on VerificationCode, so
        /// sending is allowed.
        /// </summary>
        private bool CanSendVerificationCode() {
            // HasErrors covers Name and Email, which are validated each time they change.
            if (HasErrors)
                return false;

            var validationContext = new ValidationContext(this);
            var validationResults = new List<ValidationResult>();
            if (Validator.TryValidateObject(this, validationContext, validationResults, validateAllProperties: true))
                return true;

            return !validationResults
                .Any(x => !x.MemberNames.Contains(nameof(VerificationCode)));
        }

        [RelayCommand(CanExecute = nameof(CanSendVerificationCode))]
        private async Task SendVerificationCode() {
            ErrorMessage = null;

            try {
                var sendVerificationCodeResponse = await _remoteService.SendVerificationCode(Name, Email);

                if (sendVerificationCodeResponse?.Success != true) {
                    ErrorMessage = $"Error: {sendVerificationCodeResponse?.Error}";
                    return;
                }

                IsVerificationCodeVisible = true;
                IsEmailEditable = false;

                // Continue passes this hash back to VerifyEmailCode.
                _sendVerificationCodeHash = sendVerificationCodeResponse?.Result;

                // Keeps the email locked for one minute; the command also stays busy during this
                // time, so it cannot be started again until the delay ends.
                await Task.Delay(TimeSpan.FromMinutes(1));

                IsEmailEditable = true;
            }
            catch (Exception ex) {
                Log.Logger.Error(ex, "SendVerificationCode error");
                ErrorMessage = "Unexpected error";
            }
        }

        /// <summary>
        /// Checks every property, including VerificationCode, so continuing needs a valid name and
        /// email and a code of exactly six characters.
        /// </summary>
        public bool CanContinue() {
            var validationContext = new ValidationContext(this);
            return Validator.TryValidateObject(this, validationContext, [], validateAllProperties: true);
        }

        [RelayCommand(CanExecute = nameof(CanContinue))]
        private async Task Continue() {
            ErrorMessage = null;

            try {
                var verifyEmailResponse = await _remoteService.VerifyEmailCode(VerificationCode, Email, Name, _sendVerificationCodeHash);

                if (verifyEmailResponse?.Success != true) {
                    ErrorMessage = "Verification code is invalid or expired. Please try again.";
                    // Keeps the command busy for one second after a failed check, so it cannot be
                    // rerun at once.
                    await Task.Delay(1000);
                    return;
                }

                _remoteService.UpdateJwt(verifyEmailResponse.Result);

                ChangesApplied = true;

                CloseDialog();
            }
            catch (Exception ex) {
                Log.Logger.Error(ex, "SendVerificationCode error");
                ErrorMessage = "Unexpected error";
            }
        }
    }
}
