// Stand-in for the Syncfusion WPF controls, which are not served here: plain WPF controls with the
// members the Sidekick's XAML uses. The drop-down button is a menu whose one group opens under Label.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Shared")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.ProgressBar")]

namespace Syncfusion.Windows.Shared
{
    public class ChromelessWindow : Window
    {
    }
}

namespace Syncfusion.Windows.Tools.Controls
{
    public class DropDownButtonAdv : Menu
    {
        public string Label { get; set; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is MenuItem group && group.Header == null)
                group.Header = Label;
        }
    }

    public class DropDownMenuGroup : MenuItem
    {
    }

    public class DropDownMenuItem : MenuItem
    {
    }
}

namespace Syncfusion.UI.Xaml.ProgressBar
{
    public class SfCircularProgressBar : System.Windows.Controls.ProgressBar
    {
    }
}
