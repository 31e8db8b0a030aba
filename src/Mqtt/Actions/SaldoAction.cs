using zendavio.time.Models;

namespace zendavio.time.Mqtt.Actions;

public class SaldoAction
{
    internal static void SaldoInfoReceived(Message m)
    {
        if (m.JMessage != null)
        {
            ParseData(m);
        }
    }

    private static void ParseData(Message m)
    {
        SaldoModel receivedSaldo = m.JMessage.ToObject<SaldoModel>();
        App.saldo.CostCenter = receivedSaldo.CostCenter;
        App.saldo.Order = receivedSaldo.Order;
        App.saldo.Time = receivedSaldo.Time;

        if (receivedSaldo.SaldoInfoDic == null)
        {
            App.saldo.SaldoInfoDic = null;
            App.saldo.Sum = receivedSaldo.Sum;
            App.saldo.OnlineSaldo = receivedSaldo.OnlineSaldo;
            App.saldo.Saldo = receivedSaldo.Saldo;
        }
        else
        {
            App.saldo.SaldoInfoDic = receivedSaldo.SaldoInfoDic;
        }

        App.saldo.LastUpdate = DateTime.Now;
    }
}
