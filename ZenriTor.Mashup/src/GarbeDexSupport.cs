/*
 * Captures a laid-out element as a JPEG at quality 100 and saves it to the phone's picture library
 * under the given title plus ".jpg", then tells the user by message box whether it worked.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Xna.Framework.Media;

namespace ZenriTor.Mashup
{
    public class GarbeDexSupport
    {
        public static void SaveToGallery(FrameworkElement element, string title)
        {
            try
            {
                WriteableBitmap bmp = new WriteableBitmap(element, null);
                MemoryStream stream = new MemoryStream();
                // The output size is the element's current laid-out size; orientation is 0.
                bmp.SaveJpeg(stream, (int)element.ActualWidth, (int)element.ActualHeight, 0, 100);
                // Rewound so SavePicture reads the JPEG from its first byte rather than from where
                // the encoder stopped.
                stream.Seek(0, SeekOrigin.Begin);

                MediaLibrary mlib = new MediaLibrary();
                string n = string.Format(title + ".jpg");
                mlib.SavePicture(n, stream);
                MessageBox.Show("Screenshot saved to gallery.", ZenriTor.Phone.Application.ViewModel.Application.DisplayName, MessageBoxButton.OK);
            }
            catch
            {
                // Any exception from the capture or the save ends up here.
                MessageBox.Show("There was an error. Please disconnect your phone from the computer before saving.", ZenriTor.Phone.Application.ViewModel.Application.DisplayName, MessageBoxButton.OK);
            }
        }
    }
}
