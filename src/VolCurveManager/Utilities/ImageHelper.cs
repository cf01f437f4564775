/*
 * Loads a bitmap from a pack URI inside the VolCurveManager assembly, using a path relative to its
 * root.
 */
using System;
using System.Windows.Media.Imaging;

namespace VolCurveManager.Utilities
{
    static class ImageHelper
    {
        public static BitmapImage GetImageSource(string strImagePath)
        {
            var imgSource = new BitmapImage();

            try
            {
                imgSource.BeginInit();
                // The path is appended as is, so it has no leading slash, for example
                // "Images/a.png".
                imgSource.UriSource = new Uri("pack://application:,,,/VolCurveManager;Component/" + strImagePath, UriKind.Absolute);
                imgSource.EndInit();
            }
            catch (Exception) { }

            // Load errors are swallowed, and the image is returned even if initialization did not
            // complete.
            return imgSource;
        }
    }
}
