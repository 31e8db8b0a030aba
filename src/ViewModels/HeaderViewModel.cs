/*
 * Mirrors the app-wide identity into bindable header properties: name, initials, verified flag and
 * an avatar image decoded from base64. The constructor reads App.identity once and fills the
 * properties. It then re-runs UpdateProperties whenever the identity raises PropertyChanged, and
 * whenever any property of the current Shell changes, the latter queued on the main thread. The
 * handlers are attached as lambdas and never removed.
 */
using zendavio.time.Models;

namespace zendavio.time.ViewModels
{
    public class HeaderViewModel : BaseViewModel
    {
        public IdentifyModel IdentifyModel { get; set; }
        private string name;
        public string initials;
        private bool isVerified;
        private ImageSource avatar;       

        public HeaderViewModel()
        {
            // The identity object is captured here, so if App.identity is later replaced, this
            // view model keeps refreshing from the old object.
            IdentifyModel = App.identity;
            UpdateProperties();
            IdentifyModel.PropertyChanged += (s, e) =>
            {
                UpdateProperties();
            };

            Shell.Current.PropertyChanged += (s, e) => 
            {
                MainThread.BeginInvokeOnMainThread(() => 
                { 
                    UpdateProperties(); 
                });
            };
        }

        private void UpdateProperties()
        {
            IsVerified = IdentifyModel.Verified;
            // A malformed base64 string makes Convert.FromBase64String throw a FormatException,
            // and the catch turns that into no avatar instead of aborting the refresh.
            try
            {
                if (!(string.IsNullOrWhiteSpace(IdentifyModel.EmployeeAvatar)))
                {
                    Avatar = ConvertAndSetBase64StringToImageSource(IdentifyModel.EmployeeAvatar);
                }
                else
                {
                    Avatar = null;
                }
            }
            catch
            {
                Avatar = null;
            }
           
            Name = IdentifyModel.Name;
            Initials = IdentifyModel.Initials;
            
        }

        /// <summary>
        /// Decodes the identity's current avatar rather than the argument. The bytes are decoded
        /// once, and each call of the stream factory wraps them in a new MemoryStream, so the image
        /// source can be read more than once.
        /// </summary>
        private ImageSource ConvertAndSetBase64StringToImageSource(string employeeAvatar)
        {
            byte[] Base64Stream = Convert.FromBase64String(IdentifyModel.EmployeeAvatar);            
            return ImageSource.FromStream(() => new MemoryStream(Base64Stream));
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        public string Initials
        {
            get { return initials; }
            set { SetProperty(ref initials, value); }
        }

        public bool IsVerified
        {
            get { return isVerified; }
            set { SetProperty(ref isVerified, value); }
        }

        public ImageSource Avatar
        {
            get { return avatar; }
            set { SetProperty(ref avatar, value); }
        }
    }

}
