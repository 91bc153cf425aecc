// Stand-in for Syncfusion.SfPdfViewer.XForms (not served here): a PDF viewer whose settings hold their values.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public enum PageViewMode { PageByPage }

    public class Toolbar
    {
        public bool Enabled { get; set; } = true;
    }

    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null);

        /// <summary>
        /// This is only stored here, unlike the real viewer, which loads and renders the PDF from
        /// this stream.
        /// </summary>
        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }
        public bool BookmarkNavigationEnabled { get; set; }
        public bool BookmarkPaneVisible { get; set; }
        public bool EnableScrollHead { get; set; }
        public bool IsTextSearchEnabled { get; set; }
        public bool IsTextSelectionEnabled { get; set; }
        public double VerticalOffset { get; set; }
        public PageViewMode ViewMode { get; set; }
        public Toolbar Toolbar { get; } = new Toolbar();
    }
}
