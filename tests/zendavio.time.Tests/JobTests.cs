using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Xunit;
using zendavio.time.Data;
using zendavio.time.Models;
using zendavio.time.Mqtt;
using zendavio.time.ViewModels;
using zendavio.time.Views;
using zendavio.time.Views.CustomControl;
using static zendavio.time.Resources.Languages.Languages;
using static zendavio.time.Tests.Phone;

namespace zendavio.time.Tests;

/// <summary>One test a job, each run as the device runs it: through the pages' view models on the app's main thread.</summary>
[Collection("phone")]
public class JobTests
{
    readonly Phone phone;

    public JobTests(Phone phone) => this.phone = phone;

    static Tab BdeTab => ((AppShell)Shell.Current).FindByName<Tab>("bdeTab");

    static IEnumerable<BindableObject> Descendants(BindableObject node) =>
        node.LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

    static Task<List<BookingModel>> StoredBookings() => new TimeDatabase().GetTimeBookings();

    [Fact]
    public async Task Start_connects_over_tls_and_routes_a_new_device_to_identify_and_a_registered_one_to_time()
    {
        Assert.IsType<IdentifyPage>(phone.FirstPage);
        await phone.RegisteredAs("becker2024");
        await GoTo("//SummaryPage");

        await OnMain(phone.App.SendSleep);
        await OnMain(phone.App.SendResume);

        await WaitFor(() => CurrentPage is TimePage && Connected);
    }

    [Fact]
    public async Task Registration_sends_a_ten_character_token_and_follows_the_backends_answer()
    {
        await phone.Settled();
        await phone.Unregistered();
        var identify = ViewModel<IdentifyViewModel>();

        await OnMain(() => identify.Token = "schneider");
        Assert.False(identify.SendButtonActive);
        await OnMain(() =>
        {
            identify.Token = "unbekannt1";
            identify.SendToken.Execute(null);
        });
        await WaitFor(() => phone.Log.Contains($"OUT time/ident/{App.identity.UniqueAppId} {{\"DeviceId\":\"{App.identity.UniqueAppId}\",\"Verified\":false"));
        Assert.True(identify.WasSent);
        Assert.False(App.identity.Verified);
        await OnMain(() => identify.ResetForm.Execute(null));
        Assert.False(identify.WasSent);

        await phone.RegisteredAs("fischer007");
        await phone.Backend.RevokeAsync("fischer007");
        await WaitFor(() => CurrentPage is IdentifyPage && !App.identity.Verified);
        Assert.Empty(await new TimeDatabase().GetReasons());

        await phone.Settled();
        await phone.Backend.DisposeAsync();
        (await AlertShown(networkTitle)).Answer(false);
        await OnMain(() =>
        {
            identify.Token = "schneider1";
            identify.SendToken.Execute(null);
        });
        (await AlertShown(networkTitle)).Answer(false);
        Assert.Contains("keine Verbindung", (await AlertShown("Gescheitert")).Message);
        await phone.StartBackend();

        // the page has shown again since the start: one alert all the same
        await phone.Settled();
        await OnMain(() =>
        {
            identify.Token = "hoffmann01";
            identify.SendToken.Execute(null);
        });
        (await AlertShown("Erfolgreich")).Answer(true);
        await Task.Delay(300);
        Assert.NotEqual("Erfolgreich", Alert.Current?.Title);
    }

    [Fact]
    public async Task Configuration_from_the_backend_is_stored_and_the_bde_tab_follows_it()
    {
        await phone.RegisteredAs("schneider1");
        var tdb = new TimeDatabase();

        Assert.Equal(3, (await tdb.GetAbsentReasons()).Count);
        Assert.Equal(2, (await tdb.GetAttendanceReasons()).Count);
        Assert.Equal(3, (await tdb.GetTasks()).Count(t => t.Type == TaskModelType.Favorite));
        Assert.Equal(2, (await tdb.GetCostCenters()).Count);
        Assert.Equal(2, (await tdb.GetOrders()).Count);
        Assert.True((await tdb.GetConfiguration()).GPSAcquisition);
        await WaitFor(() => BdeTab.IsVisible);

        await phone.RegisteredAs("becker2024");
        await WaitFor(() => !BdeTab.IsVisible);
        Assert.False((await tdb.GetConfiguration()).HasBDE);
    }

    [Fact]
    public async Task Online_clocking_toggles_with_reason_and_position_and_enables_bde_while_clocked_in()
    {
        await phone.RegisteredAs("schneider1");
        var time = ViewModel<TimeViewModel>();
        await WaitFor(() => time.OnlineOption);
        if (App.requestStatus.Status == nameof(RequestStatusEnum.ClockedIn))
        {
            await OnMain(() => time.ToggleTime.Execute(null));
            await ClockPageConfirmed();
            await WaitFor(() => CurrentPage is TimePage && App.requestStatus.Status == nameof(RequestStatusEnum.ClockedOut), 10);
        }
        Assert.Equal("uhr_gruen.png", time.OnlineButtonImageSource);
        Assert.False(time.ShowAbsentReasons);

        await OnMain(() =>
        {
            time.SelectedAttendanceReason = time.AttendanceReasons.Single(r => r.ReasonTitel == "Homeoffice");
            time.ToggleTime.Execute(null);
        });
        Assert.Equal(clockIn, (await ClockPageConfirmed()).Type);
        await WaitFor(() => App.requestStatus.Status == nameof(RequestStatusEnum.ClockedIn) && BdeTab.IsEnabled);
        Assert.True(phone.Log.Contains("\"Latitude\":49.01,\"Longitude\":8.4"));
        Assert.True(phone.Log.Contains("\"ReasonId\":11,"));

        await WaitFor(() => CurrentPage is TimePage && time.ShowAbsentReasons, 10);
        Assert.Equal("uhr_orange.png", time.OnlineButtonImageSource);
        await OnMain(() => time.ToggleTime.Execute(null));
        await ClockPageConfirmed();
        await WaitFor(() => App.requestStatus.Status == nameof(RequestStatusEnum.ClockedOut) && !BdeTab.IsEnabled);
    }

    /// <summary>The clock page, once it reads that the backend confirmed the toggle (while it is still shown).</summary>
    static async Task<ClockViewModel> ClockPageConfirmed()
    {
        await WaitFor(() => CurrentPage is ClockPage);
        var clock = ViewModel<ClockViewModel>();
        await WaitFor(() => CurrentPage is ClockPage && clock.Headline == clockConfirmed);
        return clock;
    }

    [Fact]
    public async Task Offline_clocking_stores_the_booking_and_sends_it_once_connected_again()
    {
        await phone.RegisteredAs("becker2024");
        await phone.Backend.DropConnectionsAsync();
        (await AlertShown(networkTitle)).Answer(false);
        var time = ViewModel<TimeViewModel>();
        await WaitFor(() => time.PresentOfflineClockIn && time.PresentOfflineClockOut && !time.OnlineOption);

        await OnMain(() => time.StopTime.Execute(null));
        await WaitFor(() => CurrentPage is ClockPage);
        Assert.Equal(clockOut, ViewModel<ClockViewModel>().Type);
        await WaitFor(() => StoredBookings().Result.Any(b => b.Type == BookingModelType.End && b.State == BookingState.Created));
        await WaitFor(() => CurrentPage is TimePage, 10);

        // without a presumed status the clock page books a begin
        await OnMain(() => Shell.Current.GoToAsync("ClockPage?Param={\"ReasonId\":0}"));
        await WaitFor(() => StoredBookings().Result.Any(b => b.Type == BookingModelType.Begin && b.State == BookingState.Created));

        await OnMain(Connection.Start);
        await WaitFor(() => StoredBookings().Result.Count == 0);
        Assert.True(phone.Log.Contains("\"Type\":1,\"State\":0,\"AbsentReasonId\":-1,"));
    }

    [Fact]
    public async Task Saldo_is_capped_and_its_info_shows_details_when_connected_and_the_connect_popup_when_not()
    {
        await phone.RegisteredAs("wagner9999");
        var control = ((StackLayout)((TimePage)CurrentPage).Content).Children.OfType<SaldoControl>().Single();
        var saldo = (SaldoViewModel)control.BindingContext;
        await WaitFor(() => saldo.FirstOrderSaldoInfo == ">999");
        var info = ((Grid)((StackLayout)control.Content).Children[0]).Children.OfType<Image>().Single().GestureRecognizers.Single();

        await OnMain(() => info.SendTapped(null));
        await WaitFor(() => Popup.Current is SaldoInfoPopup);
        Assert.StartsWith("12", ((SaldoInfoPopupViewModel)Popup.Current.BindingContext).FirstOrderSaldoInfo);
        Popup.Current.Close();

        await phone.Backend.DisposeAsync();
        (await AlertShown(networkTitle)).Answer(false);
        Assert.Equal("-", saldo.FirstOrderSaldoTitel);
        await OnMain(() => info.SendTapped(null));
        await WaitFor(() => Popup.Current is ConnectInfoPopup);
        Assert.Equal(notConnected, ((ConnectInfoPopupViewModel)Popup.Current.BindingContext).ConnectionState);
        await phone.StartBackend();
        var connect = ((Grid)((StackLayout)Popup.Current.Content).Children[0]).Children.OfType<Button>().Single(b => b.Text == Resources.Languages.Languages.connect);
        await OnMain(connect.SendClicked);
        await WaitFor(() => ((ConnectInfoPopupViewModel)Popup.Current.BindingContext).ConnectionState == connected);
    }

    [Fact]
    public async Task A_favourite_starts_and_ends_its_task_and_is_marked_while_active()
    {
        await phone.RegisteredAs("hoffmann01");
        await GoTo("//BDEPage");
        var bde = ViewModel<BDEViewModel>();
        Assert.True(bde.NoFavorites);
        await phone.RegisteredAs("schneider1");
        await GoTo("//BDEPage");
        Assert.False(bde.NoFavorites);
        var wasActive = bde.FavCollection.Single(f => f.TaskTitle == "Verpackung").Active;

        await OnMain(() => bde.FavoriteTapped.Execute(bde.FavCollection.Single(f => f.TaskTitle == "Verpackung")));
        await WaitFor(() => CurrentPage is BDEClockPage);
        var type = wasActive ? BookingModelType.ProjectEnd : BookingModelType.ProjectStart;
        await WaitFor(() => App.bookings.Any(b => b.Type == type && b.ProjectDetails != null && b.ProjectDetails.Contains("\"MTZID\":103")));
        await WaitFor(() => CurrentPage is BDEPage, 10);

        await WaitFor(() => bde.FavCollection.Single(f => f.TaskTitle == "Verpackung").Active != wasActive);
        Assert.Empty(await StoredBookings());
    }

    [Fact]
    public async Task A_custom_task_needs_a_cost_centre_or_order_and_is_booked_with_its_comment()
    {
        await phone.RegisteredAs("schneider1");
        await GoTo("//BDEPage");
        var bde = ViewModel<BDEViewModel>();
        if (bde.CustomTaskActive)
        {
            await OnMain(() => bde.CustomTaskTapped.Execute(null));
            await WaitFor(() => CurrentPage is BDEPage && !bde.CustomTaskActive, 10);
        }

        await OnMain(() => bde.CustomTaskTapped.Execute(null));
        await WaitFor(() => CurrentPage is CustomBDEPage);
        var custom = ViewModel<CustomBDEViewModel>();
        Assert.False(custom.ButtonEnabled);
        await OnMain(() => custom.SelectedOrder = custom.Orders.Single(o => o.PDAOrderId == -1));
        Assert.False(custom.ButtonEnabled);
        await OnMain(() =>
        {
            custom.SelectedCostCenter = custom.CostCenters[0];
            custom.Comment = "Kabel&Stecker=neu";
        });
        Assert.True(custom.ButtonEnabled);

        await OnMain(() => custom.ToggleTime.Execute(null));
        await WaitFor(() => CurrentPage is BDEClockPage);
        await WaitFor(() => CurrentPage is BDEPage && bde.CustomTaskActive, 10);
        Assert.Contains("Fertigung", bde.CustomTaskTitle);
        await WaitFor(() => phone.Log.Contains("\\\"TaskNotes\\\":\\\"Kabel&Stecker=neu\\\""));
    }

    [Fact]
    public async Task The_info_page_lists_todays_bookings_online_and_offline_and_shows_a_comment()
    {
        await phone.RegisteredAs("schneider1");
        var device = App.identity.UniqueAppId.ToString();
        var stored = new BookingModel { TimeStamp = DateTime.Now, Type = BookingModelType.Begin, State = BookingState.Send };
        await new TimeDatabase().SaveTimeBooking(stored);
        await GoTo("//SummaryPage");
        var summary = ViewModel<SummaryViewModel>();

        new MessageReceiver().ReceiveMqttMessage(
            "{\"BookingsOfToday\":[{\"ID\":1,\"TimeStamp\":\"2026-01-05T07:00:00\",\"Type\":0},{\"ID\":2,\"TimeStamp\":\"2026-01-05T07:05:00\",\"Type\":2,"
            + "\"ProjectDetails\":\"{\\\"TaskNotes\\\":\\\"Kabel getauscht\\\"}\"},{\"ID\":3,\"TimeStamp\":\"2026-01-05T09:00:00\",\"Type\":3}]}",
            $"time/clock/{device}", device);
        var lists = Descendants(CurrentPage).OfType<ListView>().ToList();
        await WaitFor(() => lists[0].Cells.Count == 1 && lists[1].Cells.Count == 2);
        Assert.Equal(timeInfoHeadline, summary.TimeInfo);
        Assert.Equal(new[] { "07:00", bookingTypeDeclarationBegin }, Descendants(lists[0].Cells[0]).OfType<Label>().Select(l => l.Text));
        Assert.Equal("Version: 1.0.0 Build: 1", summary.VersionAndBuild);
        var commented = Descendants(lists[1].Cells[0]).OfType<Grid>().Single(g => g.GestureRecognizers.Count > 0);
        Assert.True(commented.IsEnabled);
        Assert.False(Descendants(lists[1].Cells[1]).OfType<Grid>().Single(g => g.GestureRecognizers.Count > 0).IsEnabled);
        await OnMain(() => commented.GestureRecognizers.Single().SendTapped(commented));
        Assert.Equal("Kabel getauscht", (await AlertShown(bookingProjectComment)).Message);

        new MessageReceiver().ReceiveMqttMessage("{\"Status\":\"Wartung\"}", "time/backend/4711", device);
        await WaitFor(() => summary.TimeInfo == timeInfoHeadlineOffline && summary.TimeBookings.Count == 1 && summary.BdeIsEmpty);
        Assert.Equal(stored.ID, summary.TimeBookings[0].Booking.ID);
        new MessageReceiver().ReceiveMqttMessage("{\"Status\":\"Online\"}", "time/backend/4711", device);
        await new TimeDatabase().DeleteTimeBooking(stored);
    }

    [Fact]
    public async Task The_backend_going_out_of_service_is_announced()
    {
        await phone.RegisteredAs("becker2024");
        var time = ViewModel<TimeViewModel>();
        for (var resumes = 0; resumes < 2; resumes++)
        {
            await OnMain(phone.App.SendSleep);
            await OnMain(phone.App.SendResume);
        }
        await WaitFor(() => CurrentPage is TimePage && time.OnlineOption);

        await phone.Backend.SetBackendStatusAsync(815, "Wartung");

        var alert = await AlertShown(serviceTitle);
        Assert.Equal(serviceMessage, alert.Message);
        alert.Answer(true);
        await Task.Delay(300);
        Assert.NotEqual(serviceTitle, Alert.Current?.Title);
        await WaitFor(() => !time.OnlineOption);
        await phone.Backend.SetBackendStatusAsync(815, "Online");
        await WaitFor(() => time.OnlineOption);
    }

    [Fact]
    public async Task A_lost_connection_asks_to_connect_again_and_sleep_disconnects_without_asking()
    {
        await phone.RegisteredAs("becker2024");

        await phone.Backend.DropConnectionsAsync();
        var alert = await AlertShown(networkTitle);
        Assert.Equal(networkConnect, alert.Accept);
        alert.Answer(true);
        await WaitFor(() => Connected && !Connection.WaitForUserDecision);

        await OnMain(phone.App.SendSleep);
        Assert.False(Connected);
        await Task.Delay(500);
        Assert.Null(Alert.Current);
        await OnMain(phone.App.SendResume);
        await WaitFor(() => Connected);
    }

    [Fact]
    public async Task A_ping_from_the_backend_is_answered()
    {
        await phone.RegisteredAs("becker2024");

        await phone.Backend.PingAsync();

        await WaitFor(() => phone.Log.Contains($"IN  analytics/pingReply/time/{App.identity.UniqueAppId} {{\"Type\":\"ZENDAVIO-Time\""));
    }
}
