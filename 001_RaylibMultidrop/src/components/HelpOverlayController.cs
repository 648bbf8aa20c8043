/*
 * Attaches a help overlay view to a view model, and lets all view models shown with the same view
 * type hide the overlay together or turn it off for good. The constructor records the view's type.
 * Unless that type is permanently disabled, it sets the view as the view model's HelpOverlay and
 * adds the view model to a weak-reference group keyed by view type. The close command clears
 * HelpOverlay on every living member of that group, and setting the disable flag closes the group
 * as well. getObjectState hands out the two dictionaries themselves, so controllers built from one
 * state share flags and groups, while serialization keeps only the flags.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

using System.Windows;
using System.Windows.Input;

using Raylib.Multidrop.ViewModels;


namespace Raylib.Multidrop.components
{
    /// <summary>
    /// This help control handles the instancing of help overlays.
    /// Normally, you instance a UserControl and add it to a view.
    /// Controlling the view's visibility might be a pain.
    /// Use this class to encapsulate a view and ViewModel for help creation.
    /// </summary>
    internal class HelpOverlayController
    {
        //list all view types that have been permanently disabled
        private Dictionary<Type, bool> permanentlyDisabled = new Dictionary<Type, bool>();
        /// <summary>
        /// Keyed by the view's runtime type; each list holds weak references so a registered view
        /// model can still be collected, and collected entries are skipped wherever the list is
        /// read.
        /// </summary>
        private Dictionary<Type, List<WeakReference<IHelpOverlay>>> helpViewGrouping = new Dictionary<Type, List<WeakReference<IHelpOverlay>>>();

        /// <summary>
        /// Fixed at construction; both commands and the disable property act on this type.
        /// </summary>
        private Type helpViewType;

        private UIElement view;
        private IHelpOverlay viewModel;


        public HelpOverlayController(UIElement view, IHelpOverlay viewModel)
            : this(view, viewModel, null)
        {
        }

        /// <summary>
        /// A state from getObjectState makes this controller use the same dictionary instances, so
        /// disabling or closing here affects every controller sharing them; a null state keeps
        /// fresh, empty dictionaries.
        /// </summary>
        public HelpOverlayController(UIElement view, IHelpOverlay viewModel, ShareableHelpOverlayControllerState state)
        {
            if (null != state)
            {
                permanentlyDisabled = ((HiddenInterface)state).PermanentlyDisabled;
                helpViewGrouping = ((HiddenInterface)state).HelpViewGrouping;
            }

            helpViewType = view.GetType();

            showHelpOverlay(view, viewModel);

            this.view = view;
            this.viewModel = viewModel;
        }

        private void showHelpOverlay(UIElement view, IHelpOverlay viewModel, bool forceShow = false)
        {
            // True when the type has no entry, when its entry is false, or when forced; only a
            // stored true without force skips both the attach and the group registration. Example:
            // after DisableHelpOverlayPermanently is set true, a new controller for that view type
            // attaches nothing, but ShowHelpOverlay still does.
            if ((permanentlyDisabled.ContainsKey(view.GetType()) && !permanentlyDisabled[view.GetType()]) || !permanentlyDisabled.ContainsKey(view.GetType()) || forceShow)
            {
                if (viewModel.HelpOverlay != view)
                {
                    viewModel.HelpOverlay = view;
                }

                // The membership check keeps a view model from being listed twice when
                // ShowHelpOverlay runs again for it.
                if (helpViewGrouping.ContainsKey(view.GetType()) && !weakReferenceListContainsIHelpOverlay(viewModel, helpViewGrouping[view.GetType()]))
                {
                    helpViewGrouping[view.GetType()].Add(new WeakReference<IHelpOverlay>(viewModel));
                }
                else if (!helpViewGrouping.ContainsKey(view.GetType()))
                {
                    var group = new List<WeakReference<IHelpOverlay>>();
                    group.Add(new WeakReference<IHelpOverlay>(viewModel));
                    helpViewGrouping.Add(view.GetType(), group);
                }
            }
        }

        /// <summary>
        /// Compares by reference and ignores entries whose target has been collected; an empty list
        /// gives false.
        /// </summary>
        private bool weakReferenceListContainsIHelpOverlay(IHelpOverlay viewModel, List<WeakReference<IHelpOverlay>> list)
        {
            bool result = false;
            IHelpOverlay h = null;
            foreach(var wr in list)
            {
                h = null;
                if (wr.TryGetTarget(out h) && h == viewModel)
                {
                    result = true;
                    break;
                }
            }
            return result;
        } 

        /// <summary>
        /// The state carries references, not copies, so later changes by this controller show up in
        /// every controller built from it.
        /// </summary>
        public ShareableHelpOverlayControllerState getObjectState()
        {
            var state = new ShareableHelpOverlayControllerState();

            ((HiddenInterface)state).PermanentlyDisabled = permanentlyDisabled;
            ((HiddenInterface)state).HelpViewGrouping = helpViewGrouping;

            return state;
        }


        public ICommand ShowHelpOverlay
        {
            get
            {
                // Built on first read and cached; the empty setter makes any assignment a no-op.
                return _ShowHelpOverlay ?? (_ShowHelpOverlay = new RelayCommand(
                    p => doShowHelpOverlay(p, null),
                    p => canShowHelpOverlay(p, null)
                    ));
            }
            private set { }
        }
        RelayCommand _ShowHelpOverlay;

        /// <summary>
        /// Forces the overlay back even when this view type is permanently disabled; the command
        /// parameter is ignored.
        /// </summary>
        private void doShowHelpOverlay(object p1, object p2)
        {
            showHelpOverlay(view, viewModel, true);
        }
        private bool canShowHelpOverlay(object p1, object p2)
        {
            return true;
        }

        public ICommand CloseHelpOverlay
        {
            get
            {
                return _CloseHelpOverlay ?? (_CloseHelpOverlay = new RelayCommand(
                    p => doCloseHelpOverlay(p, null),
                    p => canDoCloseHelpOverlay(p, null)
                    ));
            }
            private set { }
        }
        RelayCommand _CloseHelpOverlay;

        /// <summary>
        /// Clears HelpOverlay on every still-living view model registered for this view type,
        /// including those of other controllers sharing the state; the group lists themselves are
        /// left unchanged.
        /// </summary>
        private void doCloseHelpOverlay(object p1, object p2)
        {
            if (helpViewGrouping.ContainsKey(helpViewType))
            {
                IHelpOverlay h;
                foreach(var wr in helpViewGrouping[helpViewType])
                {
                    h = null;
                    if (wr.TryGetTarget(out h))
                    {
                        h.HelpOverlay = null;
                    }
                }
            }
        }
        private bool canDoCloseHelpOverlay(object p1, object p2)
        {
            return true;
        }

        /// <summary>
        /// Reads false when the type has no entry. Setting true also runs CloseHelpOverlay at once;
        /// setting false only clears the flag, so the overlay returns at the next construction or
        /// ShowHelpOverlay.
        /// </summary>
        public bool DisableHelpOverlayPermanently
        {
            get { return permanentlyDisabled.ContainsKey(helpViewType) && permanentlyDisabled[helpViewType]; }
            set
            {
                if(permanentlyDisabled.ContainsKey(helpViewType))
                {
                    permanentlyDisabled[helpViewType] = value;
                }
                else
                {
                    permanentlyDisabled.Add(helpViewType, value);
                }

                if(value && CloseHelpOverlay.CanExecute(null))
                {
                    CloseHelpOverlay.Execute(null);
                }
            }
        }

        /// <summary>
        /// Private, so only this controller can reach the dictionaries inside the public state
        /// object, which implements the members explicitly.
        /// </summary>
        private interface HiddenInterface
        {
            Dictionary<Type, bool> PermanentlyDisabled { get; set; }

            Dictionary<Type, List<WeakReference<IHelpOverlay>>> HelpViewGrouping { get; set; }
        }

        [Serializable]
        public class ShareableHelpOverlayControllerState : HiddenInterface, ISerializable
        {
            public ShareableHelpOverlayControllerState()
            {
            }

            /// <summary>
            /// Only the disable flags are restored; the weak-reference groups are never written, so
            /// a deserialized state starts with an empty grouping.
            /// </summary>
            protected ShareableHelpOverlayControllerState(SerializationInfo info, StreamingContext context)
            {
                ((HiddenInterface)this).PermanentlyDisabled = info.GetValue("permanentlyDisabled", new Dictionary<Type, bool>().GetType()) as Dictionary<Type, bool>;

                ((HiddenInterface)this).HelpViewGrouping = new Dictionary<Type, List<WeakReference<IHelpOverlay>>>();
            }

            Dictionary<Type, bool> HiddenInterface.PermanentlyDisabled { get; set; }

            Dictionary<Type, List<WeakReference<IHelpOverlay>>> HiddenInterface.HelpViewGrouping { get; set; }

            /// <summary>
            /// Writes the flags under the same key the deserializing constructor reads.
            /// </summary>
            public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("permanentlyDisabled", ((HiddenInterface) this).PermanentlyDisabled);
            }
        }
    }
}
