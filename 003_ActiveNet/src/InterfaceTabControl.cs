using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// A tab page per interface, or per tool in the tool history.
    /// </summary>
    internal class InterfaceTabControl : TabControl
    {
        public InterfaceTabControl()
        {
            // Pages show image 5; the images are blank placeholders.
            ImageList = new ImageList();
            for (int i = 0; i < 6; i++)
            {
                ImageList.Images.Add(new Bitmap(16, 16));
            }
        }

        /// <summary>
        /// The main window's tool filter, which narrows the grid of the pages.
        /// </summary>
        public ComboBox ToolIdFilterBox { get; set; }

        /// <summary>
        /// The interface tab pages, without the tool pages.
        /// </summary>
        internal IEnumerable<InterfaceTabPage> InterfacePages
        {
            get { return TabPages.OfType<InterfaceTabPage>().Where(page => !page.IsToolTabPage); }
        }

        internal void AddPage(AEInterface quavira, bool selectPage)
        {
            var page = new InterfaceTabPage(quavira);
            TabPages.Add(page);
            if (selectPage)
            {
                SelectedTab = page;
            }
        }

        internal void RemovePage(AEInterface quavira)
        {
            InterfaceTabPage page = InterfacePages.FirstOrDefault(p => quavira.Equals(p.QUAVIRA));
            if (page != null)
            {
                TabPages.Remove(page);
            }
        }

        internal void AddToolPage(AETool tool, List<MergedData> merged)
        {
            TabPages.Add(new InterfaceTabPage(tool, merged));
        }
    }
}
