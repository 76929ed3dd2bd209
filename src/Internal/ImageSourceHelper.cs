/*
 * Loads the grid's icons from image resources compiled into this assembly and exposes them as
 * shared static fields. Each field is filled by GetCustomImageSource while the class initializes.
 * That method builds a pack URI under the Images folder, loads a frozen BitmapImage and caches it
 * by file name, so a repeated name yields the same instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelneLia.TorroRex.GridControls.Internal
{
    public static class ImageSourceHelper
    {
        /// <summary>
        /// Declared before the image fields because static initializers run in textual order: the
        /// fields call GetCustomImageSource, which needs this dictionary to exist already.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> _imageSources = new Dictionary<string, ImageSource>();

        public static readonly ImageSource EqualTo = GetCustomImageSource("Filter_Equals.png");
        public static readonly ImageSource NotEqualTo = GetCustomImageSource("Filter_NotEquals.png");
        public static readonly ImageSource GreaterThan = GetCustomImageSource("Filter_GreaterThan.png");
        public static readonly ImageSource GreaterThanOrEqualTo = GetCustomImageSource("Filter_GreaterThanOrEqualTo.png");
        public static readonly ImageSource LessThan = GetCustomImageSource("Filter_LessThan.png");
        public static readonly ImageSource LessThanOrEqualTo = GetCustomImageSource("Filter_LessThanOrEqualTo.png");
        public static readonly ImageSource StartsWith = GetCustomImageSource("Filter_StartsWith.png");
        public static readonly ImageSource DoesNotStartWith = GetCustomImageSource("Filter_DoesNotStartWith.png");
        public static readonly ImageSource EndsWith = GetCustomImageSource("Filter_EndsWith.png");
        public static readonly ImageSource DoesNotEndWith = GetCustomImageSource("Filter_DoesNotEndWith.png");
        public static readonly ImageSource Contains = GetCustomImageSource("Filter_Contains.png");
        public static readonly ImageSource DoesNotContain = GetCustomImageSource("Filter_DoesNotContain.png");
        public static readonly ImageSource Filter = GetCustomImageSource("Filter.png");
        public static readonly ImageSource FilterWithValue = GetCustomImageSource("FilterWithValue.png");
        public static readonly ImageSource FilterClearButton = GetCustomImageSource("FilterClearButton.png");

        public static readonly ImageSource FieldChooser16 = GetCustomImageSource("FieldChooser16.ico");
        public static readonly ImageSource SortAscend16 = GetCustomImageSource("SortAscend16.ico");
        public static readonly ImageSource SortClear16 = GetCustomImageSource("SortClear16.ico");
        public static readonly ImageSource SortDescend16 = GetCustomImageSource("SortDescend16.ico");
        public static readonly ImageSource RecordsFreezeColumns16 = GetCustomImageSource("RecordsFreezeColumns16.ico");

        public static readonly ImageSource FileNew32 = GetCustomImageSource("FileNew32.ico");
        public static readonly ImageSource FileSave16 = GetCustomImageSource("FileSave16.ico");
        public static readonly ImageSource Copy16 = GetCustomImageSource("Copy16.ico");
        public static readonly ImageSource Paste16 = GetCustomImageSource("Paste16.ico");

        private static ImageSource GetCustomImageSource(string imageName)
        {
            if (!_imageSources.ContainsKey(imageName))
            {
                string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                string uriValue = @"pack://application:,,,/" + assemblyName + @";component/Images/" + imageName;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(uriValue, UriKind.Absolute);
                bitmap.EndInit();
                bitmap.Freeze();
                _imageSources[imageName] = bitmap;
            }
            return _imageSources[imageName];
        }
    }
}
