/*
 * Widens or shifts the Min and Max limits of configurable parameters using the newest responses
 * that parameters have received. Run pairs every parameter, acting as a source, with every
 * parameter, acting as a target, itself included. Visit builds a HandleCommandDefaultConfiguration
 * from the target's command declaration, sets four callbacks on it and calls RunCallbacks. The
 * callbacks receive either a command ID or a list of bind entries with a declaration, and act only
 * where an ID matches the source's command ID. They then read the source's newest response, let
 * its protocol extract the result, parse it with the invariant culture and update the target's
 * limit. Reset sets the limits back from each declaration.
 */
using Raylib.Multidrop.model;
using System;
using System.Collections.Generic;
using System.Globalization;
using Raylib.Multidrop.components.collections;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// this class visits/bind all datafields and adjust their Max and Min values
    /// </summary>
    class ParameterBindingResolver : IVisitor
    {
        /// <summary>
        /// Parsing with a clone of the invariant culture reads "." as the decimal separator on
        /// every machine. Combined with NumberStyles.Any, "1,000" parses as 1000. The field is
        /// shared by all resolvers and subclasses.
        /// </summary>
        protected static CultureInfo ci = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        /// <summary>
        /// The source parameter. Its command ID decides which callbacks act, and its data stream
        /// and protocol supply the value. The visited parameter is the one whose limits change.
        /// </summary>
        private ConfigurableParameterViewModel viewModel;

        public ParameterBindingResolver(ConfigurableParameterViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        /// <summary>
        /// Objects that are not a ConfigurableParameterViewModel are ignored. Visit and
        /// createBindingResolver are both virtual, so a subclass can change how targets are
        /// handled.
        /// </summary>
        public virtual void Visit(object o)
        {
            ConfigurableParameterViewModel p = o as ConfigurableParameterViewModel;
            if (p != null)
            {
                HandleCommandDefaultConfiguration bindResolver = createBindingResolver(p);
                bindResolver.RunCallbacks();
            }
        }

        /// <summary>
        /// The callbacks close over both the source (viewModel) and the target (visited), so one
        /// resolver used on many targets builds a fresh configuration for each target on every
        /// visit.
        /// </summary>
        protected virtual HandleCommandDefaultConfiguration createBindingResolver(ConfigurableParameterViewModel visited)
        {
            return new HandleCommandDefaultConfiguration(visited.CommunicationData.CommandDeclaration)
            {

                #region BINDING
                Max_Bind_Callback = (cmdId) =>
                {
                    // Plain max binding. A target max still at its type's MaxValue counts as unset
                    // and is replaced outright, while a set numeric max only ever grows. With a
                    // max of 100f, a newest response of "120" gives 120, and "80" leaves 100.
                    if (cmdId == viewModel.CommunicationData.CommandDeclaration.cmd_id)
                    {
                        // The loop keeps the last item of the data stream so that the newest
                        // response is used; Current is not kept after the end. An empty stream
                        // gives an empty response, which leaves the limit as it is.
                        var x = viewModel.CommunicationData.DataStream.GetEnumerator();
                        string response = string.Empty;
                        while (x.MoveNext()) //take latest value
                        {
                            response = x.Current.Response;
                        }

                        // ExtractResult receives the raw response and the command's ASCII text,
                        // and may rewrite response through ref; the parses below read whatever it
                        // leaves. When it returns false, the limit stays as it is.
                        if (viewModel.CommunicationData.Protocol.ExtractResult(ref response, viewModel.CommunicationData.CommandDeclaration.ascii_cmd.Value))
                        {
                            // An unset double max is also parsed as float, so the limit stored
                            // afterwards is a boxed float rather than a double.
                            if (visited.MaxValue is float && (float)visited.MaxValue == float.MaxValue
                                ||
                                visited.MaxValue is double && (double)visited.MaxValue == double.MaxValue)
                            {
                                float result;
                                // If parsing fails, the unset limit stays at its MaxValue.
                                if (float.TryParse(response, NumberStyles.Any, ci, out result))
                                    visited.MaxValue = result;
                            }
                            else if (visited.MaxValue is int && (int)visited.MaxValue == int.MaxValue)
                            {
                                int result;
                                if (int.TryParse(response, NumberStyles.Any, ci, out result))
                                    visited.MaxValue = result;
                            }
                            else if (visited.MaxValue is float)
                            {
                                float f;
                                if (float.TryParse(response, NumberStyles.Any, ci, out f) && (float)visited.MaxValue < f)
                                    visited.MaxValue = f;
                            }
                            else if (visited.MaxValue is double)
                            {
                                double d;
                                if (double.TryParse(response, NumberStyles.Any, ci, out d) && (double)visited.MaxValue < d)
                                    visited.MaxValue = d;
                            }
                            else if (visited.MaxValue is int)
                            {
                                int i;
                                if (int.TryParse(response, NumberStyles.Any, ci, out i) && (int)visited.MaxValue < i)
                                    visited.MaxValue = i;
                            }
                            else
                            {
                                // A limit of none of these types, including null, takes the
                                // extracted text as a string.
                                visited.MaxValue = response;
                            }
                        }
                    }
                },
                Min_Bind_Callback = (cmdId) =>
                {
                    // Mirror of the max callback. An unset min (its type's MinValue) is replaced,
                    // and a set numeric min only ever falls; the newest response is taken the same
                    // way. With a min of 0, a response of "-5" makes the limit -5, while "3"
                    // leaves it at 0.
                    if (cmdId == viewModel.CommunicationData.CommandDeclaration.cmd_id)
                    {
                        var x = viewModel.CommunicationData.DataStream.GetEnumerator();
                        string response = string.Empty;
                        while (x.MoveNext())
                        {
                            response = x.Current.Response;
                        }

                        if (viewModel.CommunicationData.Protocol.ExtractResult(ref response, viewModel.CommunicationData.CommandDeclaration.ascii_cmd.Value))
                        {
                            if (visited.MinValue is float && (float)visited.MinValue == float.MinValue
                                ||
                                visited.MinValue is double && (double)visited.MinValue == double.MinValue)
                            {
                                float f;
                                if (float.TryParse(response, NumberStyles.Any, ci, out f))
                                    visited.MinValue = f;
                            }
                            else if (visited.MinValue is int && (int)visited.MinValue == int.MinValue)
                            {
                                int i;
                                if (int.TryParse(response, NumberStyles.Any, ci, out i))
                                    visited.MinValue = i;
                            }
                            else if (visited.MinValue is float)
                            {
                                float f;
                                if (float.TryParse(response, NumberStyles.Any, ci, out f) && (float)visited.MinValue > f)
                                    visited.MinValue = f;
                            }
                            else if (visited.MinValue is double)
                            {
                                double d;
                                if (double.TryParse(response, NumberStyles.Any, ci, out d) && (double)visited.MinValue > d)
                                    visited.MinValue = d;
                            }
                            else if (visited.MinValue is int)
                            {
                                int i;
                                if (int.TryParse(response, NumberStyles.Any, ci, out i) && (int)visited.MinValue > i)
                                    visited.MinValue = i;
                            }
                            else
                            {
                                visited.MinValue = response;
                            }
                        }
                    }
                },
                Complex_Min_Bind_Callback = (cmdIds, visitorCmdDec) =>
                {
                    // Complex binding sums several entries into the target's min. A constant entry
                    // adds Value times factor, and a command entry adds the parsed newest response
                    // times factor. An unset limit is replaced by a contribution instead of being
                    // added to. Unlike the plain callbacks, nothing is compared, so every pass
                    // adds again.
                    foreach (object cmd in cmdIds)
                    {
                        #region BindConstant
                        // A constant is applied only when the declaration passed in carries the
                        // source's command ID. The loop moves on to the next entry either way.
                        if (cmd is complex_bindConstant
                            && visitorCmdDec.cmd_id == viewModel.CommunicationData.CommandDeclaration.cmd_id)
                        {
                            complex_bindConstant bc = cmd as complex_bindConstant;

                            //get a double constant value into operation values
                            double dc = bc.Value * bc.factor;

                            //if the collected datastream unit contain the requested unit 
                            if (viewModel.CommunicationData.DataStream.GetUnitForCollection().Name.Contains(Enum.GetName(typeof(temperature_unit), bc.TemperatureUnit)))
                            {
                                if (visited.MinValue is float && (float)visited.MinValue == float.MinValue
                                    ||
                                    visited.MinValue is double && (double)visited.MinValue == double.MinValue)
                                {
                                    visited.MinValue = dc;
                                }
                                else if (visited.MinValue is int && (int)visited.MinValue == int.MinValue)
                                {
                                    visited.MinValue = dc;
                                }
                                else if (visited.MinValue is float)
                                {
                                    // The sum is a double because dc is one, so a float or int min
                                    // becomes a boxed double and later entries take the double
                                    // branch. For example, with an int min of 10, a Value of 5 and
                                    // a factor of 2 give a dc of 10, and the min becomes the
                                    // double 20.
                                    visited.MinValue = (float)visited.MinValue + dc;
                                }
                                else if (visited.MinValue is double)
                                {
                                    visited.MinValue = (double)visited.MinValue + dc;
                                }
                                else if (visited.MinValue is int)
                                {
                                    visited.MinValue = (int)visited.MinValue + dc;
                                }
                                else
                                {
                                    visited.MinValue = dc;
                                }
                            }
                            continue;
                        }
                        if (cmd is complex_bindConstant)
                            continue;
                        #endregion BindConstant

                        // Any entry that is not a constant is taken as a complex_bindCommand.
                        complex_bindCommand bd = cmd as complex_bindCommand;
                        // Command entries are matched by their own Value against the source's
                        // command ID, not by the declaration passed in.
                        if (bd.Value == viewModel.CommunicationData.CommandDeclaration.cmd_id)
                        {
                            var x = viewModel.CommunicationData.DataStream.GetEnumerator();
                            string response = string.Empty;
                            while (x.MoveNext()) //take latest value
                            {
                                response = x.Current.Response;
                            }

                            if (viewModel.CommunicationData.Protocol.ExtractResult(ref response, viewModel.CommunicationData.CommandDeclaration.ascii_cmd.Value))
                            {
                                // Here too an unset double min is parsed as float, and the stored
                                // value has whatever type f times factor yields.
                                if (visited.MinValue is float && (float)visited.MinValue == float.MinValue
                                    ||
                                    visited.MinValue is double && (double)visited.MinValue == double.MinValue)
                                {
                                    float f;
                                    if (float.TryParse(response, NumberStyles.Any, ci, out f))
                                        visited.MinValue = f * bd.factor;
                                }
                                else if (visited.MinValue is int && (int)visited.MinValue == int.MinValue)
                                {
                                    int i;
                                    // As in the float path, the unset int limit becomes the scaled
                                    // response.
                                    if (int.TryParse(response, NumberStyles.Any, ci, out i))
                                        visited.MinValue = i * bd.factor;
                                }
                                else if (visited.MinValue is float)
                                {
                                    // A set limit gets the scaled value added, without any
                                    // comparison. With a min of 2, a response of "3" and a factor
                                    // of 10, the min becomes 32.
                                    float j;
                                    if (float.TryParse(response, NumberStyles.Any, ci, out j))
                                        visited.MinValue = (float)visited.MinValue + (j * bd.factor);
                                }
                                else if (visited.MinValue is double)
                                {
                                    double jj;
                                    if (double.TryParse(response, NumberStyles.Any, ci, out jj))
                                        visited.MinValue = (double)visited.MinValue + (jj * bd.factor);
                                }
                                else if (visited.MinValue is int)
                                {
                                    int k;
                                    if (int.TryParse(response, NumberStyles.Any, ci, out k))
                                        visited.MinValue = (int)visited.MinValue + (k * bd.factor);
                                }
                                else
                                {
                                    visited.MinValue = response;
                                }
                            }
                        }
                    }
                },
                Complex_Max_Bind_Callback = (cmdIds, visitorCmdDec) =>
                {

                    // Applies the same rules as the complex min callback to the max. Constants and
                    // scaled responses are added to a set max, and an unset max (its type's
                    // MaxValue) is replaced by the contribution.
                    foreach (object cmd in cmdIds)
                    {
                        #region BindConstant
                        if (cmd is complex_bindConstant
                            && visitorCmdDec.cmd_id == viewModel.CommunicationData.CommandDeclaration.cmd_id)
                        {
                            complex_bindConstant bc = cmd as complex_bindConstant;

                            //get a double constant value into operation values
                            double dc = bc.Value * bc.factor;

                            //if the collected datastream unit contain the requested unit 
                            if (viewModel.CommunicationData.DataStream.GetUnitForCollection().Name.Contains(Enum.GetName(typeof(temperature_unit), bc.TemperatureUnit)))
                            {
                                if (visited.MaxValue is float && (float)visited.MaxValue == float.MaxValue
                                    ||
                                    visited.MaxValue is double && (double)visited.MaxValue == double.MaxValue)
                                {
                                    visited.MaxValue = dc;
                                }
                                else if (visited.MaxValue is int && (int)visited.MaxValue == int.MaxValue)
                                {
                                    visited.MaxValue = dc;
                                }
                                else if (visited.MaxValue is float)
                                {
                                    // As in the min callback, the sum is a double: an int max of
                                    // 100 with a Value of 3 and a factor of 10 becomes the double
                                    // 130.
                                    visited.MaxValue = (float)visited.MaxValue + dc;
                                }
                                else if (visited.MaxValue is double)
                                {
                                    visited.MaxValue = (double)visited.MaxValue + dc;
                                }
                                else if (visited.MaxValue is int)
                                {
                                    visited.MaxValue = (int)visited.MaxValue + dc;
                                }
                                else
                                {
                                    visited.MaxValue = dc;
                                }
                            }
                            continue;
                        }
                        if (cmd is complex_bindConstant)
                            continue;
                        #endregion BindConstant

                        complex_bindCommand bd = cmd as complex_bindCommand;
                        if (bd.Value == viewModel.CommunicationData.CommandDeclaration.cmd_id)
                        {
                            var x = viewModel.CommunicationData.DataStream.GetEnumerator();
                            string response = string.Empty;
                            while (x.MoveNext()) //take latest value
                            {
                                response = x.Current.Response;
                            }

                            if (viewModel.CommunicationData.Protocol.ExtractResult(ref response, viewModel.CommunicationData.CommandDeclaration.ascii_cmd.Value))
                            {
                                if (visited.MaxValue is float && (float)visited.MaxValue == float.MaxValue
                                    ||
                                    visited.MaxValue is double && (double)visited.MaxValue == double.MaxValue
                                   )
                                {
                                    float f;
                                    if (float.TryParse(response, NumberStyles.Any, ci, out f))
                                        visited.MaxValue = f * bd.factor;
                                }
                                else if (visited.MaxValue is int && (int)visited.MaxValue == int.MaxValue)
                                {
                                    int i;
                                    if (int.TryParse(response, NumberStyles.Any, ci, out i))
                                        visited.MaxValue = i * bd.factor;
                                }
                                else if (visited.MaxValue is float)
                                {
                                    // Each matching command entry adds its scaled response. With a
                                    // max of 50, a response of "4" and a factor of 2, the max
                                    // becomes 58.
                                    float j;
                                    if (float.TryParse(response, NumberStyles.Any, ci, out j))
                                        visited.MaxValue = (float)visited.MaxValue + (j * bd.factor);
                                }
                                else if (visited.MaxValue is double)
                                {
                                    double jj;
                                    if (double.TryParse(response, NumberStyles.Any, ci, out jj))
                                        visited.MaxValue = (double)visited.MaxValue + (jj * bd.factor);
                                }
                                else if (visited.MaxValue is int)
                                {
                                    int k;
                                    if (int.TryParse(response, NumberStyles.Any, ci, out k))
                                        visited.MaxValue = (int)visited.MaxValue + (k * bd.factor);
                                }
                                else
                                {
                                    visited.MaxValue = response;
                                }
                            }
                        }
                    }
                }
            };
            #endregion BINDING
        }

        /// <summary>
        /// Every parameter serves once as the source for every parameter, itself included, so n
        /// parameters give n squared visits. A target's limits can change several times in one run,
        /// and complex contributions from different sources add up.
        /// </summary>
        internal static void Run(List<ConfigurableParameterViewModel> parameters)
        {
            foreach (ConfigurableParameterViewModel source in parameters)
            {
                ParameterBindingResolver resolver = new ParameterBindingResolver(source);
                foreach (var target in parameters)
                {
                    target.Accept(resolver);
                }
            }
        }

        /// <summary>
        /// Calls each parameter's SetMinMax with its own command declaration. Because complex
        /// bindings add to whatever limits are current, a second Run on the same limits would add
        /// them again unless the limits are set back in between.
        /// </summary>
        internal static void Reset(List<ConfigurableParameterViewModel> parameters)
        {
            foreach (ConfigurableParameterViewModel parameter in parameters)
            {
                parameter.SetMinMax(parameter.CommunicationData.CommandDeclaration);
            }
        }
    }
}
