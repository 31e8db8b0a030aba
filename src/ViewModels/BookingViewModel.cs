/*
 * Wraps one BookingModel for display in a booking list. The constructor resolves the absence
 * reason title from the local database and pulls the comment, order title and cost center title
 * out of the booking's ProjectDetails JSON. Getters map the booking type to an icon and a
 * localized label, and DisplayComment shows the comment in an alert.
 */
using zendavio.time.Data;
using zendavio.time.Models;
using Newtonsoft.Json.Linq;
using System.Windows.Input;

namespace zendavio.time.ViewModels
{
    public class BookingViewModel : BaseViewModel
    {
        public BookingModel Booking { get; private set; }

        public string AbsentReason { get; set; }

        public bool HasComment { get; set; }

        public string Comment { get; set; }

        public string OrderTitel { get; set; }

        public string CostCenterTitel { get; set; }

        private Command displayComment;

        /// <summary>
        /// Placeholder shown for a missing or blank title.
        /// </summary>
        private string noInfo = " - ";

        public BookingViewModel(BookingModel booking)
        {
            this.Booking = booking;
            if (Booking != null)
            {
                // Ids 0 and -1 mean no absence reason. The reasons are loaded by blocking on a
                // worker task; if several share the id, the last one in the list wins.
                if (Booking.AbsentReasonId != 0 && Booking.AbsentReasonId != -1)
                {
                    var tdb = new TimeDatabase();
                    List<ReasonModel> reasons = Task.Run(async () => await tdb.GetReasons()).Result;

                    foreach (ReasonModel r in reasons)
                    {
                        if (Booking.AbsentReasonId.Equals(r.ReasonId))
                        {
                            AbsentReason = r.ReasonTitel;
                        }
                    }
                }
                // Comment is the TaskNotes value or empty; HasComment is true only when it
                // contains non-whitespace text.
                if (Booking.ProjectDetails != null)
                {
                    JObject projectDetails = JObject.Parse(Booking.ProjectDetails);
                    string comment = projectDetails["TaskNotes"] != null ? projectDetails["TaskNotes"].ToString() : string.Empty;
                    if (!string.IsNullOrWhiteSpace(comment))
                    {
                        this.HasComment = true;
                    }
                    else
                    {
                        this.HasComment = false;
                    }
                    Comment = comment;
                }
                if (Booking.ProjectDetails != null)
                {
                    JObject projectDetails = JObject.Parse(Booking.ProjectDetails);
                    string tmpOrderTitel = projectDetails["OrderTitel"] != null ? projectDetails["OrderTitel"].ToString() : noInfo;
                    // Titles over 19 characters are cut to 18 plus a dot, so a 25-character title
                    // becomes 19 characters, while one of exactly 19 stays whole. A missing key or
                    // a blank value yields noInfo.
                    if (tmpOrderTitel.Length > 19)
                    {
                        this.OrderTitel = tmpOrderTitel.Substring(0, 18) + ".";
                    }
                    else if (string.IsNullOrWhiteSpace(tmpOrderTitel))
                    {
                        this.OrderTitel = noInfo;
                    }
                    else
                    {
                        this.OrderTitel = tmpOrderTitel;
                    }
                }
                if (Booking.ProjectDetails != null)
                {
                    JObject projectDetails = JObject.Parse(Booking.ProjectDetails);
                    var tmpCostCenterTitel = projectDetails["CostCenterTitel"] != null ? projectDetails["CostCenterTitel"].ToString() : noInfo;
                    if (tmpCostCenterTitel.Length > 19)
                    {
                        this.CostCenterTitel = tmpCostCenterTitel.Substring(0, 18) + ".";
                    }
                    else if (string.IsNullOrWhiteSpace(tmpCostCenterTitel))
                    {
                        this.CostCenterTitel = noInfo;
                    }
                    else
                    {
                        this.CostCenterTitel = tmpCostCenterTitel;
                    }
                }
                else
                {
                    // With no ProjectDetails at all, the cost center shows the placeholder.
                    this.CostCenterTitel = noInfo;
                }
            }
        }

        /// <summary>
        /// This getter and the following ones read Booking without a null check, so they need a
        /// view model built with a non-null booking.
        /// </summary>
        public string Time
        {
            get { return Booking.TimeStamp.ToString("HH:mm"); }
        }

        public ImageSource IconType
        {
            // Begin and ProjectStart show the start image; every other type shows the end image.
            get { switch (Booking.Type)
                {
                    case BookingModelType.Begin:
                    case BookingModelType.ProjectStart:
                        return ImageSource.FromResource("zendavio.time.start.png");
                    default:
                        return ImageSource.FromResource("zendavio.time.end.png");
                } }
        }

        public string SVGIconType
        {
            get
            {
                // Same split as IconType, but returning file names.
                switch (Booking.Type)
                {
                    case BookingModelType.Begin:
                    case BookingModelType.ProjectStart:
                        return "start_icon.png";
                    default:
                        return "stopp_icon.png";
                }
            }
        }

        public string TypeDeclaration
        {
            // Every type not listed, ProjectEnd included, falls through to the project end label.
            get { switch (Booking.Type)
                {
                    case BookingModelType.Begin:
                        return Resources.Languages.Languages.bookingTypeDeclarationBegin ?? "";
                    case BookingModelType.ProjectStart:
                        return Resources.Languages.Languages.bookingTypeDeclarationProjectStart ?? "";
                    case BookingModelType.End:
                        return Resources.Languages.Languages.bookingTypeDeclarationEnd ?? "";
                    default:
                        return Resources.Languages.Languages.bookingTypeDeclarationProjectEnd ?? "";
                } }
        }

        public ICommand DisplayComment
        {
            get { return displayComment ?? (displayComment = new Command(PerformDisplayComment)); }
        }

        private void PerformDisplayComment()
        {
            // DisplayAlert is a UI call, so it is queued on the main thread. A null comment or
            // text resource becomes an empty string.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                    Resources.Languages.Languages.bookingProjectComment ?? "",
                    Comment ?? "",
                    Resources.Languages.Languages.bookingProjectCommentClose ?? "");
            });
        }

    }
}
