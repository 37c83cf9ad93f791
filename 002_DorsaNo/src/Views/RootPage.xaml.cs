/*
 * Hosts the menu page and the detail page, letting menu items drive navigation. The constructor
 * passes this page's Navigation into the menu's view model, and each list selection runs the
 * chosen item's Command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorsaNo.Views;

namespace DorsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : MasterDetailPage
    {
        public RootPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates MasterPage.
            MasterPage.OtherNavigation = Navigation;
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as RootPageMenuItem;
            if (item == null)
                return;

            // Passed null because menu commands take no parameter.
            item.Command.Execute(null);
            // Cleared so the same item raises ItemSelected when it is tapped again.
            MasterPage.ListView.SelectedItem = null;
        }
    }
}
