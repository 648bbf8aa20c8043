/*
 * Shows the result of a field calibration and writes it to the device. On Enter it asks the shared
 * FieldCalibrationBase to compute offset and gain from the stored point data, as a one-point or
 * two-point calculation depending on the mode given to the constructor. It then asks the same
 * object whether either value is out of range. The WriteFieldCalibration command stays disabled
 * while a write runs or while either value is out of range. A successful write sets WriteSuccess,
 * which then decides which way the page may be left, and Leave and Dispose cancel the token that a
 * running write was given.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Raylib.Multidrop.engine.PageNavigation;
using Raylib.Multidrop.ViewModels.fieldcalibration;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    class FinalizeFieldCalibration : AssistantViewModelCommons, INavigateable
    {

        /// <summary>
        /// Shared calibration object; Unit, the computed values, the point data, the range check
        /// and the device write all go through it.
        /// </summary>
        FieldCalibrationBase iface;
        CalibrationMode mode;
        /// <summary>
        /// Page shown for ONE_POINT; view2 is used for TWO_POINT, and any other mode makes View
        /// return null.
        /// </summary>
        Uri view1 = new Uri("/Views/FieldCalibrationOnePointFinalize.xaml", UriKind.Relative);
        Uri view2 = new Uri("/Views/FieldCalibrationTwoPointFinalize.xaml", UriKind.Relative);
        public FinalizeFieldCalibration(FieldCalibrationBase iface, CalibrationMode mode = CalibrationMode.ONE_POINT)
        {
            this.iface = iface;
            this.mode = mode;
            // Read once here; this class does not read the calibration object's Unit again.
            this.Unit = this.iface.Unit;
        }

        #region Properties

        string _Unit;
        public string Unit
        {
            get { return _Unit; }
            set
            {
                _Unit = value;
                TriggerPropertyChanged(GetPropertyName(() => Unit));
            }

        }

        /// <summary>
        /// Has no backing field; both range setters raise its notification, so bindings update
        /// whenever either flag is set.
        /// </summary>
        public bool ShowInfo { get { return this.GainOutOfRange || this.OffsetOutOfRange; } }

        bool _WriteSuccess;
        public bool WriteSuccess
        {
            get { return _WriteSuccess; }
            set
            {
                _WriteSuccess = value;
                TriggerPropertyChanged(GetPropertyName(() => WriteSuccess));
            }

        }

        bool _offsetOutOfRange;
        public bool OffsetOutOfRange
        {
            get { return _offsetOutOfRange; }
            set
            {
                _offsetOutOfRange = value;
                TriggerPropertyChanged(GetPropertyName(() => OffsetOutOfRange));
                TriggerPropertyChanged(GetPropertyName(() => ShowInfo));
            }

        }

        bool _GainOutOfRange;
        public bool GainOutOfRange
        {
            get { return _GainOutOfRange; }
            set
            {
                _GainOutOfRange = value;
                TriggerPropertyChanged(GetPropertyName(() => GainOutOfRange));
                TriggerPropertyChanged(GetPropertyName(() => ShowInfo));
            }

        }

        double offset;
        public double Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                TriggerPropertyChanged(GetPropertyName(() => Offset));
            }
        }

        double gain;
        public double Gain
        {
            get { return gain; }
            set
            {
                gain = value;
                TriggerPropertyChanged(GetPropertyName(() => Gain));
            }
        }

        public string DisplayName
        {
            get { return "Finalize calibration"; }
        }

        FieldCalibrationBase.PointData _point1;
        public FieldCalibrationBase.PointData Point1
        {
            get { return _point1; }
            set
            {
                _point1 = value;
                TriggerPropertyChanged(GetPropertyName(() => Point1));
            }
        }

        FieldCalibrationBase.PointData _point2;
        public FieldCalibrationBase.PointData Point2
        {
            get { return _point2; }
            set
            {
                _point2 = value;
                TriggerPropertyChanged(GetPropertyName(() => Point2));
            }
        }

        public Uri View
        {
            get
            {
                switch (mode)
                {
                    case CalibrationMode.ONE_POINT:
                        return view1;
                    case CalibrationMode.TWO_POINT:
                        return view2;
                    default:
                        return null;
                }
            }
        }

        #endregion

        #region Ways of getting here

        /// <summary>
        /// After a successful write only forward navigation is allowed; before one, only backward.
        /// With WriteSuccess true and backwards true the result is false, and with WriteSuccess
        /// false and backwards false it is also false.
        /// </summary>
        public bool CanNavigateFrom(bool backwards = false)
        {
            if (WriteSuccess && !backwards)
            {
                return true;
            }
            else
            {
                if (!WriteSuccess)
                {
                    return backwards;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool CanNavigateTo(bool backwards = false)
        {
            return true;
        }

        public void Enter()
        {
            // Cleared before the new calculation so flags from an earlier visit neither disable
            // the write command nor show the info on their own.
            GainOutOfRange = OffsetOutOfRange = false;

            // A fresh source for each visit, because Leave cancels the previous one and a
            // cancelled source cannot be reset.
            cts = new System.Threading.CancellationTokenSource();
            token = cts.Token;

            switch (mode)
            {
                case CalibrationMode.ONE_POINT:
                    onePoint();
                    break;
                case CalibrationMode.TWO_POINT:
                    twoPoint();
                    break;
                default:
                    break;
            }
        }

        void twoPoint()
        {
            // The out arguments fill the backing fields directly, bypassing the Offset and Gain
            // setters; checkIfGainOrOffesetAreOutOfRange raises their change notification.
            iface.TwoPointCalibratioin(out offset, out gain);
            this.Point1 = iface.GetPointData(1);
            this.Point2 = iface.GetPointData(2);

            checkIfGainOrOffesetAreOutOfRange();
        }

        void checkIfGainOrOffesetAreOutOfRange()
        {
            // The range check writes the flags straight into the backing fields through ref, so no
            // notification fires there. The self-assignments below raise it for both flags, for
            // ShowInfo, and for Offset and Gain, whose fields were also filled through out.
            iface.CheckIfGainOrOffesetAreOutOfRange(this.Offset, this.Gain, ref _offsetOutOfRange, ref _GainOutOfRange);
            this.OffsetOutOfRange = this.OffsetOutOfRange;
                this.GainOutOfRange = this.GainOutOfRange;
            this.Offset = this.Offset;
            this.Gain = this.Gain;
        }

        void onePoint()
        {
            // Only point 1 is fetched in this mode; Point2 keeps whatever it held before.
            iface.OnePointCalibratioin(out offset, out gain);
            this.Point1 = iface.GetPointData(1);

            checkIfGainOrOffesetAreOutOfRange();
        }

        public void Leave()
        {
            // Cancels the token handed to a write that may still be running.
            cts.Cancel();
        }

        public override void Dispose()
        {
            cts.Cancel();
        }

        #endregion

        /// <summary>
        /// True while a write runs, so canDoWriteFieldCalibration disables the command against a
        /// second start.
        /// </summary>
        bool UILocked = false;

        #region Write Field Calibration

        RelayCommand _writeFieldCalibration = null;
        public ICommand WriteFieldCalibration
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                return _writeFieldCalibration ?? (_writeFieldCalibration = new RelayCommand(p => doWriteFieldCalibration(p, null), p => canDoWriteFieldCalibration(p, null)));
            }
            private set
            {
            }
        }
        private async void doWriteFieldCalibration(object p1, object p2)
        {
            bool writeSucceeded;
            try
            {
                UILocked = true;
                using (new tools.WaitCursor())
                {
                    writeSucceeded = await iface.WriteFieldCalibration(Offset, Gain, token);
                    // Assigned whether or not the write worked, so a failed write also clears an
                    // earlier success.
                    WriteSuccess = writeSucceeded;

                    if (writeSucceeded == false) { return; }
                }
            }
            catch (Exception ex)
            {
                // An exception from the write is handed to the calibration object, and
                // WriteSuccess keeps its previous value because the assignment above was not
                // reached.
                iface.ExceptionHappens();
            }
            finally
            {
                UILocked = false;
                // Makes WPF query canDoWriteFieldCalibration again now that UILocked is false;
                // nothing else tells the command its state changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool canDoWriteFieldCalibration(object p1, object p2)
        {
            // For example, if the range check flagged only the gain, the command stays disabled
            // until a later Enter produces values that pass.
            return !UILocked && !this.OffsetOutOfRange && !this.GainOutOfRange;
        }

        #endregion
    }
}
