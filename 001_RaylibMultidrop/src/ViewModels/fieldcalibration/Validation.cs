/*
 * A field calibration wizard page that shows the live reading through the DigitalValueViewModel
 * base, next to the stored calibration points from the calibration interface. Enter resets the
 * display, loads points 1 and 2, starts the temperature poll for the first sensor entry and
 * rebuilds the parser. Leave stops the poll. The page can only be left in the backwards direction.
 */
using Raylib.Multidrop.engine;
using Raylib.Multidrop.engine.PageNavigation;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using System;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    class Validation : DigitalValueViewModel, INavigateable
    {
        private FieldCalibrationBase iface;
        private IPipelineProvider pipeProvider;
        private FieldCalibrationBase.PointData _point1;
        private FieldCalibrationBase.PointData _point2;
        private bool field2Visible;
        private String _Unit;

        /// <summary>
        /// Relative path of the XAML page shown for this step.
        /// </summary>
        private Uri view = new Uri("/Views/FieldCalibrationValidation.xaml", UriKind.Relative);

        public FieldCalibrationBase.PointData Point1 { 
            get { return _point1; } 
            set { _point1 = value;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Point1));
            }
        }
        public FieldCalibrationBase.PointData Point2 { 
            get { return _point2; } 
            set { _point2 = value;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Point2));
            }
        }
        public bool Field2Visible {
            get { return field2Visible; }
            set {
                field2Visible = value;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Field2Visible));
            }
        }
        public string Unit { get { return _Unit; } 
            // Setting Unit also sets the base UnitLabel, so the value display shows the
            // calibration interface's unit.
            set { _Unit = value;
                this.UnitLabel = _Unit;
                TriggerPropertyChanged(ViewModelCommons.GetPropertyName(() => Unit));
            } }
        public string DisplayName {
            get { return "Validation"; }
        }

        public Uri View
        {
            get { return view; }
        }

        /// <summary>
        /// The base constructor already builds the parser using the injected provider. The unit is
        /// then taken from the calibration interface.
        /// </summary>
        public Validation(FieldCalibrationBase iface, DigitalValueConfig config, IPipelineProvider pipeProvider) : base (config, pipeProvider) {
            this.pipeProvider = pipeProvider;
            this.iface = iface;
            this.Unit = iface.Unit;
        }

        public bool CanNavigateFrom(bool backwards = false) {
            // Going forward from this page is never allowed, only going back.
            return backwards;
        }

        public bool CanNavigateTo(bool backwards = false) {
            return true;
        }

        public void Enter() {
            ViewValue = "---";
            // Both points are cleared first so that the view sees a reset before reloading. If
            // point 2 is null, Field2Visible is left as it was, since nothing here sets it to
            // false.
            Point2 = Point1 = null;
            Point1 = iface.GetPointData(1);
            Point2 = iface.GetPointData(2);
            if (Point2 != null) {
                Field2Visible = true;
            }
            // Index 0 always exists, because the base constructor adds a first sensor entry when
            // the configuration is empty.
            iface.StartTemperaturePoll(GraphConfiguration[0]);
            // The parser is rebuilt on each entry, since stopping the poll on an earlier Leave may
            // have released it.
            StartParser();
        }

        public void Leave() {
            iface.StopTemperaturePoll();
        }
    }
}
