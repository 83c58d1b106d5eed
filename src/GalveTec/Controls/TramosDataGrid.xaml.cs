/*
 * Hosts a DataGrid whose ItemsSource is bound in code to a path on a TramosViewModel taken from
 * the DataContext, and filters and clamps numeric input in its time cells. The binding is built
 * both on Loaded and whenever the DataContext changes, with the view model set explicitly as
 * Source. The text-box handlers reject keystrokes that fail a pattern and, on losing focus,
 * replace out-of-range or blank entries with fixed texts.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GalveTec.ViewModels;
using Localization;

namespace GalveTec.Controls
{
    public partial class TramosDataGrid : UserControl
    {
        public TramosDataGrid()
        {
            InitializeComponent();
            // Covers the case where the DataContext is already set before the control loads, when
            // no context change follows.
            Loaded += TramosDataGrid_Loaded;
            // Rebuilds the binding against each new view model, since the binding's Source is a
            // fixed object rather than the inherited DataContext.
            DataContextChanged += TramosDataGrid_DataContextChanged;
        }

        private void TramosDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Obtener el ViewModel del DataContext
            var viewModel = DataContext as TramosViewModel;
            if (viewModel != null)
            {
                // Establecer el binding manualmente con el ViewModel explícito
                var binding = new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath(StringTable.TramosPropertyPath()),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                // TwoWay with PropertyChanged trigger; SetBinding replaces any binding set earlier
                // on ItemsSource.
                TramosGrid.SetBinding(DataGrid.ItemsSourceProperty, binding);
            }
        }

        private void TramosDataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cuando el DataContext cambia, actualizar el binding explícitamente
            var viewModel = e.NewValue as TramosViewModel;
            // When the new context is null or another type, the previous binding to the old view
            // model is left in place.
            if (viewModel != null)
            {
                var binding = new Binding
                {
                    Source = viewModel,
                    Path = new PropertyPath(StringTable.TramosPropertyPath()),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                TramosGrid.SetBinding(DataGrid.ItemsSourceProperty, binding);
            }
        }


        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so only input matching the pattern
            // reaches the box; pasted text does not go through this handler.
            e.Handled = !Regex.IsMatch(e.Text, StringTable.NumericPattern());
        }

        // Validación TIME MIN/SEG (valores entre 0 y 999)
        private void TimeMinSegTotalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Non-numeric text that is not blank is left as typed; only parsable numbers are
                // clamped.
                if (int.TryParse(tb.Text, out int val))
                {
                    if (val < 0) tb.Text = StringTable.CachedString15();
                    // Both checks run one after the other, but at most one can match a parsed
                    // value.
                    if (val > 999) tb.Text = StringTable.MaxTimeMinSegText();
                }
                else if (string.IsNullOrWhiteSpace(tb.Text))
                {
                    tb.Text = StringTable.CachedString15();
                }
            }
        }

        // Validación TIME SEG/TOTAL (valores entre 0 y 99)
        private void TimeSegTotalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                if (int.TryParse(tb.Text, out int val))
                {
                    if (val < 0) tb.Text = StringTable.CachedString15();
                    // Same rules as the MIN/SEG handler, with 99 as the upper limit; e.g. 150 is
                    // replaced by MaxTimeSegTotalText.
                    if (val > 99) tb.Text = StringTable.MaxTimeSegTotalText();
                }
                else if (string.IsNullOrWhiteSpace(tb.Text))
                {
                    tb.Text = StringTable.CachedString15();
                }
            }
        }
    }
}
