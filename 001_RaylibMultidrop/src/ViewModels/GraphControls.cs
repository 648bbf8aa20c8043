/*
 * Exposes two WPF commands that zoom a SciChart viewport to the full data extent, one on the X
 * axis and one on the Y axis. The X command first sets the user offset on the supplied view model
 * to 0 and then zooms; the Y command only zooms. Both commands are created on first read and can
 * always execute.
 */
using System.Windows.Input;

namespace Raylib.Multidrop.ViewModels
{
    public class GraphControls
    {
        SciChart.Charting.ViewportManagers.IViewportManager viewport;

        /// <summary>
        /// The manager can be replaced after construction, and the zoom methods read this property
        /// when they run, so they act on whichever manager is current at that moment.
        /// </summary>
        public SciChart.Charting.ViewportManagers.IViewportManager ViewPortManager
        {
            get { return viewport; }
            set { viewport = value; }
        }

        IUserOffset viewModel;

        public GraphControls(SciChart.Charting.ViewportManagers.IViewportManager viewport, IUserOffset viewModel)
        {
            this.viewModel = viewModel;
            this.viewport = viewport;
        }

        private RelayCommand _ExtendsX;

        public ICommand ExtendsX
        {
            get
            {
                return _ExtendsX ??
                       (_ExtendsX = new RelayCommand((p) =>
                       {
                          ZoomExtentsX();
                       }, (p) => true));
            }
            private set { }
        }

        private void ZoomExtentsX()
        {
            viewModel.UserOffset = 0;
            ViewPortManager.ZoomExtentsX();
        }

        private RelayCommand _ExtendsY;


        public ICommand ExtendsY
        {
            get
            {
                return _ExtendsY ??
                       (_ExtendsY = new RelayCommand((p) =>
                       {
                         ZoomExtentsY();
                       }, (p) => true));
            }
            private set { }
        }

        private void ZoomExtentsY()
        {
            ViewPortManager.ZoomExtentsY();
        }

    }
}
