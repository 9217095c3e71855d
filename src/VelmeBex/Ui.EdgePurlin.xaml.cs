/*
 * Fills the edge purlin type list from the chosen family and, while the same-as-purlin box is
 * ticked, locks both edge purlin boxes and copies the purlin selections into them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace VelmeBex
{
    public partial class Ui : Window, INotifyPropertyChanged
    {



        private void Edge_Purlin_Family_SelectionChanged(object sender, SelectionChangedEventArgs e)

        {

            // Cleared first so types from the previously selected family don't pile up.
            Edge_Purlin_Type.Items.Clear();

            PoulateFamilyTypes(sender, Edge_Purlin_Type, "Structural Framing");

            Edge_Purlin_Type.SelectedIndex = 0;

            if (EdgePurlinSameAsPurlin.IsChecked.Value == true)
            {
                Edge_Purlin_Family.SelectedIndex = Purlin_Family.SelectedIndex;
            }

        }

        private void EdgePurlinSameAsPurlin_Checked(object sender, RoutedEventArgs e)
        {
            // Skips the copy when the event fires before the window has loaded.
            if (this.IsLoaded == true)
            {
                Edge_Purlin_Family.IsEnabled = false;
                Edge_Purlin_Type.IsEnabled = false;

                // Family is set before type because changing family refills the type list and
                // resets it to index 0.
                Edge_Purlin_Family.SelectedIndex = Purlin_Family.SelectedIndex;
                Edge_Purlin_Type.SelectedIndex = Purlin_Type.SelectedIndex;
            }
        }

        private void EdgePurlinSameAsPurlin_Unchecked(object sender, RoutedEventArgs e)
        {
            Edge_Purlin_Family.IsEnabled = true;
            Edge_Purlin_Type.IsEnabled = true;
        }
    }
}
