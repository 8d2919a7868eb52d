/*
 * Holds the two tray icons, built when the nested static class is first used from pack URIs of
 * application resources; each icon is made from its resource stream, which is disposed afterwards.
 */
using System;
using System.Drawing;

namespace JalreRix
{
    public partial class MainWindow
    {
        /// <summary>
        /// 托盘图标
        /// </summary>
        private static class Image
        {
            public static readonly Icon icon = Load("/Resources/img/icon.ico");
            public static readonly Icon dis_icon = Load("/Resources/img/dis_icon.ico");

            private static Icon Load(string path)
            {
                using var stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,," + path)).Stream;
                return new Icon(stream);
            }
        }
    }
}
