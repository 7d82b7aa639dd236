using Mailroom.Core.Services.Data;
using System.IO;
using System.Windows.Media.Imaging;

namespace Mailroom.ViewModels
{
    /// <summary>
    /// The signed-in user: name and photo.
    /// </summary>
    public class UserViewModel : BaseViewModel
    {
        private string _name;
        private BitmapImage _photo;

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public BitmapImage Photo
        {
            get { return _photo; }
            set { Set(ref _photo, value); }
        }

        public void GetUserAvatar()
        {
            ServiceProvider.GetService<AvatarService>().GetUserAvatar(stream => ForceMainThreadAction(() =>
            {
                if (stream == null)
                {
                    Photo = null;
                    return;
                }
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = copy;
                image.EndInit();
                Photo = image;
            }), ShowMessages);
        }
    }
}
