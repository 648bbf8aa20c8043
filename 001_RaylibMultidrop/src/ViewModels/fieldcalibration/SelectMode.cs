/*
 * Drives the assistant page where the user picks one-color or two-color mode and one-point or
 * two-point field calibration, and can reset stored calibration data. Enter queries the device in
 * color mode 2 and then mode 1 to see whether each mode holds calibration data, and sets the
 * per-mode and combined reset flags from the answers. Choosing a calibration type rebuilds
 * iface.NavTool behind its first page and moves to the next page. Enter assigns cts and token,
 * which Leave, Dispose, SetColorMode and doReset read, so Enter has to run first. Pipeline
 * requests go to Workspace.S without temperature compensation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Raylib.Multidrop.engine.PageNavigation;
using Raylib.Multidrop.engine.ResponsePipeline;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
	internal class SelectMode : AssistantViewModelCommons, INavigateable, IPipelineProvider
	{
        /// <summary>
        /// Set while awaited device calls run; the can-execute checks of all three commands return
        /// false while it is true.
        /// </summary>
        bool UILocked = false;

		FieldCalibrationBase iface;


        bool _resetNeeded = false;
        /// <summary>
        /// True when either color mode holds calibration data; it gates the Reset command. Unlike
        /// the per-mode flags, its setter raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public bool ResetNeeded
        {
            get
            {
                return _resetNeeded;
            }
            set
            {
                _resetNeeded = value;
                TriggerPropertyChanged(GetPropertyName<bool>(() => ResetNeeded));
            }
        }

        #region Reset for one color and two color state
        
            
        /// <summary>
        /// One flag per color mode, so that resetting one mode leaves the other mode's state
        /// intact.
        /// </summary>
        bool _ResetNeeded1C = false;
        public bool ResetNeeded1C
        {
            get 
            {
                return _ResetNeeded1C;
            }
            set 
            {
                if (!_ResetNeeded1C.Equals(value))
                {
                    _ResetNeeded1C = value;
                    TriggerPropertyChanged(GetPropertyName<bool>(() => ResetNeeded1C));
                }
            }
        }


        bool _ResetNeeded2C = false;
        public bool ResetNeeded2C
        {
            get
            {
                return _ResetNeeded2C;
            }
            set
            {
                if (!_ResetNeeded2C.Equals(value))
                {
                    _ResetNeeded2C = value;
                    TriggerPropertyChanged(GetPropertyName<bool>(() => ResetNeeded2C));
                }
            }
        }

        #endregion

        Uri view1C = new Uri("/Views/FieldCalibrationMain.xaml", UriKind.Relative);
        Uri view2C = new Uri("/Views/FieldCalibrationMainTwoColor.xaml", UriKind.Relative);
        
        public SelectMode(FieldCalibrationBase iface)
        {
            this.iface = iface;
            PropertyChanged += SelectMode_PropertyChanged;
        }

        void SelectMode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public bool CanNavigateFrom(bool backwards = false)
        {
            return true;
        }

        public bool CanNavigateTo(bool backwards = false)
        {
            return false;
        }

        /// <summary>
        /// The page view follows TwoColorMode and switches as soon as a command sets that flag.
        /// </summary>
        public Uri View
        {
            get
            {
                if (TwoColorMode)
                    return view2C;
                else return view1C;
            }
        }

        public string DisplayName
        {
            get { return "Select calibration mode"; }
        }

        /// <summary>
        /// The device is switched to mode 2 first and mode 1 last, so the device is left in mode 1
        /// when both calls succeed. When a SetColorMode call returns false, that mode's flag keeps
        /// its earlier value. For example, data in 2C and none in 1C gives ResetNeeded2C true,
        /// ResetNeeded1C false and ResetNeeded true.
        /// </summary>
        public async void Enter()
        {
            try
            {
                UILocked = true;
                using (new WaitCursor())
                {
                    cts = new System.Threading.CancellationTokenSource();
                    token = cts.Token;
                    if (await iface.SetColorMode(2, token))
                        ResetNeeded2C = await iface.HasFieldCalibrationData(token);
                    if (await iface.SetColorMode( 1, token))
                        ResetNeeded1C = await iface.HasFieldCalibrationData(token);

                    ResetNeeded = ResetNeeded1C || ResetNeeded2C;
                }
            }
            catch (Exception)
            {
				// Any failure, including a cancellation from Leave, is handed to iface instead of
				// escaping the async void method.
				iface.ExceptionHappens();
            }
            finally
            {
                UILocked = false;
                // WPF re-evaluates CanExecute only on request, so this call re-enables the buttons
                // once UILocked is cleared.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Cancels the token used by the awaited calls in Enter and doReset.
        /// </summary>
        public void Leave()
        {
            cts.Cancel();
        }


        #region TwoColorMode toggle mode
        

        bool _TwoColorMode = false;
        public bool TwoColorMode
        {
            get { return _TwoColorMode; }
            set
            {
                if (!_TwoColorMode.Equals(value))
                {
                    _TwoColorMode = value;
                    TriggerPropertyChanged(GetPropertyName<bool>(() => TwoColorMode));
                }
            }
        }

        #endregion

        #region OnePointSelected

        RelayCommand _1Point;

        public ICommand OnePointSelected
        {
            get
            {
                return _1Point ?? (_1Point = new RelayCommand(
                    p =>
                    {
                        doOnePointSelected(p);
                    },
                    p => canDoOnePointSelected(p))
                    );
            }
            private set { }
        }

        /// <summary>
        /// Leaves NavTool as: first page, a single Point page (1 of 1), the finalize page in
        /// one-point mode, then the validation page.
        /// </summary>
        private void doOnePointSelected(object p1)
        {
            SetColorMode(p1);

            iface.Mode = CalibrationMode.ONE_POINT;

            // The first page is kept before Clear, because Clear drops every page.
            var firstPage = iface.NavTool[0];

            iface.NavTool.Clear();
            iface.NavTool.Add(firstPage);
            iface.NavTool.Add(new Point(1, 1, iface));
            iface.NavTool.Add(new FinalizeFieldCalibration(iface, CalibrationMode.ONE_POINT));
            iface.NavTool.Add(getValidationViewModel());
            
            iface.NavTool.Next();
        }

        private void SetColorMode(object p1)
        {
            // Only the string "1C" selects one-color mode. Any other parameter, including null,
            // selects two-color mode.
            TwoColorMode = !((p1 as string) == "1C");
            if(TwoColorMode)
                iface.SetColorMode( 2, cts.Token);
            else
                iface.SetColorMode( 1, cts.Token);
        }

        /// <summary>
        /// Builds the validation page with a white background and one graph series, "Target
        /// Temperature", read through iface.TemperatureCommand under the device identification
        /// "FieldCalibration".
        /// </summary>
        Validation getValidationViewModel()
        {
            var cfg = new DigitalValueConfig();
            cfg.SelectedBackgroundColor = System.Drawing.Color.White;

            var subcfg = new SensorToGraphConfiguration();
            subcfg.DeviceIdentification = "FieldCalibration";
            cfg.Add(subcfg);
            subcfg.AddSeriesConfiguration("Target Temperature", iface.TemperatureCommand, System.Drawing.Color.Black);

            return new Validation(iface, cfg, this);
        }

        /// <summary>
        /// The one-point and two-point commands are available whenever no device call is running;
        /// they do not depend on the reset flags.
        /// </summary>
        private bool canDoOnePointSelected(object p1)
        {
            return !UILocked;
        }

        #endregion

        #region TwoPointSelected

        RelayCommand _2Point;

        public ICommand TwoPointSelected
        {
            get
            {
                return _2Point ?? (_2Point = new RelayCommand(
                    p =>
                    {
                        doTwoPointSelected(p);
                    },
                    p => canDoTwoPointSelected(p))
                    );
            }
            private set { }
        }

        private void doTwoPointSelected(object p1)
        {
            SetColorMode(p1);

            iface.Mode = CalibrationMode.TWO_POINT;

            var firstPage = iface.NavTool[0];

            iface.NavTool.Clear();
            iface.NavTool.Add(firstPage);

            // Two measuring pages, numbered 1 of 2 and 2 of 2.
            var points = new List<Point>
            {
                new Point(1, 2, iface),
                new Point(2, 2, iface)
            };

            // SyncOnSignal receives both points and the name of the SampleCount property. Its
            // callback copies SampleCount from the first Point argument to the second and ignores
            // any argument that is not a Point.
            new Multidrop.tools.SyncOnSignal(
                points.Select(x => x as INotifyPropertyChanged).ToList(),
                GetPropertyName<int>(() => points[0].SampleCount),
                (o1, o2) =>
                {
                    if (o1 is Point && o2 is Point)
                        (o2 as Point).SampleCount = (o1 as Point).SampleCount;
                }
            );
            // Resulting order: first page, point 1, point 2, finalize in two-point mode,
            // validation.
            iface.NavTool.AddRange(points);
            iface.NavTool.Add(new FinalizeFieldCalibration(iface, CalibrationMode.TWO_POINT));
            iface.NavTool.Add(getValidationViewModel());

            iface.NavTool.Next();            
        }

        private bool canDoTwoPointSelected(object p1)
        {
            return !UILocked;
        }

        #endregion

        #region Reset

        public ICommand Reset
        {
            get
            {
                return _Reset ?? (_Reset = new RelayCommand(
                    p =>
                    {
                        doReset(p);
                    },
                    p => canDoReset(p))
                    );
            }
            private set { }
        }

        RelayCommand _Reset;

        /// <summary>
        /// ResetNeeded becomes the inverse of the reset result. On success, only the flag of the
        /// current color mode is cleared and the combined flag is recomputed. For example, with
        /// both flags true, a 1C reset gives ResetNeeded1C false and ResetNeeded true, because 2C
        /// still has data. On failure, ResetNeeded stays true and both per-mode flags are left
        /// unchanged.
        /// </summary>
        private async void doReset(object p1)
        {
            try
            {
                SetColorMode(p1);

                // The lock starts after the color mode switch, so it covers only the awaited
                // reset.
                UILocked = true;

                ResetNeeded = !await iface.ResetFieldCalibration(token);
                if (!ResetNeeded)
                {
                    if (TwoColorMode)
                        ResetNeeded2C = false;
                    else
                        ResetNeeded1C = false;
                    ResetNeeded = ResetNeeded1C || ResetNeeded2C;
                }
            }
            catch (Exception)
            {
                iface.ExceptionHappens();
            }
            finally
            {
                UILocked = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Reset is offered only while no call is running and some mode still holds calibration
        /// data.
        /// </summary>
        bool canDoReset(object p1)
        {
            return !UILocked && ResetNeeded;
        }

        #endregion

        #region IDisposable member

        /// <summary>
        /// Disposal only cancels pending device calls.
        /// </summary>
        public override void Dispose()
        {
            cts.Cancel();
        }
        #endregion

        #region IPipelineProvider member functions

        

        /// <summary>
        /// The flags are passed through unchanged, and the request always ends at the
        /// non-compensated pipeline.
        /// </summary>
        public Raylib.Multidrop.engine.ChainOfResponsibility<Raylib.Multidrop.engine.ResponsePipeline.ResponsePipelineData> GetPipelineFor(
            Raylib.Multidrop.model.IConnectionConfiguration config, 
            Raylib.Multidrop.model.CommandDeclaration commandDeclaration, 
            Raylib.Multidrop.engine.ResponsePipeline.PipelineFlags flags = Raylib.Multidrop.engine.ResponsePipeline.PipelineFlags.NONE
        )
        {
            return GetNoTempCompensatedPipelineFor(config, commandDeclaration, flags);
        }


        public Raylib.Multidrop.engine.ChainOfResponsibility<Raylib.Multidrop.engine.ResponsePipeline.ResponsePipelineData> GetNoTempCompensatedPipelineFor(
            Raylib.Multidrop.model.IConnectionConfiguration config, 
            Raylib.Multidrop.model.CommandDeclaration commandDeclaration, 
            Raylib.Multidrop.engine.ResponsePipeline.PipelineFlags flags = Raylib.Multidrop.engine.ResponsePipeline.PipelineFlags.NONE
        )
        {
            // Pipeline construction is delegated to the shared Workspace.S instance.
            return Workspace.S.GetNoTempCompensatedPipelineFor(config, commandDeclaration, flags);
        }

        #endregion
    }
}
