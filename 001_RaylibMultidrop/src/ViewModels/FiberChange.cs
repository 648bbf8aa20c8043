/*
 * Drives a fiber-cable change on a connected device from a fiber code the user types in. The
 * Transfer command's availability check parses that code as hex into two new transmission values.
 * Executing the command with "new" then walks a fixed sequence of device calls over com: it enters
 * calibration mode, reads the top and bottom reference values, divides to get the actual
 * transmissions and writes both back. Progress and errors are reported through Instruction, and
 * the computed values are shown through the two ActualFiberTransmission properties.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Raylib.Multidrop.components;
using Raylib.Multidrop.Properties;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// This is the way to change fiber cables in Stingray.
    /// This process affects the calibration, so do not run this configuration while you are engaged in, e.g., calibration processes.
    /// </summary>
    class FiberChange : ViewModelCommons, ISettingsWindow
    {
        /// <summary>
        /// A copy of the invariant culture, so hex parsing and the N6 formatting of transmissions
        /// use '.' as decimal point whatever the machine's locale.
        /// </summary>
        static CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture.Clone() as System.Globalization.CultureInfo;

        private string _FiberCode = string.Empty;
        private string _Instruction = string.Empty;
        private string _ActualFiberTransmissionTop = string.Empty;
        private string _ActualFiberTransmissionBottom = string.Empty;

        /// <summary>
        /// Steps of setNewTransmissions in the order they run; each successful step moves to the
        /// next, and SUCCESS ends the loop.
        /// </summary>
        enum transferState
        {
            CALIMODE = 0, READ_TOP_CALI, READ_BOTTOM_CALI, WRITE_TOP_TRANS, WRITE_BOTTOM_TRANS, SUCCESS
        }

        // The owner window is held as object, so the class also runs where WPF is missing.
        private object owner;
        private GenericDeviceInterface com;

        public FiberChange(object owner, GenericDeviceInterface com)
        {
            this.owner = owner;
            this.com = com;
        }

        /// <summary>
        /// Raw fiber code as typed, parsed by transmissionRecognised; like the other properties,
        /// the setter notifies only when the text actually changes.
        /// </summary>
        public string FiberCode
        {
            get { return _FiberCode; }
            set
            {
                if (_FiberCode.Equals(value) == false)
                {
                    _FiberCode = value;
                    this.TriggerPropertyChanged(GetPropertyName(() => FiberCode));
                }
            }
        }

        public string Instruction
        {
            get { return _Instruction; }
            set
            {
                if (_Instruction.Equals(value) == false)
                {
                    _Instruction = value;
                    this.TriggerPropertyChanged(GetPropertyName(() => Instruction));
                }
            }
        }

        /// <summary>
        /// The computed top transmission as text; this exact string is also what WRITE_TOP_TRANS
        /// sends to the device, so its formatting decides what the device receives.
        /// </summary>
        public string ActualFiberTransmissionTop
        {
            get { return _ActualFiberTransmissionTop; }
            set
            {
                if (_ActualFiberTransmissionTop.Equals(value) == false)
                {
                    _ActualFiberTransmissionTop = value;
                    this.TriggerPropertyChanged(GetPropertyName(() => ActualFiberTransmissionTop));
                }
            }
        }

        public string ActualFiberTransmissionBottom
        {
            get { return _ActualFiberTransmissionBottom; }
            set
            {
                if (_ActualFiberTransmissionBottom.Equals(value) == false)
                {
                    _ActualFiberTransmissionBottom = value;
                    this.TriggerPropertyChanged(GetPropertyName(() => ActualFiberTransmissionBottom));
                }
            }
        }

        public override void Dispose()
        {

        }

        private RelayCommand _Transfer;
        /// <summary>
        /// Created on first access and then reused; the command parameter selects the mode, and
        /// canDoTransfer decides whether it is enabled.
        /// </summary>
        public ICommand Transfer
        {
            get
            {
                return _Transfer ??
                    (_Transfer = new RelayCommand((p) => { doTransfer(p); }, (p) => { return canDoTransfer(p); }));
            }
            private set { }
        }

        private void doTransfer(object mode)
        {
            switch (mode as string)
            {
                case "new":
                    setNewTransmissions();
                    break;
            }
        }

        public string FinishButtonText
        {
            get
            {
                return Strings.HelpTextCloseHowTo;
            }
        }

        /// <summary>
        /// 0 when idle and 1 while setNewTransmissions runs; a call that finds 1 returns at once
        /// without touching the device.
        /// </summary>
        int methodLock = 0;

        /// <summary>
        /// This method performs a loop where we try to advance in order of the transferState enumeration.
        /// So basically, we try to set the instrument in calibration mode first, then we read the reference values
        /// of both fibers and compute the new transmissions from them.
        /// If we were able to compute them we continue by writing them to the stingray device
        /// to confirm the fiber cable change by the end of this method.
        /// </summary>
        private void setNewTransmissions()
        {
            if (Interlocked.CompareExchange(ref methodLock, 1, 0) == 0)
            {
                transferState state = transferState.CALIMODE;
                // Counts failed attempts of the current step and goes back to 0 when a step
                // succeeds, so each step gets four tries (retry 0 to 3). The success paths use
                // continue and skip the retry++ below, so a successful step costs no attempt.
                int retry = 0;
                bool success = false;
                string resp = string.Empty;
                while (success == false && retry <= 3)
                {
                    try
                    {
                        double refTop, refBottom;

                        switch (state)
                        {
                            case transferState.CALIMODE:
                                resp = com.Set("CC", "berlin");
                                if (com.Protocol.ExtractResult(ref resp, "CC"))
                                {
                                    retry = 0;
                                    state = transferState.READ_TOP_CALI;

                                    continue;
                                }
                                // A reply that ExtractResult rejects falls through to retry++ and
                                // repeats the same step.
                                break;
                            case transferState.READ_TOP_CALI:
                                refTop = com.GetDoubleFromDevice("%XGTC");

                                // newTransmissionTop comes from the last successful parse of
                                // FiberCode. Example: 0.8 from the code and a device reference of
                                // 0.5 give 0.8 / 0.5 = 1.6, stored as "1.600000".
                                ActualFiberTransmissionTop = (newTransmissionTop / refTop).ToString("N6", ci);

                                retry = 0;
                                state = transferState.READ_BOTTOM_CALI;

                                continue;
                            case transferState.READ_BOTTOM_CALI:
                                refBottom = com.GetDoubleFromDevice("%XGBC");
                                ActualFiberTransmissionBottom = (newTransmissionBottom / refBottom).ToString("N6", ci);

                                retry = 0;
                                state = transferState.WRITE_TOP_TRANS;

                                continue;
                            case transferState.WRITE_TOP_TRANS:
                                // Sends the formatted string, so the device gets the same
                                // six-decimal text shown in the UI.
                                resp = com.Set("%XGT", ActualFiberTransmissionTop);
                                if (com.Protocol.ExtractResult(ref resp, "%XGT"))
                                {
                                    retry = 0;
                                    state = transferState.WRITE_BOTTOM_TRANS;

                                    continue;
                                }
                                break;
                            case transferState.WRITE_BOTTOM_TRANS:
                                resp = com.Set("%XGB", ActualFiberTransmissionBottom);
                                if (com.Protocol.ExtractResult(ref resp, "%XGB"))
                                {
                                    retry = 0;
                                    state = transferState.SUCCESS;

                                    continue;
                                }
                                break;
                            case transferState.SUCCESS:
                                Instruction = Strings.TransferComplete;
                                success = true;
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        //empty to allow a retry
                    }

                    // Reached after a rejected reply, after an exception from any device call, and
                    // after the SUCCESS pass.
                    retry++;
                }

                //provide a useful error message.
                if (state != transferState.SUCCESS)
                {
                    // resp holds the reply of the most recent Set call, so the message shows the
                    // last device answer received, which may come from an earlier step than the
                    // one that failed.
                    Instruction = string.Format("{0} - {1}", Strings.LoggingPrefix_ERROR, resp);
                }

                methodLock = 0;
            }
        }

        /// <summary>
        /// Checking "new" also parses FiberCode and stores the results that setNewTransmissions
        /// later divides; "reset" is always allowed, and any other parameter never is.
        /// </summary>
        private bool canDoTransfer(object mode)
        {
            switch (mode as string)
            {
                case "new":
                    return transmissionRecognised();
                case "reset":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only overwritten when parsing succeeds, so a failed parse leaves the earlier values in
        /// place.
        /// </summary>
        double newTransmissionTop, newTransmissionBottom;

        private bool transmissionRecognised()
        {
            int top, bottom;

            // Needs at least 9 characters as typed and 8 once spaces are removed, and the first
            // and second groups of four remaining characters must be hex. Example: "1F40 2328"
            // gives 0x1F40 = 8000 and 0x2328 = 9000.
            if (this.FiberCode.Length >= 9 &&
                this.FiberCode.Replace(" ", string.Empty).Length >= 8 &&
                int.TryParse(this.FiberCode.Replace(" ", string.Empty).Substring(0, 4), NumberStyles.HexNumber, ci, out top) &&
                int.TryParse(this.FiberCode.Replace(" ", string.Empty).Substring(4, 4), NumberStyles.HexNumber, ci, out bottom))
            {
                // Scales by 1/10000, so 8000 becomes 0.8 and 9000 becomes 0.9.
                newTransmissionTop = top / 10000.0;
                newTransmissionBottom = bottom / 10000.0;

                return true;
            }

            return false;
        }
    }
}
