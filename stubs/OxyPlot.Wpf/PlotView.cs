// Stand-in for OxyPlot.Wpf, which the package registry here does not serve. It is not the
// renderer: it gives the XAML namespace http://oxyplot.org/wpf a PlotView control that holds
// its OxyPlot.PlotModel in the Model dependency property and shows no more than the model's title.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using OxyPlot;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).Content = (e.NewValue as PlotModel)?.Title));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}
