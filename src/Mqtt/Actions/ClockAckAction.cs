using System.Collections.ObjectModel;
using zendavio.time.Data;
using zendavio.time.Models;
using Task = System.Threading.Tasks.Task;

namespace zendavio.time.Mqtt.Actions;

internal class ClockAckAction
{
    private static List<BookingModel> bookings = new List<BookingModel>();
    private static List<int> deletableDatasetIds = new List<int>();

    private static bool bookingParserSuccess = true;
    private static bool receiptParserSuccess = true;

    internal static void ClockAckReceived(Message m)
    {
        if (m.JMessage != null)
        {
            ParseData(m);

            if (bookingParserSuccess)
            {
                if (App.bookings == null)
                    App.bookings = new ObservableCollection<BookingModel>();

                App.bookings.Clear();
                foreach (var b in bookings)
                {
                    App.bookings.Add(b);
                }
            }

            if (receiptParserSuccess) { DeletePersistedBookings().Wait(); }
        }
    }

    private static async Task DeletePersistedBookings()
    {
        TimeDatabase tdb = new TimeDatabase();
        List<BookingModel> deleteableBookings = new List<BookingModel>();
        foreach (var datasetId in deletableDatasetIds)
        {
            var booking = await tdb.GetTimeBooking(datasetId);
            if (booking != null) { deleteableBookings.Add(booking); }
        }
        if (deleteableBookings.Count > 0) { await tdb.DeleteOldBookings(deleteableBookings); }
    }

    private static void ParseData(Message m)
    {
        receiptParserSuccess = true;
        bookingParserSuccess = true;

        try
        {
            if (m.JMessage["BookingsOfToday"] != null)
            {
                bookings.Clear();

                foreach (var rawBooking in m.JMessage["BookingsOfToday"])
                {
                    bookings.Add(rawBooking.ToObject<BookingModel>());
                }
            }
        }
        catch
        {
            bookingParserSuccess = false;
        }

        try
        {
            if (m.JMessage["BookingReceipts"] != null)
            {
                deletableDatasetIds.Clear();

                foreach (var rawBooking in m.JMessage["BookingReceipts"])
                {
                    deletableDatasetIds.Add(Convert.ToInt32(rawBooking["ID"].ToString()));
                }
            }
        }
        catch
        {
            receiptParserSuccess = false;
        }
    }
}
