// Stand-in for the OxyPlot.Wpf package, which is not served here. The control holds its model
// and updates it when the model is invalidated, so the axes' data and actual ranges get
// computed; it draws nothing and handles no input.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, ModelChanged));

        private PlotModel currentModel;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel
        {
            get { return currentModel; }
        }

        Model IView.ActualModel
        {
            get { return currentModel; }
        }

        public IController ActualController
        {
            get { return null; }
        }

        public OxyRect ClientArea
        {
            get { return new OxyRect(0, 0, ActualWidth, ActualHeight); }
        }

        private static void ModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotView view = (PlotView)d;
            if (view.currentModel != null)
            {
                ((IPlotModel)view.currentModel).AttachPlotView(null);
            }
            view.currentModel = view.Model;
            if (view.currentModel != null)
            {
                ((IPlotModel)view.currentModel).AttachPlotView(view);
            }
            view.InvalidatePlot(true);
        }

        /// <summary>
        /// Updates the model under its SyncRoot; PlotModel.InvalidatePlot calls this.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (currentModel == null)
            {
                return;
            }
            lock (currentModel.SyncRoot)
            {
                ((IPlotModel)currentModel).Update(updateData);
            }
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void SetClipboardText(string text)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }
}
