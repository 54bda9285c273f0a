/*
 * Backs a feedback window that collects a message, the user's email and attached files, then mails
 * them through SMTP settings fetched from the API. Initialization must run first, because only it
 * loads the settings that SendEmail needs and that switch the send button's text. Attachments come
 * from a file dialog or the clipboard, and both paths go through TryAddAttachment, which rejects
 * duplicates and keeps the total under the size limit. SendFeedback wraps SendEmail, closes the
 * window on success and shows failures in an exception box.
 */
namespace ModPlusAPI.UserInfo
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Microsoft.Win32;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services.Internal;
    using ModPlusAPI.Web;
    using ModPlusAPI.Windows;
    using CyraVel.Dto;
    using ModPlusStyle.Controls.Dialogs;

    internal class FeedbackViewModel : ObservableObject
    {
        private const string LangItem = "LanleTroAPI";
        private readonly FeedbackWindow _parentWindow;
        /// <summary>
        /// One-based index into the dialog's three filter groups; the default 3 opens on the third
        /// group, and the user's last confirmed choice is reused by the next dialog from this view
        /// model.
        /// </summary>
        private int _filterIndex = 3;
        private EmailSettingsDto _emailSettings;
        private string _message;
        private bool _isEmailSettingsReceived;
        private bool _isEnabledSendCommand;
        private bool _isSendingProcess;
        private string _userEmail;

        public FeedbackViewModel(FeedbackWindow parentWindow)
        {
            _parentWindow = parentWindow;
            AttachmentFiles = new ObservableCollection<AttachmentFile>();
            // Any add or remove changes the summed size, so bindings to AttachmentsFullSize are
            // told to re-read it.
            AttachmentFiles.CollectionChanged += (_, _) => OnPropertyChanged(nameof(AttachmentsFullSize));
        }

        public FeedbackViewModel(FeedbackWindow parentWindow, string sourceApp)
            : this(parentWindow)
        {
            // Stored only to be written into the last line of the mail body.
            SourceApp = sourceApp;
        }

        public string SourceApp { get; }

        public string Message
        {
            get => _message;
            set
            {
                if (_message == value)
                    return;
                _message = value;
                OnPropertyChanged(nameof(Message));
                // Sending becomes possible only once the message holds a non-whitespace character;
                // clearing it disables the command again.
                IsEnabledSendCommand = !string.IsNullOrWhiteSpace(value);
            }
        }

        public bool IsEmailSettingsReceived
        {
            get => _isEmailSettingsReceived;
            set
            {
                if (_isEmailSettingsReceived == value)
                    return;
                _isEmailSettingsReceived = value;
                OnPropertyChanged(nameof(IsEmailSettingsReceived));
                // SendButtonContent is derived from this flag and has no setter of its own, so its
                // change must be raised here.
                OnPropertyChanged(nameof(SendButtonContent));
            }
        }

        public bool IsEnabledSendCommand
        {
            get => _isEnabledSendCommand;
            set
            {
                if (_isEnabledSendCommand == value)
                    return;
                _isEnabledSendCommand = value;
                OnPropertyChanged(nameof(IsEnabledSendCommand));
            }
        }

        public bool IsSendingProcess
        {
            get => _isSendingProcess;
            set
            {
                if (_isSendingProcess == value)
                    return;
                _isSendingProcess = value;
                OnPropertyChanged(nameof(IsSendingProcess));
            }
        }

        public string SendButtonContent => IsEmailSettingsReceived ? Language.GetItem(LangItem, "f12") : Language.GetItem(LangItem, "f11");

        public string UserEmail
        {
            get => _userEmail;
            set
            {
                if (_userEmail == value)
                    return;
                _userEmail = value;
                OnPropertyChanged(nameof(UserEmail));
            }
        }

        public ObservableCollection<AttachmentFile> AttachmentFiles { get; }

        /// <summary>
        /// Recomputed on every read by summing SizeMb over the current attachments; an empty list
        /// gives 0.
        /// </summary>
        public double AttachmentsFullSize => AttachmentFiles.Select(a => a.SizeMb).Sum();

        public ICommand AddAttachmentCommand => new RelayCommand(AddAttachment);

        public ICommand AttachImageFromClipboardCommand => new RelayCommand(AttachImageFromClipboard);

        public ICommand SendFeedbackCommand => new AsyncCommand(SendFeedback);

        public async Task Initialization()
        {
            try
            {
                UserEmail = Variables.UserEmail;
                using (var client = await ApiClient.CreateClientAsync())
                {
                    _emailSettings = await client.GetFeedbackEmailSettings();
                    // A null result leaves the flag unchanged and _emailSettings null, so a later
                    // send fails at SendEmail's availability check.
                    if (_emailSettings != null)
                    {
                        IsEmailSettingsReceived = true;
                    }
                }
            }
            catch
            {
                // Any failure in creating the client or fetching the settings is swallowed rather
                // than passed to the caller; the flag and SendButtonContent reflect it.
                IsEmailSettingsReceived = false;
            }
        }

        private async Task SendFeedback()
        {
            try
            {
                IsSendingProcess = true;
                await SendEmail();
                await DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem(LangItem, "f13"),
                    Language.GetItem(LangItem, "f14"));
                // The busy flag is not cleared on success because the window closes here.
                _parentWindow.Close();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                // Clearing the flag only after a failure lets the user change the input and try
                // again.
                IsSendingProcess = false;
            }
        }

        private async Task SendEmail()
        {
            // Covers both the case where Initialization got no settings and settings that report
            // themselves unavailable; the exception reaches SendFeedback's handler.
            if (_emailSettings == null || !_emailSettings.IsAvailable())
                throw new InvalidOperationException("Email settings are not available.");
            // Sender and recipient are the same configured address, so the feedback lands in that
            // mailbox under the display name Feedback.
            var from = new MailAddress(_emailSettings.Address, "Feedback");
            var to = new MailAddress(_emailSettings.Address);
            using (var m = new MailMessage(from, to))
            {
                m.Subject = "Feedback";
                // Body layout: the message, three line breaks, the user's email, then a Source app
                // line; a null UserEmail or SourceApp leaves its slot blank.
                m.Body = $"{Message}{Environment.NewLine}{Environment.NewLine}{Environment.NewLine}{UserEmail}{Environment.NewLine}Source app: {SourceApp}";
                m.IsBodyHtml = false;
                foreach (var attachmentFile in AttachmentFiles)
                {
                    // Each file is attached from its path, so the files must still exist on disk
                    // when the message is built.
                    m.Attachments.Add(new Attachment(attachmentFile.FileName));
                }

                // Port 465 goes through SmtpsClient with explicit connect, authenticate, send and
                // quit steps; any other port uses SmtpClient.
                if (_emailSettings.Port == 465)
                {
                    // kind of https
                    using (var smtps = new SmtpsClient(_emailSettings.Host, _emailSettings.Port, _ => { }))
                    {
                        await smtps.ConnectAsync();
                        await smtps.AuthenticateAsync(_emailSettings.UserName, _emailSettings.Password);
                        await smtps.SendAsync(m);
                        await smtps.QuitAsync();
                    }
                }
                else
                {
                    using (var smtp = new SmtpClient(_emailSettings.Host, _emailSettings.Port))
                    {
                        smtp.Credentials = new NetworkCredential(_emailSettings.UserName, _emailSettings.Password);
                        // SmtpClient's EnableSsl upgrades a plain connection via STARTTLS rather
                        // than opening with TLS.
                        smtp.EnableSsl = true;
                        await smtp.SendMailAsync(m);
                    }
                }
            }
        }

        private void AddAttachment()
        {
            var openFileDwg = new OpenFileDialog
            {
                Multiselect = true,
                CheckFileExists = true,
                Filter =
                    $"{Language.GetItem(LangItem, "f15")}|*.doc;*.docx;*.rtf;*.xlsx;*.xls;|{Language.GetItem(LangItem, "f16")}|*.png;*.jpg;*.jpeg;*.gif;*.bmp|{Language.GetItem(LangItem, "f17")}|*.rvt;*.rfa;*.dwg;*.rnp",
                FilterIndex = _filterIndex
            };
            if (openFileDwg.ShowDialog().GetValueOrDefault())
            {
                // Saved only after a confirmed pick, so cancelling keeps the previous filter.
                _filterIndex = openFileDwg.FilterIndex;
                foreach (var file in openFileDwg.FileNames)
                {
                    // The first rejected file, duplicate or over the limit, stops the loop, so
                    // later selected files are not added and only one message is shown.
                    if (!TryAddAttachment(file))
                        break;
                }
            }
        }

        private void AttachImageFromClipboard()
        {
            try
            {
                System.Windows.Media.Imaging.BitmapSource source;
                // Both the presence check and a non-null image are required before encoding.
                if (System.Windows.Clipboard.ContainsImage() && (source = System.Windows.Clipboard.GetImage()) != null)
                {
                    // A GUID name gives each pasted image its own file in the temporary directory,
                    // so repeated pastes do not match each other in TryAddAttachment's duplicate
                    // check.
                    var filename = Path.Combine(Constants.TemporaryDirectory, $"{Guid.NewGuid()}.png");
                    using (var fileStream = new FileStream(filename, FileMode.Create))
                    {
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(source));
                        encoder.Save(fileStream);
                    }

                    // The result is ignored; any rejection is already shown to the user by
                    // TryAddAttachment.
                    TryAddAttachment(filename);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private bool TryAddAttachment(string filePath)
        {
            var attachmentFile = new AttachmentFile(filePath);
            // dubs
            if (AttachmentFiles.Any(a => a.FileName == attachmentFile.FileName))
            {
                DialogManager.ShowMessageAsync(_parentWindow,
                    string.Format(Language.GetItem(LangItem, "f19"), attachmentFile.Name),
                    null,
                    MessageDialogStyle.Affirmative,
                    new MetroDialogSettings { DialogTitleFontSize = 16 });
                return false;
            }

            // size limit
            if (attachmentFile.SizeMb + AttachmentsFullSize >= 30)
            {
                // Reached when the new total would be 30 MB or more: with 25 MB attached, a 5 MB
                // file makes 30 and is rejected, while a 4.9 MB file is accepted.
                DialogManager.ShowMessageAsync(_parentWindow,
                    Language.GetItem(LangItem, "f18"),
                    null,
                    MessageDialogStyle.Affirmative,
                    new MetroDialogSettings { DialogTitleFontSize = 18 });
                return false;
            }

            // Adding raises CollectionChanged, which refreshes AttachmentsFullSize for the next
            // check and for bindings.
            AttachmentFiles.Add(attachmentFile);
            return true;
        }
    }

    internal static class SizeExtensions
    {
        public enum SizeUnits
        {
            Byte,
            KB,
            MB,
            GB,
            TB,
            PB,
            EB,
            ZB,
            YB
        }

        public static double ToSize(this long value, SizeUnits unit)
        {
            // Divides by 1024 raised to the unit's position in SizeUnits: 3,145,728 bytes as MB
            // (position 2) is 3,145,728 / 1,048,576 = 3.0.
            return value / Math.Pow(1024, (long)unit);
        }
    }
}
