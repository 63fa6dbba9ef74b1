/*
 * Each property loads a new Bitmap from the embedded resource
 * "PalroSelector.Properties.<name>.png" on every access. Two reads therefore give two separate
 * bitmaps.
 */
using System.Drawing;

namespace PalroSelector.Properties
{
    /// <summary>
    /// 画像リソース。元の画像は無いため、同じ大きさの白紙のPNG（Properties/*.png）を埋め込んで読み込む。
    /// </summary>
    internal static class Resources
    {
        /// <summary>リストのアイコン（32×32）</summary>
        internal static Bitmap palroIcon { get { return Load("palroIcon"); } }

        /// <summary>状態表示：灰色（91×78）</summary>
        internal static Bitmap palroledgr { get { return Load("palroledgr"); } }

        /// <summary>状態表示：検索中・発見（91×78）</summary>
        internal static Bitmap palroleds { get { return Load("palroleds"); } }

        /// <summary>状態表示：起動（91×78）</summary>
        internal static Bitmap palroled { get { return Load("palroled"); } }

        /// <summary>バージョン情報のアイコン（20×20）</summary>
        internal static Bitmap AppInfo { get { return Load("AppInfo"); } }

        /// <summary>
        /// 埋め込みリソースからビットマップを読み込む
        /// </summary>
        private static Bitmap Load(string name)
        {
            // A name with no embedded resource gives a null stream here, and the Bitmap
            // constructor then throws.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("PalroSelector.Properties." + name + ".png"));
        }
    }
}
