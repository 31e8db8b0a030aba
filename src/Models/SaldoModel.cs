using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace zendavio.time.Models
{
    public class SaldoModel : INotifyPropertyChanged
    {
        private string costCenter;
        private string order;
        private string time;
        private string sum;
        private string onlineSaldo;
        private string saldo;
        private Dictionary<string, string> saldoInfoDic;
        private DateTime lastUpdate;

        public event PropertyChangedEventHandler PropertyChanged;

        public string CostCenter
        {
            get { return costCenter; }
            set { costCenter = value; OnPropertyChanged(); }
        }

        public string Order
        {
            get { return order; }
            set { order = value; OnPropertyChanged(); }
        }

        public string Time
        {
            get { return time; }
            set { time = value; OnPropertyChanged(); }
        }

        public string Sum
        {
            get { return sum; }
            set { sum = value; OnPropertyChanged(); }
        }

        public string OnlineSaldo
        {
            get { return onlineSaldo; }
            set { onlineSaldo = value; OnPropertyChanged(); }
        }

        public string Saldo
        {
            get { return saldo; }
            set { saldo = value; OnPropertyChanged(); }
        }

        // Dictionary keeps the insertion order, i.e. the order of the received JSON object.
        public Dictionary<string, string> SaldoInfoDic
        {
            get { return saldoInfoDic; }
            set { saldoInfoDic = value; OnPropertyChanged(); }
        }

        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; OnPropertyChanged(); }
        }

        public void Clear()
        {
            // LastUpdate first: listeners ignore changes while LastUpdate is unset.
            LastUpdate = default;
            CostCenter = null;
            Order = null;
            Time = null;
            Sum = null;
            OnlineSaldo = null;
            Saldo = null;
            SaldoInfoDic = null;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
