/*
 * Turns the shared saldo model into up to three title and value pairs for display, plus order,
 * cost center and time. The constructor and every status change of the MQTT client or backend
 * choose between two paths. When the client is connected and the backend reports "Online",
 * UpdateProperties copies the model's values; otherwise SetOfflineInfo writes placeholders. Model
 * changes run UpdateProperties directly. The value setters clamp large numbers and choose between
 * a blank and "--:--" for empty input, so the same input can display differently depending on how
 * many entries the model's dictionary holds.
 */
using zendavio.time.Mqtt;
using static zendavio.time.Mqtt.Handler;
using zendavio.time.Models;
using System.ComponentModel;

namespace zendavio.time.ViewModels
{
    public class SaldoViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds App.saldo, the instance shared by the app; the value setters below also read its
        /// SaldoInfoDic to decide what an empty value displays.
        /// </summary>
        private SaldoModel SaldoModel { get; set; }
        private DateTime lastUpdate;
        private string? order;
        private string? costCenter;
        private string time;
        private string firstOrderSaldoInfo;
        private string secondOrderSaldoInfo;
        private string thirdOrderSaldoInfo;
        private string firstOrderSaldoTitel;
        private string secondOrderSaldoTitel;
        private string thirdOrderSaldoTitel;
        /// <summary>
        /// Resolved once in the constructor; its handler's connection state is one half of the
        /// online test.
        /// </summary>
        MqttInstance mqttConnection;

        public SaldoViewModel()
        {
            mqttConnection = DependencyService.Get<MqttInstance>();

            SaldoModel = App.saldo;

            if(mqttConnection.MqttHandler.MqttClientConnectionState.Equals(MqttClientConnectionStateEnum.Connected)
                && App.backendStatus.Status.Equals("Online"))
            {
                UpdateProperties();
            }
            else
            {
                SetOfflineInfo();
            }

            App.backendStatus.PropertyChanged += ProcessConnectionStatusChange;
            mqttConnection.MqttHandler.PropertyChanged += ProcessConnectionStatusChange;

            // Model changes are applied without checking the connection, but only once LastUpdate
            // has moved past the default DateTime.MinValue, so a model that was never stamped does
            // not overwrite the values chosen above.
            SaldoModel.PropertyChanged += (s, e) =>
            {
                if (SaldoModel.LastUpdate > DateTime.MinValue)
                {
                    UpdateProperties();
                }
            };
        }

        /// <summary>
        /// Runs for any property change on either the backend status or the MQTT handler, and
        /// repeats the full online test instead of looking at which property changed.
        /// </summary>
        private void ProcessConnectionStatusChange(object sender, PropertyChangedEventArgs e)
        {
            if (mqttConnection.MqttHandler.MqttClientConnectionState.Equals(MqttClientConnectionStateEnum.Connected)
                && App.backendStatus.Status.Equals("Online"))
            {
                UpdateProperties();
            }
            else
            {
                SetOfflineInfo();
            }
        }

        /// <summary>
        /// Titles become "-" and values an empty string, but the value setters turn that empty
        /// string into "--:--" unless the dictionary exists and is too short for that slot; with
        /// SaldoInfoDic null, all three values show "--:--".
        /// </summary>
        private void SetOfflineInfo()
        {
            FirstOrderSaldoTitel = "-";
            FirstOrderSaldoInfo = "";
            SecondOrderSaldoTitel = "-";
            SecondOrderSaldoInfo = "";
            ThirdOrderSaldoTitel = "-";
            ThirdOrderSaldoInfo = "";
        }

        /// <summary>
        /// With a dictionary, slots one to three take its entries in enumeration order through
        /// ElementAt, and slots beyond Count are blanked; two entries, for example, fill the first
        /// and second slots and clear the third. Without a dictionary the three fixed model strings
        /// are used, each only when it has text, so a missing value leaves that slot as it was.
        /// </summary>
        private void UpdateProperties()
        {
            LastUpdate = SaldoModel.LastUpdate;

            if (SaldoModel.SaldoInfoDic != null)
            {
                if (SaldoModel.SaldoInfoDic.Count > 0)
                {
                    var firstEntry = SaldoModel.SaldoInfoDic.ElementAt(0);
                    FirstOrderSaldoTitel = firstEntry.Key;
                    FirstOrderSaldoInfo = firstEntry.Value;
                }
                else
                {
                    FirstOrderSaldoTitel = string.Empty;
                    FirstOrderSaldoInfo = string.Empty;
                }

                if (SaldoModel.SaldoInfoDic.Count > 1)
                {
                    var secondEntry = SaldoModel.SaldoInfoDic.ElementAt(1);
                    SecondOrderSaldoTitel = secondEntry.Key;
                    SecondOrderSaldoInfo = secondEntry.Value;
                }
                else
                {
                    SecondOrderSaldoTitel = string.Empty;
                    SecondOrderSaldoInfo = string.Empty;
                }

                if (SaldoModel.SaldoInfoDic.Count > 2)
                {
                    var thirdEntry = SaldoModel.SaldoInfoDic.ElementAt(2);
                    ThirdOrderSaldoTitel = thirdEntry.Key;
                    ThirdOrderSaldoInfo = thirdEntry.Value;
                }
                else
                {
                    ThirdOrderSaldoTitel = string.Empty;
                    ThirdOrderSaldoInfo = string.Empty;
                }
            }
            else
            {
                // IsNullOrEmpty lets a whitespace-only OnlineSaldo through; the setter then
                // handles it like empty input.
                if (!string.IsNullOrEmpty(SaldoModel.OnlineSaldo))
                {
                    FirstOrderSaldoInfo = SaldoModel.OnlineSaldo;
                    FirstOrderSaldoTitel = Resources.Languages.Languages.firstOrderSaldoTitel ?? "";
                }
                if (!string.IsNullOrWhiteSpace(SaldoModel.Sum))
                {
                    SecondOrderSaldoInfo = SaldoModel.Sum;
                    SecondOrderSaldoTitel = Resources.Languages.Languages.secondOrderSaldoTitel ?? "";
                }

                if (!string.IsNullOrWhiteSpace(SaldoModel.Saldo))
                {
                    ThirdOrderSaldoInfo = SaldoModel.Saldo;
                    ThirdOrderSaldoTitel = Resources.Languages.Languages.thirdOrderSaldoTitel ?? "";
                }
            }
            // Copied on both paths, null values from the model included.
            Order = SaldoModel.Order;
            CostCenter = SaldoModel.CostCenter;
            Time = SaldoModel.Time;
        }

        public DateTime LastUpdate
        {
            get => lastUpdate;
            set => SetProperty(ref lastUpdate, value);
        }

        public string FirstOrderSaldoTitel
        {
            get => firstOrderSaldoTitel;
            set => SetProperty(ref firstOrderSaldoTitel, value);
        }

        /// <summary>
        /// Reads the integer before the first colon and clamps beyond ±999. "1200:30" parses as
        /// 1200 and shows "&gt;999", "-1000:00" shows "&lt;-999", and "-45:10" is kept unchanged; a
        /// value with no colon is parsed whole. A prefix that is not an integer makes int.Parse
        /// throw a FormatException. Empty or whitespace input shows an empty string only when the
        /// dictionary exists with no entries; otherwise it shows "--:--".
        /// </summary>
        public string FirstOrderSaldoInfo
        {
            get => firstOrderSaldoInfo;
            set
            {
                string newValue;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    int saldo = int.Parse(value.Split(':', StringSplitOptions.None)[0]);
                    if (saldo > 999)
                    {
                        newValue = ">999";
                    }
                    else if (saldo < -999)
                    {
                        newValue = "<-999";
                    }
                    else
                    {
                        newValue = value;
                    }
                }
                else
                {
                    if (SaldoModel.SaldoInfoDic != null && SaldoModel.SaldoInfoDic.Count == 0)
                    {
                        newValue = string.Empty;
                    }
                    else
                    {
                        newValue = "--:--";
                    }
                }
                SetProperty(ref firstOrderSaldoInfo, newValue);
            }
        }

        /// <summary>
        /// Joins the two parts as "Title: Info" only when neither is the empty string. It has no
        /// backing field, so the second slot's title and info setters raise its change notice
        /// themselves.
        /// </summary>
        public string SecondOrderSaldoDisplay
        {
            get
            {
                if (SecondOrderSaldoTitel != string.Empty && SecondOrderSaldoInfo != string.Empty)
                {
                    return SecondOrderSaldoTitel + ": " + SecondOrderSaldoInfo;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string SecondOrderSaldoTitel
        {
            get => secondOrderSaldoTitel;
            set
            {
                SetProperty(ref secondOrderSaldoTitel, value);
                OnPropertyChanged(nameof(SecondOrderSaldoDisplay));
            }
        }

        /// <summary>
        /// Uses the same clamping as the first value. Empty input stays blank when the dictionary
        /// has fewer than two entries, the case where UpdateProperties leaves this slot empty, and
        /// otherwise shows "--:--".
        /// </summary>
        public string SecondOrderSaldoInfo
        {
            get => secondOrderSaldoInfo;
            set
            {
                string newValue;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    int saldo = int.Parse(value.Split(':', StringSplitOptions.None)[0]);
                    if (saldo > 999)
                    {
                        newValue = ">999";
                    }
                    else if (saldo < -999)
                    {
                        newValue = "<-999";
                    }
                    else
                    {
                        newValue = value;
                    }
                }
                else
                {
                    if (SaldoModel.SaldoInfoDic != null && SaldoModel.SaldoInfoDic.Count < 2)
                    {
                        newValue = string.Empty;
                    }
                    else
                    {
                        newValue = "--:--";
                    }
                }
                SetProperty(ref secondOrderSaldoInfo, newValue);
                OnPropertyChanged(nameof(SecondOrderSaldoDisplay));
            }
        }

        public string ThirdOrderSaldoTitel
        {
            get => thirdOrderSaldoTitel;
            set => SetProperty(ref thirdOrderSaldoTitel, value);
        }

        /// <summary>
        /// Uses the same rule with a threshold of three entries; unlike the second slot, it raises
        /// no notice for a combined display property.
        /// </summary>
        public string ThirdOrderSaldoInfo
        {
            get => thirdOrderSaldoInfo;
            set
            {
                string newValue;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    int saldo = int.Parse(value.Split(':', StringSplitOptions.None)[0]);
                    if (saldo > 999)
                    {
                        newValue = ">999";
                    }
                    else if (saldo < -999)
                    {
                        newValue = "<-999";
                    }
                    else
                    {
                        newValue = value;
                    }
                }
                else
                {
                    if (SaldoModel.SaldoInfoDic != null && SaldoModel.SaldoInfoDic.Count < 3)
                    {
                        newValue = string.Empty;
                    }
                    else
                    {
                        newValue = "--:--";
                    }
                }
                SetProperty(ref thirdOrderSaldoInfo, newValue);
            }
        }

        public string? Order
        {
            get => order;
            set => SetProperty(ref order, value);
        }

        public string? CostCenter
        {
            get => costCenter;
            set => SetProperty(ref costCenter, value);
        }

        public string Time
        {
            get => time;
            set => SetProperty(ref time, value);
        }
    }
}
