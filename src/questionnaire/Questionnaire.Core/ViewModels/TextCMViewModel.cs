/*
 * Composes and sends a text message to the CM's phone. The constructor builds the message from the
 * project name and inspector phone and prefills the phone from the project's super phone. SendText
 * sends through the helper and reports the result. If the send succeeded and the user edited the
 * number, it queues an update of the stored phone. It navigates back afterwards.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Questionnaire.Core.Models;
using Questionnaire.Core.Util;

using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Questionnaire.Core.ViewModels
{
    public sealed class TextCMViewModel : BaseViewModel<TextCMModel, CouchbaseContext>, IDisposable
    {
        string _cMCellPhone;
        string _cMName;
        string _message;

        [Obsolete]
        public ICommand SendTextCommand
        {
            get { return new Command(async () => await SendText()); }
        }

        public string CMCellPhone
        {
            get => _cMCellPhone;
            set => SetProperty(ref _cMCellPhone, value);
        }
        /// <summary>
        /// The phone loaded at construction, kept so SendText can tell whether the user edited
        /// CMCellPhone.
        /// </summary>
        string CMCellPhoneCurrent { get; set; }

        public string CMName
        {
            get => _cMName;
            set => SetProperty(ref _cMName, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public TextCMViewModel(CouchbaseContext session) : base(session)
        {
            var sb = new StringBuilder();
            sb.Append("Your inspector is in route to ");
            sb.Append(session.ProjectItem.ProjectName);
            sb.Append(".  Please be sure you have all needed paperwork ready and are welcome to attend the inspection.  ");
            sb.Append("If this inspection is not ready, please notify ");
            sb.Append(session.ProjectItem.InspectorPhone);
            sb.Append(".");

            Message = sb.ToString();
            CMCellPhoneCurrent = session.ProjectItem.SuperPhone;
            CMCellPhone = CMCellPhoneCurrent;
        }

        public void Init()
        {
         
        }

        [Obsolete]
        public async Task SendText()
        {
            // The helper returns null or empty on success and otherwise an error text, which is
            // shown to the user.
            var msg = Helpers.SendSMSViaTwilio(new string[] { CMCellPhone }, Message);

            if (string.IsNullOrEmpty(msg))
            {
                // Both sides are trimmed and null counts as empty, so a difference only in
                // surrounding spaces does not queue an update.
                if((CMCellPhoneCurrent ?? string.Empty).Trim() != (CMCellPhone ?? string.Empty).Trim())
                {
                    // JsonConvert.ToString with a single-quote delimiter quotes and escapes the
                    // phone to match the single-quoted payload; IKey is inserted unquoted as a
                    // number.
                    string data = "{ 'action' : 'updateSuperPhone', 'iKey' : " + Model.UserSession.ProjectItem.IKey.ToString() + ", 'superPhone' : " + JsonConvert.ToString(CMCellPhone, '\'') + "}";
                    Helpers.SendMessageToQueue(Constants.TaskRunnerInspectionQueue, data);
                }
                await UserDialogs.Instance.AlertAsync("Message sent to CM via Twillio.", "Information!", "OK");
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(msg, "Error!", "OK");
            }

            // Runs after either alert, so the page closes whether or not the send succeeded.
            this.RequestBack();
        }

        public void Dispose()
        {
            Model.Dispose();
            GC.Collect();
        }
    }
}
