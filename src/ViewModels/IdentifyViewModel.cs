/*
 * Verifies this device's identity with a registration token typed by the user. OnAppearing takes
 * the identity from App.identity or, if that is unset, loads it from the local database, then
 * subscribes to its change notifications. The token field enables sending once the token has ten
 * or more characters. SendToken sends the lowercased token through the MQTT instance and either
 * marks the form as sent or shows a failure alert. Later changes to the identity raise an alert
 * about its verified state, and withdrawn verification resets the form.
 */
using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Mqtt;
using static zendavio.time.Mqtt.Handler;
using System.ComponentModel;

namespace zendavio.time.ViewModels
{
    public class IdentifyViewModel : BaseViewModel
    {
        public Command SendToken { get; }
        public Command ResetForm { get; }

        public IdentifyModel Identity { get; private set; }
        private string token;
        private Color tokenColor;
        private int sizeOnInputFocus = 160;
        private bool sendButtonActive;
        private bool wasSent;

        public string Token
        {
            get { return token; }
            set 
            { 
                SetProperty(ref token, value);
                // Example: 9 characters turn the send button off and set the "Error" colour
                // resource, while 10 or more turn it on with "Valid". The colours are looked up by
                // key from application resources on each change.
                if(token.Length >= 10)
                {
                    SendButtonActive = true;
                    TokenColor = (Color)Application.Current.Resources["Valid"];
                }
                else
                {
                    SendButtonActive = false;
                    TokenColor = (Color)Application.Current.Resources["Error"];
                }
            }
        }

        public Color TokenColor
        {
            get { return tokenColor; }
            private set { SetProperty(ref tokenColor, value); }
        }
        public int SizeOnInputFocus 
        {
            get { return sizeOnInputFocus; }
            set { SetProperty(ref sizeOnInputFocus, value); }

        }
        public bool SendButtonActive
        {
            get { return sendButtonActive; }
            private set { SetProperty(ref sendButtonActive, value); }
        }
        public bool WasSent
        {
            get { return wasSent; }
            set { SetProperty(ref wasSent, value); }
        }

        public IdentifyViewModel()
        {
            SendToken = new Command(() => 
            {
                // Lowercasing means the case the user types does not matter.
                Identity.RegToken = Token.ToLower();
                // The reply is returned synchronously. Any state other than the three checked
                // below leaves WasSent and the form unchanged.
                SendResponse reply = DependencyService.Get<MqttInstance>().RequestIdentityVerification(Identity);

                if (reply.RequestState.Equals(SendResponse.State.SendSuccess))
                {
                    SendSuccess();
                }
                if (reply.RequestState.Equals(SendResponse.State.SendError) || reply.RequestState.Equals(SendResponse.State.ConnectionError))
                {
                    SendError(reply);
                }
            });
            ResetForm = new Command(() => Reset());
        }

        private void SendError(SendResponse reply)
        {
            WasSent = false;
            // The alert is chosen from the client's current connection state, not from the reply.
            // A ConnectionError reply while the client reports Connected therefore shows the
            // exception message.
            if (!DependencyService.Get<MqttInstance>().MqttHandler.MqttClientConnectionState.Equals(MqttClientConnectionStateEnum.Connected))
            {
                // Alerts are posted to the main thread and not awaited, so SendError returns
                // before the user dismisses them.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Gescheitert", "Die Anmeldung ist nicht möglich da aktuell keine Verbindung zum Server besteht.", "Okay");
                });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Gescheitert", "Bei der Anmeldung kam es zu einem Fehler: " + reply.ExceptionMessage + ".", "Okay");
                });
            }            
        }

        private void Reset()
        {
            WasSent = false;
            // Assigning through the property reruns the length check, so the token colour switches
            // to the "Error" resource.
            Token = string.Empty;
        }

        private void SendSuccess()
        {
            WasSent = true;
        }


        internal void OnAppearing()
        {
            if(App.identity == null)
            {
                TimeDatabase tdb = new();
                // Each row overwrites the previous one, so the last returned row becomes the
                // identity. An empty result leaves App.identity null.
                foreach (IdentifyModel identify in Task.Run(async () => await tdb.GetIdentifyData()).Result)
                {
                    App.identity = identify;
                }
            }
            Identity = App.identity;
            // Removing the handler before adding it keeps repeated appearances from attaching it
            // several times to the same shared identity object.
            Identity.PropertyChanged -= OnIdentityChanged;
            Identity.PropertyChanged += OnIdentityChanged;
        }

        private void OnIdentityChanged(object s, PropertyChangedEventArgs e)
        {
            // The handler runs on any property change of the identity, so every change shows one
            // of the two alerts depending only on Verified.
            if (Identity.Verified)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Erfolgreich", Identity.Name + " wurde auf diesem Gerät erfolgreich legitimiert.", "Okay");
                });
            }
            if (!Identity.Verified)
            {
                // After the notice, WasSent is reset and the token cleared so the user can enter a
                // new token.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Hinweis", "Die Legitimierung auf diesem Gerät wurde zurückgezogen", "Okay");
                });
                SendButtonActive = true;
                WasSent = false;
                Token = string.Empty;
            }
        }
    }

}
