/*
 * Collects recipient email addresses for an existing sent transfer and submits them in one
 * background request. Addresses come either from an autocomplete pick or from typed text, and they
 * go into the Recipients collection without case-insensitive, trimmed duplicates. Sending
 * snapshots that collection and calls the API off the UI thread. On a response, the UI thread
 * copies the new recipients into the parent transfer view model and the shared profile list, then
 * raises RequestClose. The _started flag disables Send while a request is outstanding; it is
 * cleared when the list is empty or no response comes back.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.WinClientWPF.Models;

#endregion

namespace Telrino.TBF.WinClientWPF.ViewModels
{
    public class AddRecipientViewModel : ViewModelBase
    {
        /// <summary>
        /// The parent transfer supplies the Id for the API call and receives the added recipients
        /// once the server responds.
        /// </summary>
        private readonly SentTransferDetailViewModel _transferDetailViewModel;

        public AddRecipientViewModel(SentTransferDetailViewModel transferDetailViewModel)
        {
            if (transferDetailViewModel == null)
            {
                throw new NullReferenceException("transferDetailViewModel");
            }

            // Send starts out enabled, because canSendToRecipients returns the inverse of this
            // flag.
            _started = false;
            _transferDetailViewModel = transferDetailViewModel;

            Recipients = new System.Collections.ObjectModel.ObservableCollection<RecipientRequest>();

            Filter = (string search, object item) =>
                {                   
                    var searchItem = item as RecipientResponse;
                    
                    return (searchItem != null && searchItem.Email.StartsWith(search, StringComparison.OrdinalIgnoreCase));                    
                };
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<RecipientRequest> Recipients
        { get; set; }

        public RecipientRequest SelectedRecipient
        {
            get { return _selectedRecipient; }
            set
            {
                _selectedRecipient = value;
                OnPropertyChanged("SelectedRecipient");
            }
        }

        public RecipientResponse AutoCompleteRecipient
        {
            get { return _autoCompleteRecipient; }
            set
            {
                _autoCompleteRecipient = value;
                OnPropertyChanged("AutoCompleteRecipient");
            }
        }

        /// <summary>
        /// This is the profile's shared list itself, so recipients appended to it after a
        /// successful send appear in later suggestions.
        /// </summary>
        public List<RecipientResponse> RecipientList
        {
            get { return Profile.Instance.Recipients; }
        }

        public AutoCompleteFilterPredicate<object> Filter
        { get; set; }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        #region Commands

        #region AddRecipient

        /// <summary>
        ///    Gets the AddRecipient specific command.
        /// </summary>
        public ICommand AddRecipientCommand
        {
            get
            {
                if (_addRecipientCommand == null)
                {
                    _addRecipientCommand = new RelayCommand(() => addRecipient(),
                                                            () => canAddRecipient());
                }
                return _addRecipientCommand;
            }
        }

        #endregion // AddRecipientCommand

        #region RemoveRecipient

        /// <summary>
        ///    Gets the RemoveRecipient specific command.
        /// </summary>
        public ICommand RemoveRecipientCommand
        {
            get
            {
                if (_removeRecipientCommand == null)
                {
                    _removeRecipientCommand = new RelayCommand(() => removeRecipient(),
                                                               () => canRemoveRecipient());
                }
                return _removeRecipientCommand;
            }
        }

        #endregion // RemoveRecipientCommand

        #region SendRecipient

        /// <summary>
        ///    Gets the SendRecipient specific command.
        /// </summary>
        public ICommand SendRecipientCommand
        {
            get
            {
                if (_sendRecipientCommand == null)
                {
                    _sendRecipientCommand = new RelayCommand(() => sendToRecipients(),
                                                             () => canSendToRecipients());
                }
                return _sendRecipientCommand;
            }
        }

        #endregion // SendRecipientCommand

        #region CancelRecipient

        /// <summary>
        ///    Gets the CancelRecipient specific command.
        /// </summary>
        public ICommand CancelRecipientCommand
        {
            get
            {
                if (_cancelRecipientCommand == null)
                {
                    _cancelRecipientCommand = new RelayCommand(() => cancelSendRecipients(),
                                                               () => canCancelRecipients());
                }
                return _cancelRecipientCommand;
            }
        }

        #endregion // CancelRecipientCommand

        #endregion // Commands

        #region Command Methods

        private void addRecipient()
        {
            if (_autoCompleteRecipient != null)
            {
                List<RecipientRequest> recipients = new List<RecipientRequest>(Recipients);
                if (!recipients.Exists(recipient => recipient.Email.Trim().Equals(_autoCompleteRecipient.Email.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    Recipients.Add(new RecipientRequest {Email = _autoCompleteRecipient.Email.Trim()});
                }
                // Reset the autocomplete selection
                AutoCompleteRecipient = null;
                // Reset the email address box
                Email = string.Empty;
            }
            else if (_email != null && _email != string.Empty && _email.Contains("@"))
            {
                // A copy is taken so that Exists can be used; ObservableCollection has no Exists
                // method.
                List<RecipientRequest> recipients = new List<RecipientRequest>(Recipients);
                if (!recipients.Exists(recipient => recipient.Email.Trim().Equals(_email.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    Recipients.Add(new RecipientRequest {Email = _email.Trim()});
                }
                // Reset the email address box
                Email = string.Empty;
            }
        }

        private bool canAddRecipient()
        {
            return true;
        }

        private void removeRecipient()
        {
            for (int i = Recipients.Count - 1; i >= 0; i--)
            {
                Recipients.Remove(_selectedRecipient);
            }

            // Only the backing field is cleared, so no change notification is raised, and the
            // view's selection can still show the removed item.
            _selectedRecipient = null;
        }

        private bool canRemoveRecipient()
        {
            return _selectedRecipient != null;
        }

        private void sendToRecipients()
        {
            // The flag is set first so that Send is disabled at once; it stays set after success,
            // because the dialog closes.
            _started = true;
            if (Recipients.Count == 0)
            {
                System.Windows.MessageBox.Show("Please specify at least one recipient", "Add Recipients");
                _started = false;
                return;
            }
            // The list is copied so the request keeps the addresses as they stood when Send was
            // pressed, even if the UI collection changes while the background call runs.
            CreateRecipientRequest createRecipientRequest = new CreateRecipientRequest
                {
                    Message = _message, Recipients = new List<RecipientRequest>(Recipients)
                };

            // Shared between the background delegate, which assigns it, and the completion
            // callback, which reads it to decide whether the request failed.
            TransferDetailResponse transferResponse = null;
            AddRecipientsDelegate addRecipients = () =>
                {
                    // This runs on a thread-pool thread through the delegate's BeginInvoke below,
                    // so the blocking API call does not freeze the UI.
                    var apiWrapper = ApiClientFactory.GetApiWrapper();
                    transferResponse =
                        apiWrapper.AddRecipients(_transferDetailViewModel.Id, createRecipientRequest).Response;
                    // With a null response nothing is added locally and the dialog stays open; the
                    // callback below then enables Send again.
                    if (transferResponse != null)
                    {
                        // The bound collections and the shared profile list are changed only on
                        // the UI thread, so this work is queued to the dispatcher rather than run
                        // on the pool thread.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
                            {
                                foreach (RecipientRequest recipient in createRecipientRequest.Recipients)
                                {
                                    _transferDetailViewModel.Recipients.Add(new ServerTransferRecipient
                                        {
                                            Email = recipient.Email,
                                            Message = createRecipientRequest.Message,
                                            Status = TransferRecipientStatus.Active
                                        });

                                    // Add recipient to one-time-recipient list for this session
                                    if (!Profile.Instance.Recipients.Exists(r => r.Email.Trim().Equals(recipient.Email.Trim(), StringComparison.OrdinalIgnoreCase)))
                                    {
                                        // Trimmed, and only added when no case-insensitive match
                                        // exists, so the suggestion list never gains a second
                                        // entry for the same address.
                                        Profile.Instance.Recipients.Add(new RecipientResponse{ Email = recipient.Email.Trim()});
                                    }
                                }

                                if (RequestClose != null)
                                {
                                    RequestClose();
                                }
                            }));
                    }
                };
            // The callback runs after the delegate finishes. It runs on a pool thread, not the UI
            // thread.
            addRecipients.BeginInvoke(result =>
                {
                    // EndInvoke rethrows an exception from the request, which counts as no response.
                    try
                    {
                        addRecipients.EndInvoke(result);
                    }
                    catch (Exception)
                    {
                        transferResponse = null;
                    }
                    // A null response covers both a failed call and a thrown exception. In either
                    // case Send is enabled again so the user can retry, and the entered recipients
                    // are kept.
                    if (transferResponse == null)
                    {
                        _started = false;
                        System.Windows.MessageBox.Show("The recipients could not be added. Please try again.", "Add Recipients");
                    }
                }, null);
        }

        private bool canSendToRecipients()
        {
            // Send is disabled from the moment it is pressed until the request fails or the list
            // turns out to be empty.
            return !_started;
        }

        private void cancelSendRecipients()
        {
            // Closing is left to whoever subscribed to RequestClose; with no subscriber, Cancel
            // does nothing.
            if (RequestClose != null)
            {
                RequestClose();
            }
        }

        private bool canCancelRecipients()
        {
            return true;
        }

        #endregion // Command Methods

        #region Member variables

        /// <summary>
        /// Declared so that BeginInvoke and EndInvoke can run the request lambda asynchronously.
        /// </summary>
        private delegate void AddRecipientsDelegate();

        private bool _started;
        private string _email;
        private RecipientRequest _selectedRecipient;
        private RecipientResponse _autoCompleteRecipient;
        private string _message;
        private ICommand _addRecipientCommand;
        private ICommand _removeRecipientCommand;
        private ICommand _sendRecipientCommand;
        private ICommand _cancelRecipientCommand;

        /// <summary>
        /// Raised on the UI thread after a successful send, and raised by Cancel on whichever
        /// thread runs the command.
        /// </summary>
        public event Action RequestClose;

        #endregion // Member variables
    }
}
