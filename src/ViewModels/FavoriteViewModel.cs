/*
 * Wraps a task for display as a favorite, copying its status, title and ID once at construction
 * and turning the status into colors and an active flag that bound views can observe. Setting
 * Status raises its own change notification and then, for Active or Inactive, looks up three
 * colors in the application resources and sets Active. Each of those setters raises its own
 * notification through SetProperty. Later changes to the source task are not picked up by this
 * instance.
 */
using zendavio.time.Models;

namespace zendavio.time.ViewModels
{
    public class FavoriteViewModel : BaseViewModel 
    {
        /// <summary>
        /// Status is assigned through the property rather than the field so that the color lookup
        /// runs, which means Application.Current resources must already hold the six color keys
        /// when a favorite is built.
        /// </summary>
        public FavoriteViewModel(TaskModel task)
        {
            Status = task.Status;
            TaskTitle = task.Titel;
            MTZID = task.MTZID;
        }
        private TaskModelStatus status;
        private bool active;
        private Color backgroundColor;
        private Color textColor;
        private Color borderColor;
        public string TaskTitle { get; set; }
        public int MTZID { get; set; }
        public TaskModelStatus Status 
        { 
            get { return status; }
            set 
            { 
                SetProperty(ref status, value);
                // Any other status value leaves the colors and Active unchanged, which for a fresh
                // instance means default colors and false.
                switch (value)
                {
                    case TaskModelStatus.Active:
                        BackgroundColor = (Color)Application.Current.Resources["TaskColorBackgroundActive"];
                        TextColor = (Color)Application.Current.Resources["TextColorLight"];
                        BorderColor = (Color)Application.Current.Resources["TaskColorBorderActive"];
                        Active = true;
                        break;
                    case TaskModelStatus.Inactive:
                        BackgroundColor = (Color)Application.Current.Resources["TaskColorBackground"];
                        TextColor = (Color)Application.Current.Resources["TextColorDark"];
                        BorderColor = (Color)Application.Current.Resources["TaskColorBorder"];
                        Active = false;
                        break;
                }
            }
        }

        public bool Active 
        {
            get { return active; }
            set { SetProperty(ref active, value); } 
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { SetProperty(ref backgroundColor, value); }
        }

        public Color TextColor
        {
            get { return textColor; }
            set { SetProperty(ref textColor, value); }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { SetProperty(ref borderColor, value); }
        }


    }
}
