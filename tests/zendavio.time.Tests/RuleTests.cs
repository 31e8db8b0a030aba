using Xunit;
using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Mqtt;
using zendavio.time.ViewModels;
using static zendavio.time.Resources.Languages.Languages;

namespace zendavio.time.Tests;

/// <summary>The rules the jobs rest on, fed with messages as the broker hands them to the app.</summary>
[Collection("phone")]
public class RuleTests
{
    readonly Phone phone;

    public RuleTests(Phone phone) => this.phone = phone;

    static void Receive(string message, string topic) =>
        new MessageReceiver().ReceiveMqttMessage(message, topic, App.identity.UniqueAppId.ToString());

    static string Device => App.identity.UniqueAppId.ToString();

    [Fact]
    public async Task Saldo_figures_are_capped_at_999_hours_both_ways_or_taken_from_the_info_dictionary()
    {
        await phone.RegisteredAs("becker2024");
        var saldo = new SaldoViewModel();

        Receive("{\"OnlineSaldo\":\"-1000:00\",\"Sum\":\"7:30\",\"Saldo\":\"1000:15\"}", $"time/saldo/{Device}");
        Assert.Equal("<-999", saldo.FirstOrderSaldoInfo);
        Assert.Equal($"{secondOrderSaldoTitel}: 7:30", saldo.SecondOrderSaldoDisplay);
        Assert.Equal(">999", saldo.ThirdOrderSaldoInfo);

        Receive("{\"SaldoInfoDic\":{\"Gleitzeit\":\"3:15\"}}", $"time/saldo/{Device}");
        Assert.Equal("Gleitzeit", saldo.FirstOrderSaldoTitel);
        Assert.Equal("3:15", saldo.FirstOrderSaldoInfo);
        Assert.Equal("", saldo.SecondOrderSaldoDisplay);
        Assert.Equal("", saldo.ThirdOrderSaldoInfo);
    }

    [Fact]
    public async Task Booking_receipts_delete_exactly_the_receipted_bookings_on_the_device()
    {
        await phone.RegisteredAs("becker2024");
        var tdb = new TimeDatabase();
        var receipted = new BookingModel { TimeStamp = DateTime.Now, Type = BookingModelType.Begin, State = BookingState.Send };
        var kept = new BookingModel { TimeStamp = DateTime.Now, Type = BookingModelType.End, State = BookingState.Send };
        await tdb.SaveTimeBooking(receipted);
        await tdb.SaveTimeBooking(kept);

        Receive($"{{\"BookingReceipts\":[{{\"ID\":{receipted.ID}}}]}}", $"time/clock/{Device}");

        Assert.Equal(new[] { kept.ID }, (await tdb.GetTimeBookings()).Select(b => b.ID));
        await tdb.DeleteTimeBooking(kept);
    }

    [Fact]
    public async Task Messages_for_another_device_or_not_in_json_change_nothing()
    {
        await phone.RegisteredAs("becker2024");
        var status = App.requestStatus.Status;

        Receive($"{{\"DeviceId\":\"{Guid.NewGuid()}\",\"Verified\":false}}", $"time/ident/{Device}");
        Receive("ClockedIn", $"time/statusRequest/{Device}");

        Assert.True(App.identity.Verified);
        Assert.Equal(status, App.requestStatus.Status);
        Assert.NotEmpty(await new TimeDatabase().GetReasons());
    }
}
