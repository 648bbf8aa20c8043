/*
 * Builds chains of response-handling elements that turn a device's text reply into a parsed value,
 * which may then be unit-converted and corrected. In import mode, ResponsePipelineFactory starts a
 * chain with ImporterPipelineStart and DoubleParseElementImport. Otherwise it starts with a
 * validation element chosen from the static PipelineFlags. Later calls append receivers, alarm
 * feeds or status handlers at the tail, and walk the whole chain to push error receivers and range
 * limits into the matching elements. One ResponsePipelineData object travels through a chain, with
 * SResult as input and DResult and Error as outputs. PipelineFlags is static and read by every
 * factory method, so it must be set before pipelines are built or ranges applied.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Raylib.Multidrop.components;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.engine.CalibrationCorrection;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.engine.ResponsePipeline {    
    /// <summary>
    /// Parses the text reply as a double, hands the data on when parsing succeeds, and marks the
    /// data with an error when it fails.
    /// </summary>
    class DoubleParseElement : ChainOfResponsibility<ResponsePipelineData> {
        /// <summary>
        /// One culture shared by all instances, built once in the static constructor.
        /// </summary>
        static CultureInfo ci;

        static DoubleParseElement() {        
            // CultureInfo.InvariantCulture is read-only, and changing its NumberFormat would
            // throw, so a writable clone is adjusted instead.
            ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            ci.NumberFormat.NumberDecimalSeparator = ".";
        }

        public DoubleParseElement() : base() {  }
        /// <param name="requestData">Soll so aufgerufen werden:
        /// requestData.SResult. Das Ergebniss ist: requestData.DResult
        /// </param>
        public override void HandleRequest(ResponsePipelineData requestData) {
            // NumberStyles.Any accepts surrounding whitespace, a sign, an exponent and the
            // invariant thousands separator ",". For example, " 1,234.5 " gives 1234.5 and "1.2e3"
            // gives 1200. A failed parse leaves DResult at 0.
            if (double.TryParse(requestData.SResult, NumberStyles.Any, ci, out requestData.DResult)) {
                base.HandleRequest(requestData);
            } else {
                // On failure base.HandleRequest is not called, so this element does not pass the
                // data on, and Error is the only signal.
                requestData.Error = true;
            }
        }
    }
    
    /// <summary>
    /// Diese Klasse erstellt neue Pipelines zum Übertragen von Daten auf Basis des 
    /// Chain of Responsibility patterns.
    /// </summary>
    static class ResponsePipelineFactory {
        /// <summary>
        /// Shared by every pipeline the factory builds. getResultValidation matches it with exact
        /// switch cases, while the builders test IMPORT_MODE with HasFlag.
        /// </summary>
        public static PipelineFlags PipelineFlags;
        /// <summary>
        /// Erstellt eine Pipeline vom Typ ResultPipelineResponseValidation->DoubleParseElement
        /// </summary>
        public static ChainOfResponsibility<ResponsePipelineData> CreateUnitCorrectedPipeline(IResultReceiver<ResponsePipelineData> receiver) {
            // This overload ignores IMPORT_MODE and always starts with a validation element, and
            // it ends with the dispatcher for the given receiver.
            ChainOfResponsibility<ResponsePipelineData> returnValue = null;
            returnValue = getResultValidation(returnValue, PipelineFlags);
            returnValue
                .SetSuccessor(new DoubleParseElement())
                .SetSuccessor(new TemperatureUnitConversion())
                .SetSuccessor(new ResultDispatcherElement(receiver));
            return returnValue;
        }

        /// <summary>
        /// Returns the new validation element, not chainHead; when chainHead is not null, the
        /// caller still gets the validation element and not the head it was attached to.
        /// </summary>
        private static ResultPipelineResponseValidation getResultValidation(ChainOfResponsibility<ResponsePipelineData> chainHead, PipelineFlags flags) {
            ResponsePipelineFactory.PipelineFlags = flags;
            var result = new ResultPipelineResponseValidation();
            // A combined flag value such as IMPORT_MODE plus a range flag matches no case, so the
            // plain ResultPipelineResponseValidation is kept.
            switch (flags) {
                case PipelineFlags.USE_DEVICERANGES_FOR_ERRORS:
                case PipelineFlags.USE_EXTREMES_FOR_ERRORS:
                    result = new DefaultErrorHandlingValidation();
                    break;
                case PipelineFlags.NONE:
                    break;
                default:
                    break;
            }
            if (chainHead == null) {
                chainHead = result;
            } else {
                chainHead.SetSuccessor(result);
            }

            return result;
        }

        /// <summary>
        /// Erstellt eine Simple Parser Pipeline mit Einheitenkorrektur. DoubleParse. und DisplayCharacterElement
        /// </summary>
        public static ChainOfResponsibility<ResponsePipelineData> CreateUnitCorrectedPipeline() {
            var returnValue = null as ChainOfResponsibility<ResponsePipelineData>;
            // HasFlag is true whenever the IMPORT_MODE bit is set, even alongside other bits. The
            // imported chain has no validation element, so AddErrorReceiver and SetDeviceRanges
            // find nothing to configure in it unless the import elements themselves derive from
            // those validation types.
            if (PipelineFlags.HasFlag(PipelineFlags.IMPORT_MODE)) {
                returnValue = new ImporterPipelineStart();
                returnValue
                    .SetSuccessor(new DoubleParseElementImport())
                    .SetSuccessor(new TemperatureUnitConversion());
            } else {
                returnValue = getResultValidation(returnValue, PipelineFlags);
                returnValue
                    .SetSuccessor(new DoubleParseElement())
                    .SetSuccessor(new TemperatureUnitConversion());
            }
            return returnValue;
        }
        /// <summary>
        /// Erstellt eine Simple Parser Pipeline. DoubleParse und DisplayCharacterElement
        /// </summary>
        public static ChainOfResponsibility<ResponsePipelineData> CreateSimpleParserPipeline() {
            var returnValue = null as ChainOfResponsibility<ResponsePipelineData>;
            if (PipelineFlags.HasFlag(PipelineFlags.IMPORT_MODE)) {
                returnValue = new ImporterPipelineStart();
                returnValue.SetSuccessor(new DoubleParseElementImport());
            } else {
                returnValue = getResultValidation(returnValue, PipelineFlags);
                returnValue.SetSuccessor(new DoubleParseElement());
            }
            
            return returnValue;
        }

        public static ChainOfResponsibility<ResponsePipelineData> CreateGraphDisplayPipeline() {
            return null;
        }

        /// <summary>
        /// Same as the unit-corrected chain, with a TemperatureCorrectionElement that uses
        /// dataProvider appended after the unit conversion.
        /// </summary>
        internal static ChainOfResponsibility<ResponsePipelineData> CreateUnitCorrectedPipelineWithCorrectionTable(IPyrometerCorrectionDataProvider dataProvider) {
            var returnValue = null as ChainOfResponsibility<ResponsePipelineData>;
            if (PipelineFlags.HasFlag(PipelineFlags.IMPORT_MODE)) {
                returnValue = new ImporterPipelineStart();
                returnValue
                    .SetSuccessor(new DoubleParseElementImport())
                    .SetSuccessor(new TemperatureUnitConversion())
                    .SetSuccessor(new TemperatureCorrectionElement(dataProvider));
            } else {
                returnValue = getResultValidation(returnValue, PipelineFlags);
                returnValue
                    .SetSuccessor(new DoubleParseElement())
                    .SetSuccessor(new TemperatureUnitConversion())
                    .SetSuccessor(new TemperatureCorrectionElement(dataProvider));
            }
            return returnValue;
        }

        /// <summary>
        /// Leaves out TemperatureUnitConversion, so the correction element receives the parsed
        /// value directly.
        /// </summary>
        internal static ChainOfResponsibility<ResponsePipelineData> CreateUnitCorrectedPipelineWithCorrectionTableNoTemperatureUnit(IPyrometerCorrectionDataProvider dataProvider) {
            var returnValue = null as ChainOfResponsibility<ResponsePipelineData>;
            if (PipelineFlags.HasFlag(PipelineFlags.IMPORT_MODE)) {
                returnValue = new ImporterPipelineStart();
                returnValue
                    .SetSuccessor(new DoubleParseElementImport())
                    .SetSuccessor(new TemperatureCorrectionElement(dataProvider));
            } else {
                returnValue = getResultValidation(returnValue, PipelineFlags);
                returnValue
                    .SetSuccessor(new DoubleParseElement())
                    .SetSuccessor(new TemperatureCorrectionElement(dataProvider));
            }
            return returnValue;
        }


        /// <summary>
        /// The dispatcher becomes the new last element, so the receiver sees the data only after
        /// every earlier element has handled it.
        /// </summary>
        internal static void AddResultReceiver(ChainOfResponsibility<ResponsePipelineData> pipeline, IResultReceiver<ResponsePipelineData> receiver) {
            addToEndOfPipleline(pipeline, new ResultDispatcherElement(receiver));
        }

        /// <summary>
        /// Recursively follows successors and attaches endOfPipeline to the element that has none.
        /// For validation→parse→conversion, it recurses twice and attaches to the conversion
        /// element. Recursion depth equals the chain length, and pipeline must not be null.
        /// </summary>
        private static void addToEndOfPipleline(ChainOfResponsibility<ResponsePipelineData> pipeline, 
                                    ChainOfResponsibility<ResponsePipelineData> endOfPipeline) {
            if (pipeline.HasSuccessor()) {
                addToEndOfPipleline(pipeline.GetSuccessor(), endOfPipeline);
            } else {
                pipeline.SetSuccessor(endOfPipeline);
            }
        }

        /// <summary>
        /// Visits every element, not just the head. It matches ResultPipelineResponseValidation and
        /// subclasses such as DefaultErrorHandlingValidation, so each validation element in the
        /// chain gets the same receiver.
        /// </summary>
        internal static void AddErrorReceiver(ChainOfResponsibility<ResponsePipelineData> pipeline, IErrorReceiver<ResponsePipelineData> errorReceiver) {
            if (pipeline is ResultPipelineResponseValidation) {
                (pipeline as ResultPipelineResponseValidation).SetErrorReceiver(errorReceiver);
            }
            if (pipeline.HasSuccessor()) {
                AddErrorReceiver(pipeline.GetSuccessor(), errorReceiver);
            }
        }

        /// <summary>
        /// Returns a one-element chain, a validation element with its error receiver set; other
        /// elements can later be appended with the add methods.
        /// </summary>
        public static ChainOfResponsibility<ResponsePipelineData> getErrorMessagePipeline(IErrorReceiver<ResponsePipelineData> errorReceiver) {
            ResultPipelineResponseValidation returnValue = null;
            returnValue = getResultValidation(returnValue, PipelineFlags);
            returnValue.SetErrorReceiver(errorReceiver);
            return returnValue;
        }

        /// <summary>
        /// The AlarmFeed is returned after being appended, so the caller keeps a handle to the
        /// chain element that sees the data.
        /// </summary>
        public static AlarmFeed AddAlarmFeed(ChainOfResponsibility<ResponsePipelineData> pipeline) {
            AlarmFeed returnValue = new AlarmFeed();
            addToEndOfPipleline(pipeline, returnValue);
            return returnValue;
        }

        internal static DeviceStatus AddDeviceStatusHandler(ChainOfResponsibility<ResponsePipelineData> pipeline, CommandDeclaration cmd) {
            var returnValue = new DeviceStatus(cmd);
            // The integer parser goes in first, so it runs before the DeviceStatus handler that is
            // returned to the caller.
            addToEndOfPipleline(pipeline, new IntegerParseElement(cmd));
            addToEndOfPipleline(pipeline, returnValue);
            return returnValue;
        }

        internal static void SetDeviceRanges(ChainOfResponsibility<ResponsePipelineData> pipeline, CommunicationData communicationData) {
            // Only exact flag values select a range source. Combined values fall through to
            // default and leave the limits unchanged.
            switch (PipelineFlags) {
                case PipelineFlags.USE_DEVICERANGES_FOR_ERRORS:
                    // Looks up the established device by the connection's name. The boundaries
                    // come from that device.
                    var device = Workspace.S.GetEstablishedDevice(communicationData.ConnectionConfig.Name);
                    // A HeadID of 0 or less, such as -1, becomes key 0; a HeadID of 3 stays 3.
                    var index = communicationData.HeadID > 0 ? communicationData.HeadID : 0;//In diesem Fall sicher einen Wert == -1 ersetzen
                    // When the device has no boundaries for this head, no limits are written into
                    // the pipeline.
                    if (device.DeviceTemperatureBoundaries.ContainsKey(index)) {
                        // Item1 is passed as the under limit and Item2 as the over limit. Both are
                        // converted from the device's unit to the application's temperature unit,
                        // so they compare with values in the application unit.
                        SetDeviceRanges(pipeline, Unit.Convert(device.TemperatureUnit, DataModel.S.ApplicationTemperatureUnit, device.DeviceTemperatureBoundaries[index].Item1),
                            Unit.Convert(device.TemperatureUnit, DataModel.S.ApplicationTemperatureUnit, device.DeviceTemperatureBoundaries[index].Item2));
                    }
                    break;
                case PipelineFlags.USE_EXTREMES_FOR_ERRORS:
                    // Fixed limits used when device boundaries are not wanted.
                    SetDeviceRanges(pipeline, -999.9, 9999.9);
                    break;
                case PipelineFlags.NONE:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the limits into every DefaultErrorHandlingValidation along the chain. Plain
        /// ResultPipelineResponseValidation elements are skipped, so a chain built without a range
        /// flag keeps no limits.
        /// </summary>
        internal static void SetDeviceRanges(ChainOfResponsibility<ResponsePipelineData> pipeline, double under, double over) {
            if (pipeline is DefaultErrorHandlingValidation) {
                (pipeline as DefaultErrorHandlingValidation).OverRangeErrorValue = over;
                (pipeline as DefaultErrorHandlingValidation).UnderRangeErrorValue = under;
            }
            if (pipeline.HasSuccessor()) {
                SetDeviceRanges(pipeline.GetSuccessor(), under, over);
            }
        }
    }

    /// <summary>
    /// Pipeline Daten für sämtliche PipelineElemente. 
    /// Enthalten das Ergebiss
    /// private Unterlagen
    /// </summary>
    public class ResponsePipelineData {
        /// <summary>
        /// Result in String
        /// </summary>
        public string SResult;
        /// <summary>
        /// Result in Double
        /// </summary>
        public double DResult;

        public int IResult;

        /// <summary>
        /// The response this data was built from.
        /// </summary>
        internal ResponseData Response { get; set; }
        /// <summary>
        /// Communication protocol
        /// </summary>
        public AsciiProtocol Protocol { get; set; }
        /// <summary>
        /// Raw command. See also ResponseData.RawCommand
        /// </summary>
        public string RawCommand { get; set; }
        /// <summary>
        /// Indicates, whether a pipeline element could not parse the response correctly
        /// </summary>
        public bool Error { get; set; }

        /// <summary>
        /// Temperature unit associated with this data as it travels through the chain.
        /// </summary>
        internal Unit TemperatureUnit { get; set; }
    }

    /// <summary>
    /// Final chain element that hands each request to a result receiver.
    /// </summary>
    class ResultDispatcherElement : ChainOfResponsibility<ResponsePipelineData> {
        protected IResultReceiver<ResponsePipelineData> receiver;

        public ResultDispatcherElement(IResultReceiver<ResponsePipelineData> receiver) : base() {
            this.receiver = receiver;
        }

        public override void HandleRequest(ResponsePipelineData requestData) {
            // The receiver gets the data before base.HandleRequest runs, so anything appended
            // after this element handles the data after the receiver has seen it.
            receiver.Receive(requestData);
            base.HandleRequest(requestData);
        }
    }
}
